using System.ServiceModel;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.WCF
{
    /// <summary>
    /// Combines the version 3 and version 4 contracts with port reservation; the callbacks use
    /// IObvaRo4Events.
    /// </summary>
    [ServiceContract(Namespace = "http://www.irdevices.example", CallbackContract = typeof(IObvaRo4Events))]
    public interface IWCFObvaRo4 : IWCFObvaRo3, IObvaRo4_III, IObvaRo4_II
    {

        /// <summary>
        /// The bool result reports whether the reservation succeeded; ports not reserved should not
        /// be released.
        /// </summary>
        [OperationContract]
        bool ReservePorts(int[] ports);

        [OperationContract]
        void ReleasePorts(int[] ports);

        [OperationContract]
        int[] AvailablePorts();
    }
}
