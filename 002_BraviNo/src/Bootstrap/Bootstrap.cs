/*
 * Helpers behind an HTTP inspection pipeline and a SignalR hub connection, written as F#-style
 * function objects and closures. RawHttpPump takes queued request and response wrappers one at a
 * time under each queue's lock. It pulls the underlying HttpRequestMessage or HttpResponseMessage
 * out through a reflected field and publishes it to the replay subject that Logger.cache returns
 * for that message type. ConnectionEvents logs errors, reconnects, slowness and state changes, and
 * captures a hub with a payload so a call can run later. It also checks whether the hub's cookie
 * container holds a cookie equal on name, value, domain and path, reading the cookies through a
 * lazy state machine. ScriptScopeHelpers writes name/value pairs into a script scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Microsoft.FSharp.Core;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json.Linq;
using BraviNo.Tresi;

namespace Bootstrap
{ 
  
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class RawHttpPump {
    /// <summary>
    /// Reads the HttpRequestMessage held in a wrapper through the reflected field it was built
    /// with, so the lookup can be passed around as an ordinary F# function; the cast throws
    /// InvalidCastException if that field holds another type.
    /// </summary>
    [Serializable]
    internal sealed class RequestMessageSelector : FSharpFunc<HttpRequestMessageWrapper, HttpRequestMessage> {
      
      /// <summary>
      /// GetValue throws ArgumentException when the wrapper passed in is not of the type that
      /// declares this field.
      /// </summary>
      public FieldInfo Field;
      
      [DebuggerNonUserCode]
      internal RequestMessageSelector(FieldInfo fi) {
        this.Field = fi;
      }
      public override HttpRequestMessage Invoke(HttpRequestMessageWrapper wrapper) {
        return (HttpRequestMessage)this.Field.GetValue(wrapper);
      }
    }
    
    /// <summary>
    /// The same reflected-field lookup as RequestMessageSelector, applied to response wrappers.
    /// </summary>
    [Serializable]
    internal sealed class ResponseMessageSelector : FSharpFunc<HttpResponseMessageWrapper, HttpResponseMessage> {
      
      public FieldInfo Field;
      
      [DebuggerNonUserCode]
      internal ResponseMessageSelector(FieldInfo fi) {
        this.Field = fi;
      }
      public override HttpResponseMessage Invoke(HttpResponseMessageWrapper wrapper) {
        return (HttpResponseMessage)this.Field.GetValue(wrapper);
      }
    }
    
    /// <summary>
    /// Binds a RawHttp to a parameterless Invoke, so RunPumpLoop can start wherever a callback
    /// without arguments is expected.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PumpLoopClosure {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public RawHttp rawHttp;
      
      internal void Invoke() {
        RawHttpPump.RunPumpLoop(this.rawHttp, null);
      }
    }
    
    /// <summary>
    /// Runs the caller's preparation first and then hands the request to the client's
    /// inspectHttpRequest, so inspection sees every change the preparation made.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PrepareThenInspectRequest {
      
      public TresiHttpClient2 Client;
      public Action<IRequest> prepareRequest;
      
      public PrepareThenInspectRequest(TresiHttpClient2 x, Action<IRequest> prepareRequest) {
        this.Client = x;
        this.prepareRequest = prepareRequest;
      }
      
      internal void Invoke(IRequest req) {
        this.prepareRequest.Invoke(req);
        this.Client.inspectHttpRequest(req);
      }
    }
    
    /// <summary>
    /// The reverse order of PrepareThenInspectRequest: inspection sees the request before
    /// preparation touches it. If inspectHttpRequest throws, prepareRequest never runs.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class InspectThenPrepareRequest {
      
      public TresiHttpClient2 Client;
      public Action<IRequest> prepareRequest;
      
      public InspectThenPrepareRequest(TresiHttpClient2 x, Action<IRequest> prepareRequest) {
        this.Client = x;
        this.prepareRequest = prepareRequest;
      }
      
      internal void Invoke(IRequest req) {
        this.Client.inspectHttpRequest(req);
        this.prepareRequest.Invoke(req);
      }
    }

    /// <summary>
    /// Moves at most one request from ringReq to the listeners; it returns true when one was
    /// published and false when the queue was empty.
    /// </summary>
    internal static bool PumpRequest(RawHttp rawHttp, Unit unitVar0){
      bool bRes;
      IRequest[] taken;
      // Count and Dequeue sit inside one lock on ringReq, so no thread that also locks the queue
      // can empty it between the check and the removal.
      lock (rawHttp.ringReq) taken = rawHttp.ringReq.Count > 0 ? rawHttp.ringReq.Dequeue(1) : null;
      if (taken != null)
      {
          // Only the first dequeued element is used; the cast throws InvalidCastException for any
          // other IRequest implementation.
          HttpRequestMessageWrapper req = (HttpRequestMessageWrapper)taken[0];
          // The extracted message, not the wrapper, goes to the ReplaySubject that Logger.cache
          // keys by typeof(HttpRequestMessage), which also replays it to subscribers that arrive
          // later.
          HttpRequestMessage hmsg = rawHttp.getHttpRequestMessage.Invoke(req);
          ((FSharpx.Control.ReplaySubject<object>)Logger.cache.Invoke(typeof(HttpRequestMessage))).OnNext(hmsg);
          // A 1 ms pause after an item keeps draining fast, while the empty branch waits longer so
          // the loop does not busy-wait.
          System.Threading.Thread.Sleep(1);
          bRes = true;
      }
      else
      {
          System.Threading.Thread.Sleep(10);
          bRes = false;
      }

      return bRes;
    }

    /// <summary>
    /// Response counterpart of PumpRequest, with the same locking and one-item rule, but it waits
    /// 50 ms instead of 10 ms when its queue is empty.
    /// </summary>
    internal static bool PumpResponse(RawHttp rawHttp, Unit unitVar0){
      
            bool bRes;
            IResponse[] taken;
            lock (rawHttp.ringResp) taken = rawHttp.ringResp.Count > 0 ? rawHttp.ringResp.Dequeue(1) : null;
            if (taken != null)
            {
                // The cast throws InvalidCastException for any IResponse that is not an
                // HttpResponseMessageWrapper.
                HttpResponseMessageWrapper resp = (HttpResponseMessageWrapper)taken[0];
                // Published under typeof(HttpResponseMessage), so request and response listeners
                // subscribe to separate subjects.
                HttpResponseMessage hmsg = rawHttp.getHttpResponseMessage.Invoke(resp);
                ((FSharpx.Control.ReplaySubject<object>)Logger.cache.Invoke(typeof(HttpResponseMessage))).OnNext(hmsg);
                System.Threading.Thread.Sleep(1);
                bRes = true;
            }
            else
            {
                System.Threading.Thread.Sleep(50);
                bRes = false;
            }

            return bRes;
        }

    /// <summary>
    /// Handles one request and one response per pass until canContinue is false and both queues
    /// are empty, so stopping takes effect only between passes and what was queued still reaches
    /// the listeners. The return values are not used to change the pace.
    /// </summary>
    internal static void RunPumpLoop(RawHttp rawHttp, Unit unitVar0) {
      while (true) {
        if (!rawHttp.canContinue && rawHttp.ringReq.Count == 0 && rawHttp.ringResp.Count == 0) {
          break;
        }
        
        rawHttp.read1Request();
        rawHttp.read1Response();
      }
    }
  }
  
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class ConnectionEvents {
    /// <summary>
    /// Returns true when any cookie the container holds for Hub.Url equals all four arguments. The
    /// lazy CookieSequence is first turned into an F# list, and TryFind gives null for None, hence
    /// the null test.
    /// </summary>
    internal static bool HasMatchingCookie(HubCon x, string name, string value, string domain, string path, Unit unitVar0){
    return Microsoft.FSharp.Collections.ListModule.TryFind<Cookie>(new ConnectionEvents.CookieMatcher(name, value, domain, path), Microsoft.FSharp.Collections.SeqModule.ToList<Cookie>(new ConnectionEvents.CookieSequence(x, null, null, 0, null))) != null;
    }
    
    /// <summary>
    /// Logs exc.ToString(), so the entry carries the exception type, message, inner exceptions and
    /// stack trace rather than the message alone.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class LogErrorHandler {
      internal void Invoke(Exception exc) {
        Logger.log(Log.NewError(exc.ToString()));
      }
    }
    
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class LogReconnected {
      internal void Invoke() {
        Logger.log(Log.NewInfo("Reconnected."));
      }
    }
    
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class LogSlowConnection {
      internal void Invoke() {
        Logger.log(Log.NewInfo("Connection slow."));
      }
    }
    
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class LogStateChange {
      /// <summary>
      /// The entry reads, for example, "Connecting -&gt; Connected".
      /// </summary>
      internal void Invoke(StateChange change) {
          Logger.log(Log.NewInfo(change.OldState.ToString() + " -> " + change.NewState.ToString()));
      }
    }
    
    /// <summary>
    /// Captures a hub and a received JToken so detectClientCalls can run later as a parameterless
    /// action.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class DetectClientCallsAction {
      
      public HubCon Hub;
      public JToken msg;
      
      public DetectClientCallsAction(HubCon x, JToken msg) {
        this.Hub = x;
        this.msg = msg;
      }
      
      internal void Invoke() {
        this.Hub.detectClientCalls(this.msg);
      }
    }
    
    /// <summary>
    /// Captures a hub and a string so broadcastReq can run later as a parameterless action.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class BroadcastAction {
      
      public HubCon Hub;
      public string data;
      
      public BroadcastAction(HubCon x, string data) {
        this.Hub = x;
        this.data = data;
      }
      
      internal void Invoke() {
        this.Hub.broadcastReq(this.data);
      }
    }
    
    /// <summary>
    /// All four fields must match with ordinal, case-sensitive string equality, so name "sid" does
    /// not match a cookie named "SID"; a null argument matches only a null property.
    /// </summary>
    [Serializable]
    internal sealed class CookieMatcher : FSharpFunc<Cookie, bool> {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string name;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string value;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string domain;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string path;
      
      [DebuggerNonUserCode]
      internal CookieMatcher(string name, string value, string domain, string path) {
        this.name = name;
        this.value = value;
        this.domain = domain;
        this.path = path;
      }
      
      public override bool Invoke(Cookie c) {
          if (c.Name == name)
              if (c.Value == value)
              {
                  if (c.Domain == domain)
                      return c.Path == path;
              }
          return false;
      }
    }
    
    /// <summary>
    /// Each Invoke asks the collection for a new enumerator, so a sequence built from it restarts
    /// at the first cookie.
    /// </summary>
    [Serializable]
    internal sealed class CookieEnumeratorFactory : FSharpFunc<Unit, IEnumerator> {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CookieCollection inputSequence;
      
      [DebuggerNonUserCode]
      internal CookieEnumeratorFactory(CookieCollection inputSequence) {
        this.inputSequence = inputSequence;
      }
      
      public override IEnumerator Invoke(Unit unitVar) {
        return this.inputSequence.GetEnumerator();
      }
    }
    
    [Serializable]
    internal sealed class EnumeratorMoveNext : FSharpFunc<IEnumerator, bool> {
      
      [DebuggerNonUserCode]
      internal EnumeratorMoveNext() {
      }
      
      public override bool Invoke(IEnumerator enumerator) {
        return enumerator.MoveNext();
      }
    }
    
    /// <summary>
    /// The cast is needed because CookieCollection exposes only a non-generic enumerator.
    /// </summary>
    [Serializable]
    internal sealed class EnumeratorCurrent : FSharpFunc<IEnumerator, Cookie> {
      
      [DebuggerNonUserCode]
      internal EnumeratorCurrent() {
      }
      
      public override Cookie Invoke(IEnumerator enumerator) {
        return (Cookie)enumerator.Current;
      }
    }
    
    /// <summary>
    /// A lazy enumeration of the hub's cookies, driven by State: 0 not started, 1 enumerator just
    /// created, 2 a cookie was just yielded, 3 finished. GenerateNext returns 1 after setting
    /// current when it yields, and 0 when the sequence ends.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class CookieSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<Cookie> {
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public HubCon Hub;
      /// <summary>
      /// Holds the cookie yielded by the previous step; it is cleared when the next step begins.
      /// </summary>
      public Cookie LastCookie;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<Cookie> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Cookie current;
      
      public CookieSequence(HubCon x, Cookie c, IEnumerator<Cookie> @enum, int pc, Cookie current) {
        this.Hub = x;
        this.LastCookie = c;
        this.@enum = @enum;
        this.State = pc;
        this.current = current;
      }
      
      /// <summary>
      /// For two cookies: state 0 reads the cookies and yields the first (state 2); state 2 yields
      /// the second; state 2 with MoveNext false sets state 3, disposes and returns 0; any later
      /// call returns 0 at once.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<Cookie> next) {
        if (State == 3)
        {
            current = null;
            return 0;
        }
        
        // State 1 only lasts inside a single call, so entering with it skips straight to the
        // finishing block and ends the sequence.
        if (State != 1)
        {
            if (State == 2)
            {
                LastCookie = null;
            }
            else
            {
                // Cookies are read only on the first step, so cookies added later are missed by
                // this pass; new Uri throws UriFormatException when Hub.Url is not a valid
                // absolute URI.
                CookieCollection a = Hub.CookieContainer.GetCookies(new System.Uri(Hub.Url));
                @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<IEnumerator, Cookie>(new ConnectionEvents.CookieEnumeratorFactory(a), new ConnectionEvents.EnumeratorMoveNext(), new ConnectionEvents.EnumeratorCurrent()).GetEnumerator();
                State = 1;
            }
            
            if (@enum.MoveNext())
            {
                LastCookie = @enum.Current;
                State = 2;
                current = LastCookie;
                return 1;
            }
        }
        
        // Reached when the cookies run out or on entry in state 1; the enumerator is disposed and
        // dropped so Close has nothing left to release.
        State = 3;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Cookie>>(@enum);
        @enum = null;
        current = null;
        return 0;
      }
      
      /// <summary>
      /// State becomes 3 before Dispose, so the loop runs only once even if Dispose throws; that
      /// exception is kept and rethrown after the state is final.
      /// </summary>
      public override void Close() {
          Exception error = null;
          while (State != 3)
          {
              try
              {
                  if (State != 0)
                  {
                      State = 3;
                      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Cookie>>(@enum);
                  }
                  State = 3;
                  current = null;
              }
              catch (Exception e)
              {
                  error = e;
              }
          }
          if (error != null)
          {
              throw error;
          }
      }
      
      /// <summary>
      /// True only between the first step and the end, the states in which an enumerator may still
      /// be open and Close must run.
      /// </summary>
      public override bool CheckClose {
          get
          {
              switch (State)
              {
                  case 0:
                  case 3:
                      return false;
                  default:
                      return true;
              }
          }
      }
      
      [DebuggerNonUserCode]
      public override Cookie LastGenerated {
        get { return current; }
      }
      
      /// <summary>
      /// Each fresh enumerator starts at state 0, so every enumeration re-reads the container
      /// instead of sharing this instance's position.
      /// </summary>
      [DebuggerNonUserCode]
      public override IEnumerator<Cookie> GetFreshEnumerator() {
        return new ConnectionEvents.CookieSequence(Hub, null, null, 0, null);
      }
    }
  }

    
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class ScriptScopeHelpers {
        
        /// <summary>
        /// Writes one (name, value) pair into the scope, replacing any variable with that name. It
        /// returns null, the runtime form of F# unit, so it fits functions that iterate over pairs.
        /// </summary>
        [Serializable]
        internal sealed class ScopeVariableSetter : FSharpFunc<Tuple<string, object>, Unit> {
            
            public Microsoft.Scripting.Hosting.ScriptScope scope;
            
            [DebuggerNonUserCode]
            internal ScopeVariableSetter(Microsoft.Scripting.Hosting.ScriptScope scope) {
                this.scope = scope;
            }
            
            public override Unit Invoke(Tuple<string, object> tupledArg) {
                string k = tupledArg.Item1;
                object v = tupledArg.Item2;
                this.scope.SetVariable(k, v);
                return null;
            }
        }
    }
}
