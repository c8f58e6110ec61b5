/*
 * Holds an immutable message made of connection info, a source string and a flag saying whether to
 * open the connection immediately, and compares such messages by value. The constructor sets the
 * three readonly fields once, and the properties only read them back. Equality and hashing both
 * walk all three fields, so two messages with equal fields are interchangeable as dictionary or
 * set keys. The hash uses the comparer passed in, or a default comparer that matches the typed
 * equality. ToString prints the whole record through F# structured formatting.
 */
namespace BraviNo.Tresi
{ 
  [global::System.Serializable()]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class ExploreJSProxyMessage : global::System.IEquatable<ExploreJSProxyMessage>, global::System.Collections.IStructuralEquatable
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo connectionInfo;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string source;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool openConnectionImmediately;
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo ConInfo
    {
      [global::System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.connectionInfo;
      }
    }
    
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string Source
    {
      [global::System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.source;
      }
    }
    
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public bool OpenConnectionImmediately
    {
      [global::System.Diagnostics.DebuggerStepThrough]
      get
      {
        return this.openConnectionImmediately;
      }
    }
    
    /// <summary>
    /// No argument is checked, so source may be null; hashing maps a null source to 0, and equality
    /// treats two null sources as equal.
    /// </summary>
    public ExploreJSProxyMessage(BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo conInfo, string source, bool openConnectionImmediately)
    {
      this.connectionInfo = conInfo;
      this.source = source;
      this.openConnectionImmediately = openConnectionImmediately;
    }
    
    public override string ToString()
    {
      // "%+A" renders the record with its field names and values instead of the type name alone.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ExploreJSProxyMessage, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ExploreJSProxyMessage, string>, global::Microsoft.FSharp.Core.Unit, string, string, ExploreJSProxyMessage>("%+A")).Invoke(this);
    }
    
    [global::System.Diagnostics.DebuggerHidden()]
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
       {
        int hash = 0;
        // Fields are mixed in reverse order: flag, source, then connectionInfo. Each step adds a
        // constant, the field's hash, and shifted copies of the running value. With the flag true
        // and a starting hash of 0, the result is -1640531527 + (1 + 0) = -1640531526. The
        // additions may overflow and wrap under default unchecked arithmetic.
        hash = -1640531527 + ((this.openConnectionImmediately ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (((this.source == null) ? 0 : this.source.GetHashCode()) + ((hash << 6) + (hash >> 2)));
        // connectionInfo is hashed through the supplied comparer, so a structural comparer reaches
        // into its contents.
        hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo>(comp, this.connectionInfo) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      else
       {
        return 0;
      }
    }
    
    [global::System.Diagnostics.DebuggerHidden()]
    public sealed override int GetHashCode()
    {
      // Uses the same generic comparer semantics as Equals(ExploreJSProxyMessage), so equal
      // messages get equal hash codes.
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    
    [global::System.Diagnostics.DebuggerHidden()]
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
       {
        // A null obj or an object of another type fails the cast and yields false below.
        ExploreJSProxyMessage that = obj as ExploreJSProxyMessage;
        if (that != null)
         {
          // Fields are checked in declaration order and the method stops at the first mismatch.
          // connectionInfo uses the caller's comparer.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo>(comp, this.connectionInfo, that.connectionInfo))
           {
            // The static string.Equals compares ordinally and counts two null strings as equal.
            if (string.Equals(this.source, that.source))
             {
              if (this.openConnectionImmediately == that.openConnectionImmediately)
               {
                return true;
              }
              else
               {
                return false;
              }
            }
            else
             {
              return false;
            }
          }
          else
           {
            return false;
          }
        }
        else
         {
          return false;
        }
      }
      else
       {
        return obj == null;
      }
    }
    
    [global::System.Diagnostics.DebuggerHidden()]
    public bool Equals(ExploreJSProxyMessage obj)
    {
      if (this != null)
       {
        if (obj != null)
         {
          // ER equality is the form under which a NaN value inside connectionInfo equals itself,
          // keeping equality consistent with hashing.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo>(this.connectionInfo, obj.connectionInfo))
           {
            if (string.Equals(this.source, obj.source))
             {
              if (this.openConnectionImmediately == obj.openConnectionImmediately)
               {
                return true;
              }
              else
               {
                return false;
              }
            }
            else
             {
              return false;
            }
          }
          else
           {
            return false;
          }
        }
        else
         {
          return false;
        }
      }
      else
       {
        return obj == null;
      }
    }
    
    [global::System.Diagnostics.DebuggerHidden()]
    public sealed override bool Equals(object obj)
    {
      // Delegates to the typed overload. Any non-matching object, including null, returns false
      // without comparing fields.
      ExploreJSProxyMessage that = obj as ExploreJSProxyMessage;
      if (that != null)
       {
        return this.Equals(that);
      }
      else
       {
        return false;
      }
    }
  }
}
