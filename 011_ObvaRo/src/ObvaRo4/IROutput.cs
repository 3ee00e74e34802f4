/*
 * Pairs an ObvaRo4 owner with one output number so code can refer to a single IR output; the
 * location info is set afterwards through its property and stays null until then.
 */
namespace ObvaRo.ObvaRo4
{
  /// <summary>Encapsulate a particular IR output on the ObvaRo4</summary>
  [System.Runtime.InteropServices.ComVisibleAttribute(false)]
  public class IROutput
  {
    protected IObvaRo4 rr4;
    protected int outputNo;
    protected ObvaRo4OutputLocation locInfo;

    public IROutput(IObvaRo4 owner, int outputNumber)
    {
      rr4 = owner;
      outputNo = outputNumber;
    }

    public IObvaRo4 ObvaRo4 { get { return rr4; } }
    public int OutputNo { get { return outputNo; } }

    public ObvaRo4OutputLocation LocationInfo
    {
      get { return this.locInfo; }
      set { locInfo = value; }
    }

    public override string ToString()
    {
      return "IR output " + outputNo;
    }
  }
}
