using System.Windows;

namespace ObvaRo.WpfGui.Remotes
{
  /// <summary>
  /// Event data for a button signal: what to send and in which phase.
  /// </summary>
  public class ButtonPressRoutedEventArgs : RoutedEventArgs
  {
    public string SignalName { get; set; }
    public OutputStateEnum OutputState { get; set; }
    public bool IsFunctionButton { get; set; }

    /// <summary>
    /// Press, Repeated and Released are raised by the shown code; Error is not.
    /// The Send* names are the same states as a keyboard remote sends them.
    /// </summary>
    public enum OutputStateEnum {Pressed, Repeated, Released, Error,
      SendPressOnly = Pressed, SendHoldRepeat = Repeated, SendUp = Released}
    
    public ButtonPressRoutedEventArgs()
    {
      
    }

    public ButtonPressRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
    {
    }
  }
}
