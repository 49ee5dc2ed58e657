using System;
using System.Collections.Generic;

using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
	public class DALTEDORViewItemManager : ViewItemManager
	{
		private Guid _someid;
		private string _someName;
		private List<VideoOS.Platform.Item> _configItems;

		public DALTEDORViewItemManager()
			: base("DALTEDORViewItemManager")
		{
		}

		/// <summary>
		/// Restores the saved selection only after the config items are loaded, so SomeId can
		/// resolve a name. new Guid throws FormatException on a stored value that is not a GUID.
		/// </summary>
		public override void PropertiesLoaded()
		{
			string saveGuid = GetProperty("SelectedGUID"); 
			_configItems = Configuration.Instance.GetItemConfigurations(DALTEDORDefinition.DALTEDORPluginId, null, DALTEDORDefinition.DALTEDORKind);
			if (saveGuid != null && _configItems != null)
			{
				SomeId = new Guid(saveGuid);
			}
		}

		public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
		{
			return new DALTEDORViewItemWpfUserControl(this);	
		}

		public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
		{
			return new DALTEDORPropertiesWpfUserControl(this);
		}

		public List<VideoOS.Platform.Item> ConfigItems
		{
			get
			{
				return _configItems;
			}
		}

		public Guid SomeId
		{
			get
			{
				return _someid;
			}
			// Each set writes the property and saves it. SomeName changes only when a config
			// item's ObjectId matches; otherwise the previous name is kept.
			set
			{
				_someid = value;
				SetProperty("SelectedGUID", _someid.ToString());
				if (_configItems != null)
				{
					foreach (VideoOS.Platform.Item item in _configItems)
					{
						if (item.FQID.ObjectId == _someid)
						{
							SomeName = item.Name;
						}
					}
				}
				SaveProperties();
			}
		}

		public string SomeName
		{
			get
			{
				return _someName;
			}
			set
			{
				_someName = value;
			}
		}
	}
}
