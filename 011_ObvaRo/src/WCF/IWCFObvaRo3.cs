using System.ServiceModel;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.WCF
{
    /// <summary>
    /// The duplex contract; the service raises IObvaRo3Events on the client registered by
    /// AddEventCallbacks.
    /// </summary>
    [ServiceContract(Namespace = "http://www.irdevices.example", CallbackContract = typeof(IObvaRo3Events))]
    public interface IWCFObvaRo3 : IObvaRo3
    {
        /// <summary>
        /// Registers the calling client's callback channel for events.
        /// </summary>
        [OperationContract]
        void AddEventCallbacks();

        [OperationContract]
        void RemoveEventCallbacks();
    }
}
