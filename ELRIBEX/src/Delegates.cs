using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// Delegates the loader threads pass to Invoke, so the lists and trees change on the UI thread.
	/// </summary>
	public delegate void AddItemDelegate(ListViewItem lvItem);
	public delegate void SelectItemDelegate(int index);
	public delegate void AddNodeDelegate(TreeNode parentNode, TreeNode newNode);
	public delegate void SelectNodeDelegate(TreeNode node);
	public delegate void AddEditItemDelegate(ListViewItem lvItem);
	public delegate void SelectEditItemDelegate(int index);
}
