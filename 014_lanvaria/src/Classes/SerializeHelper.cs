using System;
using System.Security.Cryptography;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;


namespace lanvaria.Classes
{
	/// <summary>
	/// Serialize methods write Simple assembly names; the Deserialize methods pair that with
	/// SNDeserializationBinder to resolve them.
	/// </summary>
	public class SerializeHelper
	{
		// Convert an object to a Base64-encoded string.
		public static string SerializeB64(Object obj)
		{
			// Create an in-memory stream and a BinaryFormatter. 
			IFormatter formatter = new BinaryFormatter();
			(formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

			MemoryStream stream = new MemoryStream();

			formatter.Serialize(stream, obj);

			string res = Convert.ToBase64String(stream.ToArray());

			stream.Close();

			return res;
		}

		// Restore an object from a Base64-encoded string.
		public static Object DeserializeB64(string context)
		{
			// Throws FormatException when the string is not valid Base64.
			byte[] buffer = Convert.FromBase64String(context);
			// Create an in-memory stream and a BinaryFormatter.
			MemoryStream stream = new MemoryStream(buffer);
			// The binder lets data written with Simple assembly names resolve against whichever
			// loaded assembly now defines the type.
			IFormatter formatter = new BinaryFormatter();
			(formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			(formatter as BinaryFormatter).Binder = new SNDeserializationBinder();

			Object obj = formatter.Deserialize(stream);

			stream.Close();
			return obj;
		}

		// Convert an object to a byte array.
		public static byte[] SerializeBytes(Object obj)
		{
			// Create an in-memory stream and a BinaryFormatter. 
			IFormatter formatter = new BinaryFormatter();
			(formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

			MemoryStream stream = new MemoryStream();

			formatter.Serialize(stream, obj);

			byte[] res = stream.ToArray();

			stream.Close();

			return res;
		}

		// Restore an object from a byte array.
		public static Object DeserializeBytes(byte[] bytes)
		{
			// Create an in-memory stream and a BinaryFormatter.
			MemoryStream stream = new MemoryStream(bytes);
			IFormatter formatter = new BinaryFormatter();
			(formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			(formatter as BinaryFormatter).Binder = new SNDeserializationBinder();

			// An exception from Deserialize propagates before Close runs.
			Object obj = formatter.Deserialize(stream);

			stream.Close();

			return obj;
		}
	}
}
