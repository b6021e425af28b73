using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;

using System.Windows;
using System.Windows.Controls;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

using EnvDTE;
using EnvDTE80;
//https://msdn.microsoft.com/en-us/library/bb165751.aspx



namespace Sharp.UnusedReferences
{
    /// <summary>
    /// The GUID identifies the tool window, so the shell can persist and restore its layout under
    /// this identity.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class ToolWindowSolutionTree : ToolWindowPane
    {
        public ToolWindowSolutionTree()
            : base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.ToolWindowTitle;
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file.
            this.BitmapResourceID = 301;

            var contentbox = new UserControlSolutionTree();
            // The toolbar is the command-set menu with ID 0x1000, which must match the toolbar
            // defined in the command table.
            var cmdid = new CommandID(GuidList.guidUnusedReferencesCmdSet, 0x1000);
            this.Content = contentbox;
            this.ToolBar = cmdid;

        }
    }
}
