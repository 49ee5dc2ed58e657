/*
 * Shows one text setting of the owning settings panel plugin. The constructor reads the value
 * stored under "aSettingId" into the text box, and each text change writes it back and asks the
 * plugin to save.
 */
using System.Windows;
using System.Windows.Controls;
namespace DALTEDOR.Client
{
    /// <summary>
    /// Interaction logic for DALTEDORSettingsPanelControl.xaml
    /// </summary>
    public partial class DALTEDORSettingsPanelControl : UserControl
    {
        private readonly DALTEDORSettingsPanelPlugin _plugin;
        private const string _propertyId = "aSettingId";

        public DALTEDORSettingsPanelControl(DALTEDORSettingsPanelPlugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
            _aSettingTextBox.Text = _plugin.GetProperty(_propertyId);
        }
        
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saving happens on every change, so typing three characters stores and saves three
            // times; a failed save shows the plugin's message.
            _plugin.SetProperty(_propertyId, _aSettingTextBox.Text);
            string errorMessage;
            if (!_plugin.TrySaveChanges(out errorMessage))
            {
                MessageBox.Show(errorMessage);
            }
        }
    }
}
