using System;
using System.Runtime.Serialization;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;

namespace ObvaRo {
  [Serializable]
  [DataContract(Name = "SignalEventArgs", Namespace = "http://www.obvaro.example")]
  [KnownType(typeof(SignalEventArgs))]
  [KnownType(typeof(ObvaRo3Exception))]
  [KnownType(typeof(ObvaRo3Error))]
  public class SignalEventArgs : EventArgs {
    /// <summary>
    /// Only a SELF_DETERMINE action is replaced; any other action passed in is kept. The exception check runs
    /// after the signal check, so an exception wins when both are set.
    /// </summary>
    public SignalEventArgs(IRPacket irPacket, Exception exception, SignalEventAction action) {
      // Taken when the object is built, in local time.
      TimeStamp = DateTime.Now;
      Action = action;
      Exception = exception;
      IRPacket = irPacket;

      // Override blank Actions with the ones determined from the Exception/Signal
      if(Action == SignalEventAction.SELF_DETERMINE) {
        if(IRPacket != null && IRPacket is ModulatedSignal) Action = SignalEventAction.MODULATED_SIGNAL;
        // Don't use elseif here as the exception could be a ObvaRo3Error rather than ObvaRo3Exception
        if(Exception != null) {
          if(Exception is ObvaRo.ObvaRo3.ObvaRo3Exception) {
            ObvaRo.ObvaRo3.ObvaRo3Exception rre = (ObvaRo.ObvaRo3.ObvaRo3Exception)Exception;
            // An ObvaRo3Exception carrying error code 64 becomes INPUT_CANCELLED. Any other
            // exception, or one without an ObvaRo3Error, becomes EXCEPTION.
            if(rre.ObvaRo3Error != null && rre.ObvaRo3Error.ErrorCode == ObvaRo3Error.ERR_SIG_INPUT_CANCELLED) {
              Action = SignalEventAction.INPUT_CANCELLED;
            } else
              Action = SignalEventAction.EXCEPTION;
          } else Action = SignalEventAction.EXCEPTION;
        }
      }
    }

    [DataMember]
    public SignalEventAction Action { get; private set; }

    ///<returns>The IR Signal/Packet or null if this event doesn't represent a new signal.</returns>
    [DataMember]
    public IRPacket IRPacket { get; private set; }
    ///<returns>The IR Signal or null if this event doesn't represent a new signal.</returns>
    public ModulatedSignal ModulatedSignal { get { return IRPacket is ModulatedSignal ? (ModulatedSignal)IRPacket : null; } }

    ///<returns>The Exception associated with this event or null if this event doesn't represent an exception.</returns>
    [DataMember]
    public Exception Exception { get; private set; }

    ///<returns>The size of the signal queue on the device when this event was received.</returns>
    [DataMember]
    public int QueueSize { get; set; } = 0;

    ///<returns>The Timestamp associated with this event.</returns>
    [DataMember]
    public DateTime TimeStamp { get; private set; }
  }
}
