/*
 * Registers a client side panel named "SUT configuration" under a fixed Guid. Each call to
 * GenerateUserControl returns a new SutSidePanelUserControl, and the place list puts the panel
 * only in the built-in Live workspace in its Normal state. Init and Close have empty bodies, so
 * all working state lives in the user control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VideoOS.Platform;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Client;


namespace DALTEDOR
{
    public class SutSidePanelPlugin : VideoOS.Platform.Client.SidePanelPlugin
    {
        internal static Guid SutSidePanel = new Guid("5ab92cf1-69f6-48ab-a963-d6f9aafbf580");

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override SidePanelUserControl GenerateUserControl()
        {
            return new SutSidePanelUserControl();
        }

        public override Guid Id
        {
            get { return SutSidePanel; }
        }

        public override string Name
        {
            get { return "SUT configuration"; }
        }

        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            get
            {
                // Returns one place only. The panel does not appear in other workspaces or states.
                return new List<SidePanelPlaceDefinition>
                {
                    new SidePanelPlaceDefinition
                    {
                        WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId,
                        WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal }
                    },
                };
            }
        }
    }
}
