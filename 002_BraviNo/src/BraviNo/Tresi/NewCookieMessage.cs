/*
 * Immutable message bundling a URL, a hub, one of its methods, a Cookie and a source string, with
 * structural equality and hashing over all five fields. The typed Equals, the comparer-taking
 * Equals and GetHashCode all cover the same fields, so two messages that compare equal also hash
 * alike and can serve as dictionary keys; ToString renders the fields through F# structured
 * formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    [Serializable]
    public sealed class NewCookieMessage : IEquatable<NewCookieMessage>, IStructuralEquatable
    {
        internal string url;

        internal HubInfo hub;

        internal FunctionInfo hubMethod;

        internal Cookie cookie;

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

        public Cookie Cookie
        {
            get
            {
                return cookie;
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
        /// Fields are assigned as given; null for any of them is accepted and handled by the null
        /// checks in hashing and equality.
        /// </summary>
        public NewCookieMessage(string url, HubInfo hub, FunctionInfo hubMethod, Cookie cookie, string source)
        {
            this.url = url;
            this.hub = hub;
            this.hubMethod = hubMethod;
            this.cookie = cookie;
            this.source = source;
        }

        public override string ToString()
        {
            // The + flag in %+A asks F#'s structured printer to show the object's fields; the
            // formatter is built anew on every call.
            FSharpFunc<NewCookieMessage, string> invoke = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<NewCookieMessage, string>, Unit, string, string, NewCookieMessage>("%+A"));
            return invoke.Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Folds each field into num as -1640531527 + (fieldHash + (num << 6) + (num >>
                // 2)), from source through to url; a null string counts as 0, so with a null
                // source the first step gives -1640531527 itself, since both shifts of 0 are 0.
                // Overflow wraps silently in unchecked arithmetic.
                num = -1640531527 + (((source == null) ? 0 : source.GetHashCode()) + (num << 6) + (num >> 2));
                // Non-string fields are hashed with the supplied comparer, so the hash matches
                // equality under that same comparer.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Cookie>(comp, cookie) + (num << 6) + (num >> 2));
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
                NewCookieMessage newCookieMessage = obj as NewCookieMessage;
                // Fields are compared in the order url, hub, hubMethod, cookie, source, and the
                // first mismatch returns false; strings use ordinal string.Equals, the others the
                // comparer passed in.
                if (((newCookieMessage != null && string.Equals(url, newCookieMessage.url)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HubInfo>(comp, hub, newCookieMessage.hub)) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FunctionInfo>(comp, hubMethod, newCookieMessage.hubMethod))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Cookie>(comp, cookie, newCookieMessage.cookie))
                    {
                        return string.Equals(source, newCookieMessage.source);
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(NewCookieMessage obj)
        {
            if (this != null)
            {
                // Same order as the comparer overload, but the non-string fields use F#'s default
                // generic equality instead of a caller's comparer.
                if (obj != null && string.Equals(url, obj.url) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HubInfo>(hub, obj.hub) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FunctionInfo>(hubMethod, obj.hubMethod) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Cookie>(cookie, obj.cookie))
                {
                    return string.Equals(source, obj.source);
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Any other type, or null, gives false; a match goes to the typed Equals.
            NewCookieMessage newCookieMessage = obj as NewCookieMessage;
            if (newCookieMessage != null)
            {
                return Equals(newCookieMessage);
            }
            return false;
        }
    }
}
