using System;
using System.Linq;
using Sharp.UnusedReferences.DataObjects;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Drawing.Imaging;
using WindowsFormsDrawingImage = System.Drawing.Image;
using WPFDrawingImage = System.Windows.Controls.Image;
using System.Collections.Specialized;
using System.Windows.Media;

namespace Sharp.UnusedReferences
{
    //more info available at http://www.stackoverflow.com/questions/930459/wpf-treeview-add-checkboxes
    class CheckBoxTreeViewItem : TreeViewItem, IDisposable
    {
        #region Member Fields
        private CheckBox CheckBoxInstance;
        private StackPanel StackPanelInstance;
        private TextBlock TextBlockCaption;
        private TextBlock TextBlockSpace; //really dumb hack-solution to spacing between the icon and the checkbox
        private WeakEventListener WeakEventListenerInstance ;
        #endregion

        #region Public Event Declarations
        [System.ComponentModel.Category("Behavior")]
        public event RoutedEventHandler Checked;
        [System.ComponentModel.Category("Behavior")]
        public event RoutedEventHandler Indeterminate;
        [System.ComponentModel.Category("Behavior")]
        public event RoutedEventHandler Unchecked;

        public event NotifyItemsChangedEventHandler ItemsChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// The header is a CheckBox whose content is a horizontal panel holding, in this order, the
        /// collapsed-state image, the expanded-state image, a spacer and the caption. The image
        /// properties read and replace slots 0 and 1 by index, so this order must not change.
        /// </summary>
        public CheckBoxTreeViewItem()
        {
            //create a stack panel for the entire node
            StackPanelInstance = new StackPanel()
            {
                 Orientation = Orientation.Horizontal
            };

            //working around a problem in which the image control overlapped the checkbox
            TextBlockSpace = new TextBlock()
            {
                Text = " "
            };

            //create a text caption for the node
            TextBlockCaption = new TextBlock();

            //set the checkbox checked state
            CheckBoxInstance  = new CheckBox()
            {
                IsChecked = false,
                Content = StackPanelInstance
            };

            //register to checkbox state changes
            CheckBoxInstance.Checked += CheckBoxInstance_Checked;
            CheckBoxInstance.Indeterminate += CheckBoxInstance_Indeterminate;
            CheckBoxInstance.Unchecked += CheckBoxInstance_Unchecked;

            WeakEventListenerInstance = new WeakEventListener();

            //register to collection-change events
            WeakEventListenerInstance.CollectionChangedEvent += new NotifyCollectionChangedEventHandler(Items_Changed);
            // The collection-changed subscription goes through the weak event manager, so the
            // Items collection does not hold this item alive through the handler. Dispose removes
            // the same listener.
            System.Collections.Specialized.CollectionChangedEventManager.AddListener(this.Items, WeakEventListenerInstance);

            //assign the checkbox to the item header
            this.Header = CheckBoxInstance;

            //assign holders for the image controls
            StackPanelInstance.Children.Add(new System.Windows.Controls.Image()); //vacant for collapsed (closed) state
            // Starts collapsed because a new item is not expanded, so only the slot 0 image shows.
            StackPanelInstance.Children.Add(new System.Windows.Controls.Image() { Visibility = System.Windows.Visibility.Collapsed }); //vacant for expanded (open) state

            //add the spacer
            StackPanelInstance.Children.Add(TextBlockSpace);

            //add the caption
            StackPanelInstance.Children.Add(TextBlockCaption);
        }

        public CheckBoxTreeViewItem(string Text, bool? IsChecked)
            : this()
        {
            //store the data
            this.Text = Text;
            // Setting IsChecked here raises the checkbox events, which are forwarded to
            // subscribers because no update session is active at construction.
            this.IsChecked = IsChecked;
        }

        public CheckBoxTreeViewItem(string Text, bool? IsChecked, WPFDrawingImage CollapsedStateImage)
            : this(Text, IsChecked)
        {
            //store the data
            this.CollapsedStateImage = CollapsedStateImage;
            // Stretch is copied once when the image is assigned. Changing ImagesStretch later does
            // not restyle images already in place.
            this.CollapsedStateImage.Stretch = this.ImagesStretch;
        }

        public CheckBoxTreeViewItem(string Text, bool? IsChecked, WPFDrawingImage CollapsedStateImage, WPFDrawingImage  ExpandedStateImage)
            : this(Text, IsChecked, CollapsedStateImage)
        {
            //store the data
            this.ExpandedStateImage = ExpandedStateImage;
            this.ExpandedStateImage.Stretch = this.ImagesStretch;
        }

        public CheckBoxTreeViewItem(string Text, bool? IsChecked, WindowsFormsDrawingImage CollapsedStateImage)
            : this(Text, IsChecked, WFormsImageToWPFImage(CollapsedStateImage))
        {
            //store the data
        }

        public CheckBoxTreeViewItem(string Text, bool? IsChecked, WindowsFormsDrawingImage CollapsedStateImage, WindowsFormsDrawingImage ExpandedStateImage)
            : this(Text, IsChecked, WFormsImageToWPFImage(CollapsedStateImage), WFormsImageToWPFImage(ExpandedStateImage))
        {
            //store the data
        }
        #endregion

        #region Type Conversion
        //more info at: http://www.codeproject.com/Articles/31616/Convert-GDI-Bitmap-to-WPF-Image
        private static WPFDrawingImage WFormsImageToWPFImage(WindowsFormsDrawingImage WindowsFormsImage)
        {
            // The GDI+ image is re-encoded as PNG and decoded by WPF. The BitmapImage gets its own
            // copy of the bytes, so the first stream can be disposed. The copied stream stays
            // referenced by the BitmapImage, because without OnLoad caching it may be read lazily.
            MemoryStream MemoryStreamInstance = new MemoryStream();
            WindowsFormsImage.Save(MemoryStreamInstance, ImageFormat.Png);
            System.Windows.Media.Imaging.BitmapImage BitmapImageInstance = new System.Windows.Media.Imaging.BitmapImage();
            BitmapImageInstance.BeginInit();
            BitmapImageInstance.StreamSource = new MemoryStream(MemoryStreamInstance.ToArray());
            BitmapImageInstance.EndInit();
            WPFDrawingImage WPFImageInstance = new WPFDrawingImage();
            WPFImageInstance.Source = BitmapImageInstance;
            MemoryStreamInstance.Dispose();
            return WPFImageInstance;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Forwards the checkbox event with this item as sender rather than the inner CheckBox,
        /// unless an update session is active.
        /// </summary>
        private void CheckBoxInstance_Checked(object sender, RoutedEventArgs e)
        {
            //if the item isn't in the middle of an update session, and if Checked has subscribes
            if (!IsBeingUpdated && Checked != null)
            {
                Checked(this, e);
            }
        }
        private void CheckBoxInstance_Indeterminate(object sender, RoutedEventArgs e)
        {
            //if the item isn't in the middle of an update session, and if Indeterminate has subscribes
            if (!IsBeingUpdated && Indeterminate != null)
            {
                Indeterminate(this, e);
            }
        }
        private void CheckBoxInstance_Unchecked(object sender, RoutedEventArgs e)
        {
            //if the item isn't in the middle of an update session, and if Unchecked has subscribes
            if (!IsBeingUpdated && Unchecked != null)
            {
                Unchecked(this, e);
            }
        }
        /// <summary>
        /// Re-raises Items changes with this item and its Items collection, suppressed during an
        /// update session.
        /// </summary>
        private void Items_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            //if the item isn't in the middle of an update session, and if ItemsChanged has subscribes
            if (!IsBeingUpdated && ItemsChanged != null)
            {
                ItemsChanged(this, this.Items, e);
            }
        }
        #endregion

        #region Public Methods
        public delegate void NotifyItemsChangedEventHandler(CheckBoxTreeViewItem item, object sender, NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Not counted: one EndUpdate ends the session however many BeginUpdate calls came before
        /// it. Events suppressed in between are dropped, not queued.
        /// </summary>
        public void BeginUpdate()
        {
            //inform event subscribes, not to care about event at this moment
            IsBeingUpdated = true;
        }

        public void EndUpdate()
        {
            //inform event subscribes, that they can care about event from now
            IsBeingUpdated = false;
        }
        #endregion

        #region Public Properties
        public WPFDrawingImage CollapsedStateImage {
            get { return (WPFDrawingImage)StackPanelInstance.Children[0]; }
            // The old element at slot 0 is removed and the new one inserted at the same index.
            // Visibility follows the current expanded state, so a value set while expanded stays
            // hidden until the item collapses.
            set
            {
                StackPanelInstance.Children.RemoveAt(0);

                //if the item is currently in Expanded state, hide the image (otherwise show it)
                if (this.IsExpanded)
                {
                    value.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    value.Visibility = System.Windows.Visibility.Visible;
                }
                StackPanelInstance.Children.Insert(0, value);
            }
        }

        public WPFDrawingImage ExpandedStateImage
        {
            get { return (WPFDrawingImage)StackPanelInstance.Children[1]; }
            // Mirror of the collapsed image, using slot 1 with the visibility inverted.
            set
            {
                StackPanelInstance.Children.RemoveAt(1);

                //if the item is currently in Expanded state, show the image (otherwise hide it)
                if (this.IsExpanded)
                {
                    value.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    value.Visibility = System.Windows.Visibility.Collapsed;
                }
                StackPanelInstance.Children.Insert(1, value);
            }
        }

        Stretch imagesStretch;
        public Stretch ImagesStretch 
        {
            get { return imagesStretch; }
            set { imagesStretch = value; }
        }

        bool isBeingUpdated;
        public bool IsBeingUpdated 
        { 
            get { return isBeingUpdated; } 
            private set { isBeingUpdated = value; } 
        }

        /// <summary>
        /// The setter only writes when the value differs, so assigning the same state raises no
        /// Checked, Unchecked or Indeterminate event.
        /// </summary>
        public bool? IsChecked
        {
            get { return CheckBoxInstance.IsChecked; }
            set
            {
                //the backing element only allow setting a value in case the value is different
                if (CheckBoxInstance.IsChecked != value)
                {
                    CheckBoxInstance.IsChecked = value;
                }
            }
        }

        public double PreferedHeight
        {
            get { return StackPanelInstance.Height; }
            set { StackPanelInstance.Height = value; }
        }

        public string Text
        {
            get { return TextBlockCaption.Text; }
            set { TextBlockCaption.Text = value; }
        }
        #endregion

        #region Base-Class Methods Overriding
        /// <summary>
        /// The base handler runs first, then the images are swapped so only the collapsed-state
        /// image is visible.
        /// </summary>
        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);

            if (CollapsedStateImage  != null)
            {
                CollapsedStateImage.Visibility  = System.Windows.Visibility.Visible;
            }
            if (ExpandedStateImage != null)
            {
                ExpandedStateImage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);

            if (CollapsedStateImage != null)
            {
                CollapsedStateImage.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (ExpandedStateImage != null)
            {
                ExpandedStateImage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches the weak listener from Items. The checkbox handlers stay attached, since the
        /// CheckBox is owned by this item.
        /// </summary>
        public void Dispose()
        {
            WeakEventListenerInstance.CollectionChangedEvent -= new NotifyCollectionChangedEventHandler(Items_Changed);
            System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(this.Items, WeakEventListenerInstance);
        }
        #endregion
    }
}
