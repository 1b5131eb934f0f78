/*
 * Converts objects to BinaryFormatter bytes, either raw or as a Base64 string, and converts them
 * back. Both serializers write assembly names in the Simple style. Both deserializers install
 * SNDeserializationBinder, which looks up each recorded type name first as written and then
 * against each assembly loaded in the current AppDomain. Every call builds its own formatter and
 * MemoryStream, so calls share no state.
 */
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace lanvaria.Classes
{
    public class SerializeHelper
    {
        public static string SerializeB64(object obj)
        {
            IFormatter formatter = new BinaryFormatter();
            (formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, obj);

            // ToArray copies only the bytes written so far, so the returned string does not depend
            // on the stream closed next.
            string b64_return = System.Convert.ToBase64String(stream.ToArray());
            stream.Close();

            return b64_return;
        }

        public static object DeserializeB64(string context)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64,
            // before any deserialization begins.
            MemoryStream stream = new MemoryStream(System.Convert.FromBase64String(context));
            IFormatter formatter = new BinaryFormatter();
            (formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            (formatter as BinaryFormatter).Binder = new SNDeserializationBinder();

            // The binder is consulted for each type name read from the stream, so a type whose
            // recorded assembly name does not resolve can still bind to a loaded assembly that
            // defines it.
            object obj = formatter.Deserialize(stream);
            stream.Close();

            return obj;
        }

        public static byte[] SerializeBytes(object obj)
        {
            IFormatter formatter = new BinaryFormatter();
            (formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, obj);

            byte[] by = stream.ToArray();
            stream.Close();

            return by;
        }

        public static object DeserializeBytes(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);

            IFormatter formatter = new BinaryFormatter();
            (formatter as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            (formatter as BinaryFormatter).Binder = new SNDeserializationBinder();

            object obj = formatter.Deserialize(stream);
            stream.Close();

            return obj;
        }
    }

    public sealed class SNDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Example: for typeName "A.B" and assemblyName "Lib" it first tries "A.B, Lib"; if that
        /// yields null, it tries "A.B, " followed by each loaded assembly's full name and returns
        /// the first match, or null when none matches.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type returntype = null;

            returntype = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

            if (returntype != null)
            {
                return returntype;
            }

            // Assemblies are tried in GetAssemblies order and the first hit wins, so a type name
            // defined in two loaded assemblies binds to whichever is listed first.
            foreach (Assembly domainAssembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                returntype = System.Type.GetType(string.Format("{0}, {1}", typeName, domainAssembly.FullName));

                if (returntype != null)
                {
                    break;
                }
            }

            return returntype;
        }
    }
}
