/*
 * Draws a ModulatedSignal on a canvas in a scroll viewer: pulses as red-edged filled rectangles,
 * gaps as transparent rectangles on a baseline, pauses as yellow lines, and a millisecond grid on
 * top. Resizing, wheel zoom and the mode buttons change the canvas width and call Redraw. Redraw
 * queues DisplaySignal at idle priority. DisplaySignal resets the scale and the shared xPos/yPos
 * cursor through InitDrawing, and then each Draw method places its shapes at the cursor and
 * advances xPos. Linear mode draws the whole transmission on one row. Stacked mode gives each
 * packet kind its own row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ObvaRo.IR;
using Line = System.Windows.Shapes.Line;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ObvaRo.Gui.SignalView.WpfSignalViewer
{
    /// <summary>
    /// Provides a control in which a modulated signal is drawn.
    /// </summary>
    public partial class SignalViewer
    {
        //constants
        private const int LINEAR_SIGNAL_HEIGHT  = 90;
        /// <summary>
        /// Row height in stacked mode, smaller than the linear row so that several rows fit.
        /// </summary>
        private const int STACKED_SIGNAL_HEIGHT = 50;
        /// <summary>
        /// Space above the first row, kept for the grid's millisecond labels.
        /// </summary>
        private const int AXIS_HEIGHT = 18;

        //colours
        private Brush borderBrush   = new SolidColorBrush(Colors.Red);
        private Brush pulseFillBrush = new SolidColorBrush(Color.FromArgb(150,150,0,0));
        /// <summary>
        /// Fully transparent rather than null, so gap rectangles still receive mouse events and
        /// show tooltips.
        /// </summary>
        private Brush gapFillBrush   = new SolidColorBrush(Color.FromArgb(0,0,0,0));
        private Brush  pauseBrush   = new SolidColorBrush(Colors.Yellow);
        private Brush gridBrush    = new SolidColorBrush(Color.FromArgb(100,200,200,200));

        //Sizing and positional variables
        private readonly double zoomFactor = 1.5;
        private readonly int xBorder = 5;   // maintain 5 pixels either side of drawing
        private readonly int yBorder = 10;  // maintain 10 pixels either side of drawing
        /// <summary>
        /// Reassigned from the view mode in InitDrawing on every draw.
        /// </summary>
        private double signalHeight = LINEAR_SIGNAL_HEIGHT;
        private bool linearViewMode = true;
        
        private ModulatedSignal signal;
        /// <summary>
        /// xScale is pixels per millisecond. xPos and yPos are the cursor that all Draw methods
        /// share, and InitDrawing resets them.
        /// </summary>
        private double xScale, xPos, yPos;

        /// <summary>
        /// Set while a DisplaySignal is queued, so repeated Redraw calls queue it once. It is
        /// cleared only at the end of a completed draw.
        /// </summary>
        private bool redrawRequested;
        
        public SignalViewer()
        {
            this.InitializeComponent();

            this.SizeChanged += OnSizeChanged;
            
            this.linearRadioButton.Checked  += LinearRadioButtonOnChecked;
            this.stackedRadioButton.Checked += StackedRadioButtonOnChecked;

        }
        
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before layout the viewport has no width, and a scale drawn from it would be useless.
            if (scrollViewer.ViewportWidth <= 0)                return;

            // The canvas is only widened here, so a zoomed-in width survives a resize.
            if (this.canvas.Width < this.scrollViewer.ViewportWidth) this.canvas.Width = scrollViewer.ViewportWidth;
            
            this.Redraw();
        }

        private void CanvasOnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Width stays NaN (auto size) until first set, so zooming starts from the control's
            // width.
            if (double.IsNaN(canvas.Width))  canvas.Width = ActualWidth;

            // The compound assignment already changes canvas.Width, and the next line clamps it.
            // Example: width 900 with a 600 px viewport becomes 600 on one downward notch, then
            // 400, which is clamped back to 600.
            double newWidth = e.Delta <= 0 ? canvas.Width /= this.zoomFactor : canvas.Width *= this.zoomFactor;
            this.canvas.Width = newWidth < scrollViewer.ViewportWidth ? scrollViewer.ViewportWidth : newWidth;

            this.Redraw();
            // Marking the event handled stops the scroll viewer from scrolling as well.
            e.Handled = true;
        }

        private void LinearRadioButtonOnChecked(object sender, RoutedEventArgs e)
        {
            this.linearViewMode = true;
            // Switching mode resets any zoom to the visible width.
            this.canvas.Width   = scrollViewer.ViewportWidth;
            this.Redraw();
        }

        private void StackedRadioButtonOnChecked(object sender, RoutedEventArgs e)
        {
            this.linearViewMode = false;
            this.canvas.Width   = scrollViewer.ViewportWidth;
            this.Redraw();
        }

        private void RectOnMouseEnter(object sender, MouseEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            if (r != null) Console.WriteLine(@"Duration: " + RectangleDuration.GetDuration(r));
        }


        public ModulatedSignal Signal
        {
            get { return this.signal; }
            set
            {
                // Queued at ApplicationIdle so the canvas has been laid out and has a size when
                // DisplaySignal runs.
                this.signal = value;
                // don't draw before the canvas has a size when maximising for the first time
                this.Dispatcher.BeginInvoke(new Action(DisplaySignal), DispatcherPriority.ApplicationIdle);
            }
        }
        
        private void InitDrawing(double sigLength)
        {
            canvas.Children.Clear();
            
            //adjust x-scale to ensure signal length is show dover entire canvas 
            xScale = (canvas.ActualWidth - 2*xBorder)/sigLength;

            signalHeight = linearViewMode ? LINEAR_SIGNAL_HEIGHT : STACKED_SIGNAL_HEIGHT; 
                
            // initialise drawing parameters
            xPos = xBorder;
            yPos = yBorder + AXIS_HEIGHT;

            // Linear height is 18 + 2*10 + 90 = 128 px. Stacked height is 38 plus 60 per row:
            // three rows (218) for a keyboard signal, two (158) otherwise. The result is never
            // smaller than the viewport.
            double height = AXIS_HEIGHT + 2 * yBorder;
            if (linearViewMode) height += LINEAR_SIGNAL_HEIGHT;
            else
            {
                var noSigs = signal is KeyboardModulatedSignal ? 3 : 2;
                height += (STACKED_SIGNAL_HEIGHT+yBorder)*noSigs;
            }
            this.canvas.Height = height < scrollViewer.ViewportHeight ? scrollViewer.ViewportHeight : height;
        }

        
        /// <summary>
        /// Schedules the redraw to occur later
        /// </summary>
        public void Redraw()
        {
            if (redrawRequested) return;

            redrawRequested = true;
            // don't draw before the canvas has a size when maximising for the first time
            this.Dispatcher.BeginInvoke(new Action(DisplaySignal), DispatcherPriority.ApplicationIdle);
        }
        
        private void DisplaySignal()
        {
            // Returns without drawing when there is no main packet or the canvas has no positive
            // width.
            if (signal?.MainSignal == null || canvas.Width <= 0)
                return;

            // default linear view
            double signalMaxLength = linearViewMode ? this.signal.SignalLength() : signal.MaxPacketLength();
            
            // Linear mode scales to the whole transmission. Stacked mode scales to the longest
            // single packet, so all rows share one scale.
            InitDrawing(signalMaxLength);
            
            #region Straightforward draw
            
            DrawPacket(signal.MainSignal);

            // The else below binds to the braced block after the region directives, which is the
            // stacked view. The regions do not separate the branches.
            if (linearViewMode)
            {
                // Gewa sequence: the main packet three times with intra-signal pauses, then
                // NoRepeats repeat packets each followed by the repeat pause, then the key-up
                // packet three times.
                if (signal is GewaModulatedSignal)
                {
                    var sgs = (GewaModulatedSignal)signal;
                    
                    // key down
                    for (int i = 0; i < 2; i++)
                    {
                        DrawPause(sgs.IntraSigPause);
                        DrawPacket(sgs.MainSignal);
                    }
                    
                    DrawPause(sgs.RepeatPause);
                    
                    // repeat
                    for (int i = 0; i < signal.NoRepeats; i++)
                    {
                        DrawPacket(sgs.RepeatSignal);
                        DrawPause(sgs.RepeatPause);
                    }

                    DrawPacket(sgs.KeyUpSignal);
                    
                    // key up
                    for (int i = 0; i < 2; i++)
                    {
                        DrawPause(sgs.IntraSigPause);
                        DrawPacket(sgs.KeyUpSignal);
                    }
                }
                else
                {
                    // Other signals get NoRepeats repeat packets, each preceded by the
                    // intra-signal pause, and then a key-up packet if it is a keyboard signal.
                    for (var i = 0; i < signal.NoRepeats; i++)
                    {
                        DrawPause(signal.IntraSigPause);
                        DrawPacket(signal.RepeatSignal);
                    }

                    var ksp = signal as KeyboardModulatedSignal;
                    if (ksp != null)
                    {
                        DrawPause(ksp.IntraSigPause);
                        DrawPacket(ksp.KeyUpSignal);
                    }
                }
            }
            else

            #endregion Straightforward draw
            
            #region WakaWaka draw
            {
                //reset for new line
                xPos = xBorder;
                // Each stacked row restarts at the left border, one row height plus border lower.
                // The main packet already sits on the first row.
                yPos += signalHeight + yBorder;
                
                DrawPacket(signal.RepeatSignal);
                var ksp = signal as KeyboardModulatedSignal;
                if (ksp != null)
                {
                    xPos = xBorder;
                    yPos += signalHeight + yBorder;
                    DrawPacket(ksp.KeyUpSignal);
                }
            }
            #endregion WakaWaka draw

            // Drawn last so the grid lies over the signal shapes.
            DrawGrid(signalMaxLength);
            redrawRequested = false;
        }
        
        /// <summary>
        /// Draws one packet of a signal onto thc canvas 
        /// Packets are of form pulse-gap-pulse-gap-...-<endsWith>, with endsWith either pulse or gap
        /// </summary>
        private void DrawPacket(byte[] data)
        {
            bool pulse = true;

            foreach (byte b in data)
            {
                // Each byte indexes signal.Lengths, alternating pulse and gap and starting with a
                // pulse. Example: {0,1,0} with Lengths 0.5 and 1.2 draws a 0.5 ms pulse, a 1.2 ms
                // gap and a 0.5 ms pulse. An index past Lengths throws.
                if (pulse)      DrawPulse(this.signal.Lengths[b], b);
                else            DrawGap(this.signal.Lengths[b], b);

                pulse = !pulse;
            }
        }

        private void DrawPulse(double lengthMs, int lengthNum)
        {
            double width = lengthMs * xScale;

            Rectangle r = new Rectangle();
            r.Fill      = pulseFillBrush;
            r.Height    = this.signalHeight;
            r.Width     = width;
            // Produces text such as "0.56ms (3)": the duration, then the index into Lengths.
            r.ToolTip   = string.Format("{0:F2}ms ({1})", lengthMs, lengthNum);
            this.canvas.Children.Add(r);
            Canvas.SetTop(r, yPos);
            Canvas.SetLeft(r, xPos);

            // Stores the duration on the rectangle so that RectOnMouseEnter can read it.
            RectangleDuration.SetDuration(r, lengthMs);
            r.MouseEnter += RectOnMouseEnter;
            
            // draw pulse borders
            var line = new Line();
            // Draws the left edge from bottom to top, then the top edge. Pulses sit high and gaps
            // sit on the baseline.
            line.Stroke = borderBrush;
            line.StrokeThickness = 2;
            line.X1 = xPos;
            line.Y1 = yPos + this.signalHeight;
            line.X2 = xPos;
            line.Y2 = yPos;
            this.canvas.Children.Add(line);
            
            line = new Line();
            line.Stroke = borderBrush;
            line.StrokeThickness = 2;
            line.X1 = xPos;
            line.Y1 = yPos;
            line.X2 = xPos + width;
            line.Y2 = yPos;
            this.canvas.Children.Add(line);

            this.xPos += width;
        }

        private void DrawGap(double lengthMs, int lengthNum)
        {
            double width = lengthMs*xScale;

            Rectangle r = new Rectangle();
            r.Fill = gapFillBrush;
            r.Height = this.signalHeight;
            r.Width = width;
            r.ToolTip = string.Format("{0:F2}ms ({1})", lengthMs, lengthNum);
            this.canvas.Children.Add(r);
            Canvas.SetTop(r, yPos);
            Canvas.SetLeft(r, xPos);

            RectangleDuration.SetDuration(r, lengthMs);
            r.MouseEnter += RectOnMouseEnter;

            // draw top border
            var line = new Line();
            line.Stroke = borderBrush;
            line.StrokeThickness = 2;
            line.X1 = xPos;
            // A gap draws only the baseline at the bottom of the row.
            line.Y1 = yPos + this.signalHeight;
            line.X2 = xPos + width;
            line.Y2 = yPos + this.signalHeight;
            this.canvas.Children.Add(line);
            
            this.xPos += width;
        }
        
        private void DrawPause(double lengthMs)
        {
            // A pause gets no rectangle, so it shows no tooltip and logs no duration.
            double width = lengthMs*xScale;

            var line = new Line();
            line.Stroke = pauseBrush;
            line.StrokeThickness = 2;
            line.X1 = xPos;
            line.Y1 = yPos + this.signalHeight;
            line.X2 = xPos + width;
            line.Y2 = yPos + this.signalHeight;
            this.canvas.Children.Add(line);
            
            this.xPos += width;
        }

        private void DrawGrid(double sigLength)
        {
            // we want one marker every on every tick of the x-axis, with the intervals of the numeric markers to vary with zoom factor
            double totalSigLength = this.scrollViewer.ViewportWidth/xScale;
            
            //find appropriate tick length
            int tickLength = 100;
            // The visible milliseconds choose the tick: 1 ms under 10, 5 under 30, 10 under 100,
            // 50 under 500, else 100. Example: a 600 px viewport at 10 px/ms shows 60 ms, so ticks
            // fall every 10 ms.
            if (totalSigLength < 10) tickLength = 1;
            else if (totalSigLength < 30) tickLength = 5;
            else if (totalSigLength < 100) tickLength = 10;
            else if (totalSigLength < 500) tickLength = 50;
            
            // Ticks cover the whole signal length, not just the visible part, so they span the
            // canvas when scrolled.
            for (int i = 0; i < sigLength; i+=tickLength)
            {
                // This local shadows the xPos field and leaves the drawing cursor untouched.
                double xPos = i*xScale + xBorder;

                var line = new Line();
                line.Stroke = gridBrush;
                line.StrokeThickness = 1;
                line.X1 = xPos;
                line.Y1 = 0;
                line.X2 = xPos;
                line.Y2 = this.canvas.ActualHeight;
                this.canvas.Children.Add(line);

                var txtBlock = new TextBlock();
                txtBlock.Text = $@"{i}ms";
                txtBlock.Foreground = gridBrush;
                this.canvas.Children.Add(txtBlock);
                Canvas.SetLeft(txtBlock, xPos + 5);
                // Labels sit in the band above the first row.
                Canvas.SetTop(txtBlock, 5);
            }
        }
    }
}
