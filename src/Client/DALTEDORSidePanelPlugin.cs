/*
 * Registers a side panel named "DALTEDOR Side panel". Its control takes no arguments, and
 * GenerateWpfUserControl creates a new one on each call.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
    public class DALTEDORSidePanelPlugin : SidePanelPlugin
    {
        private List<SidePanelPlaceDefinition> _sidePanelPlaceDefinitions;

        #region Class constructors

        public DALTEDORSidePanelPlugin()
        {

        }
        #endregion

        public override void Init()
        {
            // Fills the private field with one place, the Live workspace in the Maximized state;
            // SidePanelPlaceDefinitions does not read this field.
            _sidePanelPlaceDefinitions = new List<SidePanelPlaceDefinition>();
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition()
            {
                WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId,
                WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Maximized },
            });
        }

        public override void Close()
        {
        }

        /// <summary>
        /// The returned control keeps no state, so nothing is shared between the instances made
        /// here.
        /// </summary>
        public override SidePanelWpfUserControl GenerateWpfUserControl()
        {
            return new DALTEDORSidePanelWpfUserControl();
        }
        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORSidePanel; }
        }


        public override string Name
        {
            get { return "DALTEDOR Side panel"; }
        }

        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            get
            {
                // Builds a new list on every read with one place, the built-in Live workspace in
                // its Normal state, so the result does not depend on whether Init has run.
                return new List<SidePanelPlaceDefinition>()
                {
                    new SidePanelPlaceDefinition()
                    {
                        WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId,
                        WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Normal },
                    },
                };
            }
        }
    }
}
