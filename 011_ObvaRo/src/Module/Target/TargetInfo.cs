namespace ObvaRo.Module.Target
{
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Simple class to hold information about targets that have been discovered on the network.
  /// </summary>
  public class TargetInfo
  {
    /// <summary>
    /// Gets or sets the target address.
    /// </summary>
    /// <value>Address as a string.</value>
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets the target name.
    /// </summary>
    /// <value>Name as a string.</value>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the target description.
    /// </summary>
    /// <value>Description as a string.</value>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the target configuration of the corresponding network technology, e.g. RF4CE.
    /// </summary>
    /// <value>Configuration name as a string.</value>
    public string ConfigName { get; set; }

    /// <summary>
    /// Gets or sets the index
    /// </summary>
    /// <value>The index.</value>
    [XmlIgnore]
    public int Index { get; set; }

    /// <summary>
    /// Example output: "[2] Living room - 00:11:...".
    /// </summary>
    public override string ToString()
    {
      return string.Format("[{0}] {1} - {2}", this.Index, this.Name, this.Address);
    }

    /// <summary>
    /// All five fields, Index included, must match, so the same target at two list positions is not
    /// equal. GetHashCode is not overridden, so these objects are unreliable as keys in hash-based
    /// collections.
    /// </summary>
    public override bool Equals(object obj)
    {
      TargetInfo that = obj as TargetInfo;
      if (that == null)
      {
        return false;
      }
      if (!string.Equals(this.Name, that.Name)) { return false; }
      if (!string.Equals(this.Description, that.Description)) { return false; }
      if (!string.Equals(this.ConfigName, that.ConfigName)) { return false; }
      if (!string.Equals(this.Address, that.Address)) { return false; }
      if (this.Index != that.Index) { return false; }

      return true;
    }
  }
}
