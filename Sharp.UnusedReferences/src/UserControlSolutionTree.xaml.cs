/*
 * Shows the open solution as a tree of check boxes and removes the references the user ticks.
 * RefreshNodes stores a table of used assemblies per project, then walks the solution hierarchy
 * depth-first and keeps only projects that have a table entry, their References folders and
 * references missing from that project's used list. Ticking a node pushes its state down to the
 * whole subtree and recomputes each ancestor as checked, unchecked or indeterminate. Along the way
 * it keeps NumberOfCheckedReferences current and raises ItemCheckedChanged.
 * RemoveSelectedReferences then removes every ticked reference from its project and from the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Collections;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

namespace Sharp.UnusedReferences
{
    /// <summary>
    /// Interaktionslogik für UserControlSolutionTree.xaml
    /// </summary>
    public partial class UserControlSolutionTree : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Maps a project's FullName to the List&lt;AssemblyName&gt; it actually uses. It is set by
        /// RefreshNodes before the tree is built and is read while nodes are filtered.
        /// </summary>
        Hashtable HashtableProjectUsedReferencedAssemblis;
        public event EventHandler ItemCheckedChanged;
        /// <summary>
        /// Counts reference nodes currently ticked. It rises and falls in UpdateCheckStatus and is
        /// reset to zero when the tree is cleared or references are removed.
        /// </summary>
        public int NumberOfCheckedReferences { get; private set; }

        public UserControlSolutionTree()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The table must be stored before GetHChildren runs, because filtering reads it. The
        /// solution root is always added without filtering, and everything below it is filtered.
        /// </summary>
        public void RefreshNodes(Hashtable HashtableProjectUsedReferencedAssemblis)
        {
            ClearNodes();
            this.HashtableProjectUsedReferencedAssemblis = HashtableProjectUsedReferencedAssemblis;
            IVsSolution solution = ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            IVsHierarchy solutionHierarchy = (IVsHierarchy)solution;

            IVsHierarchyWrapper solutionWrapper = new IVsHierarchyWrapper(solutionHierarchy, VSConstants.VSITEMID_ROOT);
            CheckBoxTreeViewItem firstNode = CreateCheckBoxTreeViewItem(solutionWrapper);
            TreeViewSolutionHierarchy.Items.Add(firstNode);
            GetHChildren(firstNode, solutionWrapper);
        }

        /// <summary>
        /// Shows a message box naming this control.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string workCmd = string.Format(CultureInfo.CurrentUICulture, "We are inside {0}.button1_Click()", this.ToString());
            MessageBox.Show(workCmd, "Test Tool Window");

        }

        /// <summary>
        /// Handles Checked, Indeterminate and Unchecked alike. It updates the count for this node,
        /// copies its state to all descendants, and then recomputes the ancestors from this node's
        /// new state. Listeners are notified only after the whole tree agrees.
        /// </summary>
        private void CheckBoxTreeViewItem_Checked(object sender, RoutedEventArgs e)
        {
            CheckBoxTreeViewItem item = (CheckBoxTreeViewItem)sender;
            UpdateCheckStatus(item);
            CheckChildren(item);
            if (item.Parent != null && item.Parent is CheckBoxTreeViewItem)
                CheckAlongParents((CheckBoxTreeViewItem)item.Parent, item.IsChecked);
            if (ItemCheckedChanged != null)
                ItemCheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only reference nodes count. A tick adds one and an untick subtracts one, so ticking
        /// three references and then unticking one leaves 2.
        /// </summary>
        private void UpdateCheckStatus(CheckBoxTreeViewItem item)
        {

            if (((IVsHierarchyWrapper)item.Tag).IsReference)
            {
                this.NumberOfCheckedReferences += item.IsChecked.Value ? 1 : -1;
            }
        }
        /// <summary>
        /// Every node starts unchecked, and all three state changes share one handler. The wrapper
        /// kept in Tag is what UpdateCheckStatus and RemoveSelectedReferences read back.
        /// </summary>
        private CheckBoxTreeViewItem CreateCheckBoxTreeViewItem(IVsHierarchyWrapper hier)
        {
            CheckBoxTreeViewItem retval = new CheckBoxTreeViewItem(hier.Caption, false, hier.Bitmap, hier.OpenFolderBitmap);
            retval.Checked += new RoutedEventHandler(CheckBoxTreeViewItem_Checked);
            retval.Indeterminate += new RoutedEventHandler(CheckBoxTreeViewItem_Checked);
            retval.Unchecked += new RoutedEventHandler(CheckBoxTreeViewItem_Checked);
            retval.ItemsChanged += new CheckBoxTreeViewItem.NotifyItemsChangedEventHandler(item_ItemsChanged);
            retval.Tag = hier;
            retval.ImagesStretch = System.Windows.Media.Stretch.None;
            retval.PreferedHeight = 18;
            return retval;
        }

        /// <summary>
        /// Adding, removing or resetting children can change this node's combined state, so it is
        /// recomputed. Move and Replace actions are ignored.
        /// </summary>
        private void item_ItemsChanged(CheckBoxTreeViewItem item, object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
                CheckAlongParents(item);
        }

        /// <summary>
        /// A reference's parent is its References folder, whose parent is the project, so the
        /// lookup uses the grandparent's FullName.
        /// </summary>
        private bool CheckIfReferenceIsUsed(IVsHierarchyWrapper IVsH)
        {
            List<AssemblyName> usedReferences = (List<AssemblyName>)HashtableProjectUsedReferencedAssemblis[IVsH.Parent.Parent.ToProject().FullName];
            return usedReferences.ContainsEx(IVsH);
        }

        private bool CheckAddingNode(IVsHierarchyWrapper IVsH)
        {
            // References folders are always added, references only when they are not in the used
            // list, and projects only when the table has an entry for them. That keeps
            // CheckIfReferenceIsUsed from looking up a project that has no entry.
            return IVsH.IsReferencesFolder ||
                (IVsH.IsReference && !CheckIfReferenceIsUsed(IVsH)) || 
                IVsH.IsProject && HashtableProjectUsedReferencedAssemblis.Contains(IVsH.ToProject().FullName);
        }

        /// <summary>
        /// Works depth-first, and each node is between BeginUpdate and EndUpdate while it is
        /// assigned. That makes CheckAlongParents return early for it instead of recomputing
        /// parents mid-walk.
        /// </summary>
        private void CheckChildren(CheckBoxTreeViewItem Parent)
        {
            Parent.BeginUpdate();

            //if checked is not true or false, set it to false
            if (Parent.IsChecked == null)
                Parent.IsChecked = false;

            foreach (CheckBoxTreeViewItem item in Parent.Items)
            {
                //update child items
                item.BeginUpdate();
                bool? previousState = item.IsChecked;
                item.IsChecked = Parent.IsChecked;

                // Setting IsChecked inside BeginUpdate/EndUpdate raises no event, so a child whose
                // state changed goes through this counter explicitly; that keeps
                // NumberOfCheckedReferences in step with the leaves.
                if (item.IsChecked != previousState)
                    UpdateCheckStatus(item);

                //NOTE: RECURSIVE CALL
                CheckChildren(item);

                item.EndUpdate();
            }

            Parent.EndUpdate();
        }

        private void CheckParents(CheckBoxTreeViewItem item)
        {
            //if node is being updated or if parent node is null or if parent node not a CheckBoxTreeViewItem...
            if (item.IsBeingUpdated || item.Parent == null || item.Parent is CheckBoxTreeViewItem == false)
            {
                //...exit function
                return;
            }
            else
            {
                //else, if node not null or not being updated...
                CheckBoxTreeViewItem parent = (CheckBoxTreeViewItem)item.Parent;

                //...update parent
                parent.BeginUpdate();

                //set the state of the first child node to compare to other child nodes
                CheckBoxTreeViewItem firstItem = (CheckBoxTreeViewItem)parent.Items[0];
                bool? state = firstItem.IsChecked;

                foreach (CheckBoxTreeViewItem childItem in parent.Items)
                {
                    //if any child nodes equal not equal to state, set state to indeterminate
                    if (childItem.IsChecked != state)
                    {
                        state = null;
                        break;
                    }

                    state = childItem.IsChecked;
                }

                parent.IsChecked = state;
                parent.EndUpdate();

                //NOTE: RECURSIVE CALL
                CheckParents((CheckBoxTreeViewItem)item.Parent);
            }
        }

        /// <summary>
        /// Uses the first child's state as the value to compare against. A node left with no
        /// children becomes unchecked.
        /// </summary>
        private void CheckAlongParents(CheckBoxTreeViewItem item)
        {
            if (item.Items.Count == 0)
            {
                CheckAlongParents(item, false);
                return;
            }
            CheckAlongParents(item, ((CheckBoxTreeViewItem)item.Items[0]).IsChecked);
        }

        /// <summary>
        /// The node becomes the given state only if every child equals it; otherwise it becomes
        /// indeterminate. For children true, true, false with true passed in, the node becomes
        /// null, and that null then climbs unchanged to the root. The result is passed upward as
        /// the compare value for the parent.
        /// </summary>
        private void CheckAlongParents(CheckBoxTreeViewItem Item, bool? StateOfAnyChildOfItem)
        {
            //if node is null or being updated ...
            if (Item == null || Item.IsBeingUpdated)
            {
                //exit function
                return;
            }
            else
            {
                // Marks the node as updating so that setting IsChecked below does not re-enter the
                // check handler.
                Item.BeginUpdate();

                bool? state = StateOfAnyChildOfItem;
                if (StateOfAnyChildOfItem != null)
                {
                    foreach (CheckBoxTreeViewItem childItem in Item.Items)
                    {
                        //if any child nodes equal not equal to any state, set state to indeterminate
                        if (childItem.IsChecked != StateOfAnyChildOfItem)
                        {
                            state = null;
                            break;
                        }

                    }
                }
                else
                    state = null;

                Item.IsChecked = state;

                Item.EndUpdate();
                //NOTE: RECURSIVE CALL
                if (Item.Parent != null && Item.Parent is CheckBoxTreeViewItem)
                    CheckAlongParents((CheckBoxTreeViewItem)Item.Parent, Item.IsChecked);
            }
        }

        /// <summary>
        /// The count is zeroed because the nodes it counted are gone.
        /// </summary>
        public void ClearNodes()
        {
            this.TreeViewSolutionHierarchy.Items.Clear();
            NumberOfCheckedReferences = 0;
        }

        /// <summary>
        /// Relies on the built shape: root, then projects, then the References folder as each
        /// project's first child, then references. Branches that are fully unchecked are skipped.
        /// Branches that are ticked or indeterminate are scanned.
        /// </summary>
        internal void RemoveSelectedReferences()
        {
            if (this.TreeViewSolutionHierarchy.Items.Count > 0)
            {
                CheckBoxTreeViewItem First = (CheckBoxTreeViewItem)this.TreeViewSolutionHierarchy.Items[0];
                if (First.IsChecked != false)
                {

                    foreach (CheckBoxTreeViewItem Project in First.Items)
                    {
                        if (Project.Items.Count > 0)
                        {
                            CheckBoxTreeViewItem References = (CheckBoxTreeViewItem)Project.Items[0];
                            if (References.IsChecked != false)
                            {
                                int index = 0;
                                while (index < References.Items.Count)
                                {
                                    CheckBoxTreeViewItem item = (CheckBoxTreeViewItem)References.Items[index];
                                    if (item.IsChecked == true)
                                    {
                                        IVsHierarchyWrapper reference = (IVsHierarchyWrapper)item.Tag;
                                        // Removes the reference from the project first, then
                                        // removes its node from the tree.
                                        reference.Remove();
                                        // The post-decrement plus the index++ below keep the index
                                        // in place, so the item that shifts into this slot is
                                        // examined next. With A✓, B✓, C at index 0, A and B are
                                        // removed, C is checked at 0, and the loop ends at index
                                        // 1.
                                        References.Items.RemoveAt(index--);
                                    }
                                    index++;
                                }
                            }
                        }
                    }
                }
            }
            // Every ticked reference under a scanned folder has been removed, and the counter
            // restarts from zero.
            NumberOfCheckedReferences = 0;

        }

        /// <summary>
        /// Builds the tree depth-first. A rejected node is skipped together with its whole subtree,
        /// so references are only reached through a project that passed the table check.
        /// </summary>
        private void GetHChildren(CheckBoxTreeViewItem Target, IVsHierarchyWrapper Source)
        {
            foreach (IVsHierarchyWrapper childWrapper in Source.Children)
            {
                if (!CheckAddingNode(childWrapper))
                    continue;
                CheckBoxTreeViewItem child = CreateCheckBoxTreeViewItem(childWrapper);
                Target.Items.Add(child);

                //RECURSIVE CALL
                GetHChildren(child, childWrapper);
            }
        }
    }
}
