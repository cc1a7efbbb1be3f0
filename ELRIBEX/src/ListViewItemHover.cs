using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// A ListView that, while the mouse rests on an item carrying a cull note (the red rows), shows
	/// that note in a tooltip.
	/// </summary>
	public class ListViewItemHover : ListView
	{
		private ToolTip m_toolTip = new ToolTip();

		protected override void OnItemMouseHover(ListViewItemMouseHoverEventArgs e)
		{
			base.OnItemMouseHover(e);
			string note = "";
			if (e.Item != null && e.Item.Tag is SymbolDataStruct)
			{
				note = ((SymbolDataStruct)e.Item.Tag).CullNote ?? "";
			}
			m_toolTip.SetToolTip(this, note);
		}
	}
}
