/*
 * Immutable message carrying a URL, a hub and a source string, with structural equality and
 * hashing over those three fields so equal messages share a hash. ToString shows the fields
 * through F# structured formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    [Serializable]
    public sealed class OpenHubMessage : IEquatable<OpenHubMessage>, IStructuralEquatable
    {
        internal string url;

        internal HubInfo hub;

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

        public string Source
        {
            get
            {
                return source;
            }
        }

        public OpenHubMessage(string url, HubInfo hub, string source)
        {
            this.url = url;
            this.hub = hub;
            this.source = source;
        }

        public override string ToString()
        {
            // %+A prints the object with its fields; a new formatter is made per call.
            FSharpFunc<OpenHubMessage, string> invoke = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OpenHubMessage, string>, Unit, string, string, OpenHubMessage>("%+A"));
            return invoke.Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hash is built from source, then hub, then url, each step being num = -1640531527
                // + (fieldHash + (num << 6) + (num >> 2)); with num starting at 0 and a null
                // source, the first step yields exactly -1640531527. Null strings hash to 0, and
                // hub goes through the given comparer.
                num = -1640531527 + (((source == null) ? 0 : source.GetHashCode()) + (num << 6) + (num >> 2));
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
                OpenHubMessage openHubMessage = obj as OpenHubMessage;
                // Checks url, then hub through the given comparer, then source; a null or
                // non-OpenHubMessage argument fails the cast and returns false.
                if (openHubMessage != null && string.Equals(url, openHubMessage.url) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HubInfo>(comp, hub, openHubMessage.hub))
                {
                    return string.Equals(source, openHubMessage.source);
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(OpenHubMessage obj)
        {
            if (this != null)
            {
                // Same checks as the comparer overload, with hub compared by F#'s default generic
                // equality.
                if (obj != null && string.Equals(url, obj.url) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HubInfo>(hub, obj.hub))
                {
                    return string.Equals(source, obj.source);
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Typed dispatch: anything that is not an OpenHubMessage is unequal.
            OpenHubMessage openHubMessage = obj as OpenHubMessage;
            if (openHubMessage != null)
            {
                return Equals(openHubMessage);
            }
            return false;
        }
    }
}
