/*
 * Registers an IVsUpdateSolutionEvents2 sink with the solution build manager for the object's
 * lifetime. The constructor advises and keeps the cookie, Dispose unadvises with it, and every
 * build callback returns S_OK without doing anything else.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace Sharp.UnusedReferences
{
	/// <summary>
	/// Build event sink advised on the SVsSolutionBuildManager service; it only acknowledges the
	/// events.
	/// </summary>
	internal class VsUpdateSolutionEvents2 : IVsUpdateSolutionEvents2, IDisposable
	{
		#region Private Declarations

		/// <summary>
		/// Null when the global provider has no build manager; then no advise happens and pdwCookie
		/// stays 0, which Dispose checks.
		/// </summary>
		private IVsSolutionBuildManager buildManagerService = null;

		private uint pdwCookie;

		#endregion ~ Private Declarations

		#region Constructor

		public VsUpdateSolutionEvents2()
		{
			buildManagerService = ServiceProvider.GlobalProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager;

			if (buildManagerService != null)
			{
				buildManagerService.AdviseUpdateSolutionEvents(this, out pdwCookie);
			}
		}

		#endregion ~ Constructor

		#region IVsUpdateSolutionEvents2 Members

		public int OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int UpdateProjectCfg_Begin(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int UpdateProjectCfg_Done(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, int fSuccess, int fCancel)
		{
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Leaving pfCancelUpdate untouched lets the build go ahead; UpdateSolution_StartUpdate and
		/// UpdateProjectCfg_Begin do the same with their cancel flags.
		/// </summary>
		public int UpdateSolution_Begin(ref int pfCancelUpdate)
		{
			return VSConstants.S_OK;
		}

		public int UpdateSolution_Cancel()
		{
			return VSConstants.S_OK;
		}

		public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
		{
			return VSConstants.S_OK;
		}

		public int UpdateSolution_StartUpdate(ref int pfCancelUpdate)
		{
			return VSConstants.S_OK;
		}

		#endregion ~ IVsUpdateSolutionEvents2 Members

		#region IDisposable Members

		public void Dispose()
		{
			// A cookie of 0 means no subscription was made, so there is nothing to unadvise.
			if ((null != buildManagerService) && (pdwCookie != 0))
			{
				buildManagerService.UnadviseUpdateSolutionEvents(pdwCookie);
			}
		}

		#endregion
	}
}
