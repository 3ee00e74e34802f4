/*
 * A base window for remote controls, named from a RemoteAttribute on the type given to the
 * constructor. Button events enter ButtonPressEventHandler, update a press state and are forwarded
 * through SignalOutputEvent. The receiver calls SignalOutputComplete when an output is done, which
 * lets a waiting release go on or turns the activity indicator off. GetCharFromKey turns a WPF key
 * into a typed character through user32.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using Windows = System.Windows;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ObvaRo.WpfGui.Remotes
{
  /// <summary>
	/// A base class for a WPF remote control. Exposes an Name property that can be set by reflection user-defined
	/// attribute. This name, currently 'LoadRemoteControl' is used to reference the ResourceDictionary corresponding to this remote control.
  /// </summary>
  public abstract class WpfRemoteControlBase : Window
	{
		/// <summary>
		/// Modes for MapVirtualKey; GetCharFromKey uses MAPVK_VK_TO_VSC, virtual key to scan code.
		/// </summary>
		public enum MapType : uint
		{
			MAPVK_VK_TO_VSC = 0x0,

			MAPVK_VSC_TO_VK = 0x1,

			MAPVK_VK_TO_CHAR = 0x2,

			MAPVK_VSC_TO_VK_EX = 0x3,
		}

		public enum ButtonPressState
		{
			Inactive, 
			PressSent,
			PressComplete
		}

		[DllImport("user32.dll")]
		public static extern int ToUnicode(
				uint wVirtKey,
				uint wScanCode,
				byte[] lpKeyState,
				[Out, MarshalAs(UnmanagedType.LPWStr)]
		StringBuilder pwszBuff,
				int cchBuff,
				uint wFlags);

		[DllImport("user32.dll")]
		public static extern bool GetKeyboardState(byte[] lpKeyState);

		[DllImport("user32.dll")]
		public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

    public abstract void ActivityIndicatorOn();
    public abstract void ActivityIndicatorOff();

    public abstract bool CloseButtonVisible { get; set; }

    public event RoutedEventHandler SignalOutputEvent;
    public event RoutedEventHandler OnRightMouseButtonDownEvent;
    public event RoutedEventHandler CloseButtonClickedEvent;

    protected readonly System.Timers.Timer keyRepeatTimer;
    private ButtonPressRoutedEventArgs currentButtonEventArgs;
    private ButtonPressState buttonPressState;
		/// <summary>
		/// Starts unsignalled. SignalOutputComplete sets it once a press is handled, and a release
		/// waits on it; each Set satisfies one wait.
		/// </summary>
		readonly AutoResetEvent keyPressMutex = new AutoResetEvent(false);

		public const int keyRepeatInitialDelay = 500; // ms
		private const int defaultKeyRepeatInterval = 250; // ms


    /// <summary>
    /// KeyRepeatInterval is set before the timer is built because the timer takes it as its first
    /// interval. Later changes reach the timer only when Interval is assigned again.
    /// </summary>
    protected WpfRemoteControlBase(Type t) {
      SetPropFromAttribute(t);
      KeyRepeatInterval = defaultKeyRepeatInterval;
      keyRepeatTimer = new System.Timers.Timer(KeyRepeatInterval);
      keyRepeatTimer.Elapsed += KeyRepeatTimerOnElapsed;
    }

    public string DisplayName { get; private set; }

    /// <summary>
    ///   Look at custom attributes for type t and get UserControl name from attribute
    /// </summary>
    /// <param name="t"></param>
    private void SetPropFromAttribute(Type t) {
      // Inherited attributes count too; with no RemoteAttribute, Name and DisplayName both become
      // null.
      var attr = t.GetCustomAttributes(typeof(RemoteAttribute), true).FirstOrDefault() as RemoteAttribute;
      Name = attr?.Name;
      DisplayName = attr?.DisplayName;
    }

    public void SignalOutputComplete() {
      // With a press pending, this releases a waiting or later release; with none pending, the
      // output counts as finished and the indicator goes off.
      switch (buttonPressState) {
      case ButtonPressState.PressSent:
        keyPressMutex.Set();
        break;
      case ButtonPressState.PressComplete:
        // The first repeat waits at least 500 ms. With KeyRepeatInterval 250 it comes after 500
        // ms, and the elapsed handler then drops the interval back to 250 ms.
        keyRepeatTimer.Interval = Math.Max(keyRepeatInitialDelay, KeyRepeatInterval);
        keyRepeatTimer.Start();
        break;
      default:
        ActivityIndicatorOff();
					break;
			}
		}

    public int KeyRepeatInterval { get; set; }

		public void RightMouseButtonDown(object sender, RoutedEventArgs e) {
			OnRightMouseButtonDownEvent?.Invoke(sender, e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
      base.OnMouseLeftButtonDown(e);
      // Lets a left-drag on the window move it.
      DragMove();
    }

    protected void CloseButtonOnClick(object sender, RoutedEventArgs e) {
      CloseButtonClickedEvent?.Invoke(sender, e);
    }

    protected void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
	    var strBuilder = new StringBuilder("Error in application: ");
      if (e?.ExceptionObject is Exception ex) {
        strBuilder.Append(" " + ex.Message);
      }

      System.Windows.Forms.MessageBox.Show(strBuilder.ToString(),
				"Error in application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public void ButtonPressEventHandler(object sender, RoutedEventArgs e) {
      try {
        // The cast throws for any other args type. That, and any exception from SignalOutputEvent
        // handlers, lands in the catch below, which stops repeating and shows a message box.
        currentButtonEventArgs = (ButtonPressRoutedEventArgs) e;
        switch (currentButtonEventArgs.OutputState) {
          case ButtonPressRoutedEventArgs.OutputStateEnum.Pressed:
            buttonPressState = ButtonPressState.PressSent;
            break;

          case ButtonPressRoutedEventArgs.OutputStateEnum.Released:
            // Waits up to 5000 ms for SignalOutputComplete to confirm the press, so the release is
            // not forwarded ahead of it. This blocks the calling thread, and on timeout the
            // release goes on anyway.
            if (buttonPressState == ButtonPressState.PressSent)
              keyPressMutex.WaitOne(5000);
            buttonPressState = ButtonPressState.Inactive;
						StopRepeat();
            break;
        }

        SignalOutputEvent?.Invoke(sender, e);
      }
      catch (Exception ex) {
        StopRepeat();
	      var strBuilder = new StringBuilder("Error: ");
	      strBuilder.Append(ex.Message);

        System.Windows.Forms.MessageBox.Show(strBuilder.ToString(),
					"Error on Signal Output", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    /// <summary>
    /// Raise a signal
    /// </summary>
    /// <param name="signalName"></param>
    /// <param name="outputState"></param>
    protected void SendSignal(string signalName, ButtonPressRoutedEventArgs.OutputStateEnum outputState) {
      // Raises an output outside the press-state tracking, with this window as sender and
      // IsFunctionButton left false.
      var args = new ButtonPressRoutedEventArgs { SignalName = signalName, OutputState = outputState };
      SignalOutputEvent?.Invoke(this, args);
    }

    /// <summary>
    /// Repeat signal output
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="elapsedEventArgs"></param>
    private void KeyRepeatTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs) {
      keyRepeatTimer.Interval = KeyRepeatInterval;
      // Changes the args object from the last handled button event in place and raises it on the
      // timer's thread-pool thread, not the UI thread.
      currentButtonEventArgs.OutputState = ButtonPressRoutedEventArgs.OutputStateEnum.Repeated;
      SignalOutputEvent?.Invoke(this, currentButtonEventArgs);
    }

    public void StopRepeat()
    {
      keyRepeatTimer.Stop();
    }

    public static char GetCharFromKey(Key key) {
      var ch = ' ';
      var virtualKey = KeyInterop.VirtualKeyFromKey(key);
      var keyboardState = new byte[256];
      // Takes a snapshot of modifier and toggle keys so that shifted or caps-locked keys map to
      // the right character.
      GetKeyboardState(keyboardState);

      var scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
      var stringBuilder = new StringBuilder(2);

      // A result of -1 (dead key) or 0 (no translation) keeps the space; 1 or more takes the first
      // character in the two-character buffer.
      var result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
      switch (result)
      {
        case -1:
          break;
        case 0:
          break;
        case 1:
          {
            ch = stringBuilder[0];
            break;
          }
        default:
          {
            ch = stringBuilder[0];
            break;
          }
      }
      return ch;
    }
  }
}
