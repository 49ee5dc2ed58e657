using System;
using System.Windows.Forms;
using DALTEDOR.source.SUT;

namespace DALTEDOR.source.SUT
{
    public partial class SutSidePanelUserControlAsk : Form
    {
        private SutSidePanelUserControl m_uc;

        public SutSidePanelUserControlAsk(SutSidePanelUserControl uc)
        {
            this.m_uc = uc;
            InitializeComponent();
        }

        /// <summary>
        /// Each button passes a code to setSelect and closes: 1 cameras, 2 events, 3 positions, 0
        /// clear.
        /// </summary>
        private void pbCameras_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(1);
            Close();
        }

        private void pbEvents_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(2);
            Close();
        }

        /// <summary>
        /// Wired to the positions button.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(3);
            Close();
        }

        private void pbClear_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(0);
            Close();
        }
    }
}
