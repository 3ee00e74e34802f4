using System.Windows;
using System.Windows.Media;

namespace ObvaRo.WpfGui.Remotes
{
  /// <summary>
  /// Attached properties a button template can bind to for its background image and clip.
  /// </summary>
  public static class BackgroundImage
  {
    #region Dependency properties

    /// <summary>
    /// A replacement for ToggleButton.Content that will pass the currently assigned ImageSource in the event that a button press occurs
    ///  affecting pressed state of a button (if the button is also a toggle button).
    /// </summary>
    public static readonly DependencyProperty BackgroundImageProperty =
      DependencyProperty.RegisterAttached("BackgroundImage", typeof (ImageSource), typeof (BackgroundImage));

	  /// <summary>
	  /// As For BackgroundImageProperty, but for clip area as a Geometry type
	  /// </summary>
    public static readonly DependencyProperty BackgroundImageClipProperty =
      DependencyProperty.RegisterAttached("BackgroundImageClip", typeof(Geometry), typeof(BackgroundImage));

    #endregion

    #region Getters and setters for attached properties

    /// <summary>
    /// Plain attached-property accessors with no validation; null is stored as given.
    /// </summary>
    public static ImageSource GetBackgroundImage(DependencyObject obj)
    {
      return (ImageSource) obj.GetValue(BackgroundImageProperty);
    }
    public static void SetBackgroundImage(DependencyObject obj, ImageSource value)
    {
      obj.SetValue(BackgroundImageProperty, value);
    }

		public static Geometry GetBackgroundImageClip(DependencyObject obj)
		{
			return (Geometry) obj.GetValue(BackgroundImageClipProperty);
		}

		public static void SetBackgroundImageClip(DependencyObject obj, Geometry value)
		{
			obj.SetValue(BackgroundImageClipProperty, value);
		}

    #endregion
  }
}
