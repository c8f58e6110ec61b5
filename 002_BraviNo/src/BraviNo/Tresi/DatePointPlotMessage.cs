/*
 * A closed union of per-second plot messages. Each case is a nested sealed subclass that carries a
 * DatePoint, and BytesPerSec also carries an int. Cases are created through the static New*
 * factories and return as the base type, with the case number kept in _tag. Equality and hashing
 * are handed to Bootstrap.DataCaches; the structural overload compares tags first, so two
 * different cases are unequal by that route without any payload comparison.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    /// <summary>
    /// One load-test measure at a time, sent each second to the plots. Cases by tag: 0
    /// HttpWebCreatedPerSec, 1 HttpWebAbortedPerSec, 2 HttpWebFailedPerSec, 3 HttpWebAveLifetime,
    /// 4 HttpWebAveQueuetime, 5 BytesPerSec (agent count and point). Equality and hash go through
    /// Bootstrap.DataCaches.
    /// </summary>
    [Serializable]
    public abstract class DatePointPlotMessage : IEquatable<DatePointPlotMessage>, IStructuralEquatable
    {
        /// <summary>
        /// Case number 0 to 5, fixed by the nested case's constructor; callers can switch on Tag
        /// instead of testing types.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Private, so only the nested case classes can derive from it, which keeps the set of
        /// cases at the six below.
        /// </summary>
        DatePointPlotMessage(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public sealed class HttpWebCreatedPerSec : DatePointPlotMessage
        {
            internal readonly DatePoint item;
            /// <summary>
            /// Internal constructors mean code outside the assembly can build cases only through
            /// the New* factories.
            /// </summary>
            internal HttpWebCreatedPerSec(DatePoint item) : base(0) { this.item = item; }
            public DatePoint Item => item;
        }

        public sealed class HttpWebAbortedPerSec : DatePointPlotMessage
        {
            internal readonly DatePoint item;
            internal HttpWebAbortedPerSec(DatePoint item) : base(1) { this.item = item; }
            public DatePoint Item => item;
        }

        public sealed class HttpWebFailedPerSec : DatePointPlotMessage
        {
            internal readonly DatePoint item;
            internal HttpWebFailedPerSec(DatePoint item) : base(2) { this.item = item; }
            public DatePoint Item => item;
        }

        public sealed class HttpWebAveLifetime : DatePointPlotMessage
        {
            internal readonly DatePoint item;
            internal HttpWebAveLifetime(DatePoint item) : base(3) { this.item = item; }
            public DatePoint Item => item;
        }

        public sealed class HttpWebAveQueuetime : DatePointPlotMessage
        {
            internal readonly DatePoint item;
            internal HttpWebAveQueuetime(DatePoint item) : base(4) { this.item = item; }
            public DatePoint Item => item;
        }

        public sealed class BytesPerSec : DatePointPlotMessage
        {
            internal readonly int item1;
            internal readonly DatePoint item2;
            /// <summary>
            /// item1 is what NewBytesPerSec calls the agent count, and item2 is the measured point.
            /// </summary>
            internal BytesPerSec(int item1, DatePoint item2) : base(5) { this.item1 = item1; this.item2 = item2; }
            public int Item1 => item1;
            public DatePoint Item2 => item2;
        }

        /// <summary>
        /// Each factory returns the base type with its tag already set, e.g. NewHttpWebAveLifetime
        /// gives Tag 3.
        /// </summary>
        public static DatePointPlotMessage NewHttpWebCreatedPerSec(DatePoint item) => new HttpWebCreatedPerSec(item);
        public static DatePointPlotMessage NewHttpWebAbortedPerSec(DatePoint item) => new HttpWebAbortedPerSec(item);
        public static DatePointPlotMessage NewHttpWebFailedPerSec(DatePoint item) => new HttpWebFailedPerSec(item);
        public static DatePointPlotMessage NewHttpWebAveLifetime(DatePoint item) => new HttpWebAveLifetime(item);
        public static DatePointPlotMessage NewHttpWebAveQueuetime(DatePoint item) => new HttpWebAveQueuetime(item);
        public static DatePointPlotMessage NewBytesPerSec(int agentCount, DatePoint item) => new BytesPerSec(agentCount, item);

        /// <summary>
        /// A null argument is unequal; otherwise the whole comparison, tag included, is left to
        /// EqualsPlotMessageExact.
        /// </summary>
        public bool Equals(DatePointPlotMessage obj) => obj != null && Bootstrap.DataCaches.EqualsPlotMessageExact(this, obj, null);

        public override bool Equals(object obj) => Equals(obj as DatePointPlotMessage);

        /// <summary>
        /// Different cases fail on the tag before DataCaches is called, e.g. HttpWebAbortedPerSec
        /// (tag 1) against HttpWebFailedPerSec (tag 2) returns false at once.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is DatePointPlotMessage that && _tag == that._tag && Bootstrap.DataCaches.EqualsPlotMessage(this, that, comp, null);

        public int GetHashCode(IEqualityComparer comp) => Bootstrap.DataCaches.HashPlotMessage(comp, this, null);

        /// <summary>
        /// Plain hashing uses the F# generic equality comparer, so it agrees with the structural
        /// overload when that comparer is given.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
