namespace Sharp.UnusedReferences
{
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Drawing;
    using Microsoft.VisualStudio;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell.Design;
    using Microsoft.VisualStudio.Shell.Interop;
    using Sharp.Utilities;
    using Microsoft.VisualStudio.Shell;
    using System;
    using EnvDTE;
    using VSLangProj;
 
    /// <summary>
    ///  Wrapper class encapsulates IVsHierarchy and provides helper method
    ///  to load metadata about hierarchy items
    /// </summary>
    internal class IVsHierarchyWrapper : System.IComparable<IVsHierarchyWrapper>
    {
        /// <summary>
        /// Child wrappers are built lazily on the first read of Children and cached, so later reads
        /// do not see nodes added to the hierarchy after that.
        /// </summary>
        private System.Collections.Generic.List<IVsHierarchyWrapper> ListIVsHierarchyChildren;
        /// <summary>
        /// Set by the private constructor for enumerated children; otherwise it is built on demand
        /// from ParentId.
        /// </summary>
        private IVsHierarchyWrapper ParentInstance;
        // fields
        private Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchyInstance;
        private uint itemIdValue;

        // properties
        /// <summary>
        /// Specifies the corresponding IVsHierarchy interface of the item that is specified by itemid
        /// </summary>
        public Microsoft.VisualStudio.Shell.Interop.IVsHierarchy AccurateHierarchy
        {
            get
            {
                uint ProjectItemId = 0;
                IVsHierarchy priorityHierarchy = null;
                // When the browse object implements IVsBrowseObject, it reports the hierarchy that
                // really owns the item, which may be a nested project hierarchy rather than the
                // one this wrapper was built with.
                if ((BrowseObject != null) && (BrowseObject is IVsBrowseObject))
                {
                    ((IVsBrowseObject)this.BrowseObject).GetProjectItem(out priorityHierarchy, out ProjectItemId);
                    return priorityHierarchy;
                }
                else
                {
                    return this.Hierarchy;
                }
            }
        }

        /// <summary>Provides a snapshot of aggregate compound project kind. Guids may change over time. </summary>
        public string[] AggregateProjectTypeGuids
        {
            get
            {

                // An empty array, never null, is returned for hierarchies that are not
                // aggregatable.
                var AggregateProjectTypeGuidsProperty  = new string[0];
                if (this.Hierarchy is IVsAggregatableProject)
                {
                    string Guids;
                    ((IVsAggregatableProject)Hierarchy).GetAggregateProjectTypeGuids(out Guids);
                    // The GUIDs come back as one semicolon separated string, so "{A};{B}" gives
                    // two entries.
                    AggregateProjectTypeGuidsProperty = Guids.Split(';');
                }
                return AggregateProjectTypeGuidsProperty;
            }
        }

        /// <summary> Gets an instance of the Bitmap class for the specified hierarchy item. </summary>
        public Bitmap Bitmap
        {
            get
            {
                return Bitmap.FromHicon(this.IconHandle);
            }
        }

        /// <summary>
        /// Provides access to the shell's implementation for the object that can be viewed in the Properties window.
        /// </summary>
        public object BrowseObject
        {
            get
            {
                return this.GetProperty(__VSHPROPID.VSHPROPID_BrowseObject);
            }
        }

        /// <summary> Gets the canonical name.</summary>
        public string CanonicalName
        {
            get
            {
                string name;
                this.Hierarchy.GetCanonicalName(this.ItemId, out name);
                return name;
            }
        }

        /// <summary> Specifies the caption of the specified hierarchy item. </summary>
        public string Caption
        {
            get
            {
                string property = GetProperty<string>(__VSHPROPID.VSHPROPID_Caption);
                // Items without a caption fall back to the raw item name, so Caption is empty only
                // when the name is too.
                return string.IsNullOrEmpty(property) ? Name : (property);
            }
        }

        /// <summary> Gets an array of all children of the hierarchy node. </summary>
        public List<IVsHierarchyWrapper> Children 
        {
            get
            {
                // Enumeration runs only once per wrapper; the list is sorted again on every read,
                // using CompareTo.
                if (ListIVsHierarchyChildren == null)
                {
                    ListIVsHierarchyChildren = new System.Collections.Generic.List<IVsHierarchyWrapper>();
                    this.EnumHierarchyItems(this.Hierarchy, this.ItemId, 0, false);

                }
                this.ListIVsHierarchyChildren.Sort();
                return ListIVsHierarchyChildren;
            }
        }

        /// <summary>
        /// Gets the extender object for the node.</summary>
        public object ExtObject
        {
            get
            {
                return GetProperty(__VSHPROPID.VSHPROPID_ExtObject);
            }
        }

        /// <summary> Gets the first child of the item. </summary>
        public IVsHierarchyWrapper FirstChild
        {
            get
            {
                IVsHierarchyWrapper child = null;
                // FirstChild may come back as int, uint or another integer type, so GetItemId
                // normalises it; anything it cannot read becomes NIL and yields null.
                uint childId = GetItemId(this.GetProperty(__VSHPROPID.VSHPROPID_FirstChild));
                if (childId != VSConstants.VSITEMID_NIL)
                {
                    // The child gets this wrapper as its parent directly, so Parent never has to
                    // query the hierarchy for it.
                    child = new IVsHierarchyWrapper(this.Hierarchy, childId, this);
                }
                return child;
            }
        }

        /// <summary>The corresponding IVsHierarchy interface of the item that is specified by itemid.</summary>
        public IVsHierarchy Hierarchy 
        { 
            get
            {
                // return the corresponding IVsHierarchy interface of the item that was specified
                return hierarchyInstance;
            }
            private set
            {
                hierarchyInstance = value;
            }
        }

        /// <summary>Gets an instance of the Icon class for the specified hierarchy item.</summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                // return an instance of the Icon class for the specified hierarchy item.
                return Icon.FromHandle(this.IconHandle);
            }
        }

        /// <summary> Gets the icon handle.</summary>
        public IntPtr IconHandle
        {
            get
            {
                // The property is read as an int and widened to a pointer, so an unset property
                // gives IntPtr.Zero and the fallbacks below apply.
                IntPtr ptr = new IntPtr(this.GetProperty<int>(__VSHPROPID.VSHPROPID_IconHandle));
                if (ptr == IntPtr.Zero)
                {
                    // An icon index of -1 means the item has no image list entry, so the shell
                    // icon for the file type of its name is used.
                    if (IconIndex == -1)
                    {
                        ptr = FileSystemHelper.GetTypeIconHandle(Name, false);
                    }
                    else
                    {
                        // Without an image list the handle stays zero and the caller receives
                        // IntPtr.Zero.
                        if (IconImgList != IntPtr.Zero)
                        {
                            ptr = SafeNativeMethods.ImageList_GetIcon(IconImgList, IconIndex, Enums.FStyle.ILD_NORMAL);
                        }
                    }
                }
                else
                {
                    // Check the width of the icon, if it is too wide, it is possibly stacked (overlay (45%) + item (55%)). Then get the original image from the imagelist (VSHPROPID_IconImgList). 
                    // IVsHierarchy::GetProperty can still return a stacked bitmap if source control is being used.
                    var icon = Icon.FromHandle(ptr);
                    // An icon wider than 16 pixels is taken to be a stacked overlay plus item
                    // image, and the plain item image is fetched from the image list instead.
                    if (icon.Width > 16)
                    {
                        ptr = SafeNativeMethods.ImageList_GetIcon(IconImgList, IconIndex, Sharp.UnusedReferences.Enums.FStyle.ILD_NORMAL );
                    }
                }
                return ptr;
            }
        }

        /// <summary> Gets an icon image list handle.</summary>
        public System.IntPtr IconImgList
        {
            get
            {
                return new IntPtr(this.GetProperty<int>(__VSHPROPID.VSHPROPID_IconImgList));
            }
        }

        /// <summary> Gets the index of the icon in the image list specified by VSHPROPID_IconImgList.</summary>
        public int IconIndex
        {
            get
            {
                return this.GetProperty<int>(__VSHPROPID.VSHPROPID_IconIndex);
            }
        }

        /// <summary>  Gets a value indicating whether this instance is folder.</summary>
        public bool IsFolder
        {
            get
            {
                // A solution folder, which DTE lists as a project, is a folder node; CompareTo
                // uses this to place folders before other items.
                return this.IsProject && (this.ToProject().Kind == EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder);
            }
        }

        /// <summary> Gets a value indicating whether this instance is hidden item.</summary>
        public bool IsHiddenItem
        {
            get
            {
                return this.GetProperty<bool>(__VSHPROPID.VSHPROPID_IsHiddenItem);
            }
        }

        /// <summary> Gets a value indicating whether this instance is project.</summary>
        public bool IsProject
        {
            get
            {
                return this.ExtObject is EnvDTE.Project;
            }
        }

        /// <summary>  Gets a value indicating whether this instance is project item. </summary>
        public bool IsProjectItem
        {
            get
            {
                return this.ExtObject is EnvDTE.ProjectItem;
            }
        }

        /// <summary>  Gets a value indicating whether this instance is reference. </summary>
        public bool IsReference
        {
            get
            {
                // The root has no parent to test, so it is ruled out first; after that a reference
                // is any node directly under a References folder.
                return !this.IsRoot && this.Parent.IsReferencesFolder;
            }
        }

        /// <summary>  Gets a value indicating whether this instance is references folder. </summary>
        public bool IsReferencesFolder
        {
            get
            {
                // Both the caption and the type GUID, a virtual folder's, must match.
                return (this.Caption == "References") && (this.TypeGuid == VSConstants.GUID_ItemType_VirtualFolder);
            }
        }

        /// <summary>  Gets a value indicating whether this instance is root of Visual Studio tree. </summary>
        public bool IsRoot
        {
            get
            {
                return this.ItemId == VSConstants.VSITEMID_ROOT;
            }
        }

        /// <summary> Specifies the item identifier for the corresponding node in the hierarchy. </summary>
        public uint ItemId 
        {
            get
            {
                return itemIdValue;
            }
            private set
            {
                itemIdValue = value;
            }        
        }

        /// <summary> Gets the name of the object that is specified by the item identifier. </summary>
        public string Name
        {
            get
            {
                return this.GetProperty<string>(__VSHPROPID.VSHPROPID_Name);
            }
        }

        /// <summary>Gets an instance of the bitmap class for the specified item in the open project state.</summary>
        public Bitmap OpenFolderBitmap
        {
            get
            {
                return Bitmap.FromHicon(OpenFolderIconHandle);
            }
        }

        /// <summary>Gets an instance of the Icon class for the specified hierarchy item in the open project state.</summary>
        public Icon OpenFolderIcon
        {
            get
            {
                return Icon.FromHandle(this.OpenFolderIconHandle);
            }
        }

        /// <summary>  Gets the open folder icon handle. </summary>
        public IntPtr OpenFolderIconHandle
        {
            get
            {
                IntPtr ptr = new IntPtr(this.GetProperty<int>(__VSHPROPID.VSHPROPID_OpenFolderIconHandle));
                if (ptr == IntPtr.Zero)
                {
                    // Same fallback chain as IconHandle, except the open folder image index is
                    // used for the image list.
                    if (IconIndex == -1)
                    {
                        ptr = FileSystemHelper.GetTypeIconHandle(Name, false);
                    }
                    else
                    {
                        if (IconImgList != IntPtr.Zero)
                        {
                            ptr = SafeNativeMethods.ImageList_GetIcon(IconImgList, OpenFolderIconIndex, Sharp.UnusedReferences.Enums.FStyle.ILD_NORMAL);
                        }
                    }
                }
                else
                {
                    // Check the width of the icon, if it is too wide, it is possibly stacked (overlay (45%) + item (55%)). Then get the original image from the imagelist
                    // IVsHierarchy::GetProperty can still return a stacked bitmap if source control is being used.
                    Icon icon = Icon.FromHandle(ptr);
                    // A width over 16 pixels is treated as a stacked overlay image, and the open
                    // folder image is taken from the image list instead.
                    if (icon.Width > 16)
                    {
                        ptr = SafeNativeMethods.ImageList_GetIcon(IconImgList, OpenFolderIconIndex, Sharp.UnusedReferences.Enums.FStyle.ILD_NORMAL);
                    }
                }
                return ptr;
            }
        }

        /// <summary>  Gets the index of the icon used when the item is expanded. </summary>
        public int OpenFolderIconIndex
        {
            get
            {
                return this.GetProperty<int>(__VSHPROPID.VSHPROPID_OpenFolderIconIndex);
            }
        }

        /// <summary>  Gets the index of the hierarchy item's overlay icon in the image list specified by VSHPROPID_IconImgList. </summary>
        public int OverlayIconIndex
        {
            get
            {
                return this.GetProperty<int>(__VSHPROPID.VSHPROPID_OverlayIconIndex);
            }
        }

        /// <summary>  Gets the structure containing the parent of the item, if any. </summary>
        public IVsHierarchyWrapper Parent
        {
            get
            {
                // loads the parent of the specified hierarchy item, if it hadn't before
                if ((this.ParentInstance == null) && (this.ParentId != uint.MaxValue))
                {
                    // A parent built here gets no parent of its own; it resolves it lazily the
                    // same way.
                    this.ParentInstance = new IVsHierarchyWrapper(this.Hierarchy, this.ParentId);
                }
                // return the object containing the properties of the item's parents
                return this.ParentInstance;
            }
            private set
            {
                // sets the parent (only executed through constructor)
                this.ParentInstance = value;
            }
        }

        /// <summary> Gets the structure containing the parent of the item, if any. </summary>
        public uint ParentId
        {
            get
            {
                object pvar = GetProperty(__VSHPROPID.VSHPROPID_Parent);
                if (pvar is int)
                {
                    // A negative int is reinterpreted bit for bit, so -2 becomes 0xfffffffe, the
                    // root id.
                    return (uint)((int)pvar);
                }
                else if (pvar is uint)
                {
                    return (uint)pvar;
                }
                else
                {
                    // uint.MaxValue doubles as the NIL item id and serves here as the "no parent"
                    // marker checked by Parent.
                    return uint.MaxValue;
                }
 
            }
        }

        /// <summary>  Gets an instance of the System.Guid class for the specified hierarchy project id. </summary>
        public System.Guid ProjectIDGuid
        {
            get
            {

                System.Guid projectIDGuidProperty;
                this.Hierarchy.GetGuidProperty(this.ItemId, System.Convert.ToInt32(__VSHPROPID.VSHPROPID_ProjectIDGuid), out projectIDGuidProperty);
                return projectIDGuidProperty;
            }
        }

        /// <summary>  Gets the type of specific project or browse object property. </summary>
        public string ProjectType
        {
            get
            {
                return this.GetProperty<string>(__VSHPROPID.VSHPROPID_ProjectType);
            }
        }

        /// <summary>  Gets the state of the icon image overlay. </summary>
        public int StateIconIndex
        {
            get
            {
                return this.GetProperty<int>(__VSHPROPID.VSHPROPID_StateIconIndex);
            }
        }

        /// <summary>  Gets an instance of the System.Guid class for the specified hierarchy type id. </summary>
        public System.Guid TypeGuid
        {
            get
            {
                System.Guid typeGuidProperty;
                this.Hierarchy.GetGuidProperty(this.ItemId, System.Convert.ToInt32(__VSHPROPID.VSHPROPID_TypeGuid), out typeGuidProperty);
                return typeGuidProperty;
            }
        }

        /// <summary>  Gets the type name. </summary>
        public string TypeName
        {
            get
            {

                // Reads the same property as ProjectType, so both members always return the same
                // value.
                return this.GetProperty<string>(__VSHPROPID.VSHPROPID_ProjectType);
            }
        }

        /// <summary>  Gets the assembly's types for it's hierarchy. </summary>
        public System.Collections.Generic.List<System.Type> Types
        {
            get
            {
                List<Type> list = new List<Type>();
                // I am used the AccurateHierarchy insted of the Hierarchy.
                DynamicTypeService dynamicTypeServiceInstance = (DynamicTypeService)ServiceProvider.GlobalProvider.GetService(typeof(DynamicTypeService));
                if (dynamicTypeServiceInstance != null)
                {
                    ITypeDiscoveryService instance = dynamicTypeServiceInstance.GetTypeDiscoveryService(this.AccurateHierarchy);
                    // Every type deriving from object is listed, including those from referenced
                    // assemblies (excludeGlobalTypes is true).
                    foreach (Type type in instance.GetTypes(typeof(object), true))
                    {
                        list.Add(type);
                    }
                }
                return list;
            }
        }

        // methods
        /// <summary>  Initializes a new instance of the <see cref="IVsHierarchyWrapper"/> class. </summary>
        /// <param name="Hierarchy"> instance of hierarchy instance of an item </param>
        /// <param name="ItemId">item id </param>
        public IVsHierarchyWrapper(IVsHierarchy Hierarchy, uint ItemId)
        {
            // sets the properties because this is the root element
            this.Hierarchy = Hierarchy;
            // ItemId and Hierarchy are fixed after construction; every property query below goes
            // through this pair.
            this.ItemId = ItemId;
        }

        /// <summary>  Initializes a new instance of the <see cref="IVsHierarchyWrapper"/> class. </summary>
        /// <param name="Hierarchy"> hierarchy instance of an item </param>
        /// <param name="ItemId"> item's id </param>
        /// <param name="Parent"> item's parent instance </param>
        private IVsHierarchyWrapper(IVsHierarchy Hierarchy, uint ItemId, IVsHierarchyWrapper Parent) : this (Hierarchy, ItemId)
        {
            // call the previous constructor with the hierarchy and the itemid to set its properties
            this.Parent = Parent;
        }

        /// <summary> Collects the child items of the given hierarchy item.</summary>
        private void EnumHierarchyItems(IVsHierarchy hierarchy, uint itemid, int recursionLevel,
                                                        bool visibleNodesOnly)
        {
            IntPtr ptrHier;
            uint pitemidNested;
            // If the item hosts a nested hierarchy, such as a project under a solution node, its
            // children are enumerated from that hierarchy instead of the current one.
            var HResult = hierarchy.GetNestedHierarchy(itemid, ref hierGuid, out ptrHier, out pitemidNested);
            if ((HResult == VSConstants.S_OK) && (IntPtr.Zero != ptrHier))
            {
                var nestedHierarchy = Marshal.GetObjectForIUnknown(ptrHier) as IVsHierarchy;
                // GetObjectForIUnknown holds its own reference, so the raw pointer from
                // GetNestedHierarchy is released to keep the COM reference count balanced.
                Marshal.Release(ptrHier);
                if (nestedHierarchy != null)
                {
                    // recursionLevel is passed unchanged, so the nested root counts at the same
                    // level as the node that contained it.
                    this.EnumHierarchyItems(nestedHierarchy, pitemidNested, recursionLevel, visibleNodesOnly);
                }
                return;
            }
            recursionLevel++;
            object pvar;
            // Only visible children are listed when requested, and always for the first level
            // under the root, which keeps the hidden items of the solution root out.
            HResult = hierarchy.GetProperty(itemid,
                visibleNodesOnly || (IsRoot && recursionLevel == 1)
                    ? (int) __VSHPROPID.VSHPROPID_FirstVisibleChild
                    : (int) __VSHPROPID.VSHPROPID_FirstChild, out pvar);
            if (VSConstants.S_OK == HResult)
            {
                uint itemId = GetItemId(pvar);
                // Siblings are walked until the NIL id; a failed sibling query ends the walk early
                // and keeps the children collected so far.
                while (itemId != VSConstants.VSITEMID_NIL)
                {
                    this.ListIVsHierarchyChildren.Add(new IVsHierarchyWrapper(hierarchy, itemId, this));

                    // The sibling property must match the one used for the first child, otherwise
                    // visible and hidden nodes would be mixed in one list.
                    HResult = hierarchy.GetProperty(itemId,
                        visibleNodesOnly || (IsRoot && recursionLevel == 1)
                            ? (int) __VSHPROPID.VSHPROPID_NextVisibleSibling
                            : (int) __VSHPROPID.VSHPROPID_NextSibling, out pvar);

                    if (VSConstants.S_OK == HResult)
                    {
                        itemId = GetItemId(pvar);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Item ids arrive boxed as various integer types; each is narrowed or reinterpreted to
        /// uint, and null or any other type becomes NIL.
        /// </summary>
        private static uint GetItemId(object pvar)
        {
            if (pvar == null)
            {
                return VSConstants.VSITEMID_NIL;
            }
            if (pvar is int)
            {
                return (uint)((int)pvar);
            }
            if (pvar is uint)
            {
                return (uint)pvar;
            }
            if (pvar is short)
            {
                return (uint)((short)pvar);
            }
            if (pvar is ushort)
            {
                // A ushort widens to uint without change of value, so no cast through another type
                // is needed.
                return (ushort)pvar;
            }
            if (pvar is long)
            {
                // A long is truncated to its low 32 bits.
                return (uint)((long)pvar);
            }
            return VSConstants.VSITEMID_NIL;
        }

        /// <summary> Gets the given property of the item. </summary>
        private object GetProperty(__VSHPROPID PropertyId)
        {
            object property;
            // The HRESULT is ignored, so a failed query gives whatever the out value holds,
            // normally null.
            this.Hierarchy.GetProperty(this.ItemId, System.Convert.ToInt32(PropertyId), out property);
            return property;
        }

        /// <summary> Gets the generic parameter T the given property of the item. </summary>
        private T GetProperty<T>(__VSHPROPID PropertyId) 
        {
            var obj = GetProperty(PropertyId);
            // A null property gives default(T), so 0, false or null; a value of another type
            // throws InvalidCastException.
            return (obj != null ? (T) obj : default(T));
        }

        /// <summary>  Removes this instance. </summary>
        public void Remove()
        {
            if (IsProjectItem)
            {
                // Project items are removed through DTE and references through VSLangProj; any
                // other node is left untouched.
                ToProjectItem().Remove();
            }
            else if(ExtObject is Reference)
            {
                ToReference().Remove();
            }
        }

        /// <summary> Retrieves the EnvDTE.Project object if project is valid for conversion. </summary>
        public Project ToProject()
        {
            if (this.IsProject)
            {
                return (Project)this.ExtObject;
            }
            else
            {
                return null;
            }

        }

        /// <summary> Retrieves the EnvDTE.ProjectItem object if item is valid for conversion. </summary>
        public ProjectItem ToProjectItem()
        {
            if (this.IsProjectItem)
            {
                return (ProjectItem)this.ExtObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary> Retrieves the VSLangProj.Reference object if reference item is valid for conversion.</summary>
        public Reference ToReference()
        {
            if (ExtObject is Reference)
            {
                return (Reference)ExtObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compares the projecttypes and the captions
        /// </summary>
        /// <param name="other">Other Wrapper class.</param>
        /// <returns>difference as integer</returns>
        public int CompareTo(IVsHierarchyWrapper other)
        {
            if (other == null)
            {
                // Null sorts after every wrapper.
                return -1;
            }
            if (this.ProjectType != other.ProjectType)
            {
                // Items are grouped first by project type with an ordinal-insensitive culture
                // comparison.
                return String.Compare(this.ProjectType, other.ProjectType);
            }
            if (this.IsFolder != other.IsFolder)
            {
                // Folders come first: a folder compared with a non-folder gives -1, for example 0
                // - 1.
                return Convert.ToInt16(other.IsFolder) - Convert.ToInt16(this.IsFolder);
            }
            // Caption never returns null unless the name is null too, in which case this call
            // throws.
            return this.Caption.CompareTo(other.Caption);
        }

         /// <summary> Interface identifier of IVsHierarchy, used to query nested hierarchies. </summary>
        private System.Guid hierGuid  = typeof(IVsHierarchy).GUID;


    }
}
