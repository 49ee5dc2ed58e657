using System;
using System.Collections.Generic;

using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR.Client
{
	public class DALTEDORViewItemManager : ViewItemManager
	{
		private Guid _selectedId;
		private string _selectedName;
		private List<VideoOS.Platform.Item> _configItems;

		public DALTEDORViewItemManager()
			: base("DALTEDORViewItemManager")
		{
		}

		/// <summary>
		/// Restores the saved selection only after the config items are loaded, so SelectedId can
		/// resolve a name. new Guid throws FormatException on a stored value that is not a GUID.
		/// </summary>
		public override void PropertiesLoaded()
		{
			string saveGuid = GetProperty("SelectedGUID"); 
			_configItems = Configuration.Instance.GetItemConfigurations(DALTEDORDefinition.DALTEDORPluginId, null, DALTEDORDefinition.DALTEDORKind);
			if (saveGuid != null && _configItems != null)
			{
				SelectedId = new Guid(saveGuid);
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

		public Guid SelectedId
		{
			get
			{
				return _selectedId;
			}
			// Each set writes the property and saves it. SelectedName changes only when a config
			// item's ObjectId matches; otherwise the previous name is kept.
			set
			{
				_selectedId = value;
				SetProperty("SelectedGUID", _selectedId.ToString());
				if (_configItems != null)
				{
					foreach (VideoOS.Platform.Item item in _configItems)
					{
						if (item.FQID.ObjectId == _selectedId)
						{
							SelectedName = item.Name;
						}
					}
				}
				SaveProperties();
			}
		}

		public string SelectedName
		{
			get
			{
				return _selectedName;
			}
			set
			{
				_selectedName = value;
			}
		}
	}
}
