/*
 * Registers itself with the shell's IVsShell service on construction and relays each shell
 * property change to ShellPropertyChanged subscribers, returning S_OK every time. Dispose undoes
 * the registration with the cookie that advising returned.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System.Runtime.InteropServices.ComTypes;


namespace Sharp.UnusedReferences
{
	internal class VsShellPropertyEvents : IVsShellPropertyEvents, IDisposable
	{
		public delegate void ShellPropertyChangedHandler(int propid, object var);
		uint pdwCookie = 0;
		public event ShellPropertyChangedHandler ShellPropertyChanged;
		IVsShell vsShell = null;
		public VsShellPropertyEvents()
		{
			vsShell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
			if (vsShell != null)
			{
				vsShell.AdviseShellPropertyChanges(this, out pdwCookie);
			}
		}
		#region IVsShellPropertyEvents Members
		public int OnShellPropertyChange(int propid, object var)
		{
			if (ShellPropertyChanged != null)
			{
				ShellPropertyChanged(propid, var);
			}
			return VSConstants.S_OK;
		}
		#endregion
		public void Dispose()
		{
			// The cookie stays 0 when the shell service was unavailable, and then there is nothing
			// to unadvise.
			if (vsShell != null && pdwCookie != 0)
			{
				vsShell.UnadviseShellPropertyChanges(pdwCookie);
			}
		}
	}
}
