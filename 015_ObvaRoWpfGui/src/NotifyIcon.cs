using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.WpfGui
{
  /// <summary>
  /// Tray icon for a WPF window: the Windows Forms NotifyIcon, with its menu given as a ContextMenuStrip.
  /// </summary>
  public class NotifyIcon
  {
    readonly System.Windows.Forms.NotifyIcon icon;

    public NotifyIcon(IContainer container) {
      icon = new System.Windows.Forms.NotifyIcon(container);
    }

    public ContextMenuStrip ContextMenu {
      get => icon.ContextMenuStrip;
      set => icon.ContextMenuStrip = value;
    }

    public Icon Icon {
      get => icon.Icon;
      set => icon.Icon = value;
    }

    public string Text {
      get => icon.Text;
      set => icon.Text = value;
    }

    public bool Visible {
      get => icon.Visible;
      set => icon.Visible = value;
    }

    public event EventHandler DoubleClick {
      add => icon.DoubleClick += value;
      remove => icon.DoubleClick -= value;
    }
  }
}
