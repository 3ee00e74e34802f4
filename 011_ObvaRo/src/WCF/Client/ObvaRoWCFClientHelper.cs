/*
 * Client-side WCF support. IObvaRo3Events signal callbacks are re-raised as .NET events, and any
 * exception thrown by a subscriber is traced instead of propagated. Static helpers wrap service
 * calls so that an ExceptionDetail fault is rethrown through RemoteException(), convert a location
 * type to its remote form, and write the client's machine, user, process and thread into a
 * context. Trace output goes to the RR_MUX category, gated by the shared rrMuxTraceSwitch.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.Threading;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;

namespace ObvaRo.WCF.Client
{
  internal class ObvaRo3EventCallback : IObvaRo3Events
  {
    #region Public events

    public event System.EventHandler LearningSignalIn;

    public event System.EventHandler RCDetectorSignalIn;

    #endregion

    #region protected methods

    /// <summary>
    /// Writes the message and stack trace only when the switch allows errors; otherwise the
    /// exception is silently dropped.
    /// </summary>
    protected void ExceptionTrace(Exception ex)
    {
      if (RRTrace.rrMuxTraceSwitch.TraceError)
      {
        Trace.WriteLine(String.Format(@"Callback exception: '{0}'", ex.Message), "RR_MUX");
        Trace.WriteLine(ex.StackTrace, "RR_MUX");
      }
    }

    #endregion

    #region IObvaRo3Events Members

    public void OnRCDetectorSignalIn(SignalEventArgs sea)
    {
      try
      {
        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
        {
          Trace.WriteLine(@"Client: OnRCDetectorSignalIn.", "RR_MUX");
        }
        // With no subscribers nothing is raised; a subscriber's exception ends up in the catch
        // below.
        if (this.RCDetectorSignalIn != null)
          this.RCDetectorSignalIn(this, sea);
      }
      catch (Exception ex)
      {
        ExceptionTrace(ex);
      }
    }

    public void OnLearningSignalIn(SignalEventArgs sea)
    {
      try
      {
        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
        {
          // Concatenation uses the event args' ToString, unlike the RC detector callback.
          Trace.WriteLine("Client: OnLearningSignalIn: " + sea, "RR_MUX");
        }
        if (this.LearningSignalIn != null)
          this.LearningSignalIn(this, sea);
      }
      catch (Exception ex)
      {
        ExceptionTrace(ex);
      }
    }

    #endregion
  }

  public class ObvaRoWCFClientHelper
  {
    internal static int udpBroadcastWaitTime = 2000;

    /// <summary>
    /// Makes a service call, rethrowing a service fault as the exception it carries.
    /// </summary>
    internal static T Call<T>(Func<T> call)
    {
      try
      {
        return call();
      }
      catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> e)
      {
        throw e.RemoteException();
      }
    }

    internal static void Call(Action call)
    {
      // Wraps the action in a function returning a throwaway true, so both overloads share one
      // fault handler.
      Call(() => { call(); return true; });
    }

    protected static LocationInfo.ObvaRoType ToRemoteType(LocationInfo.ObvaRoType rrType)
    {
      // Clears every bit in MaskForTypes, keeps the rest, then sets Remote, so any earlier type
      // bits are replaced rather than combined.
      return (rrType & ~LocationInfo.ObvaRoType.MaskForTypes) | LocationInfo.ObvaRoType.Remote;
    }

    internal static void SetClientContextInformation(IContextManager contextManager)
    {
      IDictionary<string, string> ctx = contextManager.GetContext();
      ctx[@"ClientMachine"] = System.Environment.MachineName;
      ctx[@"ClientUser"] = System.Environment.UserName;
      ctx[@"ClientPID"] = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
      ctx[@"ClientThread"] = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
      // The edited dictionary is handed back through SetContext; earlier entries are kept and
      // these four keys are overwritten.
      contextManager.SetContext(ctx);
    }
  }
}
