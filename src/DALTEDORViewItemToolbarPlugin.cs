/*
 * Declares a view item toolbar plug-in named DALTEDOR, known by the definition's fixed toolbar
 * plug-in id.
 */
using System;

namespace DALTEDOR
{
	public class DALTEDORViewItemToolbarPlugin : VideoOS.Platform.Client.ViewItemToolbarPlugin
	{
		public override Guid Id
		{
			get { return DALTEDORDefinition.DALTEDORViewItemToolbarPluginId; }
		}

		public override string Name
		{
			get { return "DALTEDOR"; }
		}
	}
}
