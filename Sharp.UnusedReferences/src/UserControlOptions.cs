/*
 * Options page control that shows a scope number and a scan-on-open check box, and reads and
 * writes them through two properties.
 */
using System.Windows.Forms;

namespace Sharp.UnusedReferences
{
	/// <summary>
	/// The window of the options page: one control shows and edits each option.
	/// </summary>
	public class UserControlOptions : UserControl
	{
		#region Private Declarations

		private CheckBox CheckBoxScanOnOpeningSolution;

		private NumericUpDown NumericUpDownScopeType;

		#endregion ~ Private Declarations

		#region Constructor

		public UserControlOptions()
		{
			NumericUpDownScopeType = new NumericUpDown() { Dock = DockStyle.Top };

			CheckBoxScanOnOpeningSolution = new CheckBox() { Text = "Scan on opening a solution", Dock = DockStyle.Top };

			// Controls docked to Top are laid out from the last added to the first, so adding them
			// in reverse puts the check box at the top, then the label, then the number box.
			Controls.Add(NumericUpDownScopeType);

			Controls.Add(new Label() { Text = "Scope type", Dock = DockStyle.Top });

			Controls.Add(CheckBoxScanOnOpeningSolution);
		}

		#endregion ~ Constructor

		#region Public Properties

		public bool ScanOnOpeningSolution
		{
			get { return CheckBoxScanOnOpeningSolution.Checked; }
			set { CheckBoxScanOnOpeningSolution.Checked = value; }
		}

		public int ScopeType
		{
			get { return (int)NumericUpDownScopeType.Value; }
			// NumericUpDown rejects a value outside Minimum..Maximum, 0 to 100 unless changed,
			// with ArgumentOutOfRangeException; the getter drops any fraction.
			set { NumericUpDownScopeType.Value = value; }
		}

		#endregion ~ Public Properties
	}
}
