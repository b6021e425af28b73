/*
 * Registers a Visual Studio package with three commands (scan, show the results tool window and
 * remove checked references) and drives the scan. A scan copies each distinct solution
 * configuration into a temporary one whose name ends with a fixed suffix and turns off deployment
 * on the copy. It then builds each copy synchronously and, for each project, asks the assembly
 * utilities which referenced assemblies the built output uses, collecting the results per project
 * in a shared hashtable. The table is then handed to the solution tree control, whose checked
 * items the remove command acts on. Command enablement is recomputed from the selection-event
 * state, the scanning flag and the tree's checked count, and temporary configurations are deleted
 * before and after each scan.
 */
using Sharp.UnusedReferences;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using Sharp.AssemblyUtilities;

namespace Sharp.UnusedReferences
{
	/// <summary>
	/// Auto-loads when a solution with one or more projects is open, and registers the tool window,
	/// the command menu resource and the options page.
	/// </summary>
	[ProvideToolWindow(typeof(ToolWindowSolutionTree))]
	[ProvideAutoLoad(UIContextGuids80.SolutionHasSingleProject)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[ProvideAutoLoad(UIContextGuids80.SolutionHasMultipleProjects)]
	[InstalledProductRegistration("#110", "#112", "1.0"
	, IconResourceID = 2
	)]
	[Guid(GuidList.guidTWToolbarPkgString)]
	[ProvideOptionPage(typeof(DialogPageOptions), "Unused References Removal", "Unused References", 0, 0, true)]
	public sealed class PackageUnusedReferences : Package
	{
		#region Private Constants

		/// <summary>
		/// Marks temporary solution configurations created by a scan; any configuration whose name
		/// ends with it is treated as a leftover and deleted.
		/// </summary>
		private const string stringSolutionConfigurationSuffix = " (96057F62-CE05-4A1A-90A5-AC96603DCF2E)";

		/// <summary>
		/// Progress steps counted besides one per configuration: the start step in
		/// ScanUnusedReferences and the finishing step in the scan handler's finally block.
		/// </summary>
		private const int intAdditionalActionsCount = 2;

		#endregion ~ Private Constants

		#region Private Declarations

		private IVsOutputWindowPane MyOutputWindowPane;
		private DTE2 dte;
		private DialogPageOptions Options;

		private OleMenuCommand OleMenuCommandShowToolWindow;
		private OleMenuCommand OleMenuCommandScan;
		private OleMenuCommand OleMenuCommandRemove;

		private bool boolAreReferencesBeingScanned = false;

		/// <summary>
		/// Maps a project's FullName to the List&lt;AssemblyName&gt; of used references gathered
		/// across all scanned configurations; cleared at the start of each scan.
		/// </summary>
		private Hashtable HashtableProjectUsedReferencedAssemblis = new Hashtable();
		
		/// <summary>
		/// Progress numerator, reset to 0 by the scan handler before each scan.
		/// </summary>
		private int intCompletedActionsCount = 0;
		
		/// <summary>
		/// Number of distinct non-temporary configurations in the current scan, which is part of
		/// the progress total.
		/// </summary>
		private int intActualActionsCount = 0;

		/// <summary>
		/// Output paths already scanned in this run, so a project output reached through several
		/// configurations is read once.
		/// </summary>
		private List<string> ListOfScannedAssemblies = new List<string>();

		/// <summary>
		/// Cache for the SolutionTree property; stays null until the tool window has been found.
		/// </summary>
		private UserControlSolutionTree UserControlSolutionTreeInstance = null;

		#endregion ~ Private Declarations

		#region Private Properties

		private bool AreReferencesBeingScanned
		{
			get
			{
				return boolAreReferencesBeingScanned;
			}

			// Command states are recomputed only when the flag actually changes, so the menus
			// disable during a scan and re-enable after it.
			set
			{
				if (value != boolAreReferencesBeingScanned)
				{
					boolAreReferencesBeingScanned = value;

					EnableDisableScanningUnusedReferences();

					EnableDisableRemovingUnusedReferences();
				}
			}
		}

		#endregion ~ Private Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageUnusedReferences"/> class.
		/// </summary>
		public PackageUnusedReferences()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
		}

		#endregion ~ Constructor

		#region Private Methods

		private void RefreshNodes()
		{
			// Does nothing while the tool window has never been created, because SolutionTree does
			// not create it.
			if (null == SolutionTree)
			{
				return;
			}

			SolutionTree.RefreshNodes(HashtableProjectUsedReferencedAssemblis);
		}

		private void ClearNodes()
		{
			if (null == SolutionTree)
			{
				return;
			}

			SolutionTree.ClearNodes();
		}

		private void RemoveSelectedReferences()
		{
			if (null == SolutionTree)
			{
				return;
			}

			// The Delete bitmap supplies the status-bar animation icon for the duration of the
			// removal.
			IntPtr IntPtrAnimationIconId = Resources.Delete.GetHbitmap();

			Logger.StartStatusBarAnimation(IntPtrAnimationIconId);

			SolutionTree.RemoveSelectedReferences();

			// Re-evaluated after removal because the tree's checked count may have changed.
			EnableDisableRemovingUnusedReferences();

			Logger.EndStatusBarAnimation(IntPtrAnimationIconId);
		}

		private void EnableDisableScanningUnusedReferences()
		{
			// Enabled only while at least one project is loaded, no debugging session runs and no
			// scan is in progress.
			OleMenuCommandScan.Enabled = (SelectionEvents.SolutionHasSingleProject || SelectionEvents.SolutionHasMultipleProjects) && !SelectionEvents.Debugging && (!AreReferencesBeingScanned);
		}

		private void EnableDisableRemovingUnusedReferences()
		{
			// Same conditions as scanning, plus an existing tree with at least one checked
			// reference.
			OleMenuCommandRemove.Enabled = (SelectionEvents.SolutionHasSingleProject || SelectionEvents.SolutionHasMultipleProjects) && !SelectionEvents.Debugging && (!AreReferencesBeingScanned) && (null != SolutionTree) && (SolutionTree.NumberOfCheckedReferences > 0);
		}

		private void ClearTrashSolutionConfigurations()
		{
			// The DTE collection is 1-based and Count is re-read on each pass, so deletions shrink
			// the bound.
			for (int i = 1; i <= dte.Solution.SolutionBuild.SolutionConfigurations.Count; i++)
			{
				if (dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Name.EndsWith(stringSolutionConfigurationSuffix))
				{
					dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Delete();
					// After item i is deleted, the next item moves into slot i, and stepping back
					// makes the loop revisit it. Example: with temporary items at 2 and 3,
					// deleting 2 shifts the other to 2, and i goes 2, 1, 2 so it is deleted too.
					i--;
				}
			}
		}

		/// <summary>
		/// Finds tool window instance 0, creating it only when CreateIfNull is true, shows its
		/// frame and returns the hosted tree control. Returns null if the pane or frame is missing
		/// or Show does not return S_OK.
		/// </summary>
		private UserControlSolutionTree GetMainControl(bool CreateIfNull)
		{
			ToolWindowPane toolWindowPane = FindToolWindow(typeof(ToolWindowSolutionTree), 0, CreateIfNull);

			if ((toolWindowPane == null) || (null == toolWindowPane.Frame))
			{
				return null;
			}

			IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindowPane.Frame;

			if (windowFrame.Show() == VSConstants.S_OK)
			{
				return (UserControlSolutionTree)((ToolWindowSolutionTree)toolWindowPane).Content;
			}

			return null;
		}

		/// <summary>
		/// Looks up the pane for the General pane GUID. When lookup fails, it creates one titled
		/// Unused References, initially visible and cleared with the solution. If both fail, the
		/// field stays null and later writes are dropped.
		/// </summary>
		private void InitializeMyOutputWindowPane()
		{
			IVsOutputWindow IVsOutputWindowInstance = Package.GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;

			if (null == IVsOutputWindowInstance)
			{
				Trace.WriteLine("Failed to get a reference to IVsOutputWindow");

				return;
			}

			Guid IVsOutWindowPaneGUID = VSConstants.GUID_OutWindowGeneralPane;

			if (ErrorHandler.Failed(IVsOutputWindowInstance.GetPane(ref IVsOutWindowPaneGUID, out MyOutputWindowPane)))
			{
				// Create a new pane.
				if (ErrorHandler.Succeeded(IVsOutputWindowInstance.CreatePane(ref IVsOutWindowPaneGUID, "Unused References", 1, 1)))
				{
					IVsOutputWindowInstance.GetPane(ref IVsOutWindowPaneGUID, out MyOutputWindowPane);
				}
			}
		}

		private void WriteToMyOutputWindowPane(string stringMessage)
		{
			if (null == MyOutputWindowPane)
			{
				return;
			}

			// Activating brings the pane forward before each line is appended.
			MyOutputWindowPane.Activate();

			MyOutputWindowPane.OutputString(stringMessage + "\n");
		}

		/// <summary>
		/// Traces each property's name and value; reading Value can throw, so the exception message
		/// is traced in its place and the loop goes on.
		/// </summary>
		private static void EmitProperties(Properties PropertiesToBeEmitted)
		{
			foreach (Property PropertyInstance in PropertiesToBeEmitted)
			{
				try
				{
					Trace.WriteLine(string.Format("{0}\t\t|\t\t{1}", PropertyInstance.Name, PropertyInstance.Value));
				}
				catch (Exception Exception)
				{
					Trace.WriteLine(string.Format("{0}\t\t|\t\t{1}", PropertyInstance.Name, Exception.Message));
				}
			}
		}

		private void ReportProgress(string Message)
		{
			// The total is the configuration count plus the two extra steps. For example, 3
			// configurations give 5: start makes 1, each scanned configuration adds one up to 4,
			// and the finish step makes 5.
			Logger.LogStatusBarProgress(1, Message, (uint)intCompletedActionsCount, (uint)(intAdditionalActionsCount + intActualActionsCount));
		}

		/// <summary>
		/// Returns false as soon as a build fails, leaving the table partly filled; returns true
		/// after every configuration was built and scanned.
		/// </summary>
		private bool ScanUnusedReferences()
		{
			HashtableProjectUsedReferencedAssemblis.Clear();
			List<string> ListOfNonDeployedSolutionConfigurationsNames = new List<string>();
			ListOfScannedAssemblies.Clear();

			// Deletes leftover temporary configurations while collecting the remaining
			// configuration names; the Contains check keeps each name once even when it occurs
			// several times in the collection.
			for (int i = 1; i <= dte.Solution.SolutionBuild.SolutionConfigurations.Count; i++)
			{
				if (dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Name.EndsWith(stringSolutionConfigurationSuffix))
				{
					dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Delete();
					i--;
					continue;
				}

				if (!ListOfNonDeployedSolutionConfigurationsNames.Contains(dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Name))
				{
					ListOfNonDeployedSolutionConfigurationsNames.Add(dte.Solution.SolutionBuild.SolutionConfigurations.Item(i).Name);
				}
			}

			intActualActionsCount = ListOfNonDeployedSolutionConfigurationsNames.Count;

			intCompletedActionsCount++;

			ReportProgress("Start scanning unused references");

			foreach (string NonDeployedSolutionConfigurationName in ListOfNonDeployedSolutionConfigurationsNames)
			{
				// Creates a copy named after the original plus the suffix, based on the original
				// configuration, so deployment can be switched off without touching the user's
				// configuration.
				SolutionConfiguration NewSolutionConfigurationInstance =
					dte.Solution.SolutionBuild.SolutionConfigurations.Add(string.Format("{0}{1}", NonDeployedSolutionConfigurationName, stringSolutionConfigurationSuffix), NonDeployedSolutionConfigurationName, false);

				foreach (SolutionContext NewSolutionContextInstance in NewSolutionConfigurationInstance.SolutionContexts)
				{
					NewSolutionContextInstance.ShouldDeploy = false;
				}

				// The copy must be active for the following Build call to use it.
				NewSolutionConfigurationInstance.Activate();

				WriteToMyOutputWindowPane(string.Format("Building '{0}'...", NewSolutionConfigurationInstance.Name.Replace(stringSolutionConfigurationSuffix, string.Empty)));

				ReportProgress(string.Format("Building '{0}'...", NewSolutionConfigurationInstance.Name));

				Logger.FreezeOutput(true);

				// Build(true) waits until the build finishes, so the outputs exist before
				// scanning.
				dte.Solution.SolutionBuild.Build(true);

				Logger.FreezeOutput(false);

				// LastBuildInfo is the number of projects that failed to build; any failure stops
				// the whole scan.
				if (dte.Solution.SolutionBuild.LastBuildInfo > 0)
				{
					WriteToMyOutputWindowPane("Can not continue due to build errors.");

					return false;
				}

				ScanSolutionConfiguration(NewSolutionConfigurationInstance);

				WriteToMyOutputWindowPane(string.Format("'{0}' scanned successfully.", NewSolutionConfigurationInstance.Name.Replace(stringSolutionConfigurationSuffix, string.Empty)));
			}

			return true;
		}

		private void ScanSolutionConfiguration(SolutionConfiguration SolutionConfigurationInstance)
		{
			// Each solution context pairs a project with the project configuration and platform to
			// scan; one progress step is counted per solution configuration.
			ReportProgress(string.Format("Scanning '{0}'...", SolutionConfigurationInstance.Name.Replace(stringSolutionConfigurationSuffix, string.Empty)));

			foreach (SolutionContext SolutionContextInstance in SolutionConfigurationInstance.SolutionContexts)
			{
				ScanProjectForUsedReferencedAssemblies(SolutionContextInstance.ProjectName, SolutionContextInstance.ConfigurationName, SolutionContextInstance.PlatformName);
			}

			intCompletedActionsCount++;
		}

		private void ScanProjectForUsedReferencedAssemblies(string ProjectName, string ConfigurationName, string PlatformName)
		{
			foreach (Project ProjectInstance in dte.Solution.Projects)
			{
				// Matches the context's project name against UniqueName.
				if (ProjectInstance.UniqueName != ProjectName)
				{
					continue;
				}

				// Note that the [Configuration Manager] properties are populated after building the project.
				foreach (Configuration ConfigurationInstance in ProjectInstance.ConfigurationManager)
				{
					// Only the first project configuration whose configuration and platform names
					// both match is scanned, and then the method returns.
					if ((ConfigurationInstance.ConfigurationName == ConfigurationName) && (ConfigurationInstance.PlatformName == PlatformName))
					{
						AddUsedReferencedAssemblies(ProjectInstance, ConfigurationInstance);

						return;
					}
				}
			}
		}

		private void AddUsedReferencedAssemblies(Project ProjectInstance, Configuration ConfigurationInstance)
		{
			// The output path is the deduplication key: if two configurations resolve to the same
			// file, it is scanned once per run.
			string ProjectAssemblyPath = ProjectInstance.GetAssemblyPath(ConfigurationInstance);

			if (ListOfScannedAssemblies.Contains(ProjectAssemblyPath))
			{
				return;
			}

			ListOfScannedAssemblies.Add(ProjectAssemblyPath);

			ReportProgress(string.Format("Scanning {0} ({1})", ProjectInstance.Name, ConfigurationInstance.ConfigurationName.Replace(stringSolutionConfigurationSuffix, string.Empty)));

			AssemblyName[] UsedReferencedAssemblies = null;

			// Entries are keyed by FullName, so results from several configurations of one project
			// accumulate in one list.
			List<AssemblyName> ListOfAssemblyNames = (List<AssemblyName>)HashtableProjectUsedReferencedAssemblis[ProjectInstance.FullName];

			// This project is not yet in the hash table containing all projects, hence initialize and populate its entries.
			if (null == ListOfAssemblyNames)
			{
				UsedReferencedAssemblies = ProjectInstance.GetReferencedAssemblies(ConfigurationInstance, new AssemblyName[0]);

				ListOfAssemblyNames = new List<AssemblyName>();

				ListOfAssemblyNames.AddRange(UsedReferencedAssemblies);

				HashtableProjectUsedReferencedAssemblis.Add(ProjectInstance.FullName, ListOfAssemblyNames);
			}
			// This project is already represented in the hash table, hence just update its entries.
			else
			{
				// The names already found are passed to GetReferencedAssemblies, and its result is
				// merged into the existing list with AddRangeEx.
				UsedReferencedAssemblies = ProjectInstance.GetReferencedAssemblies(ConfigurationInstance, ListOfAssemblyNames.ToArray());

				ListOfAssemblyNames.AddRangeEx(UsedReferencedAssemblies);
			}
		}

		private void AddUsedReferencedAssemblies(Project ProjectInstance, string[] UsedReferencedAssemblies)
		{
			List<string> ListOfUsedProjectReferencedAssemblies = (List<string>)HashtableProjectUsedReferencedAssemblis[ProjectInstance.FullName];

			if (ListOfUsedProjectReferencedAssemblies == null)
			{
				ListOfUsedProjectReferencedAssemblies = new List<string>();

				ListOfUsedProjectReferencedAssemblies.AddRange(UsedReferencedAssemblies);

				HashtableProjectUsedReferencedAssemblis.Add(ProjectInstance.FullName, ListOfUsedProjectReferencedAssemblies);
			}
			else
			{
				ListOfUsedProjectReferencedAssemblies.AddRangeEx(UsedReferencedAssemblies);
			}
		}

		#endregion ~ Private Methods

		#region Package Members

		/// <summary>
		/// Clean up here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Disposing SelectionEvents removes its selection-event subscription.
			SelectionEvents.Dispose();
			
			SolutionEvents.Dispose();
			
			if (null != UpdateSolutionEvents2)
			{
				UpdateSolutionEvents2.Dispose();
			}
		}

		protected override void Initialize()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));

			base.Initialize();

			// Created before the commands, whose BeforeQueryStatus handlers read its properties.
			SelectionEvents = new VsSelectionEvents();

			SolutionEvents = new VsSolutionEvents();
			// Clearing the tree when a solution closes keeps old results from staying on screen.
			SolutionEvents.AfterCloseSolution += new EventHandler(SolutionEvents_AfterCloseSolution);

			// Create the command for the menu item.
			OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

			if (null != mcs)
			{
				// Menu [Scan] sub item
				CommandID cidOleMenuCommandScan = new CommandID(GuidList.guidUnusedReferencesCmdSet, 256);

				OleMenuCommandScan = new OleMenuCommand(OleMenuCommandScan_Handler, cidOleMenuCommandScan);

				OleMenuCommandScan.BeforeQueryStatus += new EventHandler(OleMenuCommandScan_BeforeQueryStatus);

				mcs.AddCommand(OleMenuCommandScan);

				// Menu [Show unused references tool window] sub item
				CommandID cidOleMenuCommandToolWindow = new CommandID(GuidList.guidUnusedReferencesCmdSet, 257);

				OleMenuCommandShowToolWindow = new OleMenuCommand(OleMenuCommandShowToolWindow_Handler, cidOleMenuCommandToolWindow);

				OleMenuCommandShowToolWindow.BeforeQueryStatus += new EventHandler(OleMenuCommandShowToolWindow_BeforeQueryStatus);

				mcs.AddCommand(OleMenuCommandShowToolWindow);

				// Command to execute the context menu item.
				CommandID cidContextMenuCommandRemove = new CommandID(GuidList.guidUnusedReferencesCmdSet, 768);

				OleMenuCommandRemove = new OleMenuCommand(OleMenuCommandRemove_Handler, cidContextMenuCommandRemove);

				OleMenuCommandRemove.BeforeQueryStatus += new EventHandler(OleMenuCommandRemove_BeforeQueryStatus);

				mcs.AddCommand(OleMenuCommandRemove);
			}

			// The DTE automation object used by all the scan and configuration code.
			dte = ServiceProvider.GlobalProvider.GetService(typeof(SDTE)) as DTE2;

			InitializeMyOutputWindowPane();

			// Fetches the package's instance of the options page.
			Options = (DialogPageOptions)GetDialogPage(typeof(DialogPageOptions));
		}

		private void SolutionEvents_AfterCloseSolution(object sender, EventArgs e)
		{
			ClearNodes();
		}

		#endregion ~ Package Members

		#region Public Properties

		/// <summary>
		/// Static state set in Initialize and read by the enable and disable logic.
		/// </summary>
		internal static VsSelectionEvents SelectionEvents
		{
			get;
			private set;
		}

		internal static VsShellPropertyEvents ShellPropertyEvents
		{
			get;
			private set;
		}

		internal static VsSolutionEvents SolutionEvents
		{
			get;
			private set;
		}

		internal static VsUpdateSolutionEvents2 UpdateSolutionEvents2
		{
			get;
			private set;
		}

		/// <summary>
		/// Looks up the tool window without creating it. The instance is cached and
		/// ItemCheckedChanged is subscribed once, when the control is first found, so repeated
		/// access adds no handlers. Because GetMainControl calls Show, a successful first lookup
		/// also shows the window.
		/// </summary>
		private UserControlSolutionTree SolutionTree
		{
			get
			{
				if (null == UserControlSolutionTreeInstance)
				{
					UserControlSolutionTreeInstance = GetMainControl(false);

					if (null != UserControlSolutionTreeInstance)
					{
						UserControlSolutionTreeInstance.ItemCheckedChanged += new EventHandler(UserControlSolutionTreeInstance_ItemCheckedChanged);
					}
				}

				return UserControlSolutionTreeInstance;
			}
		}

		#endregion ~ Public Properties

		#region Event Handlers

		private void OleMenuCommandRemove_BeforeQueryStatus(object sender, EventArgs e)
		{
			EnableDisableRemovingUnusedReferences();
		}

		private void OleMenuCommandScan_BeforeQueryStatus(object sender, EventArgs e)
		{
			EnableDisableScanningUnusedReferences();
		}

		private void OleMenuCommandShowToolWindow_BeforeQueryStatus(object sender, EventArgs e)
		{
			// The show-window item is visible only while the solution has projects.
			OleMenuCommandShowToolWindow.Visible = SelectionEvents.SolutionHasSingleProject || SelectionEvents.SolutionHasMultipleProjects;
		}

		private void OleMenuCommandRemove_Handler(object sender, EventArgs e)
		{
			RemoveSelectedReferences();
		}

		private void OleMenuCommandScan_Handler(object sender, EventArgs e)
		{
			// Setting the flag disables scan and remove until the finally block resets it.
			AreReferencesBeingScanned = true;

			intCompletedActionsCount = 0;

			Logger.SetTextInsertionMode(Enums.UIE_TEXTINSMODE.UIE_TEXTINSMODE_INSERT);

			SolutionConfiguration ActiveSolutionConfigurationInstance = null;

			IntPtr IntPtrAnimationIconId = Resources.Scan.GetHbitmap();

			Logger.StartStatusBarAnimation(IntPtrAnimationIconId);

			// Remembers the user's active configuration, unless it is already a temporary one, so
			// it can be reactivated afterwards.
			if (!(dte.Solution.SolutionBuild.ActiveConfiguration.Name.EndsWith(stringSolutionConfigurationSuffix)))
			{
				ActiveSolutionConfigurationInstance = dte.Solution.SolutionBuild.ActiveConfiguration;
			}

			try
			{
				MyOutputWindowPane.Clear();

				WriteToMyOutputWindowPane("Start detecting unused references...");

				// Leftovers from an earlier run are removed first, and the copies made by this
				// scan are removed afterwards.
				ClearTrashSolutionConfigurations();

				// A failed build clears the tree instead of showing partial results.
				if (ScanUnusedReferences())
				{
					RefreshNodes();
				}
				else
				{
					ClearNodes();
				}

				ClearTrashSolutionConfigurations();

				WriteToMyOutputWindowPane("Done with help from ALLAH");
			}
			finally
			{
				// Restores the original active configuration even when the scan throws.
				if (null != ActiveSolutionConfigurationInstance)
				{
					ActiveSolutionConfigurationInstance.Activate();
				}

				// Counts the finishing step, one of the two extra progress steps.
				intCompletedActionsCount++;
				
				ReportProgress("Finished scanning unused references");

				Logger.EndStatusBarAnimation(IntPtrAnimationIconId);

				Logger.HideProgressBar();

				AreReferencesBeingScanned = false;
			}
		}

		private void OleMenuCommandShowToolWindow_Handler(object sender, EventArgs e)
		{
			// Get the instance number 0 of this tool window. This window is single instance so this instance
			// is actually the only one. The last flag is set to true so that if the tool window does not exists
			// it will be created.

			ToolWindowPane Window = this.FindToolWindow(typeof(ToolWindowSolutionTree), 0, true);

			if ((null == Window) || (null == Window.Frame))
			{
				// Failure to create the window is raised as an exception to the command caller.
				throw new NotSupportedException(Resources.CanNotCreateWindow);
			}

			IVsWindowFrame WindowFrame = (IVsWindowFrame)Window.Frame;

			// A failing HRESULT from Show is thrown as well.
			ErrorHandler.ThrowOnFailure(WindowFrame.Show());
		}

		private void UserControlSolutionTreeInstance_ItemCheckedChanged(object sender, EventArgs e)
		{
			// Checking or unchecking an item can change whether remove should be enabled.
			EnableDisableRemovingUnusedReferences();
		}

		#endregion ~ Event Handlers
	}
}
