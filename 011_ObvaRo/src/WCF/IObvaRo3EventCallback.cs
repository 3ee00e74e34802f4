/*
 * Callback contracts the service invokes on connected clients. Every operation is one-way, so the
 * service sends a notification without waiting for the client; version 4 adds notifications for IR
 * output changes and asynchronous output results.
 */
using System.ServiceModel;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.WCF
{
    public interface IObvaRo3Events
    {
        [OperationContract(IsOneWay = true)]
        void OnRCDetectorSignalIn(SignalEventArgs sea);

        [OperationContract(IsOneWay = true)]
        void OnLearningSignalIn(SignalEventArgs sea);
    }

    interface IObvaRo4Events : IObvaRo3Events
    {
        [OperationContract(IsOneWay = true)]
        void OnIROutputsChanged(IROutputChangedEventArgs opea);

        [OperationContract(IsOneWay = true)]
        void OnIROutputAsyncCallback(WCFIROutputAsyncResult asyncResult);
    }
}
