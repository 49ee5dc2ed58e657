/*
 * Registers a settings panel titled "SDCplugin" and holds the properties its control edits.
 * GenerateUserControl passes this plugin to a new DALTEDORSettingsPanelControl, which reads and
 * writes properties through it. Init loads the stored properties and TrySaveChanges saves them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
    public class DALTEDORSettingsPanelPlugin : SettingsPanelPlugin
    {
        private UserControl _userControl;
        private List<SidePanelPlaceDefinition> _sidePanelPlaceDefinitions;

        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORSettingsPanel; }
        }

        public override string Title
        {
            get { return "SDCplugin"; }
        }

        public override void Close()
        {
        }

        public override void CloseUserControl()
        {
            // Drops the reference to the control; the next GenerateUserControl call builds a new
            // one and stores it here.
            _userControl = null;
        }

        public override UserControl GenerateUserControl()
        {
            _userControl = new DALTEDORSettingsPanelControl(this);
            return _userControl;
        }

        #region Class constructors

        public DALTEDORSettingsPanelPlugin()
        {
        }

        public override void Init()
        {
            // Builds two places, the built-in Live and Playback workspaces, each in the Normal
            // state, and keeps them in the field.
            _sidePanelPlaceDefinitions = new List<SidePanelPlaceDefinition>();
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition()
            {
                WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId,
                WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Normal },
            });
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition()
            {
                WorkSpaceId = ClientControl.PlaybackBuildInWorkSpaceId,
                WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Normal }
            });

            LoadProperties(false);
        }
        #endregion

        /// <summary>
        /// Always returns true with an empty message, so the control that calls this never reaches
        /// its MessageBox.
        /// </summary>
        public override bool TrySaveChanges(out string errorMessage)
        {
            SaveProperties(false);
            errorMessage = string.Empty;
            return true;
        }
    }
}
