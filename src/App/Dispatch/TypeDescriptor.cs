using System;

namespace App.Dispatch
{
	/// <summary>
	/// Pairs a Type with its TypeCategory; both are set once in the constructor and never change.
	/// </summary>
	internal class TypeDescriptor
	{
		public TypeDescriptor(Type type, TypeCategory category)
		{
			this.type = type;
			this.category = category;
		}

		public Type Type
		{
			get
			{
				return this.type;
			}
		}

		/// <summary>
		/// Returns the stored TypeCategory value, not a System.TypeCode.
		/// </summary>
		public TypeCategory TypeCode
		{
			get
			{
				return this.category;
			}
		}

		private readonly Type type;

		private readonly TypeCategory category;
	}
}
