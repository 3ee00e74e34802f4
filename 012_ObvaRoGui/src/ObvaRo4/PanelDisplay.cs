using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>
    /// Dot-matrix display like the device's front panel: PortGrid[0] columns of PortGrid[1] cells, each cell five
    /// column bytes of eight dots (bit 0 at the top), one cell gap dot apart. Cell k is column k / rows, row k % rows.
    /// Every dot is drawn MagFactor pixels square, inside LeftBorder and TopBorder.
    /// </summary>
    public class PanelDisplay : Control
    {
        private int magFactor = 1;

        public PanelDisplay()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        public byte[][] DisplayBytes { get; set; }
        public string DisplayText { get; set; }
        public int LeftBorder { get; set; }
        public int TopBorder { get; set; }
        public Brush DisplayOnBrush { get; set; } = Brushes.Black;
        public Brush DisplayOffBrush { get; set; } = Brushes.Gainsboro;
        public int[] PortGrid { get; set; } = { 16, 2 };

        public int MagFactor
        {
            get { return magFactor; }
            set
            {
                magFactor = value;
                Size = new Size(2 * LeftBorder + (6 * PortGrid[0] - 1) * value, 2 * TopBorder + (9 * PortGrid[1] - 1) * value);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int rows = PortGrid[1], dot = magFactor > 2 ? magFactor - 1 : magFactor;
            for (int cell = 0; cell < PortGrid[0] * rows; cell++)
            {
                byte[] columns = DisplayBytes != null && cell < DisplayBytes.Length ? DisplayBytes[cell] : null;
                for (int c = 0; c < 5; c++)
                    for (int bit = 0; bit < 8; bit++)
                    {
                        bool on = columns != null && c < columns.Length && (columns[c] & (1 << bit)) != 0;
                        e.Graphics.FillRectangle(on ? DisplayOnBrush : DisplayOffBrush, LeftBorder + (cell / rows * 6 + c) * magFactor,
                            TopBorder + (cell % rows * 9 + bit) * magFactor, dot, dot);
                    }
            }
        }
    }
}
