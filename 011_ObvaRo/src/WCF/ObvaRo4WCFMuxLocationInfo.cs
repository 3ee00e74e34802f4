/*
 * Location record for an ObvaRo4 reached through the WCF multiplexer; GetObvaRo asks
 * ObvaRo4WCFMultiplexerClient for an instance built from this record.
 */
using ObvaRo.ObvaRo4;
using ObvaRo.WCF.Client;

namespace ObvaRo.WCF
{
  // Structure used to identify how to find a ObvaRo4 on a Remote Computer
  public class ObvaRo4WCFMuxLocationInfo : ObvaRo4LocationInfo, ObvaRoWCFMuxLocationInfo
  {
    #region Public properties

    public string RemoteName { get; internal set; }
    public int Port { get; internal set; }
    public string URI { get; set; }
    public System.Net.IPAddress IPAddress { get; internal set; }

    #endregion

    #region implemeneted methods

    public override string GetUniqueKey()
    {
      // The publicly settable URI alone is the key, so records sharing a URI collide even with
      // different names or addresses.
      return this.URI;
    }
    public override IObvaRo GetObvaRo()
    {
      return ObvaRo4WCFMultiplexerClient.GetRRMuxClientInstance(this);      
    }

    #endregion
  }
}
