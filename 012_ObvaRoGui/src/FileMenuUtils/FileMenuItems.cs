/*
 * Holds the six file menu items and the window to wire up; each may stay null so that it is
 * skipped.
 */
namespace ObvaRo.Gui.FileMenuUtils
{
	public class FileMenuItems<TMenuItem, TWindow>
	{
		public TMenuItem New { get; set; }
		public TMenuItem Open { get; set; }
		public TMenuItem Save { get; set; }
		public TMenuItem SaveAs { get; set; }
		public TMenuItem Close { get; set; }
		public TMenuItem Exit { get; set; }

		public TWindow Window { get; set; }
	}
}
