/*
 * Wraps a slider in a user control with an integer SliderValue dependency property, defaulting to
 * 0, and re-raises the inner slider's changes as SliderValueChanged with the new value as an int.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaRo.Gui.ObvaRoX
{
    public partial class BrightnessSlider : UserControl
    {
        public static readonly DependencyProperty SliderValueProperty =
            DependencyProperty.Register("SliderValue", typeof(int), typeof(BrightnessSlider), new PropertyMetadata(0));

        public event System.EventHandler<int> SliderValueChanged;

        public int SliderValue
        {
            get { return (int) GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        public BrightnessSlider()
        {
            InitializeComponent();
        }

        private void SliderOnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so 3.7 is reported as 3, and SliderValue is not
            // written by this handler.
            SliderValueChanged?.Invoke(this, (int)e.NewValue);
        }
    }
}
