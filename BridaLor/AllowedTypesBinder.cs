using System;
using System.Runtime.Serialization;

namespace BridaLor
{
	/// <summary>
	/// Used on every load path in this library and on the app's network reads. It admits only
	/// types from this assembly's namespace, generic lists of those types, and Guid. Any other type
	/// name throws before it is created.
	/// </summary>
	public sealed class AllowedTypesBinder : SerializationBinder
	{
		private static readonly string OwnPrefix = typeof(AllowedTypesBinder).Namespace + ".";
		private static readonly string OwnAssembly = typeof(AllowedTypesBinder).Assembly.GetName().Name;
		private static readonly string ListPrefix = "System.Collections.Generic.List`1[[" + OwnPrefix;

		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName != null)
			{
				// Returning null lets the formatter resolve the type itself. Nested enums such as
				// VocalDirectStates also match this prefix, because their full names start with
				// the namespace.
				if (typeName.StartsWith(OwnPrefix, StringComparison.Ordinal)
					&& assemblyName != null
					&& assemblyName.StartsWith(OwnAssembly, StringComparison.Ordinal))
					return null;
				// List`1 of own types carries the pairing lists, and Guid carries
				// VocalDirectPcInitObj.UniqueID. Removing either would make those payloads fail to
				// load.
				if (typeName.StartsWith(ListPrefix, StringComparison.Ordinal) || typeName == "System.Guid")
					return null;
			}
			throw new SerializationException("Type not allowed: " + typeName);
		}
	}
}
