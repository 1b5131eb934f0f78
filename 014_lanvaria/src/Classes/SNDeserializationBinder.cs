using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace lanvaria.Classes
{
	public sealed class SNDeserializationBinder : SerializationBinder
	{
		// Resolve the type by its own assembly first, then by any loaded assembly.
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			if (type != null)
				return type;

			// Falls back to each loaded assembly's full name; returns null when no assembly yields
			// the type.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = Type.GetType(string.Format("{0}, {1}", typeName, assembly.FullName));
				if (type != null)
					break;
			}
			return type;
		}
	}
}
