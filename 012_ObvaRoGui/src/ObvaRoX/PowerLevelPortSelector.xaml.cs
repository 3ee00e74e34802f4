/*
 * Keeps the latest enabled-output list from OnIrOutputsChanged in portState. Releasing the mouse
 * on the port selector loads that port's level into the slider and enables it. A slider move by
 * the user raises SingleIrOutputChanged with that port and level. SetSlider sets settingSlider
 * around its own writes so that those writes raise no event.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaRo.ObvaRo4;
using IROutputChangedEventArgs = ObvaRo.IROutput.IROutputChangedEventArgs;

namespace ObvaRo.Gui.ObvaRoX
{
    /// <summary>
    /// ObvaRo-X output view: a port picked on the port selector takes its level from the slider. Changes are only
    /// raised through SingleIrOutputChanged; the shown state is replaced when OnIrOutputsChanged arrives.
    /// </summary>
    public partial class PowerLevelPortSelector : UserControl
    {
        public event EventHandler SingleIrOutputChanged;
        private OutputList portState = new OutputList();
        /// <summary>
        /// True only inside SetSlider; PowerSliderValueChanged ignores changes made while it is
        /// set.
        /// </summary>
        private bool settingSlider;

        public PowerLevelPortSelector()
        {
            InitializeComponent();
        }

        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            // Other EventArgs types are ignored and the previous state stays.
            if (e is IROutputChangedEventArgs args) portState = args.EnabledIROutputs;
        }

        public void DisableSlider()
        {
            SetSlider(0);
            powerSlider.IsEnabled = false;
        }

        private void PortSelectorMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (portSelector.SelectedPort == null)
            {
                DisableSlider();
                return;
            }
            // A port missing from portState shows level 0.
            SetSlider(portState.FirstOrDefault(p => p.PortNumber == portSelector.SelectedPort)?.PowerLevel ?? 0);
            powerSlider.IsEnabled = true;
        }

        private void PowerSliderValueChanged(object sender, int power)
        {
            if (settingSlider || portSelector.SelectedPort == null) return;
            // SelectedPort was checked above, so the cast takes its value.
            SingleIrOutputChanged?.Invoke(this, new OpChangedEventArgs(new OutputPort((int)portSelector.SelectedPort, power)));
        }

        private void SetSlider(int power)
        {
            settingSlider = true;
            powerSlider.SliderValue = power;
            settingSlider = false;
        }

        public class OpChangedEventArgs : EventArgs
        {
            public OpChangedEventArgs(OutputPort outputPort)
            {
                OutputPort = outputPort;
            }

            public OutputPort OutputPort { get; }
        }
    }
}
