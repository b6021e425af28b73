/*
 * Stores the extension's option values and bridges them to a WinForms control shown as the options
 * page. Loading copies the stored values into the control after the base load. Saving copies the
 * control's values back before the base save persists them.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;

namespace Sharp.UnusedReferences
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class DialogPageOptions : DialogPage
	{
		#region Private Declarations

		private UserControlOptions UserControlOptionsInstance;

		#endregion ~ Private Declarations

		#region Constructor

		public DialogPageOptions()
		{
			// Default scope, used until a stored value is loaded.
			ScopeType = 1;

			UserControlOptionsInstance = new UserControlOptions();
		}

		#endregion ~ Constructor

		#region Public Properties

		public bool ScanOnOpeningSolution { get; set; }

		public int ScopeType { get; set; }

		#endregion ~ Public Properties

		#region DialogPage Overrides

		/// <summary>
		/// Base loading runs first, so the control shows the stored values.
		/// </summary>
		public override void LoadSettingsFromStorage()
		{
			base.LoadSettingsFromStorage();

			UserControlOptionsInstance.ScopeType = ScopeType;
			
			UserControlOptionsInstance.ScanOnOpeningSolution = ScanOnOpeningSolution;
		}

		public override void SaveSettingsToStorage()
		{
			// The control's edits must reach these properties before the base save runs, or the
			// old values would be written.
			ScopeType = UserControlOptionsInstance.ScopeType;
			
			ScanOnOpeningSolution = UserControlOptionsInstance.ScanOnOpeningSolution;

			base.SaveSettingsToStorage();
		}

		/// <summary>
		/// Hidden from the property browser and from designer serialization, so the hosted control
		/// itself is not persisted.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected override IWin32Window Window
		{
			get
			{
				return UserControlOptionsInstance;
			}
		}

		#endregion ~ DialogPage Overrides
	}
}
