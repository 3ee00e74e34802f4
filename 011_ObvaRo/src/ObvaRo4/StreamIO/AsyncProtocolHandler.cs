using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObvaRo.ObvaRo4.StreamIO
{
	/// <summary>
	/// Handles logic for async protocol handeling for es2 and irnetbox communication.
	/// </summary>
	public class AsyncProtocolHandler : IDisposable
	{
		private const string traceCategory = "AsyncProtocolHandler";
		private readonly IMessageRouter messageRouter;
		/// <summary>
		/// Header info for async IR output message.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack = 1 )]
		protected struct AsyncIROutputHeader
		{
			/// <summary>
			/// Pack = 1 keeps the header at exactly four bytes, sequence first and then delay, with
			/// no padding before the message data.
			/// </summary>
			public ushort sequence;
			public ushort postMsgDelay;
		}
		/// <summary>
		/// Definition of async IR output state.
		/// </summary>
		public enum AsyncMessageState
		{
			/// <summary>
			/// States only move forward: NOT_SENT until SendMessage returns, SENT_NO_ACK until an
			/// ack, then SENT_HAVE_ACK, with COMPLETE set as the entry leaves the list.
			/// </summary>
			NOT_SENT,
			SENT_NO_ACK,
			SENT_HAVE_ACK,
			COMPLETE
		}
		/// <summary>
		/// List of callbacks waiting for response.
		/// </summary>
		private readonly AsyncCallbackList asyncCallbackList = new AsyncCallbackList();
		/// <summary>
		/// Object to lock callback list.
		/// </summary>
		private readonly object asyncCallbackListLock = new object();
		/// <summary>
		/// Timer to async comms check timeouts.
		/// </summary>
		private System.Threading.Timer asyncCommTimeoutCheckTimer;
		/// <summary>
		/// Used to check for timeouts on async callbacks.
		/// </summary>
		private const int asyncCommTimeoutCheckInterval = 2000;

		/// <summary>
		/// Sequence numbers to uniquely identify async output callbacks.
		/// </summary>
		private int asyncSequenceNumber;

		// These have to use the same overlap check no matter who originates them. Obivously the outputlock has to be the same as well, and the overlappedAsyncWaitObject.
		/// <summary>
		/// Controls overloaded async IR output messages.
		/// </summary>
		public const int IRNB_MAX_ASYNC_MESSAGE_OVERLAP = 4;
		/// <summary>
		/// Controls overlapped async IR output messages.
		/// </summary>
		public const int RRX_MAX_ASYNC_MESSAGE_OVERLAP = 2;
		/// <summary>
		/// Number of async IR output messages currently awaiting an ack.
		/// </summary>
		volatile private int overlappedAsyncIROutputCount;
		/// <summary>
		/// Maximum number of overlapped async IR output messages.
		/// </summary>
		private readonly int messageOverlapLimit;

		/// <summary>
		/// Lock for controlling max number of requests.
		/// </summary>
		private readonly object overlappedAsyncIROutputLock = new object( );
		/// <summary>
		/// Needed to wait for overlapped IR async output.
		/// </summary>
		private readonly object overlappedAsyncWaitObject = new object( );

		/// <summary>
		/// Event handle used to wait for RRNB connection.
		/// </summary>
		private readonly System.Threading.ManualResetEvent connectionWait = new System.Threading.ManualResetEvent( false );
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="messageRouter">Interface for comms to device.</param>
		/// <param name="rrType">The RR device type.</param>
	    /// <exception cref="ArgumentNullException">If messageRouter is null.</exception>
		public AsyncProtocolHandler( IMessageRouter messageRouter, LocationInfo.ObvaRoType rrType )
		{
			// The handlers are subscribed here and unsubscribed in Dispose, so a router that
			// outlives this handler stops calling into it.
			this.messageRouter = messageRouter ?? throw new ArgumentNullException(nameof(messageRouter));
			this.messageRouter.HandleAsyncMessageAck += HandleAsyncMessageAck;
			this.messageRouter.HandleAsyncIROutputComplete += HandleAsyncIROutputComplete;
			this.messageRouter.ConnectionStateChanged += MessageRouterOnConnectionStateChanged;
			// Start timeout checking timer.
			asyncCommTimeoutCheckTimer = new Timer( CheckAsyncCallbackList, null, asyncCommTimeoutCheckInterval, asyncCommTimeoutCheckInterval );
			// The overlap limit is fixed at construction: 2 for ObvaRoX devices, 4 for every
			// other type.
			this.messageOverlapLimit = LocationInfo.IsObvaRoX( rrType )
				? RRX_MAX_ASYNC_MESSAGE_OVERLAP
				: AsyncProtocolHandler.IRNB_MAX_ASYNC_MESSAGE_OVERLAP;
		}

		/// <summary>
		/// Dispose managed resources.
		/// </summary>
		public void Dispose()
		{
			// A null timer marks the handler as already disposed, so a second Dispose does
			// nothing.
			if( asyncCommTimeoutCheckTimer == null )
			{
				return;
			}
			asyncCommTimeoutCheckTimer.Dispose();
			asyncCommTimeoutCheckTimer = null;
			messageRouter.HandleAsyncMessageAck -= HandleAsyncMessageAck;
			messageRouter.HandleAsyncIROutputComplete -= HandleAsyncIROutputComplete;
			messageRouter.ConnectionStateChanged -= MessageRouterOnConnectionStateChanged;
		}

		private void MessageRouterOnConnectionStateChanged(object sender, ConnStateChangedEventArgs connStateChangedEventArgs)
		{
			TraceMsg( RRTrace.connStateTraceSwitch.TraceInfo, "Connection state is " + messageRouter.ConnectionState );
			// The event is only ever set, never reset, so after the first connect
			// FreeToSendMessages no longer blocks on connectionWait even if the link drops later.
			if( connStateChangedEventArgs.ConnectionState == ConnectionStatus.CONNECTED )
			{
				connectionWait.Set();
			}
		}
		/// <summary>
		/// List of callbacks waiting for response.
		/// </summary>
		public AsyncCallbackList AsyncCallbackList
		{
			get
			{
				return ( this.asyncCallbackList );
			}
		}
		/// <summary>
		/// This method checks if irnetbox is ready to receive new requests for async ir output.
		/// </summary>
		public void FreeToSendMessages()
		{
			// Lock in order to wait to send more signals to irNetBox.
			lock ( overlappedAsyncWaitObject )
			{
				// This waits once, not in a loop, so a single Pulse lets the caller go on even if
				// another sender takes the freed slot first.
				if( overlappedAsyncIROutputCount >= this.messageOverlapLimit )
				{
					Monitor.Wait( overlappedAsyncWaitObject );
				}
			}
			// Overlap is checked before connection state; a caller may pass the overlap wait and
			// then block here until the router reports CONNECTED.
			if( messageRouter.ConnectionState == ConnectionStatus.CONNECTED )
			{
				return;
			}
			connectionWait.WaitOne();
		}

		/// <summary>
		/// Creates async signal data package.
		/// </summary>
		/// <param name="messageData">Message data.</param>
		/// <param name="postMessageDelay">Post message delay.</param>
		/// <param name="asyncSeqNumber">Async sequence number.</param>
		/// <returns>Header followed by the message data.</returns>
		public static unsafe byte[] CreateAsyncSigData( byte[] messageData, ushort postMessageDelay, ushort asyncSeqNumber )
		{
			// With Pack = 1 the header is 4 bytes, so a 10-byte message gives a 14-byte packet
			// with the data starting at offset 4.
			int sizeOfHeader = sizeof( AsyncProtocolHandler.AsyncIROutputHeader );
			byte[] asyncSigData = new byte[sizeOfHeader + messageData.Length];

			// Taking &asyncSigData[0] needs at least one element; with the 4-byte header this
			// holds even for empty message data.
			fixed( byte *p = &asyncSigData[0] )
			{
				AsyncProtocolHandler.AsyncIROutputHeader *asyncSigHeader
				= (AsyncProtocolHandler.AsyncIROutputHeader *)p;

				asyncSigHeader->postMsgDelay = postMessageDelay;
				asyncSigHeader->sequence = asyncSeqNumber;
			} // fixed

			Array.Copy( messageData, 0, asyncSigData, sizeOfHeader, messageData.Length );
			return ( asyncSigData );
		}
		/// <summary>
		/// Callback to check that all the async messages included in the
		/// asyncCallbackList have received their response messages within the
		/// required timeframe.
		/// </summary>
		/// <param name="state"></param>
		protected void CheckAsyncCallbackList( Object state )
		{
			// CommTimeout is read as milliseconds on every tick, so a change on the router applies
			// from the next check.
			TimeSpan commTimeout = new TimeSpan( 0, 0, 0, 0, messageRouter.CommTimeout );
			List<AsyncCallbackList.CallbackInfo> callbacksTimedOut = new List<AsyncCallbackList.CallbackInfo>();

			lock( asyncCallbackListLock )
			{
				List<int> keysToRemove = new List<int>();
				// Expired keys are collected first and removed afterwards, because removing while
				// enumerating Keys would invalidate the enumerator.
				foreach( int key in asyncCallbackList.Keys )
				{
					AsyncCallbackList.CallbackInfo callbackInfo = this.asyncCallbackList[key];
					switch( callbackInfo.MsgState )
					{
					case AsyncMessageState.SENT_NO_ACK:
						// The deadline counts from SignalEndTimestamp, the send time plus the
						// expected operation length, so long outputs are not timed out early.
						if( (DateTime.Now - callbackInfo.SignalEndTimestamp) > commTimeout )
						{
							keysToRemove.Add( key );
							TraceMsg( RRTrace.networkTraceSwitch.TraceWarning, "Callback timeout: SENT_NO_ACK" );
						}
						break;
					case AsyncMessageState.SENT_HAVE_ACK:
						if( ((DateTime.Now - callbackInfo.SignalEndTimestamp) > commTimeout) )
						{
							keysToRemove.Add( key );
							TraceMsg( RRTrace.networkTraceSwitch.TraceWarning, "Callback timeout: SENT_HAVE_ACK" );
						}
						break;
					case AsyncMessageState.COMPLETE:
						break;
					default:
						break;
					} // switch
				} // for

				foreach( int key in keysToRemove )
				{
					callbacksTimedOut.Add( asyncCallbackList[key] );
					this.asyncCallbackList.Remove( key );

					// Each timed-out entry that was never acked frees one overlap slot, matching
					// the increment done when it was sent; an ack has already freed the others.
					if( callbacksTimedOut[callbacksTimedOut.Count - 1].MsgState == AsyncMessageState.SENT_NO_ACK )
					lock( overlappedAsyncIROutputLock )
					{
						--overlappedAsyncIROutputCount;
						if( overlappedAsyncIROutputCount < 0 )
						{
							TraceMsg( RRTrace.networkTraceSwitch.TraceError, "Variable overlappedAsyncIROutputCount is less than 0! [Loc=1]" );
							overlappedAsyncIROutputCount = 0;
						}
						lock( overlappedAsyncWaitObject )
						{
							Monitor.Pulse( overlappedAsyncWaitObject );
						}
					} // lock outputLock
				} // foreach
			} // lock callbackList

			string exceptionMsg = "No response on comm channel " + messageRouter.ConnectionDescription + ". Message removed from pending callback list.";
			ObvaRo4CommTimeoutException e = new ObvaRo4CommTimeoutException( exceptionMsg );
			// Callbacks run after the list lock is released, so a callback can start a new output
			// without deadlocking; every timed-out caller gets the same exception instance.
			foreach( AsyncCallbackList.CallbackInfo c in callbacksTimedOut )
			{
				TraceMsg( RRTrace.networkTraceSwitch.TraceError, exceptionMsg );
				c.Callback( new AsyncMessageResult { State = c.State, Error = e } );
				TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, "Callback invoked (Timeout)" );
			} // foreach
		} // CheckAsyncCallbackList

		/// <summary>
		/// Handles message ack from irNetBox.
		/// </summary>
		public void HandleAsyncMessageAck( byte[] messageData, bool sendCallback, bool outOfBandError )
		{
			try
			{
				lock( overlappedAsyncIROutputLock )
				{
					// Every ack frees an overlap slot, including NACKs and out-of-band errors,
					// before the matching entry is looked up.
					--overlappedAsyncIROutputCount;

					// The count is clamped at zero so that an ack arriving after the timeout
					// already freed its slot cannot leave the limit permanently raised.
					if( overlappedAsyncIROutputCount < 0 )
					{
						TraceMsg( RRTrace.networkTraceSwitch.TraceError, "Variable overlappedAsyncIROutputCount is less than 0! [loc=2]" );
						overlappedAsyncIROutputCount = 0;
					}
					lock( overlappedAsyncWaitObject )
					{
						Monitor.Pulse( overlappedAsyncWaitObject );
					}
				} // lock outputLock

				if( outOfBandError )
				{
					AsyncCallbackList.CallbackInfo callbackInfo;
					lock( asyncCallbackListLock )
					{
						// An out-of-band error carries no sequence; it belongs to the last output
						// sent, which has the highest sequence number in the list.
						int key = asyncCallbackList.Keys.Max();
						callbackInfo = this.asyncCallbackList[key];
						this.asyncCallbackList.Remove( key );
					} // lock
					ObvaRo4SIOError sioError = new ObvaRo4SIOError( messageData[0] );
					callbackInfo.Callback( new AsyncMessageResult
					{ State = callbackInfo.State, Error = new ObvaRo4SIOException( sioError ) } );
                    TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, "Callback invoked (Out of band error from irNetBox): " + sioError );
                    return;
				} // if outOfBand

				// The ack sequence is big-endian: bytes 0x01, 0x02 give 258. Completion messages
				// are read little-endian instead.
				int callbackIndex = messageData[1] + ( messageData[0] << 8 );
				// Byte 3 is the ack flag; zero means NACK, with the error code in byte 2.
				if( messageData[3] == 0 )
				{ // NACK
					ObvaRo4SIOException e = new ObvaRo4SIOException( new ObvaRo4SIOError( messageData[2] ) );
					AsyncCallbackList.CallbackInfo callbackInfo;
					lock( asyncCallbackListLock )
					{
						callbackInfo = this.asyncCallbackList[callbackIndex];
						this.asyncCallbackList.Remove( callbackIndex );
					} // lock
					callbackInfo.Callback( new AsyncMessageResult { State = callbackInfo.State, Error = e } );

					TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, "Callback invoked (Error - NACK from irNetBox)" );
				}
				else
				{
					AsyncCallbackList.CallbackInfo callbackInfo;
					lock( asyncCallbackListLock )
					{
						// Verify if entry for operation in pending callback list.
						callbackInfo= this.asyncCallbackList[callbackIndex];
						callbackInfo.MsgState = AsyncMessageState.SENT_HAVE_ACK;
						this.asyncCallbackList[callbackIndex] = callbackInfo;
						// When sendCallback is false the entry stays as SENT_HAVE_ACK and waits
						// for the completion message or the timeout check.
						if( sendCallback )
						{
							this.asyncCallbackList.Remove( callbackIndex );
						}
					} // lock

					if( sendCallback ) // flush callback
					{
						SendCallback( callbackInfo, callbackIndex );
					}
					TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, "Have message ACK from irNetBox (seq=" + callbackIndex + ")" );
				}
			}
			catch( Exception e )
			{
				TraceMsg( RRTrace.networkTraceSwitch.TraceError, "Error in finding or invoking the async output callback: " + e.Message );
				TraceMsg( RRTrace.networkTraceSwitch.TraceVerbose, e.StackTrace );
			} // catch
		} // HandleAsyncMessageAck

		/// <summary>
		/// Handles io output complete from irNetBox.
		/// </summary>
		public void HandleAsyncIROutputComplete( byte[] messageData )
		{
			try
			{
				// Completion sequence is little-endian: bytes 0x02, 0x01 give 258.
				int callbackIndex = messageData[0] + ( messageData[1] << 8 );
				AsyncCallbackList.CallbackInfo callbackInfo;
				lock( asyncCallbackListLock )
				{
					callbackInfo = this.asyncCallbackList[callbackIndex];
					this.asyncCallbackList.Remove( callbackIndex );
					callbackInfo.MsgState = AsyncMessageState.COMPLETE;
				} // lock

				SendCallback( callbackInfo, callbackIndex );
			}
			catch( Exception e )
			{
				TraceMsg( RRTrace.networkTraceSwitch.TraceError, "Error in finding or invoking the async output callback: " + e.Message );
				TraceMsg( RRTrace.networkTraceSwitch.TraceVerbose, e.StackTrace );
			} // catch
		} // HandleAsyncIROutputComplete

		private void SendCallback(AsyncCallbackList.CallbackInfo callbackInfo, int seq)
		{
			callbackInfo.Callback( new AsyncMessageResult { State = callbackInfo.State } );
			TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, "IR output complete callback invoked - OK. (seq=" + seq + ")" );
		}

		/// <summary>
		/// Outputs an async message to irNetBox.
		/// </summary>
		/// <param name="msgType">Async message type.</param>
		/// <param name="asyncMessageData">Async message data.</param>
		/// <param name="postMessageDelay">Post message delay.</param>
		/// <param name="state">State need in callback.</param>
		/// <param name="asyncCallback">Callback after completion.</param>
		/// <param name="expectedOperationLength">Expected duration of the operation.</param>
		/// <exception cref="System.ArgumentNullException">If asyncCallback is null.</exception>
		public void OutputAsyncMessage( ObvaRo4StreamIOImpl.MsgType msgType, byte[] asyncMessageData, int postMessageDelay, object state, AsyncMessageCallback asyncCallback, TimeSpan expectedOperationLength )
		{
			if( asyncCallback == null )
			{
				throw new ArgumentNullException( "asyncCallback" );
			}

			// Only the low 16 bits of the counter are used, so sequence numbers wrap after 65535
			// sends.
			Interlocked.Increment( ref asyncSequenceNumber );
			ushort asyncSequenceNo = (ushort)asyncSequenceNumber;
			try
			{
				byte[] asyncSigData = CreateAsyncSigData( asyncMessageData, (ushort)postMessageDelay, asyncSequenceNo );
				// The entry is added before sending so that an ack arriving straight after
				// SendMessage can already find it.
				lock( asyncCallbackListLock )
				{
					asyncCallbackList.Add( asyncSequenceNo, new AsyncCallbackList.CallbackInfo { Callback = asyncCallback, State = state, MsgState = AsyncMessageState.NOT_SENT } );
					lock( overlappedAsyncIROutputLock )
					{
						messageRouter.SendMessage( msgType, asyncSigData, false, true );
						AsyncCallbackList.CallbackInfo cb = asyncCallbackList[asyncSequenceNo];
						cb.SignalEndTimestamp = DateTime.Now + expectedOperationLength;
						cb.MsgState = AsyncMessageState.SENT_NO_ACK;
						asyncCallbackList[asyncSequenceNo] = cb;
						// The slot is counted only after SendMessage returns; a throwing send
						// never raises the overlap count.
						overlappedAsyncIROutputCount++;
					} // lock outputLock
				} // lock callbackList
                TraceMsg( RRTrace.networkTraceSwitch.TraceInfo, string.Format( "{0} message sent (seq={1}, overlap={2})", msgType, asyncSequenceNo, overlappedAsyncIROutputCount ) );
            }
			catch( Exception e )
			{
				AsyncCallbackList.CallbackInfo callbackInfo;
				lock( asyncCallbackListLock )
				{
					callbackInfo = this.asyncCallbackList[asyncSequenceNo];
					this.asyncCallbackList.Remove( asyncSequenceNo );
				} // lock
				// The caller is told of the failure both through its callback and by the rethrown
				// ObvaRoException.
				callbackInfo.Callback( new AsyncMessageResult { Error = e, State = callbackInfo.State } );
				string msg = "Error sending async IR signal data for output: " + e.Message;
				TraceMsg( RRTrace.networkTraceSwitch.TraceError, msg );
				throw new ObvaRoException( msg, e );
			} //	catch
		} // OutputAsyncMessage

		private void TraceMsg( bool traceCondition, string message)
		{
			Trace.WriteLineIf( traceCondition, message, AsyncProtocolHandler.traceCategory + " " + messageRouter.ConnectionDescription );
		}
	}
}
