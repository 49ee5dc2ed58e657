/*
 * Lets the user maximize or restore the view item selected in the client. Each button handler
 * sends a "SmartClient.ViewItemControlCommand" message through EnvironmentManager, with
 * "MaximizeSelectedViewItem" or "RestoreSelectedViewItem" as its data. The control keeps no state,
 * so Init and Close do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace DALTEDOR.Client
{
    /// <summary>
    /// Interaction logic for DALTEDORSidePanelWpfUserControl.xaml
    /// </summary>
    public partial class DALTEDORSidePanelWpfUserControl : SidePanelWpfUserControl
    {
        public DALTEDORSidePanelWpfUserControl()
        {
            InitializeComponent();
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        private void buttonMax_Click(object sender, RoutedEventArgs e)
        {
            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(new Message("SmartClient.ViewItemControlCommand") { Data = "MaximizeSelectedViewItem" });
        }

        private void buttonMin_Click(object sender, RoutedEventArgs e)
        {
            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(new Message("SmartClient.ViewItemControlCommand") { Data = "RestoreSelectedViewItem" });
        }
    }
}
