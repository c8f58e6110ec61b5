/*
 * Immutable message holding a URL, a hub, a hub method and a source string, with structural
 * equality and hashing over all four fields. It has the same field set as OpenMethodMessage but is
 * a separate sealed type, so the two never compare equal to each other; ToString uses F#
 * structured printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    [Serializable]
    public sealed class OpenPerfTestMessage : IEquatable<OpenPerfTestMessage>, IStructuralEquatable
    {
        internal string url;

        internal HubInfo hub;

        internal FunctionInfo hubMethod;

        internal string source;

        public string Url
        {
            get
            {
                return url;
            }
        }

        public HubInfo Hub
        {
            get
            {
                return hub;
            }
        }

        public FunctionInfo HubMethod
        {
            get
            {
                return hubMethod;
            }
        }

        public string Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// Keeps each argument unchanged; nulls are allowed.
        /// </summary>
        public OpenPerfTestMessage(string url, HubInfo hub, FunctionInfo hubMethod, string source)
        {
            this.url = url;
            this.hub = hub;
            this.hubMethod = hubMethod;
            this.source = source;
        }

        public override string ToString()
        {
            // %+A renders the value with its fields, building the formatter each time.
            FSharpFunc<OpenPerfTestMessage, string> invoke = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OpenPerfTestMessage, string>, Unit, string, string, OpenPerfTestMessage>("%+A"));
            return invoke.Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hash starts at 0 and takes source, hubMethod, hub and url in turn: num =
                // -1640531527 + (fieldHash + (num << 6) + (num >> 2)). A null source contributes
                // 0, making the first step exactly -1640531527; later steps wrap on overflow.
                num = -1640531527 + (((source == null) ? 0 : source.GetHashCode()) + (num << 6) + (num >> 2));
                // Comparer-based hashing for the non-string fields keeps this in line with the
                // comparer overload of Equals.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FunctionInfo>(comp, hubMethod) + (num << 6) + (num >> 2));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<HubInfo>(comp, hub) + (num << 6) + (num >> 2));
                return -1640531527 + (((url == null) ? 0 : url.GetHashCode()) + (num << 6) + (num >> 2));
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                OpenPerfTestMessage openPerfTestMessage = obj as OpenPerfTestMessage;
                // Order is url, hub, hubMethod, source, with the supplied comparer for hub and
                // hubMethod; a null or foreign argument returns false.
                if (((openPerfTestMessage != null && string.Equals(url, openPerfTestMessage.url)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HubInfo>(comp, hub, openPerfTestMessage.hub)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FunctionInfo>(comp, hubMethod, openPerfTestMessage.hubMethod))
                {
                    return string.Equals(source, openPerfTestMessage.source);
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(OpenPerfTestMessage obj)
        {
            if (this != null)
            {
                // Same order, using F#'s default generic equality for the hub and method.
                if (obj != null && string.Equals(url, obj.url) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HubInfo>(hub, obj.hub) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FunctionInfo>(hubMethod, obj.hubMethod))
                {
                    return string.Equals(source, obj.source);
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Rejects null and other types before the typed comparison.
            OpenPerfTestMessage openPerfTestMessage = obj as OpenPerfTestMessage;
            if (openPerfTestMessage != null)
            {
                return Equals(openPerfTestMessage);
            }
            return false;
        }
    }
}
