/*
 * Side panel that shows and edits the LogicServer and SUT switches stored in daltedor.ini. The
 * constructor loads the stored values into the controls, and each control's change handler writes
 * its value straight back to the file. The lower button asks for confirmation and then calls
 * sendOpenWindowsSize on global.Instance.LS, showing a short status message.
 */
using System;
using System.Windows.Forms;

using VideoOS.Platform.Client;
using DALTEDOR.Global;

namespace DALTEDOR
{
    /// <summary>
    /// User control
    /// </summary>
    public partial class LsSidePanelUserControl : SidePanelUserControl
    {
        /// <summary>
        /// Opened once in the constructor; every handler writes through this same instance.
        /// </summary>
        private IniFile m_pIniLs;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LsSidePanelUserControl()
        {
     
            InitializeComponent();
            m_pIniLs = new IniFile("daltedor.ini");
            try
            {
                if (m_pIniLs != null)
                {
                    if (m_pIniLs.KeyExists("ListeningPort", "LogicServer"))
                    {
                        // Assigning Text raises textBox1_TextChanged whenever the value differs
                        // from the current text, so a loaded port is written straight back,
                        // trimmed of spaces.
                        textBox1.Text = m_pIniLs.Read("Listeningport", "LogicServer");
                    }
                    if (m_pIniLs.KeyExists("Enabled", "LogicServer"))
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case. Any
                        // other text throws, and the empty catch then skips every setting that
                        // follows. Setting Checked to true raises checkBox1_CheckedChanged, which
                        // writes the value back.
                        if (Convert.ToBoolean(m_pIniLs.Read("Enabled", "LogicServer")))
                        {
                            checkBox1.Checked = true;
                            textBox1.Visible = true;
                            label1.Visible = true;
                        }
                        else
                        {
                            checkBox1.Checked = false;
                            textBox1.Visible = false;
                            label1.Visible = false;
                        }
                    }
                    if (m_pIniLs.KeyExists("Enabled", "SUT"))
                    {
                        if (Convert.ToBoolean(m_pIniLs.Read("Enabled", "SUT")))
                        {
                            cbSUT.Checked = true;
                        }
                        else
                        {
                            cbSUT.Checked = false;
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                // Saves on every text change, with only spaces trimmed from the ends, so partial
                // input is also stored.
                m_pIniLs.Write("ListeningPort", textBox1.Text.Trim(' '), "LogicServer");
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                bool isEnabled = checkBox1.Checked;
                // Convert.ToString(bool) writes "True" or "False", which is exactly what the
                // constructor's Convert.ToBoolean reads back.
                m_pIniLs.Write("Enabled", Convert.ToString(isEnabled), "LogicServer");
                if (isEnabled)
                {
                    textBox1.Visible = true;
                    label1.Visible = true;
                }
                else
                {
                    textBox1.Visible = false;
                    label1.Visible = false;
                }
            }
        }


        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void cbSUT_CheckedChanged(object sender, EventArgs e)
        {
            // Same "True"/"False" format, stored under the same key name as the LogicServer switch
            // but in the SUT section.
            m_pIniLs.Write("Enabled", Convert.ToString(cbSUT.Checked), "SUT");
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The button does nothing until global.Instance.bStartMatrix is set.
            if (!global.Instance.bStartMatrix)
                return;
            // An unshown 100x30 helper form, centred on screen, that serves as owner of the status
            // message.
            Form form = new Form
            {
                Size = new System.Drawing.Size(110, 500),
            };

            form.Width = 100;
            form.Height = 30;
            form.StartPosition = FormStartPosition.CenterScreen;

            if (!global.Instance.bStartMatrix)
                MessageBox.Show("Übertragung noch nicht möglichgestartet!", "Fenster im Aufbau !", MessageBoxButtons.OKCancel);
            DialogResult result = MessageBox.Show("Sollen sie Positionen der offenen \"Beweglichen Fenster\" an den Gateway-Server zurueckgeschrieben werden?", "Fensterpositionen", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // Starts a two-second timer before the status box opens.
                // FromCurrentSynchronizationContext runs the continuation back on the UI thread,
                // where the form may be closed.
                System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2))
             .ContinueWith((t) =>
             {
                 form.Close();
             }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                // The request is sent before the confirmation message is shown, so the message
                // does not wait for any reply.
                global.Instance.LS.sendOpenWindowsSize();
                MessageBox.Show(form, "Übertragung gestartet!", "Fensterpositionen");
            }
            else if (result == DialogResult.No)
            {
                System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2))
               .ContinueWith((t) =>
               {
                   form.Close();
               }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                MessageBox.Show(form, "Übertragung abgebrochen!", "Fensterpositionen");
            }
        }
    }
}
