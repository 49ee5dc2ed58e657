using System.Windows.Forms;

namespace DALTEDOR.Admin
{
	/// <summary>
	/// Shown for the plugin's node in the configuration tree.
	/// </summary>
	public class HelpPage : UserControl
	{
		public HelpPage()
		{
			Controls.Add(new Label { Text = "DALTEDOR " + DALTEDOR.Global.global.version, Dock = DockStyle.Fill });
		}
	}
}
