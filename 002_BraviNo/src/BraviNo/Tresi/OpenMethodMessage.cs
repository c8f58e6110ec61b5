/*
 * Immutable message naming a URL, a hub, one hub method and a source string, compared and hashed
 * structurally over all four fields. Equality and hashing agree field for field, so messages built
 * from equal values match as keys; ToString uses F# structured printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    [Serializable]
    public sealed class OpenMethodMessage : IEquatable<OpenMethodMessage>, IStructuralEquatable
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
        /// Stores the four values as given; none is checked, and nulls are handled later by
        /// equality and hashing.
        /// </summary>
        public OpenMethodMessage(string url, HubInfo hub, FunctionInfo hubMethod, string source)
        {
            this.url = url;
            this.hub = hub;
            this.hubMethod = hubMethod;
            this.source = source;
        }

        public override string ToString()
        {
            // %+A prints the structure with its fields; the formatter is created on each call.
            FSharpFunc<OpenMethodMessage, string> invoke = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OpenMethodMessage, string>, Unit, string, string, OpenMethodMessage>("%+A"));
            return invoke.Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Mixes source, hubMethod, hub and url in that order into num as -1640531527 +
                // (fieldHash + (num << 6) + (num >> 2)); a null string adds 0, so a null source
                // makes the first result -1640531527. Each step depends on the previous num, so
                // reordering these lines changes every hash.
                num = -1640531527 + (((source == null) ? 0 : source.GetHashCode()) + (num << 6) + (num >> 2));
                // Non-string fields hash through the comparer given, matching Equals(object,
                // IEqualityComparer).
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
                OpenMethodMessage openMethodMessage = obj as OpenMethodMessage;
                // Checks url, hub, hubMethod, then source, stopping at the first difference; null
                // or another type fails the cast and gives false.
                if (((openMethodMessage != null && string.Equals(url, openMethodMessage.url)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HubInfo>(comp, hub, openMethodMessage.hub)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FunctionInfo>(comp, hubMethod, openMethodMessage.hubMethod))
                {
                    return string.Equals(source, openMethodMessage.source);
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(OpenMethodMessage obj)
        {
            if (this != null)
            {
                // Like the comparer overload, but hub and hubMethod use F#'s default generic
                // equality.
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
            // Only another OpenMethodMessage can be equal; the typed overload does the field
            // checks.
            OpenMethodMessage openMethodMessage = obj as OpenMethodMessage;
            if (openMethodMessage != null)
            {
                return Equals(openMethodMessage);
            }
            return false;
        }
    }
}
