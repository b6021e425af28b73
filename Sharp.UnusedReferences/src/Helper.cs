/*
 * Static helpers for a Visual Studio package: writing a line to the General pane of the Output
 * window, turning a native image-list handle into a Windows Forms ImageList of 16-by-16 images,
 * collecting the types a project hierarchy can see through the design-time type discovery service,
 * and resolving a relative URI against a base. The methods share no state and can be called in any
 * order. Each one fetches the shell services it needs from the global service provider on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Design;

using hkey = Microsoft.Win32.RegistryHive;
using rkey = Microsoft.Win32.RegistryKey;

using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Sharp.UnusedReferences
{
    /// <summary>
    /// This class contains helper functions.
    /// </summary>
    internal class Helper
    {
        /// <summary>
        /// Output a text into the standard Visual Studio design-time output window.
        /// </summary>
        private static void OutputCommandString(string text)
        {
            // A newline is appended so each call writes its text on its own line in the pane.
            StringBuilder builder = new StringBuilder(text);
            builder.Append("\n");
            IVsOutputWindow outWindow = Package.GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            if(null == outWindow)
            {
                System.Diagnostics.Trace.WriteLine("Failed to get a reference to IVsOutputWindow");
            }
            else
            {
                // CreatePane's visibility and clear-with-solution flags.
                const int clearWithSolution = 1;
                const int initiallyVisible = 1;
                Guid windowPaneGuid = VSConstants.GUID_OutWindowGeneralPane;
                IVsOutputWindowPane windowPane;
                // GetPane fails when the General pane does not exist yet. Only then is the pane
                // created and fetched a second time, and if creation fails windowPane stays null
                // and nothing is written.
                if(ErrorHandler.Failed(outWindow.GetPane(ref windowPaneGuid, out windowPane)))
                {
                    if(ErrorHandler.Succeeded(outWindow.CreatePane(ref windowPaneGuid, null, initiallyVisible, clearWithSolution)))
                    {
                        outWindow.GetPane(ref windowPaneGuid, out windowPane);
                    }
                }

                if(windowPane != null)
                {
                    // A failing HRESULT from writing or activating the pane becomes an exception
                    // through ThrowOnFailure, unlike a missing output window service, which is
                    // only traced.
                    ErrorHandler.ThrowOnFailure(windowPane.OutputString(builder.ToString()));
                    ErrorHandler.ThrowOnFailure(windowPane.Activate());
                }
            }

        }

        /// <summary>
        /// Each image is drawn side by side into one strip bitmap at x = i * 16, then AddStrip
        /// slices the strip back into 16-pixel-wide images. With 3 images the strip is 48 by 16
        /// pixels and yields images 0, 1 and 2 in order.
        /// </summary>
        public static ImageList GetImageList(IntPtr ImageListHandle) {
            HandleRef handleRef = new HandleRef(null, ImageListHandle);
            int imageCount = SafeNativeMethods.ImageList_GetImageCount(handleRef);
            Bitmap bitmap = new Bitmap(16 * imageCount, 16);
            Graphics graphics = Graphics.FromImage(bitmap);
            IntPtr hdc = IntPtr.Zero;
            try {
                hdc = graphics.GetHdc();
                HandleRef hDC = new HandleRef(null, hdc);
                for(int i = 0; i < imageCount; ++i) {
                    SafeNativeMethods.ImageList_Draw(handleRef, i, hDC, i * 16, 0, 0);
                }
            }
            finally {
                // The HDC must be released and the Graphics disposed before the bitmap is used by
                // AddStrip.
                if(graphics != null && hdc != IntPtr.Zero) {
                    graphics.ReleaseHdc(hdc);
                }
                graphics.Dispose();
            }
            ImageList imageList = new ImageList();
            imageList.ColorDepth = ColorDepth.Depth24Bit;
            imageList.ImageSize = new Size(16, 16);
            imageList.Images.AddStrip(bitmap);
            return imageList;
        }

        public delegate void ProcessHierarchyNode(IVsHierarchy hierarchy, uint itemid, int recursionLevel);

        public static Dictionary<string, Type> GetAvailableTypes(IVsHierarchyWrapper hier, bool ExcludeGlobalTypes) {
            return GetAvailableTypes(hier.Hierarchy, ExcludeGlobalTypes);
        }
        public static Dictionary<string, Type> GetAvailableTypes(IVsHierarchy hier, bool ExcludeGlobalTypes) {
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            DynamicTypeService tds = (DynamicTypeService)ServiceProvider.GlobalProvider.GetService(typeof(DynamicTypeService));
            if(tds != null) {
                ITypeDiscoveryService typeDiscoveryService = tds.GetTypeDiscoveryService(hier);
                // Base type object asks for every discoverable type, and ExcludeGlobalTypes is
                // passed straight through as the service's exclude-global-types flag.
                foreach(Type t in typeDiscoveryService.GetTypes(typeof(object), ExcludeGlobalTypes)) {
                    // Keys are full type names, so when the service returns the same name twice
                    // the first type wins. Without the DynamicTypeService the dictionary comes
                    // back empty.
                    if(!types.ContainsKey(t.FullName)) {
                        types.Add(t.FullName, t);
                    }
                }
            }
            return types;
        }

        /// <summary>
        /// Converts a relative URI to a full URI; a file URI comes back as its local path
        /// </summary>
        public static String ConvertToAbsolute(String BaseUri, String RelativeUri) {
            // BaseUri must be absolute, or the Uri constructor throws. The relative part is
            // resolved against the base's directory, so a base ending in a file name has that name
            // replaced.
            Uri uriBase = new Uri(BaseUri);

            Uri uri = new Uri(uriBase, RelativeUri);
            return uri.IsFile ? uri.LocalPath : uri.AbsoluteUri;
        }
    }
}
