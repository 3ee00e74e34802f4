using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace ObvaRo.Gui.SignalView.WpfSignalViewer
{
    /// <summary>
    /// Lets a WPF Rectangle carry a duration value without subclassing it.
    /// </summary>
    public class RectangleDuration
    {
        // Register a custom attached property called "Duration", which 
        // has the type double, belongs to the class RectangleDuration
        // and defines no callback for properties value changes
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(double),
            typeof(RectangleDuration), new FrameworkPropertyMetadata(0.0));

        // Define the accessor methods for getting and setting
        // the attached property value for a dependency object

        public static void SetDuration(Rectangle element, double value)
        {
            // The value is stored boxed as a double, matching the registered type.
            element.SetValue(DurationProperty, value);
        }
        /// <summary>
        /// A rectangle that was never given a duration returns the default of 0.0.
        /// </summary>
        public static double GetDuration(Rectangle element)
        {
            return (double)element.GetValue(DurationProperty);
        }
    }
}
