using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR
{
    /// <summary>
    /// Plugin class for LsSidePanel plugin.
    /// </summary>
    public class LsSidePanelPlugin : SidePanelPlugin
    {
        /// <summary>
        /// Returned by Id; the client identifies this side panel by it, so it must stay the same
        /// across builds.
        /// </summary>
        internal static Guid LsSidePanel = new Guid("5bb92cf1-69f6-48ab-a963-d6f9abfbf580");

        /// <summary>
        /// Called when the plugin is loaded.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Close the plugin.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Gets the user control for the given SidePanel.
        /// </summary>
        /// <returns>The side panel user control.</returns>
        public override SidePanelUserControl GenerateUserControl()
        {
            // A new control per call, each reading the INI file in its constructor.
            return new LsSidePanelUserControl();
        }

        /// <summary>
        /// Id of the SidePanel.
        /// </summary>
        public override System.Guid Id
        {
            get { return LsSidePanel; }
        }

        /// <summary>
        /// The Name property is used at design time to identify a specific SidePanel managed by the plugin.
        /// </summary>
        public override string Name
        {
            get
            {
                return "DALTEDOR remote enabled (not editable)";
            }
        }

        /// <summary>
        /// Return the SidePanel placement definitions
        /// </summary>
        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            get
            {
                List<SidePanelPlaceDefinition> defs = new List<SidePanelPlaceDefinition>();
                // Shown only in the built-in Live workspace while it is in Setup state.
                defs.Add(new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Setup } });
                return defs;
            }
        }
    }
}
