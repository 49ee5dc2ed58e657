using System;

namespace DALTEDOR.Background
{
	/// <summary>
	/// Runs for the client's session. Its Close tells the handlers and the LogicServer that the
	/// client is closing.
	/// </summary>
	public class DALTEDORBackgroundPlugin : VideoOS.Platform.Background.BackgroundPlugin
	{
		public override Guid Id
		{
			get { return DALTEDORDefinition.DALTEDORBackgroundPlugin; }
		}

		public override string Name
		{
			get { return "DALTEDOR BackgroundPlugin"; }
		}

		public override void Init()
		{
		}

		public override void Close()
		{
			DALTEDOR.Global.global.b_background_close = true;
		}
	}
}
