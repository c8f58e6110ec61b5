using System;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.FSharp.Control;

namespace BraviNo.Tresi
{
    public static partial class Client
    {
        /// <summary>
        /// Calls the method with one argument per script, or with none when there is no script;
        /// 11 scripts or more are refused.
        /// </summary>
        public static object invoke(string funcName, IHubProxy hubProxy, Tuple<string, string>[] scripts)
        {
            return scripts.Length == 0 ? execVoid(funcName, hubProxy) : DispatchOneToFourScripts(funcName, hubProxy, scripts, null);
        }

        /// <summary>
        /// Runs 1 script in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object> exec1(string script1, string name1, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var call = proxy.Invoke<object>(methodname, new[] { a1 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object>(a1, r);
        }

        /// <summary>
        /// Runs 2 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object> exec2(string script1, string name1, string script2, string name2, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object,object>(a1, a2, r);
        }

        /// <summary>
        /// Runs 3 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object> exec3(string script1, string name1, string script2, string name2, string script3, string name3, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object,object,object>(a1, a2, a3, r);
        }

        /// <summary>
        /// Runs 4 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object> exec4(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object,object,object,object>(a1, a2, a3, a4, r);
        }

        /// <summary>
        /// Runs 5 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object,object> exec5(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string script5, string name5, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object,object,object,object,object>(a1, a2, a3, a4, a5, r);
        }

        /// <summary>
        /// Runs 6 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object,object,object> exec6(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string script5, string name5, string script6, string name6, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var a6 = ScriptRun.execute(script6, name6);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5, a6 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return Tuple.Create<object,object,object,object,object,object,object>(a1, a2, a3, a4, a5, a6, r);
        }

        /// <summary>
        /// Runs 8 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object,object,object,Tuple<object,object>> exec8(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string script5, string name5, string script6, string name6, string script7, string name7, string script8, string name8, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var a6 = ScriptRun.execute(script6, name6);
            var a7 = ScriptRun.execute(script7, name7);
            var a8 = ScriptRun.execute(script8, name8);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5, a6, a7, a8 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return new Tuple<object,object,object,object,object,object,object,Tuple<object,object>>(a1, a2, a3, a4, a5, a6, a7, new Tuple<object,object>(a8, r));
        }

        /// <summary>
        /// Runs 9 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object,object,object,Tuple<object,object,object>> exec9(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string script5, string name5, string script6, string name6, string script7, string name7, string script8, string name8, string script9, string name9, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var a6 = ScriptRun.execute(script6, name6);
            var a7 = ScriptRun.execute(script7, name7);
            var a8 = ScriptRun.execute(script8, name8);
            var a9 = ScriptRun.execute(script9, name9);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5, a6, a7, a8, a9 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return new Tuple<object,object,object,object,object,object,object,Tuple<object,object,object>>(a1, a2, a3, a4, a5, a6, a7, new Tuple<object,object,object>(a8, a9, r));
        }

        /// <summary>
        /// Runs 10 scripts in order, sends the results as the arguments of one hub call and blocks
        /// for the reply, which follows the script results in the tuple.
        /// </summary>
        public static Tuple<object,object,object,object,object,object,object,Tuple<object,object,object,object>> exec10(string script1, string name1, string script2, string name2, string script3, string name3, string script4, string name4, string script5, string name5, string script6, string name6, string script7, string name7, string script8, string name8, string script9, string name9, string script10, string name10, string methodname, IHubProxy proxy)
        {
            var a1 = ScriptRun.execute(script1, name1);
            var a2 = ScriptRun.execute(script2, name2);
            var a3 = ScriptRun.execute(script3, name3);
            var a4 = ScriptRun.execute(script4, name4);
            var a5 = ScriptRun.execute(script5, name5);
            var a6 = ScriptRun.execute(script6, name6);
            var a7 = ScriptRun.execute(script7, name7);
            var a8 = ScriptRun.execute(script8, name8);
            var a9 = ScriptRun.execute(script9, name9);
            var a10 = ScriptRun.execute(script10, name10);
            var call = proxy.Invoke<object>(methodname, new[] { a1, a2, a3, a4, a5, a6, a7, a8, a9, a10 });
            var r = FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(call), null, null);
            return new Tuple<object,object,object,object,object,object,object,Tuple<object,object,object,object>>(a1, a2, a3, a4, a5, a6, a7, new Tuple<object,object,object,object>(a8, a9, a10, r));
        }
    }
}
