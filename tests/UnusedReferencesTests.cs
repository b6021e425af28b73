/*
 * Tests the extension helpers and IVsHierarchyWrapper against Moq doubles of EnvDTE projects,
 * configurations and property collections, and of IVsHierarchy. PropertiesOf turns name/value
 * pairs into an enumerable Properties, and ProjectOf and ConfigurationOf wrap it, with every
 * project at one fixed file path. HierarchyDouble records GetProperty and GetGuidProperty answers
 * per item id and can chain child ids through first/next properties, so the wrapper walks a tree
 * without Visual Studio. The cases cover output path resolution, file names per configuration
 * type, reference scanning, name-based merging and matching, child walking, references-folder
 * detection, parent ids and sort order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Moq;
using Sharp.UnusedReferences;
using Xunit;

namespace Sharp.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Every project double reports this path, so relative output paths resolve against the
        /// folder /work/solution/App.
        /// </summary>
        private const string ProjectFile = "/work/solution/App/App.csproj";

        /// <summary>
        /// Properties holding the given name and value pairs.
        /// </summary>
        internal static Properties PropertiesOf(params object[] NamesAndValues)
        {
            // Arguments must come in name, value pairs; i steps by two and reads the value at i +
            // 1.
            var list = new List<Property>();
            for (int i = 0; i < NamesAndValues.Length; i += 2)
            {
                var property = new Mock<Property>();
                property.Setup(p => p.Name).Returns((string)NamesAndValues[i]);
                property.Setup(p => p.Value).Returns(NamesAndValues[i + 1]);
                list.Add(property.Object);
            }
            var properties = new Mock<Properties>();
            // Returns is given a factory, so each enumeration gets a fresh enumerator; one shared
            // enumerator would already be exhausted on the second lookup.
            properties.Setup(p => p.GetEnumerator()).Returns(() => list.GetEnumerator());
            return properties.Object;
        }

        private static Project ProjectOf(params object[] NamesAndValues)
        {
            var project = new Mock<Project>();
            project.Setup(p => p.FullName).Returns(ProjectFile);
            project.Setup(p => p.Properties).Returns(PropertiesOf(NamesAndValues));
            return project.Object;
        }

        private static Configuration ConfigurationOf(params object[] NamesAndValues)
        {
            var configuration = new Mock<Configuration>();
            configuration.Setup(c => c.Properties).Returns(PropertiesOf(NamesAndValues));
            return configuration.Object;
        }

        [Fact]
        public void GetAssemblyPathJoinsTheOutputPathAndFileName()
        {
            Project project = ProjectOf("OutputFileName", "App.dll");
            // An absolute OutputPath is used as is, and ..\bin\ climbs out of App to
            // /work/solution/bin. Other relative paths keep their backslashes after the project
            // folder, and bin without a trailing separator still gets one before the file name.
            Assert.Equal("/out/App.dll", project.GetAssemblyPath(ConfigurationOf("OutputPath", "/out")));
            Assert.Equal("/work/solution/bin/App.dll", project.GetAssemblyPath(ConfigurationOf("OutputPath", @"..\bin\")));
            Assert.Equal(@"/work/solution/App\bin\Debug\App.dll", project.GetAssemblyPath(ConfigurationOf("OutputPath", @"bin\Debug\")));
            Assert.Equal(@"/work/solution/App\bin\App.dll", project.GetAssemblyPath(ConfigurationOf("OutputPath", "bin")));

            // When the configuration also implements ProjectConfigurationProperties, its
            // OutputPath is taken from that interface.
            var configuration = new Mock<Configuration>();
            configuration.As<VSLangProj.ProjectConfigurationProperties>().Setup(c => c.OutputPath).Returns("/out/");
            Assert.Equal("/out/App.dll", project.GetAssemblyPath(configuration.Object));
        }

        [Fact]
        public void ConvertToAbsoluteKeepsTheWholeUri()
        {
            // The relative part is resolved like a URI: b is replaced by c and the query ?q=1 is
            // kept, and the space in my solution comes back unescaped.
            Assert.Equal("http://host/a/c?q=1", Helper.ConvertToAbsolute("http://host/a/b", "c?q=1"));
            Assert.Equal("/work/my solution/bin/", Helper.ConvertToAbsolute("/work/my solution/App/App.csproj", "../bin/"));
        }

        [Fact]
        public void GetAssemblyPathIsEmptyWithoutOutputPathOrFileName()
        {
            // If either OutputPath on the configuration or OutputFileName on the project is
            // missing, the result is an empty string rather than an error.
            Assert.Equal(string.Empty, ProjectOf("OutputFileName", "App.dll").GetAssemblyPath(ConfigurationOf("Other", 1)));
            Assert.Equal(string.Empty, ProjectOf("Other", 1).GetAssemblyPath(ConfigurationOf("OutputPath", "/out")));
        }

        /// <summary>
        /// ConfigurationType 1, 2 and 4 append .exe, .dll and .lib to ItemName; 3 yields an empty
        /// name.
        /// </summary>
        [Theory]
        [InlineData(1, "Tool.exe")]
        [InlineData(2, "Tool.dll")]
        [InlineData(4, "Tool.lib")]
        [InlineData(3, "")]
        public void GetOutputFileNameFollowsTheConfigurationType(int ConfigurationType, string Expected)
        {
            Assert.Equal(Expected, ProjectOf("ItemName", "Tool").GetOutputFileName(ConfigurationOf("ConfigurationType", ConfigurationType)));
        }

        [Fact]
        public void GetReferencedAssembliesScansTheProjectOutput()
        {
            string output = Compiled.ScannedAssembly.Value;
            // The built assembly's path is split into folder and file name so that GetAssemblyPath
            // can rebuild it, and the scan must then report both CalcBase and AttrBase.
            Project project = ProjectOf("OutputFileName", Path.GetFileName(output));

            AssemblyName[] used = project.GetReferencedAssemblies(ConfigurationOf("OutputPath", Path.GetDirectoryName(output)), new AssemblyName[0]);

            Assert.Contains("CalcBase", used.Select(a => a.Name));
            Assert.Contains("AttrBase", used.Select(a => a.Name));
        }

        [Fact]
        public void AddRangeExMergesByFullName()
        {
            var list = new List<AssemblyName> { new AssemblyName("Calc, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null") };
            // Duplicates are judged by full name. The identical Calc 1.0 is skipped and Calc 2.0
            // differs in version, so the list ends as Calc, Calc, Attr.
            list.AddRangeEx(new[]
            {
                new AssemblyName("Calc, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"),
                new AssemblyName("Calc, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null"),
                new AssemblyName("Attr")
            });

            Assert.Equal(new[] { "Calc", "Calc", "Attr" }, list.Select(a => a.Name));
            // Lookup among AssemblyName values also compares full names, so a third version of
            // Calc is not found.
            Assert.False(list.ContainsEx(new AssemblyName("Calc, Version=3.0.0.0, Culture=neutral, PublicKeyToken=null")));

            var names = new List<string> { "Calc" };
            // For strings, Calc is already present and skipped, and only Attr is appended.
            names.AddRangeEx(new[] { "Calc", "Attr" });
            Assert.Equal(new[] { "Calc", "Attr" }, names);
        }

        [Fact]
        public void ContainsExMatchesAHierarchyNodeBySimpleName()
        {
            // Item 1 is named Calc and item 2 calc. Matching a hierarchy node therefore uses its
            // name case-sensitively and ignores the version in the assembly name.
            var hierarchy = new HierarchyDouble().Set(1, __VSHPROPID.VSHPROPID_Name, "Calc").Set(2, __VSHPROPID.VSHPROPID_Name, "calc");
            var reference = new IVsHierarchyWrapper(hierarchy.Object, 1);
            var otherCase = new IVsHierarchyWrapper(hierarchy.Object, 2);

            var assemblies = new List<AssemblyName> { new AssemblyName("Calc, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null") };
            Assert.True(assemblies.ContainsEx(reference));
            Assert.False(assemblies.ContainsEx(otherCase));
            Assert.True(new List<string> { "Calc" }.ContainsEx(reference));
            Assert.False(new List<string> { "Calc" }.ContainsEx(otherCase));
        }
    }

    /// <summary>
    /// An IVsHierarchy whose item properties are set one by one.
    /// </summary>
    internal class HierarchyDouble
    {
        /// <summary>
        /// Public so that tests can add their own setups, such as GetNestedHierarchy, beyond those
        /// the helpers make.
        /// </summary>
        public readonly Mock<IVsHierarchy> Mock = new Mock<IVsHierarchy>();

        public IVsHierarchy Object
        {
            get { return Mock.Object; }
        }

        public HierarchyDouble Set(uint ItemId, __VSHPROPID Property, object Value)
        {
            object value = Value;
            // Moq hands back the out value held at setup time. Setups match on item id and
            // property, and a later setup for the same pair replaces an earlier one.
            Mock.Setup(h => h.GetProperty(ItemId, (int)Property, out value)).Returns(VSConstants.S_OK);
            return this;
        }

        public HierarchyDouble SetGuid(uint ItemId, __VSHPROPID Property, Guid Value)
        {
            Guid value = Value;
            Mock.Setup(h => h.GetGuidProperty(ItemId, (int)Property, out value)).Returns(VSConstants.S_OK);
            return this;
        }

        /// <summary>
        /// Chains Children under ItemId through the First and Next properties, each named "item"
        /// and its id.
        /// </summary>
        public HierarchyDouble Children(uint ItemId, __VSHPROPID First, __VSHPROPID Next, params uint[] Children)
        {
            // The first child id is stored as a uint, or VSITEMID_NIL when there are no children.
            Set(ItemId, First, Children.Length > 0 ? (object)Children[0] : VSConstants.VSITEMID_NIL);
            for (int i = 0; i < Children.Length; i++)
            {
                // Sibling ids are boxed as int rather than uint, so the walk also meets int-typed
                // ids; the last child points to VSITEMID_NIL.
                Set(Children[i], Next, i + 1 < Children.Length ? (object)(int)Children[i + 1] : VSConstants.VSITEMID_NIL);
                Set(Children[i], __VSHPROPID.VSHPROPID_Name, "item" + Children[i]);
            }
            return this;
        }
    }

    public class IVsHierarchyWrapperTests
    {
        /// <summary>
        /// This type GUID, combined with the caption References, makes an item count as the
        /// references folder; item 40 below has the same caption with a random GUID and does not.
        /// </summary>
        private const string ReferencesFolderGuid = "{6BB5F8F0-4483-11D3-8BCF-00C04F8EC28C}";

        private static uint[] ChildIds(IVsHierarchyWrapper Wrapper)
        {
            return Wrapper.Children.Select(c => c.ItemId).ToArray();
        }

        [Fact]
        public void ChildrenWalksAllChildrenSortedByCaption()
        {
            // The children are chained as 13, 11, 12 but must come back as 11, 12, 13, and each
            // child's Parent is the very wrapper it was reached from.
            var hierarchy = new HierarchyDouble().Children(10, __VSHPROPID.VSHPROPID_FirstChild, __VSHPROPID.VSHPROPID_NextSibling, 13, 11, 12);

            var parent = new IVsHierarchyWrapper(hierarchy.Object, 10);
            Assert.Equal(new uint[] { 11, 12, 13 }, ChildIds(parent));
            Assert.Same(parent, parent.Children[0].Parent);
        }

        [Fact]
        public void ChildrenOfTheRootAreItsVisibleChildren()
        {
            // The root has both a visible and a plain child chain; only the visible children 1 and
            // 2 are expected, so item 3 from FirstChild is left out.
            var hierarchy = new HierarchyDouble()
                .Children(VSConstants.VSITEMID_ROOT, __VSHPROPID.VSHPROPID_FirstVisibleChild, __VSHPROPID.VSHPROPID_NextVisibleSibling, 1, 2)
                .Children(VSConstants.VSITEMID_ROOT, __VSHPROPID.VSHPROPID_FirstChild, __VSHPROPID.VSHPROPID_NextSibling, 3);

            Assert.Equal(new uint[] { 1, 2 }, ChildIds(new IVsHierarchyWrapper(hierarchy.Object, VSConstants.VSITEMID_ROOT)));
        }

        [Fact]
        public void ChildrenOfANestedHierarchyComeFromIt()
        {
            var nested = new HierarchyDouble().Children(VSConstants.VSITEMID_ROOT, __VSHPROPID.VSHPROPID_FirstChild, __VSHPROPID.VSHPROPID_NextSibling, 5);
            var outer = new HierarchyDouble().Children(20, __VSHPROPID.VSHPROPID_FirstChild, __VSHPROPID.VSHPROPID_NextSibling, 21);
            // The nested double is passed as an IUnknown pointer, in the form GetNestedHierarchy
            // returns it, with VSITEMID_ROOT as the item id inside it; any Guid matches the ref
            // argument.
            IntPtr pointer = Marshal.GetIUnknownForObject(nested.Object);
            uint nestedRoot = VSConstants.VSITEMID_ROOT;
            outer.Mock.Setup(h => h.GetNestedHierarchy(20, ref It.Ref<Guid>.IsAny, out pointer, out nestedRoot)).Returns(VSConstants.S_OK);

            // The walk continues in the nested hierarchy, so the single child is item 5 of the
            // nested double, not 21 from the outer chain.
            IVsHierarchyWrapper child = new IVsHierarchyWrapper(outer.Object, 20).Children.Single();

            Assert.Equal(5u, child.ItemId);
            Assert.Same(nested.Object, child.Hierarchy);
        }

        [Fact]
        public void AReferenceSitsDirectlyUnderTheReferencesFolder()
        {
            // Item 31's parent id is boxed as int and item 41's as uint, so both forms are read.
            // Item 40 has the references caption but a random type GUID, so neither it nor its
            // child qualifies.
            var hierarchy = new HierarchyDouble()
                .Set(30, __VSHPROPID.VSHPROPID_Caption, "References").SetGuid(30, __VSHPROPID.VSHPROPID_TypeGuid, new Guid(ReferencesFolderGuid))
                .Set(31, __VSHPROPID.VSHPROPID_Parent, 30)
                .Set(40, __VSHPROPID.VSHPROPID_Caption, "References").SetGuid(40, __VSHPROPID.VSHPROPID_TypeGuid, Guid.NewGuid())
                .Set(41, __VSHPROPID.VSHPROPID_Parent, 40u);

            Assert.True(new IVsHierarchyWrapper(hierarchy.Object, 30).IsReferencesFolder);
            Assert.True(new IVsHierarchyWrapper(hierarchy.Object, 31).IsReference);
            Assert.False(new IVsHierarchyWrapper(hierarchy.Object, 40).IsReferencesFolder);
            Assert.False(new IVsHierarchyWrapper(hierarchy.Object, 41).IsReference);
            // The root has no parent set, so it is not a reference.
            Assert.False(new IVsHierarchyWrapper(hierarchy.Object, VSConstants.VSITEMID_ROOT).IsReference);
        }

        [Fact]
        public void ParentIdReadsIntAndUint()
        {
            // An int -2 read as uint becomes VSITEMID_ROOT, while a uint 7 is taken as is.
            var hierarchy = new HierarchyDouble()
                .Set(1, __VSHPROPID.VSHPROPID_Parent, -2)
                .Set(2, __VSHPROPID.VSHPROPID_Parent, 7u);

            Assert.Equal(VSConstants.VSITEMID_ROOT, new IVsHierarchyWrapper(hierarchy.Object, 1).ParentId);
            Assert.Equal(7u, new IVsHierarchyWrapper(hierarchy.Object, 2).ParentId);
            var orphan = new IVsHierarchyWrapper(hierarchy.Object, 3);
            // An item without a parent property reports uint.MaxValue and has no Parent wrapper.
            Assert.Equal(uint.MaxValue, orphan.ParentId);
            Assert.Null(orphan.Parent);
        }

        [Fact]
        public void CompareToOrdersByProjectTypeThenFoldersThenCaption()
        {
            var folder = new Mock<Project>();
            // Item 3's extension object has a Kind for which IsFolder holds, and item 4's has a
            // different Kind.
            folder.Setup(p => p.Kind).Returns("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}");
            var project = new Mock<Project>();
            project.Setup(p => p.Kind).Returns("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");
            var hierarchy = new HierarchyDouble()
                .Set(1, __VSHPROPID.VSHPROPID_ProjectType, "A").Set(1, __VSHPROPID.VSHPROPID_Caption, "z")
                .Set(2, __VSHPROPID.VSHPROPID_ProjectType, "B").Set(2, __VSHPROPID.VSHPROPID_Caption, "a")
                .Set(3, __VSHPROPID.VSHPROPID_ExtObject, folder.Object).Set(3, __VSHPROPID.VSHPROPID_Caption, "z")
                .Set(4, __VSHPROPID.VSHPROPID_ExtObject, project.Object).Set(4, __VSHPROPID.VSHPROPID_Caption, "a")
                .Set(5, __VSHPROPID.VSHPROPID_Caption, "b");
            Func<uint, IVsHierarchyWrapper> item = id => new IVsHierarchyWrapper(hierarchy.Object, id);

            // Items 1 and 2 differ in ProjectType, A before B, and that decides ahead of their
            // captions z and a.
            Assert.True(item(1).CompareTo(item(2)) < 0);
            Assert.True(item(3).IsFolder);
            // The folder sorts before the project even though its caption z comes later, and
            // swapping the two reverses the sign.
            Assert.True(item(3).CompareTo(item(4)) < 0);
            Assert.True(item(4).CompareTo(item(3)) > 0);
            // Item 5 has no extension object; here the captions decide, a before b.
            Assert.True(item(4).CompareTo(item(5)) < 0);
            // An item compared with null returns exactly -1, so it sorts first.
            Assert.Equal(-1, item(5).CompareTo(null));
        }
    }
}
