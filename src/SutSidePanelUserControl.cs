/*
 * Builds a grid of 32 numbered keys with bulk and license controls, and keeps each key's
 * assignment in the Buttons section of sut.ini. The constructor reads the INI and the shared
 * global instance to label keys 1 to 27 and their tooltips; keys 28 to 32 get fixed bold labels
 * and no click handler. Clicking an assignable key opens a chooser dialog, and buttonClicked then
 * reads m_iSelect, which setSelect sets, to run the clear, camera, event or position handler.
 * Those handlers, Quick Populate and Clear All change a key's text, its tooltip and its INI entry
 * together, finding the key number through m_mButton2number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

using VideoOS.Platform;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Client;
using VideoOS.Platform.UI;
using VideoOS.Platform.Proxy.Alarm;

using DALTEDOR.Global;
using DALTEDOR.source.SUT;

namespace DALTEDOR
{
    public class SutSidePanelUserControl : VideoOS.Platform.Client.SidePanelUserControl
    {

        /// <summary>
        /// Opened once in the constructor and used for the control's whole life. The license key is
        /// stored as Licensekey in section SUT, and each assignment is stored under its key number
        /// in section Buttons.
        /// </summary>
        private IniFile m_pIniSut;
        private TextBox m_pTextBox;
        private Label m_pLabel;
    
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Maps key number to button and back. Handlers only receive the sender, so
        /// m_mButton2number turns it into the number used for the tooltip map and the INI key.
        /// Numbers run from 1 to 32.
        /// </summary>
        public Dictionary<Int32, Button> m_mButtonList = new Dictionary<Int32, Button>();
        public Dictionary<Button, Int32> m_mButton2number = new Dictionary<Button, Int32>();

        /// <summary>
        /// Holds one ToolTip per key, stored under the same number as its button. A key's tooltip
        /// text is replaced through this map rather than by making a new ToolTip.
        /// </summary>
        public Dictionary<Int32, ToolTip> m_mToolTipList = new Dictionary<Int32, ToolTip>();
        public Dictionary<ToolTip, Int32> m_mToolTip2number = new Dictionary<ToolTip, Int32>();

        /// <summary>
        /// Only the assignable keys 1 to 27 are added, so Count is 27. That count bounds the loops
        /// in Clear All and Quick Populate, which therefore never touch keys 28 to 32.
        /// </summary>
        private List<Button> m_lButtons = new List<Button>();

        /// <summary>
        /// Holds the last stored license key. Empty means none was read or stored, and the text box
        /// then shows the MAC address instead. licencekeyChanged compares the box against this
        /// value.
        /// </summary>
        private string m_pLicensekey = "";

        /// <summary>
        /// 4 rows of 8 give key numbers 1 to 32. The fixed keys are chosen by number 28 to 32, and
        /// the rows below the grid are placed from these counts.
        /// </summary>
        private int iLines = 4;
        private int iColumns = 8;

        public SutSidePanelUserControl()
        {
            m_pIniSut = new IniFile("sut.ini");
            if (m_pIniSut.KeyExists("Licensekey", "SUT"))
            {
                m_pLicensekey = m_pIniSut.Read("Licensekey", "SUT");
            }

            // Each key is 30 by 30 pixels with a 3 pixel gap, so the key at row r and column c
            // sits at (c*33, r*33). For example, key 10 is row 1, column 1, at (33, 33).
            int iSize = 30;
            int iSpace = 3;

            // Key numbers rise left to right, then top to bottom (number = row*8 + column + 1).
            // These are the same numbers used as INI key names.
            Int32 iButton = 1;
            for (Int32 iRow = 0; iRow < iLines; iRow++)
            {
                for (Int32 iCol = 0; iCol < iColumns; iCol++)
                {

                    Button button1 = new Button();
                    button1.Padding = new Padding(0);
                    button1.Size = new System.Drawing.Size(iSize, iSize);
                    button1.Location = new System.Drawing.Point(iCol* (iSize + iSpace), iRow* (iSize + iSpace));
                    button1.Text = "";

                    ToolTip toolTip = new ToolTip();
                    // Tooltips appear after 1 s, stay for 1 s and reappear after 0.5 s when moving
                    // between keys. ShowAlways shows them even when the hosting form is not
                    // active.
                    toolTip.AutoPopDelay = 1000;
                    toolTip.InitialDelay = 1000;
                    toolTip.ReshowDelay = 500;
                    toolTip.ShowAlways = true;

                    m_mToolTipList[iButton] = toolTip;
                    m_mToolTip2number[toolTip] = iButton;

                    string strButton = "";

                    // Keys 28 to 32 are the right five keys of the bottom row. They get a bold
                    // fixed label and tooltip, are not put into m_lButtons and get no Click
                    // handler here.
                    if (iButton == 28)
                    {
                        button1.Text = "C>";
                        button1.Font = new Font(button1.Font.Name, button1.Font.Size, FontStyle.Bold);
                        toolTip.SetToolTip(button1, "Neueste Alarme schließen");
                    }
                    else if (iButton == 29)
                    {
                        button1.Text = "C<";
                        button1.Font = new Font(button1.Font.Name, button1.Font.Size, FontStyle.Bold);
                        toolTip.SetToolTip(button1, "Älteste Alarme schließen");
                    }
                    else if (iButton == 30)
                    {
                        button1.Text = "N";
                        button1.Font = new Font(button1.Font.Name, button1.Font.Size, FontStyle.Bold);
                        toolTip.SetToolTip(button1, "Umschaltung numerisch / direkt");
                    }
                    else if (iButton == 31)
                    {
                        button1.Text = "H";
                        button1.Font = new Font(button1.Font.Name, button1.Font.Size, FontStyle.Bold);
                        toolTip.SetToolTip(button1, "(Heimat) Position");
                    }
                    else if (iButton == 32)
                    {
                        button1.Text = "D";
                        button1.Font = new Font(button1.Font.Name, button1.Font.Size, FontStyle.Bold);
                        toolTip.SetToolTip(button1, "Dunkelschaltung");
                    }
                    else
                    {

                        //button aus ini lesen und text / tooltip auschreiben wenn Eintrag vorhanden
                        if (m_pIniSut != null)
                        {

                            strButton = "";
                            // A missing Buttons entry leaves strButton empty, so the key shows at
                            // most its numeric block value.
                            if (m_pIniSut.KeyExists(Convert.ToString(iButton), "Buttons"))
                            {
                                strButton = m_pIniSut.Read(Convert.ToString(iButton), "Buttons");
                            }

                            string strNumBlock = "";
                            // For keys in the numeric block, the shared instance supplies a value
                            // string. It is shown on the key and in brackets in the tooltip.
                            if (global.Instance.isNumBlock(iButton))
                            {
                                strNumBlock = global.Instance.getStringFromNumBlockButton(iButton);
                            }

                            //Wert des numkey einfügen...

                            if (button1.Text != "")
                            {
                                if (strNumBlock != "")
                                {
                                    button1.Text = button1.Text + " " + strNumBlock;
                                }
                                else
                                {
                                    button1.Text = button1.Text;
                                }
                                 
                            }
                            else
                            {
                                if (strNumBlock != "")
                                {
                                    // A numeric block key first shows just its value; a stored
                                    // entry with enough parts replaces this text below.
                                    button1.Text = strNumBlock;
                                }
                                else
                                {
                                    button1.Text = "";
                                }

                            }

                            
                            // An entry needs at least three underscore-separated parts to be
                            // shown. Part 0 is the type letter and the parts from 2 on are the
                            // name, which may hold '_', up to the ParentId that ends a position;
                            // the ObjectId and ParentId are never shown.
                            if (strButton != "" || strNumBlock != "")
                            {
                                //laden
                                string[] strArray = strButton.Split('_');
                                // Worked example: "K_<id>_Front_Door" splits into four parts, and
                                // the join takes parts 2 and 3, giving "Front_Door". For
                                // "P_<id>_Gate_<parent>", the P rule drops the last part and gives
                                // "Gate". With two parts or fewer, the key text stays as set above
                                // and only a numeric tooltip is set.
                                if (strArray.Length > 2)
                                {
                                    string sName = string.Join("_", strArray, 2, strArray.Length - (strArray[0] == "P" && strArray.Length > 3 ? 3 : 2));
                                    if (strNumBlock != "")
                                    {
                                        // The key shows only the type letter, plus the numeric
                                        // value when there is one (e.g. "K <value>"). The name
                                        // appears only in the tooltip.
                                        button1.Text = strArray[0] + " " + strNumBlock;

                                        toolTip.SetToolTip(button1, strArray[0] + " " + sName + " [" + strNumBlock + "]");
                                    }
                                    else
                                    {
                                        button1.Text = strArray[0];

                                        toolTip.SetToolTip(button1, strArray[0] + " " + sName);
                                    }

                                    
                                }
                                else
                                {
                                    if (strNumBlock != "")
                                    {
                                        toolTip.SetToolTip(button1, "[" + strNumBlock + "]");

                                    }

                                }

                            }

                        }

                        // Only assignable keys reach this point, so only they are counted in
                        // m_lButtons and react to a click.
                        this.m_lButtons.Add(button1);
                        button1.Click += new EventHandler(this.buttonClicked);

                    }
                    // Every key, fixed or assignable, is added to the control and to both lookup
                    // maps under its number.
                    this.Controls.Add(button1);

                    m_mButtonList[iButton] = button1;
                    m_mButton2number[button1] = iButton;

                    iButton++;

                }
            }

            // quick populate and clear all buttons

            Button button1Add = new Button();
            // Two half-width buttons sit below the grid. Each is 33*8/2-3 = 129 pixels wide at y =
            // 4*33+3 = 135, with Quick Populate at x 0 and Clear All at x 132.
            button1Add.Size = new System.Drawing.Size((iSize + iSpace) * iColumns / 2 - iSpace, iSize);
            button1Add.Location = new System.Drawing.Point(0, iLines * (iSize + iSpace) + iSpace);
            button1Add.Text = "Quick Populate";
            this.Controls.Add(button1Add);
            button1Add.Click += new EventHandler(this.button4populate);

            Button button1Clear = new Button();
            button1Clear.Size = new System.Drawing.Size((iSize + iSpace) * iColumns / 2 - iSpace, iSize);
            button1Clear.Location = new System.Drawing.Point(iColumns / 2 * (iSize + iSpace), iLines * (iSize + iSpace) + iSpace);
            button1Clear.Text = "Clear All";
            this.Controls.Add(button1Clear);
            button1Clear.Click += new EventHandler(this.button4clear);

            // Textbox for License
            m_pLabel = new Label();
            // The label and text box share the next row at y = 5*33+3 = 168. Integer division runs
            // before multiplication, so the label is 264/6*2-3 = 85 wide, and the text box starts
            // at x 264/6*2 = 88 and is 264/8*6-3 = 195 wide.
            m_pLabel.Size = new System.Drawing.Size((iSize + iSpace) * iColumns / 6 * 2 - iSpace, iSize);
            m_pLabel.Location = new System.Drawing.Point(0, (iLines+1) * (iSize + iSpace) + iSpace);
            // The caption follows the global license key, not the value just read from sut.ini
            // into m_pLicensekey.
            if (global.Instance.LicenseKey != null && global.Instance.LicenseKey != "")
            {
                m_pLabel.Text = "Licensekey:";
            }
            else
            {
                m_pLabel.Text = "Kennung:";
            }
            this.Controls.Add(m_pLabel);

            m_pTextBox = new TextBox();
            m_pTextBox.Size = new System.Drawing.Size((iSize + iSpace) * iColumns / 8 * 6 - iSpace, iSize);
            m_pTextBox.Location = new System.Drawing.Point((iSize + iSpace) * iColumns / 6 * 2, (iLines + 1) * (iSize + iSpace) + iSpace);

            // An empty m_pLicensekey means sut.ini had no Licensekey entry in section SUT, or the
            // entry was empty.
            if (m_pLicensekey != "")
            {
                m_pTextBox.Text = m_pLicensekey;
            }
            else
            {
                //nothing has been stored yet so take the MacAddress
                m_pTextBox.Text = global.Instance.MacAddress;
            }

            this.Controls.Add(m_pTextBox);

            // KeyDown and Leave lead to the same comparison. If nothing has changed since the last
            // store, nothing is asked. LostFocus is not used: the question box takes the focus and
            // would ask a second time.
            m_pTextBox.KeyDown += licencekeyChanged;
            m_pTextBox.Leave += licencekeyChanged;

            this.Name = "SutSidePanelUserControl";

            // The overall size is 8*30 + 9*3 = 267 wide and 6*30 + 7*3 = 201 high, which covers
            // the four key rows and the two rows below them.
            Int32 iWidth = iColumns * iSize + (iColumns + 1) * iSpace;
            Int32 iHeight = (iLines + 2) * iSize + (iLines + 3) * iSpace;

            this.Size = new System.Drawing.Size(iWidth, iHeight);

            this.Load += new System.EventHandler(this.SutSidePanelUserControl_Load);
            this.ResumeLayout(false);
        }

        private void SutSidePanelUserControl_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the comparison only on Return. Every other key press only writes the trace line.
        /// </summary>
        private void licencekeyChanged(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                licencekeyChanged();
            }
            Trace.WriteLine("LicenceKey changed");
        }
        /// <summary>
        /// Leave handler: moving focus out of the box runs the same comparison as Return.
        /// </summary>
        private void licencekeyChanged(object sender, EventArgs e)
        {
            licencekeyChanged();
        }
        /// <summary>
        /// Compares the box with the last stored key. On Yes, it writes the INI, updates
        /// m_pLicensekey and the global instance, and sets the caption from the new value, so
        /// storing an empty entry switches the label back to "Kennung:".
        /// </summary>
        private void licencekeyChanged()
        {
            //check if license key has changed
            if (m_pTextBox.Text != m_pLicensekey)
            {
                string messageBoxText = "Licensekey has changed, do you want to store?";
                string caption = "Change Lisense";
                MessageBoxButtons button = MessageBoxButtons.YesNo;
                DialogResult result;

                result = MessageBox.Show(messageBoxText, caption, button);

                if (result == DialogResult.Yes)
                {
                    m_pIniSut.Write("Licensekey", m_pTextBox.Text, "SUT");
                    m_pLicensekey = m_pTextBox.Text;

                    global.Instance.LicenseKey = m_pLicensekey;

                    if (global.Instance.LicenseKey != "")
                    {
                        m_pLabel.Text = "Licensekey:";
                    }
                    else
                    {
                        m_pLabel.Text = "Kennung:";
                    }
                }
                else
                {
                    // On No the box is reset to the stored key, so the next Leave finds no
                    // difference and does not ask again.
                    m_pTextBox.Text = m_pLicensekey;
                }

                // Close is this class's override, which has an empty body, so the panel stays open
                // and keeps its state.
                Close();
            }
            Trace.WriteLine("LicenceKey changed");
        }

        /// <summary>
        /// -1 means no choice. Any value other than the four e_SUTSELECT members checked in
        /// buttonClicked runs no action.
        /// </summary>
        private int m_iSelect = -1;
        public void setSelect(int iSelect)
        {
            m_iSelect = iSelect;
        }

        /// <summary>
        /// ShowDialog blocks until the chooser closes. The chooser is given this control, and the
        /// choice is read from m_iSelect afterwards. m_iSelect is then reset to -1, so a later
        /// click whose dialog sets nothing runs no action.
        /// </summary>
        private void buttonClicked(object sender, EventArgs e)
        {
            //up selection list
            SutSidePanelUserControlAsk oAsk = new SutSidePanelUserControlAsk(this);
            oAsk.ShowDialog();

            //act upon selected action
            if (this.m_iSelect == (int)e_SUTSELECT.CLEAR)
            {
                button2clear(sender, e);
            }
            else if (this.m_iSelect == (int)e_SUTSELECT.CAMERA)
            {
                button4camera(sender, e);
            }
            else if (this.m_iSelect == (int)e_SUTSELECT.EVENT)
            {
                button4event(sender, e);
            }
            else if (this.m_iSelect == (int)e_SUTSELECT.POSITION)
            {
                button4position(sender, e);
            }

            //clear
            this.m_iSelect = -1;
        }

        /// <summary>
        /// Clears one key. The sender is mapped to its number, and the text and tooltip fall back
        /// to the numeric value or to empty. The Buttons entry is then deleted. A sender not in the
        /// map does nothing, and any exception is shown in the platform's exception dialog.
        /// </summary>
        private void button2clear(object sender, EventArgs e)
        {
            //remove assignment
            try {

                Button button = (Button)sender;
                if (m_mButton2number.ContainsKey(button))
                {
                    Int32 iButton = m_mButton2number[button];

                    //reset to only number if tastennummer active

                    string strNumBlock = "";
                    if (global.Instance.isNumBlock(iButton))
                    {
                        strNumBlock = " " + global.Instance.getStringFromNumBlockButton(iButton);
                    }

                    // Unlike the constructor, the cleared text keeps a leading space before the
                    // value (" <value>").
                    m_mButtonList[iButton].Text = strNumBlock;

                    m_mToolTipList[iButton].SetToolTip(button, strNumBlock);

                    if (m_pIniSut != null)
                    {
                        m_pIniSut.DeleteKey(Convert.ToString(iButton), "Buttons");
                    }
                }

            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl", ex);
            }

        }

        /// <summary>
        /// After a Yes, resets keys 1 to m_lButtons.Count, that is 1 to 27, the same way
        /// button2clear resets a single key. The fixed keys 28 to 32 lie outside that range.
        /// </summary>
        private void button4clear(object sender, EventArgs e)
        {
            string messageBoxText = "Are you sure you want to clarify the assignment of all buttons?";
            string caption = "Clear All";
            MessageBoxButtons button = MessageBoxButtons.YesNo;
            DialogResult result;

            result = MessageBox.Show(messageBoxText, caption, button);

            if (result == DialogResult.Yes)
            {
                for (Int32 iButton = 1; iButton <= this.m_lButtons.Count; iButton++)
                {

                    string strNumBlock = "";
                    if (global.Instance.isNumBlock(iButton))
                    {
                        strNumBlock = " " + global.Instance.getStringFromNumBlockButton(iButton);
                    }

                    m_mButtonList[iButton].Text = strNumBlock;

                    m_mToolTipList[iButton].SetToolTip(m_mButtonList[iButton], strNumBlock);

                    if (m_pIniSut != null)
                    {
                        m_pIniSut.DeleteKey(Convert.ToString(iButton), "Buttons");
                    }
                }
                Close();
            }

        }
        /// <summary>
        /// After a Yes, assigns cameras first and then trigger events to consecutive keys from 1,
        /// in the iteration order of the two global lists. Both loops share one counter.
        /// </summary>
        private void button4populate(object sender, EventArgs e)
        {
            string messageBoxText = "Are you sure you want to quick polupate all the buttons? Everything is overwritten!";
            string caption = "Quick Populate";
            MessageBoxButtons button = MessageBoxButtons.YesNo;
            DialogResult result;

            result = MessageBox.Show(messageBoxText, caption, button);

            if (result == DialogResult.Yes)
            {

                //some might not be populated as not enough buttons exist, or not enough entities exist...
                Int32 iButton = 1;
                // Worked example: with 20 cameras and 10 events, cameras take keys 1 to 20 and
                // events take keys 21 to 27. The last three events are skipped because iButton has
                // passed 27. Keys after the last entity keep their earlier text and INI entries.
                foreach (KeyValuePair<string, VideoOS.Platform.Item> oCam in global.Instance.m_mCameraList)
                {
                    if (iButton <= this.m_lButtons.Count)
                    {
                        string strNumBlock = "";
                        if (global.Instance.isNumBlock(iButton))
                        {
                            strNumBlock = " " + global.Instance.getStringFromNumBlockButton(iButton);
                        }

                        m_mButtonList[iButton].Text = "K" + strNumBlock;

                        m_mToolTipList[iButton].SetToolTip(m_mButtonList[iButton], "K " + oCam.Value.Name);

                        if (m_pIniSut != null)
                        {
                            // Writes the K_ObjectId_Name layout that the constructor splits when
                            // the panel is built again.
                            m_pIniSut.Write(Convert.ToString(iButton), "K_" + oCam.Value.FQID.ObjectId.ToString() + "_" + oCam.Value.Name, "Buttons");
                        }
                    }


                    iButton++;
                }


                foreach (KeyValuePair<string, VideoOS.Platform.Item> oEvent in global.Instance.m_mEventList)
                {
                    if (iButton <= this.m_lButtons.Count)
                    {

                        string strNumBlock = "";
                        if (global.Instance.isNumBlock(iButton))
                        {
                            strNumBlock = " " + global.Instance.getStringFromNumBlockButton(iButton);
                        }

                        m_mButtonList[iButton].Text = "E" + strNumBlock;

                        m_mToolTipList[iButton].SetToolTip(m_mButtonList[iButton], "E " + oEvent.Value.Name);

                        if (m_pIniSut != null)
                        {
                            // Writes the same three-part E_ObjectId_Name layout, so the reload
                            // shows "E" and the event name.
                            m_pIniSut.Write(Convert.ToString(iButton), "E_" + oEvent.Value.FQID.ObjectId.ToString() + "_" + oEvent.Value.Name, "Buttons");
                        }
                    }
                    iButton++;
                }
                Close();

            }

        }

        /// <summary>
        /// Opens the platform item picker over all configuration items, filtered to trigger events.
        /// On OK, the key shows "E" plus the numeric value and the INI gets E_ObjectId_Name. On
        /// Cancel, key, tooltip and INI stay as they were.
        /// </summary>
        private void button4event(object sender, EventArgs e)
        {


            try
            {

                Button button = (Button)sender;
                if (m_mButton2number.ContainsKey(button))
                {
                    Int32 iButton = m_mButton2number[button];

                    ItemPickerForm oForm = new ItemPickerForm();

                    oForm.TopLabel = "";
                    // The picker's title bar reads "Ereignis auf Taste", and its top label is
                    // empty.
                    oForm.TopLevelControl.Text = "Ereignis auf Taste";

                    oForm.KindFilter = Kind.TriggerEvent;
                    oForm.AutoAccept = true;
                    oForm.Init(Configuration.Instance.GetItems());

                    if (oForm.ShowDialog() == DialogResult.OK)
                    {
                        //write into button ... 

                        VideoOS.Platform.Item oItem = oForm.SelectedItem;
                        global.Instance.addToLog(oItem.Name + " " + oItem.FQID.ObjectId.ToString());

                        string strNumBlock = "";
                        if (global.Instance.isNumBlock(iButton))
                        {
                            strNumBlock = " " + global.Instance.getStringFromNumBlockButton(iButton);
                        }


                        // This text keeps the leading space from strNumBlock, like the Quick
                        // Populate texts.
                        button.Text = "E" + strNumBlock;

                        m_mToolTipList[iButton].SetToolTip(button, "E " + oItem.Name);

                        if (m_pIniSut != null)
                        {
                            m_pIniSut.Write(Convert.ToString(iButton), "E_" + oItem.FQID.ObjectId.ToString() + "_" + oItem.Name, "Buttons");
                        }
                    }
                    oForm.Dispose();
                }

            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Event", ex);
            }

        }

        /// <summary>
        /// Works like button4event but for cameras. For a numeric key, the text joins "K." and the
        /// value with no space, and the tooltip puts the value after the camera name.
        /// </summary>
        private void button4camera(object sender, EventArgs e)
        {

            try
            {
                Button button = (Button)sender;
                if (m_mButton2number.ContainsKey(button))
                {
                    Int32 iButton = m_mButton2number[button];

                    ItemPickerForm oForm = new ItemPickerForm();

                    oForm.KindFilter = Kind.Camera;
                    oForm.AutoAccept = true;
                    oForm.TopLabel = "";
                    oForm.TopLevelControl.Text = "Kamera auf Taste";

                    oForm.Init(Configuration.Instance.GetItems());

                    if (oForm.ShowDialog() == DialogResult.OK)
                    {
                        //write into button ... 

                        VideoOS.Platform.Item oItem = oForm.SelectedItem;
                        global.Instance.addToLog(oItem.Name + " " + oItem.FQID.ObjectId.ToString());

                        // The key-value string is fetched before the isNumBlock check, but it is
                        // only used, on the button and the tooltip, for numeric keys.
                        string strNumBlock = global.Instance.getStringFromNumBlockButton(iButton);
                        if (global.Instance.isNumBlock(iButton))
                        {
                            // Example: a numeric key becomes "K.<value>", whereas the constructor
                            // shows "K <value>" for the same entry after a reload.
                            button.Text = "K." + strNumBlock;
                        }
                        else
                        {
                            button.Text = "K";
                        }

                        m_mToolTipList[iButton].SetToolTip(button, "K " + oItem.Name + (global.Instance.isNumBlock(iButton) ? " " + strNumBlock : ""));

                        if (m_pIniSut != null)
                        {
                            m_pIniSut.Write(Convert.ToString(iButton), "K_" + oItem.FQID.ObjectId.ToString() + "_" + oItem.Name, "Buttons");
                        }

                    }
                    oForm.Dispose();
                }



            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Camera", ex);
            }
        }

        /// <summary>
        /// Works like the camera handler but for presets. It also keeps the preset's ParentId,
        /// which is logged with the ObjectId and written as the last INI part.
        /// </summary>
        private void button4position(object sender, EventArgs e)
        {

            try
            {
                Button button = (Button)sender;
                if (m_mButton2number.ContainsKey(button))
                {
                    Int32 iButton = m_mButton2number[button];

                    ItemPickerForm oForm = new ItemPickerForm();

                    oForm.KindFilter = Kind.Preset;
                    oForm.AutoAccept = true;
                    oForm.TopLabel = "";
                    oForm.TopLevelControl.Text = "Position auf Taste";

                    oForm.Init(Configuration.Instance.GetItems());

                    if (oForm.ShowDialog() == DialogResult.OK)
                    {
                        //write into button ...

                        VideoOS.Platform.Item oItem = oForm.SelectedItem;
                        global.Instance.addToLog(oItem.Name + " " + oItem.FQID.ObjectId.ToString() + "-" + oItem.FQID.ParentId.ToString());

                        string strNumBlock = global.Instance.getStringFromNumBlockButton(iButton);

                        if (global.Instance.isNumBlock(iButton))
                        {
                            // For a numeric key, the text is "P.<value>" and the tooltip ends with
                            // "- <value>"; otherwise the tooltip ends with a bare "-".
                            button.Text = "P." + strNumBlock;

                            m_mToolTipList[iButton].SetToolTip(button, "Pos. " + oItem.Name + "- " + strNumBlock);
                        }
                        else
                        {
                            button.Text = "P";

                            m_mToolTipList[iButton].SetToolTip(button, "Pos. " + oItem.Name + "-");
                        }


                        if (m_pIniSut != null)
                        {
                            // Layout P_<ObjectId>_<Name>_<ParentId>. A name containing '_' still
                            // reloads whole, because the constructor's join for P entries runs
                            // from part 2 up to the part before ParentId.
                            m_pIniSut.Write(Convert.ToString(iButton), "P_" + oItem.FQID.ObjectId.ToString() + "_" + oItem.Name + "_" + oItem.FQID.ParentId.ToString(), "Buttons");
                        }

                    }
                    // The picker form is disposed whether or not a preset was chosen.
                    oForm.Dispose();
                }


            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Preset", ex);
            }
        }

        /// <summary>
        /// Empty override. It is also what the license prompt, Clear All and Quick Populate call
        /// when they finish, so none of them close anything.
        /// </summary>
        public override void Close()
        {
            //do nothing
        }
        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {

            // The components container is disposed only on an explicit Dispose (disposing true)
            // when it exists. The base class is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SutSidePanelUserControl
            // 
            this.Name = "SutSidePanelUserControl";
            this.Size = new System.Drawing.Size(142, 10);
            this.Load += new System.EventHandler(this.SutSidePanelUserControl_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
