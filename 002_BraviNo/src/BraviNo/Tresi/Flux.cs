/*
 * Builds a tree of dynamic objects whose members come into being on first read. Reading a missing
 * member through dynamic dispatch creates a child Flux stored under that name, so a chain such as
 * x.a.b builds nested nodes. Assignment stores any value under the member name. Item treats the
 * entry keyed by the node's own name as an ArrayList of nodes and grows it on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
	[Serializable]
	[CompilationMapping(SourceConstructFlags.ObjectType)]
	public partial class Flux : DynamicObject
	{
		internal Flux parent;

		internal string name;

		internal Dictionary<string, object> properties;

		/// <summary>
		/// Item sets this to true on every call, whichever branch it takes.
		/// </summary>
		internal bool isArray;

		public bool IsArray => isArray;

		public Flux Create()
		{
			return new Flux();
		}

		public Flux Create<T>(T name)
		{
			return new Flux();
		}

		/// <summary>
		/// Returns the node at index, creating it when the slot is past the end or holds null; a
		/// non-null slot is cast to Flux and returned as is.
		/// </summary>
		public Flux Item(int index)
		{
			Flux element = null;
			if (this.properties.TryGetValue(this.name, out object value))
			{
				this.isArray = true;
				ArrayList arrayList;
				int i;
				if (index > (arrayList = (ArrayList)value).Count - 1)
				{
					// Null slots needed before the new node. With Count 2 and index 4, padding is
					// 4 - 1 - 1 = 2, so indices 2 and 3 get null and the node lands at 4. With
					// index equal to Count, padding is 0 and the node is simply appended.
					int padding = index - (arrayList.Count - 1) - 1;
					arrayList.Capacity = index + 1;
					if (1 <= padding)
					{
						i = 1;
						while (true)
						{
							arrayList.Add(null);
							if (i == padding)
							{
								break;
							}
							i++;
						}
					}
					element = new Flux(this, this.name);
					arrayList.Add(element);
					return element;
				}
				// A negative index throws ArgumentOutOfRangeException here.
				object obj = arrayList[index];
				if (!object.ReferenceEquals(obj, null))
				{
					return (Flux)arrayList[index];
				}
				element = new Flux(this, this.name);
				arrayList[index] = element;
				return element;
			}
			// With no list stored yet, the new list holds one node at position 0, whatever index
			// was asked for.
			this.isArray = true;
			ArrayList array = createArray(0);
			this.properties[this.name] = array;
			element = new Flux(this, this.name);
			array.Add(element);
			return element;
		}

		public ArrayList List
		{
			get
			{
				// Throws InvalidCastException if a non-ArrayList value sits under this name; when
				// nothing is there, an empty list is returned but not stored.
				if (this.properties.TryGetValue(this.name, out object value))
				{
					return (ArrayList)value;
				}
				return createArray(0);
			}
		}

		/// <summary>
		/// Array(n) stores n new nodes under the key "Array", and args[0] must be a boxed int.
		/// New() returns an unstored node with the same parent and name. Any other call yields
		/// null, and returning true keeps the binder from raising an error.
		/// </summary>
		public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
		{
			if (binder.Name.Equals("Array"))
			{
				ArrayList arrayList = createArray((int)args[0]);
				this.properties[binder.Name] = arrayList;
				result = this.properties[binder.Name];
			}
			else if (binder.Name.Equals("New"))
			{
				result = new Flux(this.parent, this.name);
			}
			else
			{
				result = null;
			}
			return true;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			if (this.properties.TryGetValue(binder.Name, out object value))
			{
				result = value;
			}
			else
			{
				// Storing the new child means later reads return the same node, so writes through
				// it persist.
				result = new Flux(this, binder.Name);
				this.properties[binder.Name] = result;
			}
			return true;
		}

		public override IEnumerable<string> GetDynamicMemberNames()
		{
			return this.properties.Keys.AsEnumerable();
		}

		public override bool TrySetMember(SetMemberBinder binder, object result)
		{
			this.properties[binder.Name] = result;
			return true;
		}

		/// <summary>
		/// Hands out the live dictionary, so changes made through it show up in member access.
		/// </summary>
		public Dictionary<string, object> Properties()
		{
			return this.properties;
		}

		internal ArrayList createArray(int count)
		{
			ArrayList arrayList = new ArrayList(count);
			FSharpList<int> fSharpList = SeqModule.ToList(Operators.CreateSequence(Operators.OperatorIntrinsics.RangeInt32(1, 1, count)));
			FSharpList<int> tailOrNull = fSharpList.TailOrNull;
			// Each of the count F# list cells has a non-null tail, the last one pointing at the
			// empty list, so exactly count nodes are added. For count 0 the empty list's tail is
			// null and nothing is added.
			while (tailOrNull != null)
			{
				// New nodes share this node's parent and name, making them siblings of it rather
				// than children.
				arrayList.Add(new Flux(this.parent, this.name));
				tailOrNull = (fSharpList = tailOrNull).TailOrNull;
			}
			return arrayList;
		}
	}
}
