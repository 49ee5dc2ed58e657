/*
 * Registers the view item type "SDCplugin", taking its Id and icon from DALTEDORDefinition, and
 * creates a manager on each GenerateViewItemManager call. Apart from that it only writes trace
 * lines.
 */
using System;
using System.Diagnostics;

using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
    /// <summary>
    /// Registers the view item type. Each placed item gets its own DALTEDORViewItemManager.
    /// </summary>
    public class DALTEDORViewItemPlugin : ViewItemPlugin
    {
        public DALTEDORViewItemPlugin()
        {
            // The constructor and Init write the same line, so a plugin that is constructed and
            // then initialised traces it twice.
            Trace.WriteLine("# User logged in");
        }

        public override void Init()
        {
            Trace.WriteLine("# User logged in");
        }

        public override void Close()
        {
            Trace.WriteLine("User logged out");
        }

        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORViewItemPlugin; }
        }

        public override System.Drawing.Image Icon
        {
            get { return DALTEDORDefinition.TreeNodeImage; }
        }

        public override string Name
        {
            get { return "SDCplugin"; }
        }

        public override ViewItemManager GenerateViewItemManager()
        {
            return new DALTEDORViewItemManager();
        }
    }
}
