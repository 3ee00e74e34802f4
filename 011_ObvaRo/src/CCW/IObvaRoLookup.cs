/*
 * Lists version-3 and version-4 device names, returns device interfaces by name, and finds virtual
 * RR2 devices by device or user name.
 */
namespace ObvaRo.CCW {
    public interface IObvaRoLookup {
        string[] FindObvaRo3s();
        ICCWObvaRo3 GetObvaRo3(string rr3Name);
        string[] FindObvaRo4s();
        ICCWObvaRo4 GetObvaRo4(string rr4Name);
        ICCWVirtualObvaRo2 FindVirtualRR2ByDevName(string devName);
        ICCWVirtualObvaRo2 FindVirtualRR2ByUserName(string userName);
    }
}
