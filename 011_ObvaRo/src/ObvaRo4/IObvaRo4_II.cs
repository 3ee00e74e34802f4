using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.IR;
using ObvaRo.Util;
using ObvaRo.WCF;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Implemented by types that expose an AsyncOutputManager.
    /// </summary>
    public interface IHasAsyncOutputManager
    {
        AsyncOutputManager AsyncOutputManager { get; }
    }

    /// <summary>
    /// A client device controller interface that adds control of the
    /// IR outputs of the device.
    /// </summary>
    [ServiceContract(Namespace = "http://www.irdevices.example", CallbackContract = typeof(IObvaRo4Events))]
    public interface IObvaRo4_II : IObvaRo4
    {
        /// <summary>
        /// Used to (selectively) turn on or off one or more IR LED
        /// outputs on the device.
        /// </summary>
        [OperationContract]
        void SetIROutput(int output, OutputPower pwr);

        /// <summary>
        /// OutputPower elements indicating the current state of
        /// the IR outputs on the device.
        /// </summary>
        OutputPower[] IROutputState
        {
            // Both accessors are separate operations, so a get followed by a set is not atomic
            // across clients.
            [OperationContract]
            get;
            [OperationContract]
            set;
        }
    }
}
