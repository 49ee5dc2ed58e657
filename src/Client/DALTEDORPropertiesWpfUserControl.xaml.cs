using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DALTEDOR.Client
{
	public partial class DALTEDORPropertiesWpfUserControl
	{
		private DALTEDORViewItemManager _viewItemManager;

		public DALTEDORPropertiesWpfUserControl(DALTEDORViewItemManager viewItemManager)
		{
			_viewItemManager = viewItemManager;
			InitializeComponent();
		}

		#region IPropertiesWpfUserControl

		public override void Init()
		{
			if (_viewItemManager.ConfigItems != null)
				FillContent(_viewItemManager.ConfigItems, _viewItemManager.SelectedId);
		}

		public override void Close()
		{
		}
		#endregion

		/// <summary>
		/// Rebuilds the combo box from config. Selection is set only when an item's ObjectId equals
		/// selectedId, and setting SelectedItem raises SelectionChanged, which writes SelectedId back
		/// and saves.
		/// </summary>
		internal void FillContent(List<VideoOS.Platform.Item> config, Guid selectedId)
		{
			comboBoxID.Items.Clear();
			ComboBoxNode nodeToSelected = null;
				
			foreach (VideoOS.Platform.Item item in config)
			{
				ComboBoxNode node = new ComboBoxNode(item);
				comboBoxID.Items.Add(node);
				if (node.Item.FQID.ObjectId == selectedId)
					nodeToSelected = node;
			}

			// Select current selected item
			if (nodeToSelected != null)
				comboBoxID.SelectedItem = nodeToSelected;
		}

		private void comboBoxID_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_viewItemManager.SelectedId = ((ComboBoxNode)comboBoxID.SelectedItem).Item.FQID.ObjectId;
		}
	}

	/// <summary>
	/// Wraps an Item so the combo box shows its Name through ToString.
	/// </summary>
	internal class ComboBoxNode
	{
		internal VideoOS.Platform.Item Item { get; private set; }

		internal ComboBoxNode(VideoOS.Platform.Item item)
		{
			Item = item;
		}

		public override string ToString()
		{
			return Item.Name;
		}
	}
}
