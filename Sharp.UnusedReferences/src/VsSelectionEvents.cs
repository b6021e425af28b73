/*
 * Tracks four Visual Studio UI contexts (solution exists, single project, multiple projects,
 * debugging) and exposes them as boolean properties used for command enablement. The constructor
 * resolves a cookie for each context and subscribes to selection events. Each context-change
 * callback re-queries all four contexts rather than only the one that changed. The properties stay
 * false until the first callback arrives, and Dispose removes the subscription.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace Sharp.UnusedReferences
{
	internal class VsSelectionEvents : IVsSelectionEvents, IDisposable
	{
		#region Public Properties

		public bool SolutionExists
		{
			get;
			private set;
		}

		public bool SolutionHasSingleProject
		{
			get;
			private set;
		}

		public bool SolutionHasMultipleProjects
		{
			get;
			private set;
		}

		public bool Debugging
		{
			get;
			private set;
		}

		#endregion ~ Public Properties

		#region Private Declarations

		private IVsMonitorSelection monitorSelectionService = null;
		
		/// <summary>
		/// Subscription cookie from AdviseSelectionEvents, which Dispose needs to unsubscribe;
		/// stays 0 when the service was unavailable.
		/// </summary>
		private uint pdwCookie;
		
		/// <summary>
		/// Scratch output for IsCmdUIContextActive, reused for each of the four queries.
		/// </summary>
		private int intActive = 0;

		private readonly uint CookieSolutionExists;

		private readonly uint CookieSolutionHasSingleProject;

		private readonly uint CookieSolutionHasMultipleProjects;

		private readonly uint CookieDebugging;

		protected uint SolutionSubscriptionCookie = 0;

		#endregion ~ Private Declarations

		#region Constructor

		public VsSelectionEvents()
		{
			Guid uiCookieSolutionExists = VSConstants.UICONTEXT_SolutionExists;
			
			Guid uiCookieSolutionHasSingleProject = VSConstants.UICONTEXT_SolutionHasSingleProject;
			
			Guid uiCookieSolutionHasMultipleProjects = VSConstants.UICONTEXT_SolutionHasMultipleProjects;
			
			Guid uiCookieDebugging = VSConstants.UICONTEXT_Debugging;

			// If the selection monitor service is unavailable, no cookies are fetched, no
			// subscription is made and all properties stay false.
			monitorSelectionService = ServiceProvider.GlobalProvider.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;

			if (monitorSelectionService != null)
			{
				monitorSelectionService.GetCmdUIContextCookie(ref uiCookieSolutionExists, out CookieSolutionExists);
				
				monitorSelectionService.GetCmdUIContextCookie(ref uiCookieSolutionHasSingleProject, out CookieSolutionHasSingleProject);
				
				monitorSelectionService.GetCmdUIContextCookie(ref uiCookieSolutionHasMultipleProjects, out CookieSolutionHasMultipleProjects);
				
				monitorSelectionService.GetCmdUIContextCookie(ref uiCookieDebugging, out CookieDebugging);

				monitorSelectionService.AdviseSelectionEvents(this, out pdwCookie);
			}
		}

		#endregion ~ Constructor

		#region IVsSelectionEvents Members

		/// <summary>
		/// The changed cookie and its new state are ignored; all four contexts are re-read, so a
		/// change to any of them refreshes every property. Convert.ToBoolean maps any nonzero flag
		/// to true.
		/// </summary>
		int IVsSelectionEvents.OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
		{
			if (monitorSelectionService != null)
			{
				monitorSelectionService.IsCmdUIContextActive(CookieSolutionExists, out intActive);
				
				SolutionExists = Convert.ToBoolean(intActive);
				
				monitorSelectionService.IsCmdUIContextActive(CookieSolutionHasSingleProject, out intActive);
				
				SolutionHasSingleProject = Convert.ToBoolean(intActive);
				
				monitorSelectionService.IsCmdUIContextActive(CookieSolutionHasMultipleProjects, out intActive);
				
				SolutionHasMultipleProjects = Convert.ToBoolean(intActive);
				
				monitorSelectionService.IsCmdUIContextActive(CookieDebugging, out intActive);
				
				Debugging = Convert.ToBoolean(intActive);
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Selection changes are acknowledged with S_OK and otherwise ignored.
		/// </summary>
		public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
		{
			return VSConstants.S_OK;
		}

		#endregion ~ IVsSelectionEvents Members

		#region IVsSelectionEvents Members

		/// <summary>
		/// Element value changes are likewise acknowledged and ignored.
		/// </summary>
		public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
		{
			return VSConstants.S_OK;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Unsubscribes only when a subscription was actually made.
			if ((null != monitorSelectionService) && (pdwCookie != 0))
			{
				monitorSelectionService.UnadviseSelectionEvents(pdwCookie);
			}
		}

		#endregion
	}
}
