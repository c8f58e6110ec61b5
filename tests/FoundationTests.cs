/*
 * Tests Logger's typed publish and subscribe: a message reaches only the listeners registered for
 * its runtime type, listeners stop receiving once their subscription is disposed, and Logger.log
 * gives each entry a prefix for its kind. Listeners are awaited with ConnectionTests.WaitFor
 * because delivery is not assumed to be immediate.
 */
using System;
using System.Collections.Generic;
using BraviNo.Tresi;
using Microsoft.FSharp.Core;
using Xunit;

namespace BraviNo.Tests
{
    public class LoggerTests
    {
        sealed class Note { public string Text; }
        sealed class SpecialNote { }

        [Fact]
        public void DeliversEachMessageToTheListenersOfItsRuntimeType()
        {
            var notes = new List<string>();
            var others = 0;
            using (Logger.listen(FSharpFunc<Note, Unit>.FromConverter(n => { notes.Add(n.Text); return null; })))
            using (Logger.listen(FSharpFunc<SpecialNote, Unit>.FromConverter(n => { others++; return null; })))
            {
                Logger.send(new Note { Text = "a" });
                // Sent with the static type object, the Note still reaches the Note listener,
                // showing dispatch by runtime type.
                Logger.send<object>(new Note { Text = "b" });
                Logger.send(new SpecialNote());
                ConnectionTests.WaitFor(() => notes.Count == 2 && others == 1);
            }
            Logger.send(new Note { Text = "after" });
            // The pause gives the message time to arrive if the disposed listener were still
            // subscribed; notes must still hold only a and b.
            System.Threading.Thread.Sleep(200);
            Assert.Equal(new[] { "a", "b" }, notes);
            Assert.Equal(1, others);
        }

        [Fact]
        public void PrefixesEachLogEntryByItsKind()
        {
            var entries = new List<Log>();
            using (Logger.listen(FSharpFunc<Log, Unit>.FromConverter(l => { entries.Add(l); return null; })))
            {
                Logger.log(Log.NewInfo("started"));
                Logger.log(Log.NewWarning("slow"));
                Logger.log(Log.NewError("broken"));
                ConnectionTests.WaitFor(() => entries.Count == 3);
            }
            Assert.StartsWith("INFO: ", ((Log.Info)entries[0]).msg);
            // Only the start and end of the text are checked; whatever Logger places between the
            // prefix and the message is left open.
            Assert.EndsWith(": started" + Environment.NewLine, ((Log.Info)entries[0]).msg);
            Assert.StartsWith("WARN: ", ((Log.Warning)entries[1]).msg);
            Assert.StartsWith("ERROR: ", ((Log.Error)entries[2]).msg);
        }
    }
}
