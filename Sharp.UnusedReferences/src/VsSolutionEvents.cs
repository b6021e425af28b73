/*
 * Listens to the Visual Studio solution's events for as long as the object lives, and turns the
 * after-close notification into a .NET event. The constructor looks up the solution service
 * through the global service provider and advises itself, keeping the cookie that Dispose hands
 * back to unadvise. Every other callback just returns S_OK. Callers subscribe to
 * AfterCloseSolution after construction and dispose the object to stop the callbacks.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace Sharp.UnusedReferences
{
	/// <summary>
	/// Solution event sink advised on the SVsSolution service; raises AfterCloseSolution once the
	/// solution has closed.
	/// </summary>
	internal class VsSolutionEvents : IVsSolutionEvents, IDisposable
	{
		#region Public Events

		public event EventHandler AfterCloseSolution;

		#endregion ~ Public Events

		#region Private Declarations

		/// <summary>
		/// Stays null when the service is not available; then nothing is advised, pdwCookie stays
		/// 0, and Dispose does nothing.
		/// </summary>
		private IVsSolution solutionService = null;

		private uint pdwCookie;

		#endregion ~ Private Declarations

		#region Constructor

		public VsSolutionEvents()
		{
			solutionService = ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution)) as IVsSolution;

			if (solutionService != null)
			{
				solutionService.AdviseSolutionEvents(this, out pdwCookie);
			}
		}

		#endregion ~ Constructor

		#region IVsSolutionEvents Members

		/// <summary>
		/// Subscribers run synchronously inside the shell's callback, before S_OK goes back to it.
		/// </summary>
		public int OnAfterCloseSolution(object pUnkReserved)
		{
			if (AfterCloseSolution != null)
			{
				AfterCloseSolution(this, EventArgs.Empty);
			}

			return VSConstants.S_OK;
		}

		public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeCloseSolution(object pUnkReserved)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		/// <summary>
		/// The query callbacks leave pfCancel as it was passed, so they never stop a close or an
		/// unload.
		/// </summary>
		public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		#endregion ~ IVsSolutionEvents Members

		#region IDisposable Members

		public void Dispose()
		{
			if ((null != solutionService) && (pdwCookie != 0))
			{
				solutionService.UnadviseSolutionEvents(pdwCookie);
			}
		}

		#endregion
	}
}
