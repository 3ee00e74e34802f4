using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaRo.WpfGui.Remotes
{
	/// <summary>
	/// A WPF button that takes advantage of styling to modify the image source of a button's template's background image.
	/// </summary>
  public class WpfRcButton : Button
	{
    #region Event Properties

		/// <summary>
		/// Register as a routed event
		/// </summary>
		public static readonly RoutedEvent ButtonPressEvent = EventManager.RegisterRoutedEvent("ButtonPress",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfRcButton));

		/// <summary>
		/// Wrapper property
		/// </summary>
		public event RoutedEventHandler ButtonPress
		{
			add { AddHandler(ButtonPressEvent, value); }
			remove { RemoveHandler(ButtonPressEvent, value); }
		}

    #endregion

		/// <summary>
		/// The dictionary is only created on first read of ExtensionProps.
		/// </summary>
		private readonly Lazy<Dictionary<string, object>> extensionProps = new Lazy<Dictionary<string, object>>();

	  public WpfRcButton() {
	  }

    public string DefaultAction { get; set; }

    public string CustomSignal { get; set; }

	  public bool IsFunctionButton { get; set; }

		/// <summary>
		/// Custom extension properties
		/// </summary>
		public Dictionary<string, object> ExtensionProps
		{
			get { return extensionProps.Value; }
		}

    /// <summary>
    /// The background image of the WpfToggleButton: get strips the prefixed reference.
    /// </summary>
    public string ImageName
		{
			get
			{
			  // Throws when no background image is set. If "component/" is absent, IndexOf gives
			  // -1 and the substring starts at index 9, so it must appear in the image reference.
			  var val = GetValue(BackgroundImage.BackgroundImageProperty).ToString();
				const string toStrip = "component/";
				return val.Substring(val.IndexOf(toStrip) + toStrip.Length);
			}
		}

    public int KeyRepeatInterval { get; set; }

    private Image backgroundImg;

    /// <summary>
    /// The Raise a custom routed event that uses the ButtonPressRoutedEventArgs class.
    /// </summary>
    protected void RaiseSignalOutputEvent(ButtonPressRoutedEventArgs.OutputStateEnum outputState)
    {
      
      // A custom signal, when set, takes precedence over the default action.
      var args = new ButtonPressRoutedEventArgs(ButtonPressEvent, this)
      {
        SignalName = CustomSignal ?? DefaultAction, 
        OutputState = outputState,
        IsFunctionButton = IsFunctionButton,
      };

      RaiseEvent(args);
    }

		protected double? top;

		/// <summary>
		/// Remember the vertical position (relative to canvas)
		/// so that we only need to retrieve it once
		/// </summary>
		protected double Top
		{
			get
			{
				// Caches the canvas top on first use, so later offsets always start from that
				// value. A Canvas.Top set later by other code is not picked up.
				if (!top.HasValue)
					top = (double)GetValue(Canvas.TopProperty);

				return top.Value;
			}
		}

		/// <summary>
		/// A press moves the button up by 0.4 units, so releasing restores the cached Top.
		/// </summary>
		public const double ButtonPressVOffset = -0.4;

		protected bool imageOffset;

		/// <summary>
		/// Offset the images by a certain amount to give button pressed appearance
		/// </summary>
		protected void OffsetImagePosition()
		{
			SetValue(Canvas.TopProperty, Top + ButtonPressVOffset);
			imageOffset = true;
		}

		/// <summary>
		/// Reset images to initial position 
		/// </summary>
		protected void ResetImagePosition()
		{
			// Guards against a release without a matching press, which would otherwise re-set Top.
			if (imageOffset == false)
				return;

			SetValue(Canvas.TopProperty, Top);
			imageOffset = false;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// Only the left button produces a press or release signal; other buttons still reach
			// the base handler.
			if (e.ChangedButton != MouseButton.Left)
				return;

			OffsetImagePosition();
			RaiseSignalOutputEvent(ButtonPressRoutedEventArgs.OutputStateEnum.Pressed);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.ChangedButton != MouseButton.Left)
				return;

			ResetImagePosition();
			RaiseSignalOutputEvent(ButtonPressRoutedEventArgs.OutputStateEnum.Released);
		}

		public void SetFunctionState(bool functionSet) {
		  // The template part is looked up lazily because the template may not be applied yet; it
		  // stays null until it is found.
		  if (backgroundImg == null) {
		    backgroundImg = (Image) Template.FindName("backgroundImage", this);
		  }
		  if (backgroundImg != null)
		    Dispatcher.Invoke(new Func<double>(() => backgroundImg.Opacity = functionSet ? 1.0 : 0.0));
		}
	}
}
