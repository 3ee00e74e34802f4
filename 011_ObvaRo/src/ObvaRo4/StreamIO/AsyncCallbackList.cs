using System;
using System.Collections.Generic;

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>
    /// The async messages waiting for their ACK and complete messages, keyed by sequence number.
    /// </summary>
    public class AsyncCallbackList : Dictionary<int, AsyncCallbackList.CallbackInfo>
    {
        public struct CallbackInfo
        {
            public AsyncMessageCallback Callback;
            public object State;
            public AsyncProtocolHandler.AsyncMessageState MsgState;
            public DateTime SignalEndTimestamp;
        }
    }
}
