/*
 * Tracks which of four port areas the user last clicked and which one the pointer is over, through
 * handlers wired to canvases in the markup. A left or right button release on a port canvas stores
 * that canvas and its number: 1 to 3 for the numbered ports and 4 for the blaster canvas. A
 * release on the no-ports area clears both to null. Enter and leave handlers set and clear
 * MouseInPort. No event is raised, so other code reads the three public properties after a click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaRo.Gui.ObvaRoX
{
    public partial class PortSelector : UserControl
    {
        /// <summary>
        /// Null when nothing is selected, otherwise 1 to 4; every handler here sets it together
        /// with SelectedCanvas so the pair stays consistent.
        /// </summary>
        public int? SelectedPort { get; set; }
        public Canvas SelectedCanvas { get; set; }
        /// <summary>
        /// Set to the port number on enter and reset to null on every leave.
        /// </summary>
        public int? MouseInPort { get; set; }
        
        public PortSelector()
        {
            InitializeComponent();
        }
        
        #region CanvasEvents
        
        /// <summary>
        /// Left and right releases behave alike throughout this control, so either button can
        /// select or clear.
        /// </summary>
        private void NoPortsMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = null;
            SelectedPort=null;
        }
        
        private void NoPortsMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = null;
            SelectedPort=null;
        }
        
        private void Port1CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cast expects the handler to be attached to a Canvas; any other sender throws
            // InvalidCastException.
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 1;
        }
        
        private void Port1CanvasMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 1;
        }
        
        private void Port1CanvasMouseEnter(object sender, MouseEventArgs e)
        {
            MouseInPort = 1;
        }
        
        private void Port1CanvasMouseLeave(object sender, MouseEventArgs e)
        {
            MouseInPort = null;
        }
        
        private void Port2CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 2;
        }
        
        private void Port2CanvasMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 2;
        }
        
        private void Port2CanvasMouseEnter(object sender, MouseEventArgs e)
        {
            MouseInPort = 2;
        }
        
        private void Port2CanvasMouseLeave(object sender, MouseEventArgs e)
        {
            MouseInPort = null;
        }
        
        private void Port3CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 3;
        }
        
        private void Port3CanvasMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 3;
        }
        
        private void Port3CanvasMouseEnter(object sender, MouseEventArgs e)
        {
            MouseInPort = 3;
        }

        private void Port3CanvasMouseLeave(object sender, MouseEventArgs e)
        {
            MouseInPort = null;
        }
        
        /// <summary>
        /// The blaster canvas takes number 4, after the three numbered ports.
        /// </summary>
        private void BlasterCanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 4;
        }
        
        private void BlasterCanvasMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedCanvas = (Canvas)sender;
            SelectedPort = 4;
        }
        
        private void BlasterCanvasMouseEnter(object sender, MouseEventArgs e)
        {
            MouseInPort = 4;
        }
        
        private void BlasterCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            MouseInPort = null;
        }
        
        #endregion
    }
}
