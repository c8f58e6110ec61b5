using System;
using System.Collections.Generic;
using System.Linq;
using BraviNo.Tresi;
using Xunit;

namespace BraviNo.Tests
{
    public class ScriptRunTests
    {
        [Fact]
        public void AnExpressionGivesItsValueAndStatementsGiveTheNamedVariable()
        {
            // An expression yields its value whatever the name is. Statements yield the variable
            // with that name, and a blank script yields null.
            Assert.Equal(42, ScriptRun.execute("6 * 7", "x"));
            Assert.Equal("ab", ScriptRun.execute("y = 'a'\ny += 'b'", "y"));
            Assert.Null(ScriptRun.execute("  ", "z"));
            Assert.Equal(new List<object> { 1, 2 }, ScriptRun.execute("[1, 2]", "l"));
            Assert.Equal(3, ((Dictionary<string, object>)ScriptRun.execute("{'n': 3}", "d"))["n"]);
        }

        [Fact]
        public void StatementsThatSetNoVariableOfTheArgumentsNameAndBadScriptsFail()
        {
            // The error message names the variable that was expected.
            Assert.Contains("sets no variable count", Assert.ThrowsAny<Exception>(() => ScriptRun.execute("other = 1", "count")).Message);
            Assert.ThrowsAny<Exception>(() => ScriptRun.execute("1 +", "x"));
            Assert.ThrowsAny<Exception>(() => ScriptRun.execute("undefined_name", "x"));
        }
    }
}
