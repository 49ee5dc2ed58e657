using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
	/// <summary>
	/// Interaction logic for DALTEDORViewItemWpfUserControl.xaml: shows the item picked for the view
	/// item.
	/// </summary>
	public partial class DALTEDORViewItemWpfUserControl : ViewItemWpfUserControl
	{
		private DALTEDORViewItemManager _viewItemManager;

		public DALTEDORViewItemWpfUserControl(DALTEDORViewItemManager viewItemManager)
		{
			_viewItemManager = viewItemManager;
			InitializeComponent();
		}

		public override void Init()
		{
			textBlockName.Text = _viewItemManager.SelectedName;
		}

		public override void Close()
		{
		}
	}
}
