/*
 * Holds a Type for a reference with an optional owner reference; the single-argument constructor
 * passes a null owner.
 */
using System;

namespace Zero.Core.CodeBuilder
{
	internal abstract class TypeReference : Reference
	{
		readonly Type _type;
		protected TypeReference (Type argumentType)
			: this (null, argumentType)
		{
		}
		protected TypeReference (Reference owner, Type type)
			: base (owner)
		{
			_type = type;
		}
		public Type Type { get { return _type; } }
	}
}
