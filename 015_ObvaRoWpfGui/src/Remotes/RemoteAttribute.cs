using System;

namespace ObvaRo.WpfGui.Remotes
{
  /// <summary>
  /// Marks a remote-control window for the host: Name selects the remote, DisplayName is shown to the user.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class RemoteAttribute : Attribute
  {
    public RemoteAttribute(string name, string displayName)
    {
      Name = name;
      DisplayName = displayName;
    }

    public string Name { get; }
    public string DisplayName { get; }
  }
}
