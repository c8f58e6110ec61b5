/*
 * Calls a SignalR hub method synchronously, optionally after evaluating named scripts whose
 * results become the call's arguments. exec7 runs its scripts in order through ScriptRun.execute
 * and invokes the hub method with their results. It blocks until the call completes and returns
 * the script results followed by the hub's reply. The dispatch methods choose an exec method by
 * the number of script/name pairs, chaining from one up to ten. From the returned tuple they take
 * the element just after the script results.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.AspNet.SignalR.Client;


namespace BraviNo.Tresi
{
    public static partial class Client
    {
        /// <summary>
        /// Blocks the calling thread until the hub call finishes; no arguments are sent, and the
        /// reply comes back as an object.
        /// </summary>
        public static object execVoid(string methodname, IHubProxy proxy)
        {
            return FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(proxy.Invoke<object>(methodname)), null, null);
        }

        /// <summary>
        /// The tuple holds the seven script results in order, then the hub reply.
        /// </summary>
        public static Tuple<object,object,object,object,object,
            object,object,Tuple<object>> exec7(string script1, string name1, string script2, string name2,
                                       string script3, string name3, string script4, string name4,
                                       string script5, string name5, string script6, string name6,
                                       string script7, string name7, string methodname, IHubProxy proxy)
        {
            // The scripts run one after another before anything is sent; an exception from any of
            // them stops the rest, and the hub is never invoked.
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var a6 = ScriptRun.execute(script6, name6);
            var a7 = ScriptRun.execute(script7, name7);
            // The array fills Invoke's params argument, so the hub method receives seven separate
            // arguments in script order.
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5, a6, a7 });
            // Tuple holds seven items plus Rest, so the hub reply, the eighth element, is stored
            // as Rest.Item1.
            return new Tuple<object, object, object, object, object, object, object, Tuple<object>>(a1, a2, a3, a4, a5, a6, a7, new Tuple<object>(FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null)));
        }

        /// <summary>
        /// Handles nine or ten pairs; any other count throws Exception, which ends the dispatch
        /// chain for counts the earlier methods pass on.
        /// </summary>
        internal static object DispatchNineOrTenScripts(string funcName, IHubProxy hubProxy,
                                              Tuple<string, string>[] scripts, Unit unitVar)
        {
            // With ten pairs, scripts eight to ten fill Rest.Item1 to Rest.Item3, so the reply is
            // Rest.Item4; with nine it is Rest.Item3.
            return scripts.Length == 9
                        ? exec9(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                scripts[4].Item1, scripts[4].Item2,
                                scripts[5].Item1, scripts[5].Item2,
                                scripts[6].Item1, scripts[6].Item2,
                                scripts[7].Item1, scripts[7].Item2,
                                scripts[8].Item1, scripts[8].Item2,
                                funcName, hubProxy).Rest.Item3
                        : scripts.Length == 0xa
                        ? exec10(scripts[0].Item1, scripts[0].Item2,
                                 scripts[1].Item1, scripts[1].Item2,
                                 scripts[2].Item1, scripts[2].Item2,
                                 scripts[3].Item1, scripts[3].Item2,
                                 scripts[4].Item1, scripts[4].Item2,
                                 scripts[5].Item1, scripts[5].Item2,
                                 scripts[6].Item1, scripts[6].Item2,
                                 scripts[7].Item1, scripts[7].Item2,
                                 scripts[8].Item1, scripts[8].Item2,
                                 scripts[9].Item1, scripts[9].Item2,
                                 funcName, hubProxy).Rest.Item4
                        : throw new Exception("Argument count too long");
        }

        /// <summary>
        /// Handles seven or eight pairs, reading the reply from Rest.Item1 or Rest.Item2; other
        /// counts go on to DispatchNineOrTenScripts.
        /// </summary>
        internal static object DispatchSevenOrEightScripts(string funcName, IHubProxy hubProxy,
                                              Tuple<string, string>[] scripts, Unit unitVar)
        {
            return scripts.Length == 7
                        ? exec7(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                scripts[4].Item1, scripts[4].Item2,
                                scripts[5].Item1, scripts[5].Item2,
                                scripts[6].Item1, scripts[6].Item2,
                                funcName, hubProxy).Rest.Item1
                        : scripts.Length == 8
                        ? exec8(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                scripts[4].Item1, scripts[4].Item2,
                                scripts[5].Item1, scripts[5].Item2,
                                scripts[6].Item1, scripts[6].Item2,
                                scripts[7].Item1, scripts[7].Item2,
                                funcName, hubProxy).Rest.Item2
                        : DispatchNineOrTenScripts(funcName, hubProxy, scripts, null);
        }

        /// <summary>
        /// Passes counts outside four to six on to DispatchSevenOrEightScripts. Its four-pair
        /// branch repeats the one in DispatchOneToFourScripts and is reached only when this method
        /// is called directly.
        /// </summary>
        internal static object DispatchFourToSixScripts(string funcName, IHubProxy hubProxy,
                                              Tuple<string, string>[] scripts, Unit unitVar)
        {
            return scripts.Length == 4
                        ? exec4(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                funcName, hubProxy).Item5
                        : scripts.Length == 5
                        ? exec5(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                scripts[4].Item1, scripts[4].Item2,
                                funcName, hubProxy).Item6
                        : scripts.Length == 6
                        ? exec6(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2,
                                scripts[4].Item1, scripts[4].Item2,
                                scripts[5].Item1, scripts[5].Item2,
                                funcName, hubProxy).Item7
                        : DispatchSevenOrEightScripts(funcName, hubProxy, scripts, null);
        }

        /// <summary>
        /// Entry of the chain: for n scripts the hub reply is element n + 1, so three scripts give
        /// exec3(...).Item4. Counts above four walk the later dispatchers, zero pairs reaches the
        /// final throw, and a null array or null pair throws NullReferenceException.
        /// </summary>
        internal static object DispatchOneToFourScripts(string funcName, IHubProxy hubProxy,
                                              Tuple<string, string>[] scripts, Unit unitVar)
        {
            return scripts.Length == 1
                        ? exec1(scripts[0].Item1, scripts[0].Item2, funcName, hubProxy).Item2
                        : scripts.Length == 2
                        ? exec2(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2, funcName, hubProxy).Item3
                        : scripts.Length == 3
                        ? exec3(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2, funcName, hubProxy).Item4
                        : scripts.Length == 4
                        ? exec4(scripts[0].Item1, scripts[0].Item2,
                                scripts[1].Item1, scripts[1].Item2,
                                scripts[2].Item1, scripts[2].Item2,
                                scripts[3].Item1, scripts[3].Item2, funcName, hubProxy).Item5
                        : DispatchFourToSixScripts(funcName, hubProxy, scripts, null);
        }
    }
}
