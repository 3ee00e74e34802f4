/*
 * Connects WPF menu items and a window to the shared file menu logic. For each item that is set,
 * the constructor checks that the operations it will call exist, throwing
 * InvalidOperationException if they do not. It then subscribes the item's event to the matching
 * handler, and skips unset items.
 */
using System;
using System.Windows;

namespace ObvaRo.Gui.FileMenuUtils.Wpf
{
	public class WpfFileMenuLogic : FileMenuLogic
	{
		/// <summary>
		/// The base constructor checks ops first, so a null ops throws before a null items does.
		/// </summary>
		public WpfFileMenuLogic(WpfFileMenuItems items, FileMenuOperations ops) : base(ops)
		{
			if (items == null) throw new ArgumentNullException(nameof(items));

			if (items.New != null) {
				if (ops.New == null) {
					throw new InvalidOperationException("Missing New operation");
				}
				items.New.Click += (s, ea) => OnNew();
			}
			if (items.Open != null) {
				if (!ops.CanLoad) {
					throw new InvalidOperationException("Missing one or more load operations");
				}
				items.Open.Click += (s, ea) => OnOpen();
			}
			if (items.Save != null || items.SaveAs != null) {
				if (!ops.CanSave) {
					throw new InvalidOperationException("Missing one or more of the save operations");
				}
			}
			if (items.Save != null) {
				items.Save.Click += (s, ea) => OnSave();
			}
			if (items.SaveAs != null) {
				items.SaveAs.Click += (s, ea) => OnSaveAs();
			}
			if (items.Close != null) {
				if (ops.Close == null) {
					throw new InvalidOperationException("Missing Close operation");
				}
				items.Close.Click += (s, ea) => OnClose();
			}
			if (items.Exit != null || items.Window != null) {
				if (ops.Exit == null) {
					throw new InvalidOperationException("Missing Exit operation");
				}
			}
			if (items.Exit != null) {
				items.Exit.Click += (s, ea) => OnExit(ea);
			}
			if (items.Window != null) {
				// Closing the window goes through the same exit path as the Exit item, passing its
				// event args on to ops.Exit.
				items.Window.Closing += (s, ea) => OnExit(ea);
			}
		}
	}
}
