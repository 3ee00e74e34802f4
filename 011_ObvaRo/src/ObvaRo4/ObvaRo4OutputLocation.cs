/*
 * Location info marked with the ObvaRo4 output type; it returns null for both its unique key and
 * its ObvaRo, so only the type comes from it.
 */
using ObvaRo.ObvaRo4;

namespace ObvaRo.ObvaRo4
{
  [System.Runtime.InteropServices.ComVisibleAttribute(false)]
  public class ObvaRo4OutputLocation : LocationInfo
  {
    public ObvaRo4OutputLocation() { }

    override public string GetUniqueKey()
    {
      return null;
    }

    override public IObvaRo GetObvaRo()
    {
      return null;
    }

    override public ObvaRoType RRType
    {
      get { return LocationInfo.ObvaRoType.ObvaRo4Output; }
    }
  }
}
