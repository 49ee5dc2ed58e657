/*
 * A small form of four buttons that reports the chosen e_SUTSELECT value, cast to int, to the
 * SutSidePanelUserControl it was built with, then closes itself.
 */
using System;
using System.Windows.Forms;
using DALTEDOR.source.SUT;

namespace DALTEDOR.source.SUT
{
    public partial class SutSidePanelUserControlAsk : Form
    {
        /// <summary>
        /// Panel that receives the selection; every click handler dereferences it, so it has to be
        /// set from the constructor.
        /// </summary>
        private SutSidePanelUserControl m_uc;

        public SutSidePanelUserControlAsk(SutSidePanelUserControl uc)
        {
            this.m_uc = uc;
            InitializeComponent();
        }

        /// <summary>
        /// Each button passes its e_SUTSELECT action to setSelect and closes.
        /// </summary>
        private void pbCameras_Click(object sender, EventArgs e)
        {
            m_uc.setSelect((int)e_SUTSELECT.CAMERA);
            Close();
        }

        private void pbEvents_Click(object sender, EventArgs e)
        {
            m_uc.setSelect((int)e_SUTSELECT.EVENT);
            Close();
        }

        private void pbPosition_Click(object sender, EventArgs e)
        {
            m_uc.setSelect((int)e_SUTSELECT.POSITION);
            Close();
        }

        private void pbClear_Click(object sender, EventArgs e)
        {
            m_uc.setSelect((int)e_SUTSELECT.CLEAR);
            Close();
        }
    }
}
