/*
 * Turns objects into BinaryFormatter payloads and back, either as raw byte arrays or as Base64
 * text. Both serializers write assembly names in simple form. Both deserializers resolve the
 * recorded type names through SNDeserializationBinder, so an object can still be read back when
 * the exact versioned assembly name does not resolve. The Base64 pair and the byte pair mirror
 * each other and share no state.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;


using System.Security.Cryptography;

namespace ActivationLib.Classes
{
    class SerializeHelper
    {
        public static string SerializeB64(object obj)
        {
            // Simple assembly style records only the assembly's short name without version
            // information, which lets the binder match types across builds.
            System.Runtime.Serialization.IFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            MemoryStream me = new MemoryStream();
            fmt.Serialize(me, obj);
            // The Base64 text encodes the same bytes SerializeBytes would return, so
            // DeserializeB64 and DeserializeBytes read equivalent payloads.
            string resp = System.Convert.ToBase64String(me.ToArray());
            me.Close();
            return resp;
        }

        
        public static object DeserializeB64(string context)
        {
            // FromBase64String throws FormatException on text that is not valid Base64, before any
            // deserialization begins.
            MemoryStream me = new MemoryStream(System.Convert.FromBase64String(context));
            System.Runtime.Serialization.IFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new SNDeserializationBinder();
            // The binder set above is consulted for each type named in the stream, so every type
            // must resolve through SNDeserializationBinder.
            object resp = fmt.Deserialize(me);
            me.Close();
            return resp;
        }

        public static byte[] SerializeBytes(object obj)
        {
            System.Runtime.Serialization.IFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            MemoryStream me = new MemoryStream();
            fmt.Serialize(me, obj);
            byte[] resp = me.ToArray();
            me.Close();
            return resp;
        }

        
        public static object DeserializeBytes(byte[] bytes)
        {
            MemoryStream me = new MemoryStream(bytes);
            System.Runtime.Serialization.IFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            (fmt as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new SNDeserializationBinder();
            object resp = fmt.Deserialize(me);
            me.Close();
            return resp;
        }

    }

    /// <summary>
    /// Resolves a serialized type name by first trying the assembly name exactly as recorded, then
    /// each assembly already loaded in the current AppDomain in turn. It returns the first match,
    /// or null when none matches.
    /// </summary>
    public sealed class SNDeserializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(
              string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;

            typeToDeserialize = System.Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (typeToDeserialize != null)
                return typeToDeserialize;

            // As a fallback, the type name is paired with each loaded assembly's full name, so a
            // type still resolves when the recorded assembly name alone does not.
            foreach (Assembly asmb in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                typeToDeserialize = System.Type.GetType(String.Format("{0}, {1}", typeName, asmb.FullName));
                if (typeToDeserialize != null)
                    break;
            }

            return typeToDeserialize;
        }
    }

}
