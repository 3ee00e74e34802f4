using ObvaRo.ObvaRo4;
using ObvaRo.WCF.Client;

namespace ObvaRo.WCF
{
  /// <summary>
  /// Structure used to identify how to find a ObvaRo3 on a Remote Computer
  /// </summary>
    public class ObvaRo3WCFMuxLocationInfo : ObvaRo4LocationInfo, ObvaRoWCFMuxLocationInfo
    {
    public string RemoteName { get; internal set; }
    public int Port { get; internal set; }
    public string URI { get; set; }
    public System.Net.IPAddress IPAddress { get; internal set; }
    /// <summary>
    /// URI is the unique key, so two entries with the same URI count as one location.
    /// </summary>
    public override string GetUniqueKey()
    {
      return this.URI;
    }
    public override IObvaRo GetObvaRo()
    {
      return ObvaRo3WCFMultiplexerClient.GetRRMuxClientInstance(this);      
    }
  }
}
