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
        public void FluxBuildsNestedObjectsAndArrays()
        {
            var person = (Dictionary<string, object>)ScriptRun.execute(
                "p = Flux()\np.name = 'Ann'\np.address.city = 'Oslo'\np.likes.Item(0).what = 'tea'\np.likes.Item(2).what = 'maps'", "p");
            Assert.Equal("Ann", person["name"]);
            Assert.Equal("Oslo", ((Dictionary<string, object>)person["address"])["city"]);
            var likes = (List<object>)person["likes"];
            Assert.Equal(3, likes.Count);
            Assert.Equal("tea", ((Dictionary<string, object>)likes[0])["what"]);
            Assert.Null(likes[1]);
            Assert.Equal("maps", ((Dictionary<string, object>)likes[2])["what"]);
        }

        [Fact]
        public void AnExpressionGivesItsValueAndStatementsGiveTheNamedVariable()
        {
            Assert.Equal(42, ScriptRun.execute("6 * 7", "x"));
            Assert.Equal("ab", ScriptRun.execute("y = 'a'\ny += 'b'", "y"));
            Assert.Null(ScriptRun.execute("  ", "z"));
            Assert.Equal(new List<object> { 1, 2 }, ScriptRun.execute("[1, 2]", "l"));
            Assert.Equal(3, ((Dictionary<string, object>)ScriptRun.execute("{'n': 3}", "d"))["n"]);
        }

        [Fact]
        public void StatementsThatSetNoVariableOfTheArgumentsNameAndBadScriptsFail()
        {
            Assert.Contains("sets no variable count", Assert.ThrowsAny<Exception>(() => ScriptRun.execute("other = 1", "count")).Message);
            Assert.ThrowsAny<Exception>(() => ScriptRun.execute("1 +", "x"));
            Assert.ThrowsAny<Exception>(() => ScriptRun.execute("undefined_name", "x"));
        }
    }
}
