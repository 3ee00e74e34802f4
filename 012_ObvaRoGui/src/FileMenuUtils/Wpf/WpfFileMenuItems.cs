/*
 * Binds the generic menu item holder to the WPF MenuItem and Window types.
 */
using System.Windows.Controls;
using System.Windows;

namespace ObvaRo.Gui.FileMenuUtils.Wpf
{
	public class WpfFileMenuItems : FileMenuItems<MenuItem, Window>
	{
	}
}
