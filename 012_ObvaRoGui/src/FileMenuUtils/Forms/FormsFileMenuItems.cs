/*
 * Binds the generic file-menu item set to WinForms menu items and forms.
 */
using System.Windows.Forms;

namespace ObvaRo.Gui.FileMenuUtils.Forms
{
	public class FormsFileMenuItems : FileMenuItems<ToolStripMenuItem, Form>
	{
	}
}
