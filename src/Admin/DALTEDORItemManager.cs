using System;

namespace DALTEDOR.Admin
{
	/// <summary>
	/// Manages the plugin's items of one kind in the configuration tree.
	/// </summary>
	public class DALTEDORItemManager : VideoOS.Platform.Admin.ItemManager
	{
		private Guid _kind;

		public DALTEDORItemManager(Guid kind)
		{
			_kind = kind;
		}
	}
}
