/*
 * Holds shared static caches and settings, and supplies the structural hashing and equality
 * helpers for DatePointPlotMessage values. HashPlotMessage, EqualsPlotMessage and
 * EqualsPlotMessageExact each switch on the message's Tag, cast to the matching case type and pass
 * the DatePoint payload to FSharp.Core generic hashing or equality. BytesPerSec is the one case
 * that also folds in its integer field. NetworkProxy and ColorConstants expose public module
 * values that forward to the static fields of ProxySettingsStore and ColorPalette, so every caller
 * works with one shared copy of the proxy settings and colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
namespace Bootstrap
{
  /// <summary>
  /// Its readonly fields can only be assigned by a static initializer or static constructor, so
  /// once the type is initialized they keep the same references for the life of the process.
  /// </summary>
  internal static class DataCaches
  {
    /// <summary>
    /// DebuggerBrowsable Never hides this and the following fields from debugger variable windows;
    /// code can still read and use them normally.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly IOrderedEnumerable<BraviNo.Tresi.DataAccess.UriHistoryDTO> UriHistoryList;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly BraviNo.Tresi.DataAccess.UriHistoryDAO UriHistoryAccess;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Dictionary<string, string> UriHistoryMap;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly BraviNo.Tresi.DataAccess.UserAgentsDAO UserAgentsAccess;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Dictionary<string, string> UserAgentMap;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly IOrderedEnumerable<BraviNo.Tresi.DataAccess.UserAgentsDTO> UserAgentList;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly IEnumerator<BraviNo.Tresi.DataAccess.UserAgentsDTO> UserAgentEnumerator;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int LoadCounter;

    /// <summary>
    /// Mixes a new value into a running hash: the accumulator is shifted left by 6 and right by 2,
    /// both results and the value are added, then a fixed offset is added. For accumulated = 1 and
    /// value = 10: 64 + 0 + 10 = 74, and 74 + -1640531527 = -1640531453. In the default unchecked
    /// context the sums wrap on overflow, and &gt;&gt; is arithmetic, so a negative accumulator
    /// stays negative after the shift.
    /// </summary>
    private static int MixHash(int accumulated, int value)
    {
      return -1640531527 + (value + ((accumulated << 6) + (accumulated >> 2)));
    }

    /// <summary>
    /// Hashes one DatePoint through FSharp.Core generic hashing with the supplied comparer, so the
    /// point's own structural hash rules decide the result.
    /// </summary>
    private static int HashPoint(IEqualityComparer comp, BraviNo.Tresi.DatePoint point)
    {
      return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp, point);
    }

    /// <summary>
    /// The case's tag number seeds the hash and is mixed with the payload hash. As a result, the
    /// same DatePoint gives different hashes in HttpWebAbortedPerSec (seed 1) and
    /// HttpWebFailedPerSec (seed 2). The result agrees with EqualsPlotMessage when both use the
    /// same comparer, because equal messages share a tag and a payload.
    /// </summary>
    internal static int HashPlotMessage(IEqualityComparer comp, BraviNo.Tresi.DatePointPlotMessage @this, Unit unitVar)
    {
      switch (@this.Tag)
      {
        case 1:
          {
            BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec aborted = (BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec)@this;
            return MixHash(1, HashPoint(comp, aborted.item));
          }
        case 2:
          {
            BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec failed = (BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec)@this;
            return MixHash(2, HashPoint(comp, failed.item));
          }
        case 3:
          {
            BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime lifetime = (BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime)@this;
            return MixHash(3, HashPoint(comp, lifetime.item));
          }
        case 4:
          {
            BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime queuetime = (BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime)@this;
            return MixHash(4, HashPoint(comp, queuetime.item));
          }
        case 5:
          {
            BraviNo.Tresi.DatePointPlotMessage.BytesPerSec bytes = (BraviNo.Tresi.DatePointPlotMessage.BytesPerSec)@this;
            // The point hash is mixed with seed 5 first, and item1 is then mixed into that result.
            // Swapping the two steps would change every hash of this case.
            int num = MixHash(5, HashPoint(comp, bytes.item2));
            return MixHash(num, bytes.item1);
          }
        // Tag 0 lands here and is treated as HttpWebCreatedPerSec with seed 0; any tag outside 0
        // to 5 reaches the same cast and throws InvalidCastException.
        default:
          {
            BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec created = (BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec)@this;
            return MixHash(0, HashPoint(comp, created.item));
          }
      }
    }

    /// <summary>
    /// The case is chosen from this message's Tag alone, and that is cast to the same case type.
    /// Callers must therefore already know both tags match; otherwise the cast throws
    /// InvalidCastException instead of returning false.
    /// </summary>
    internal static bool EqualsPlotMessage(BraviNo.Tresi.DatePointPlotMessage @this, BraviNo.Tresi.DatePointPlotMessage that, IEqualityComparer comp, Unit unitVar)
    {
      switch (@this.Tag)
      {
        case 1:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec)that).item);
        case 2:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec)that).item);
        case 3:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime)that).item);
        case 4:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime)that).item);
        case 5:
          {
            BraviNo.Tresi.DatePointPlotMessage.BytesPerSec left = (BraviNo.Tresi.DatePointPlotMessage.BytesPerSec)@this;
            BraviNo.Tresi.DatePointPlotMessage.BytesPerSec right = (BraviNo.Tresi.DatePointPlotMessage.BytesPerSec)that;
            // The integers are compared first, so the generic point comparison runs only when they
            // already match; a different item1 returns false at once.
            if (left.item1 == right.item1)
            {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp, left.item2, right.item2);
            }
            return false;
          }
        default:
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BraviNo.Tresi.DatePoint>(comp,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec)that).item);
      }
    }

    /// <summary>
    /// Compares without an external comparer. The _tag check returns false for messages of
    /// different cases before any cast can throw. Payloads are then compared with FSharp.Core ER
    /// generic equality, which treats NaN as equal to itself.
    /// </summary>
    internal static bool EqualsPlotMessageExact(BraviNo.Tresi.DatePointPlotMessage @this, BraviNo.Tresi.DatePointPlotMessage obj, Unit unitVar)
    {
      if (@this._tag != obj._tag)
      {
        return false;
      }
      switch (@this.Tag)
      {
        case 1:
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAbortedPerSec)obj).item);
        case 2:
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebFailedPerSec)obj).item);
        case 3:
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveLifetime)obj).item);
        case 4:
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebAveQueuetime)obj).item);
        case 5:
          {
            BraviNo.Tresi.DatePointPlotMessage.BytesPerSec left = (BraviNo.Tresi.DatePointPlotMessage.BytesPerSec)@this;
            BraviNo.Tresi.DatePointPlotMessage.BytesPerSec right = (BraviNo.Tresi.DatePointPlotMessage.BytesPerSec)obj;
            // Uses the same short-circuit as EqualsPlotMessage: a different item1 returns false
            // without comparing the points.
            if (left.item1 == right.item1)
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(left.item2, right.item2);
            }
            return false;
          }
        default:
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BraviNo.Tresi.DatePoint>(
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec)@this).item,
            ((BraviNo.Tresi.DatePointPlotMessage.HttpWebCreatedPerSec)obj).item);
      }
    }
  }
}
namespace BraviNo.Tresi
{
  /// <summary>
  /// CompilationMapping with Module marks this class as an F# module, so F# code sees its
  /// properties as module-level values.
  /// </summary>
  [CompilationMappingAttribute(SourceConstructFlags.Module)]
  public static class NetworkProxy
  {
    /// <summary>
    /// Reads and writes go straight to ProxySettingsStore.ProxyUrl, so a value set here is seen by
    /// any code that reads the store field directly, and the reverse also holds. The next three
    /// properties forward the same way to their own fields.
    /// </summary>
    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static string proxyUrl
    {
      get
      {
        return Bootstrap.ProxySettingsStore.ProxyUrl;
      }
      set
      {
        Bootstrap.ProxySettingsStore.ProxyUrl = value;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static string proxyUser
    {
      get
      {
        return Bootstrap.ProxySettingsStore.ProxyUser;
      }
      set
      {
        Bootstrap.ProxySettingsStore.ProxyUser = value;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static string proxyPass
    {
      get
      {
        return Bootstrap.ProxySettingsStore.ProxyPass;
      }
      set
      {
        Bootstrap.ProxySettingsStore.ProxyPass = value;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static string proxyDomain
    {
      get
      {
        return Bootstrap.ProxySettingsStore.ProxyDomain;
      }
      set
      {
        Bootstrap.ProxySettingsStore.ProxyDomain = value;
      }
    }
  }
}
namespace Bootstrap
{
  /// <summary>
  /// These plain mutable statics hold the single process-wide set of proxy values that NetworkProxy
  /// reads and writes.
  /// </summary>
  internal static class ProxySettingsStore
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static string ProxyUrl;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static string ProxyUser;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static string ProxyPass;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static string ProxyDomain;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int ProxyState;

    /// <summary>
    /// The four strings start as empty strings rather than null, so callers reading them before any
    /// assignment can call string members without a null check. ProxyState is not set here and
    /// keeps the int default of 0.
    /// </summary>
    static ProxySettingsStore()
    {
      ProxyUrl = "";
      ProxyUser = "";
      ProxyPass = "";
      ProxyDomain = "";
    }
  }
}
namespace BraviNo.Tresi
{
  /// <summary>
  /// Exposes four fixed colours as integer tuples read from ColorPalette. The properties are
  /// get-only, and each call returns the same shared tuple instance.
  /// </summary>
  [CompilationMappingAttribute(SourceConstructFlags.Module)]
  public static class ColorConstants
  {
    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static Tuple<int, int, int> RedRGB
    {
      get
      {
        return Bootstrap.ColorPalette.RedValues;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static Tuple<int, int, int> GreenRGB
    {
      get
      {
        return Bootstrap.ColorPalette.GreenValues;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static Tuple<int, int, int> BlueRGB
    {
      get
      {
        return Bootstrap.ColorPalette.BlueValues;
      }
    }

    [CompilationMappingAttribute(SourceConstructFlags.Value)]
    public static Tuple<int, int, int> OrangeRGB
    {
      get
      {
        return Bootstrap.ColorPalette.OrangeValues;
      }
    }
  }
}
namespace Bootstrap
{
  /// <summary>
  /// The colour tuples are created once, during type initialization, and each component lies
  /// between 0 and 255; for example, RedValues holds (242, 99, 99) as Item1 to Item3. Tuple is
  /// immutable, so giving the same instance to every caller lets no caller change another's
  /// colours.
  /// </summary>
  internal static class ColorPalette
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int, int, int> RedValues = new Tuple<int, int, int>(242, 99, 99);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int, int, int> GreenValues = new Tuple<int, int, int>(87, 194, 141);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int, int, int> BlueValues = new Tuple<int, int, int>(168, 228, 255);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int, int, int> OrangeValues = new Tuple<int, int, int>(237, 174, 67);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int PaletteSize;
  }
}
