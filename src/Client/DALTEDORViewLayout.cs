/*
 * Gives the client a view layout named DALTEDOR, known by the definition's fixed layout id.
 */
using System;

namespace DALTEDOR.Client
{
	public class DALTEDORViewLayout : VideoOS.Platform.Client.ViewLayout
	{
		public override Guid Id
		{
			get { return DALTEDORDefinition.DALTEDORViewLayoutId; }
		}

		public override string DisplayName
		{
			get { return "DALTEDOR"; }
		}
	}
}
