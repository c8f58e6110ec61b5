/*
 * Represents a log entry as one of three cases, Info, Error or Warning, each carrying one message
 * string. Entries are built through the NewInfo, NewError and NewWarning factories, and callers
 * tell the cases apart with Tag or the Is properties. The typed and untyped Equals, CompareTo and
 * GetHashCode overloads apply one structural rule, so entries behave as values in sets,
 * dictionaries and sorts. ToString and the debugger display render an entry with F# %A formatting,
 * while the nested view classes show just the message in the debugger.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi;

/// <summary>
/// Closed set of three cases: Info (tag 0), Error (tag 1) and Warning (tag 2). Equality, ordering
/// and hashing all look at the case first and the message second, so two entries match only when
/// both agree.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class Log : IEquatable<Log>, IStructuralEquatable, IComparable<Log>, IComparable, IStructuralComparable
{
	/// <summary>
	/// Case 0, holding one readonly message set once through NewInfo.
	/// </summary>
	[Serializable]
	[SpecialName]
	[DebuggerTypeProxy(typeof(InfoDebugView))]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	public class Info : Log
	{
		/// <summary>
		/// Hidden from the debugger so that the msg property is shown instead.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly string _msg;

		[DebuggerNonUserCode]
		internal Info(string _msg)
		{
			this._msg = _msg;
		}

		[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		[DebuggerNonUserCode]
		public string msg => _msg;
	}

	/// <summary>
	/// Case 1, built through NewError.
	/// </summary>
	[Serializable]
	[SpecialName]
	[DebuggerTypeProxy(typeof(ErrorDebugView))]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	public class Error : Log
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly string _msg;

		[DebuggerNonUserCode]
		internal Error(string _msg)
		{
			this._msg = _msg;
		}

		[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
		[DebuggerNonUserCode]
		public string msg => _msg;
	}

	/// <summary>
	/// Case 2, built through NewWarning.
	/// </summary>
	[Serializable]
	[SpecialName]
	[DebuggerTypeProxy(typeof(WarningDebugView))]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	public class Warning : Log
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly string _msg;

		[DebuggerNonUserCode]
		internal Warning(string _msg)
		{
			this._msg = _msg;
		}

		[CompilationMapping(SourceConstructFlags.Field, 2, 0)]
		[DebuggerNonUserCode]
		public string msg => _msg;
	}

	[DebuggerNonUserCode]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int Tag => (!(this is Warning)) ? ((this is Error) ? 1 : 0) : 2;

	[DebuggerNonUserCode]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public bool IsError => this is Error;

	[DebuggerNonUserCode]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public bool IsInfo => this is Info;

	[DebuggerNonUserCode]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public bool IsWarning => this is Warning;

	/// <summary>
	/// Stores the message as given, null included.
	/// </summary>
	[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
	public static Log NewError(string _msg)
	{
		return new Error(_msg);
	}

	[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
	public static Log NewWarning(string _msg)
	{
		return new Warning(_msg);
	}

	[SpecialName]
	[DebuggerNonUserCode]
	internal object __DebugDisplay()
	{
		// Backs the DebuggerDisplay attributes on the type and its cases, formatting the entry
		// with F# structured %A printing.
		return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Log, string>>(new PrintfFormat<FSharpFunc<Log, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
	}

	public override string ToString()
	{
		// Uses the same F# %A structured printing as the debugger display.
		return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Log, string>>(new PrintfFormat<FSharpFunc<Log, string>, Unit, string, string, Log>("%+A")).Invoke(this);
	}

	/// <summary>
	/// Different cases compare by tag difference, so Info("z") against Error("a") gives 0 - 1 = -1
	/// whatever the messages. Same cases use ordinal comparison, so "B" sorts before "a" (66 &lt;
	/// 97). A null argument gives 1, placing null first.
	/// </summary>
	public int CompareTo(Log obj)
	{
		if (this != null)
		{
			if (obj != null)
			{
				int num = (!(this is Warning)) ? ((this is Error) ? 1 : 0) : 2;
				int num2 = (obj is Warning) ? 2 : ((obj is Error) ? 1 : 0);
				if (num == num2)
				{
					if (!(this is Info info))
					{
						if (this is Error error)
						{
							// The cast holds because equal tags mean obj is the same case.
							return string.CompareOrdinal(error._msg, ((Error)obj)._msg);
						}
						if (!(this is Warning warning))
						{
							return 0;
						}
						return string.CompareOrdinal(warning._msg, ((Warning)obj)._msg);
					}
					return string.CompareOrdinal(info._msg, ((Info)obj)._msg);
				}
				return num - num2;
			}
			return 1;
		}
		return (obj != null) ? (-1) : 0;
	}

	/// <summary>
	/// Throws InvalidCastException for a non-Log argument; null passes through and yields 1.
	/// </summary>
	public int CompareTo(object obj)
	{
		return CompareTo((Log)obj);
	}

	/// <summary>
	/// comp is not consulted, so the ordering is the same as CompareTo(Log).
	/// </summary>
	public int CompareTo(object obj, IComparer comp)
	{
		Log log = (Log)obj;
		if (this != null)
		{
			if (log != null)
			{
				int num = (!(this is Warning)) ? ((this is Error) ? 1 : 0) : 2;
				int num2 = (!(log is Warning)) ? ((log is Error) ? 1 : 0) : 2;
				if (num == num2)
				{
					if (!(this is Info info))
					{
						if (this is Error error)
						{
							return string.CompareOrdinal(error._msg, ((Error)log)._msg);
						}
						if (!(this is Warning warning))
						{
							return 0;
						}
						return string.CompareOrdinal(warning._msg, ((Warning)log)._msg);
					}
					return string.CompareOrdinal(info._msg, ((Info)log)._msg);
				}
				return num - num2;
			}
			return 1;
		}
		return (log != null) ? (-1) : 0;
	}

	/// <summary>
	/// comp is not consulted. The message is hashed with string.GetHashCode, which agrees with the
	/// ordinal string.Equals used by Equals.
	/// </summary>
	public int GetHashCode(IEqualityComparer comp)
	{
		if (this != null)
		{
			int num = 0;
			if (!(this is Info info))
			{
				if (this is Error error)
				{
					num = 1;
					// The message hash is mixed with a case offset of (tag << 6) + (tag >> 2),
					// which is 0 for Info, 64 for Error and 128 for Warning, then added to
					// -1640531527. A null message counts as 0, so entries that are Equal always
					// hash the same.
					return -1640531527 + ((((error._msg == null) ? 0 : error._msg.GetHashCode()) + ((num << 6) + (num >> 2))) | 0);
				}
				if (!(this is Warning warning))
				{
					return 0;
				}
				num = 2;
				return -1640531527 + ((((warning._msg == null) ? 0 : warning._msg.GetHashCode()) + ((num << 6) + (num >> 2))) | 0);
			}
			// For Info the case offset is 0, so the hash is -1640531527 plus the message hash.
			num = 0;
			return -1640531527 + ((((info._msg == null) ? 0 : info._msg.GetHashCode()) + ((num << 6) + (num >> 2))) | 0);
		}
		return 0;
	}

	/// <summary>
	/// Sealed so that no case can hash differently from the structural rule.
	/// </summary>
	public override sealed int GetHashCode()
	{
		return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
	}

	/// <summary>
	/// Like Equals(Log), but obj may be any object, and a non-Log or null argument gives false.
	/// comp is not consulted.
	/// </summary>
	public bool Equals(object obj, IEqualityComparer comp)
	{
		if (this != null)
		{
			if (obj is Log log)
			{
				int num = (!(this is Warning)) ? ((this is Error) ? 1 : 0) : 2;
				int num2 = (!(log is Warning)) ? ((log is Error) ? 1 : 0) : 2;
				if (num == num2)
				{
					if (!(this is Info info))
					{
						if (this is Error error)
						{
							// string.Equals is ordinal and case-sensitive, so Error("a") and
							// Error("A") differ, while two null messages count as equal.
							return string.Equals(error._msg, ((Error)log)._msg);
						}
						if (!(this is Warning warning))
						{
							return false;
						}
						return string.Equals(warning._msg, ((Warning)log)._msg);
					}
					return string.Equals(info._msg, ((Info)log)._msg);
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// A null argument gives false.
	/// </summary>
	public bool Equals(Log obj)
	{
		if (this != null)
		{
			if (obj != null)
			{
				int num = (!(this is Warning)) ? ((this is Error) ? 1 : 0) : 2;
				int num2 = (!(obj is Warning)) ? ((obj is Error) ? 1 : 0) : 2;
				if (num == num2)
				{
					if (!(this is Info info))
					{
						if (this is Error error)
						{
							return string.Equals(error._msg, ((Error)obj)._msg);
						}
						if (!(this is Warning warning))
						{
							return false;
						}
						return string.Equals(warning._msg, ((Warning)obj)._msg);
					}
					return string.Equals(info._msg, ((Info)obj)._msg);
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// Sealed and forwarded to Equals(Log) so that every equality path agrees with GetHashCode.
	/// </summary>
	public override sealed bool Equals(object obj)
	{
		if (obj is Log obj2)
		{
			return Equals(obj2);
		}
		return false;
	}

	/// <summary>
	/// Being internal, this keeps other assemblies from adding cases. Instances come from NewInfo,
	/// NewError and NewWarning.
	/// </summary>
	[DebuggerNonUserCode]
	internal Log()
	{
	}

	[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
	public static Log NewInfo(string _msg)
	{
		return new Info(_msg);
	}

	/// <summary>
	/// Debugger proxy named by DebuggerTypeProxy on Info, exposing only msg.
	/// </summary>
	[SpecialName]
	internal class InfoDebugView
	{
		[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		[DebuggerNonUserCode]
		public string msg => _obj._msg;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Info _obj;

		[DebuggerNonUserCode]
		public InfoDebugView(Info obj)
		{
			_obj = obj;
		}
	}

	/// <summary>
	/// Debugger proxy for Error, exposing only msg.
	/// </summary>
	[SpecialName]
	internal class ErrorDebugView
	{
		[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
		[DebuggerNonUserCode]
		public string msg => _obj._msg;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Error _obj;

		[DebuggerNonUserCode]
		public ErrorDebugView(Error obj)
		{
			_obj = obj;
		}
	}

	/// <summary>
	/// Debugger proxy for Warning, exposing only msg.
	/// </summary>
	[SpecialName]
	internal class WarningDebugView
	{
		[CompilationMapping(SourceConstructFlags.Field, 2, 0)]
		[DebuggerNonUserCode]
		public string msg => _obj._msg;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Warning _obj;

		[DebuggerNonUserCode]
		public WarningDebugView(Warning obj)
		{
			_obj = obj;
		}
	}
}
