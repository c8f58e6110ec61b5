using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IronPython.Hosting;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Evaluates the Python script of one hub method argument.
    /// </summary>
    public static class ScriptRun
    {
        static readonly ScriptEngine engine = Python.CreateEngine();

        /// <summary>
        /// The value of the argument called name: an empty script gives null, a script that is one
        /// expression gives its value, any other script gives the variable name that it sets. The
        /// scope holds Flux, to build objects and arrays (o = Flux(); o.a = 1; o.list.Item(0).b = 2).
        /// Flux values and Python lists and dicts come back as plain lists and dictionaries.
        /// </summary>
        public static object execute(string script, string name)
        {
            if (string.IsNullOrWhiteSpace(script)) return null;
            var scope = engine.CreateScope();
            new Bootstrap.ScriptScopeHelpers.ScopeVariableSetter(scope).Invoke(Tuple.Create("Flux", (object)DynamicHelpers.GetPythonTypeFromType(typeof(Flux))));
            object result;
            var expression = engine.CreateScriptSourceFromString(script, SourceCodeKind.Expression);
            if (expression.GetCodeProperties() == ScriptCodeParseResult.Complete)
                result = expression.Execute(scope);
            else
            {
                engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements).Execute(scope);
                if (!scope.TryGetVariable(name, out result))
                    throw new Exception(string.Format("The script of {0} sets no variable {0}.", name));
            }
            return plain(result);
        }

        internal static object plain(object value)
        {
            switch (value)
            {
                case Flux flux:
                    if (flux.IsArray) return flux.List.Cast<object>().Select(plain).ToList();
                    return flux.Properties().ToDictionary(p => p.Key, p => plain(p.Value));
                case string s:
                    return s;
                case IDictionary dict:
                    return dict.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => plain(dict[k]));
                case IEnumerable list:
                    return list.Cast<object>().Select(plain).ToList();
                default:
                    return value;
            }
        }
    }
}
