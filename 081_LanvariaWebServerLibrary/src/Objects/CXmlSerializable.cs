/*
 * Turns an object's non-public instance fields into an XML document and rebuilds them from one.
 * ToXml writes one "Field" element per field, with the value as base64 in CDATA; the "Inner"
 * attribute picks the encoding. "1" means a nested object that uses its own ToXml, "2" means a
 * DateTime stored as binary-serialized ticks, and "0" means plain BinaryFormatter output. FromXml
 * reads those elements back, matching each by field name, then by an "m_" prefix, then by a public
 * property. Every binary read goes through FieldBinder, which resolves type names with
 * SNDeserializationBinder and accepts only types that fit the target member.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;



namespace Lanvaria.WebServerLibrary.Objects
{
    /// <summary>
    /// Методы для сериализации
    /// </summary>
    [Serializable]
    public class CXmlSerializable : IXmlSerializable
    {
        public CXmlSerializable()
        {
        }

        // ограничивает десериализацию типами, ожидаемыми для поля
        private sealed class FieldBinder : SerializationBinder
        {
            /// <summary>
            /// The type that the field or property being restored is declared as, and the base for
            /// the type checks below.
            /// </summary>
            private readonly Type m_expected;
            /// <summary>
            /// Assembly of the object being deserialized; any type from it is accepted.
            /// </summary>
            private readonly Assembly m_owner;
            private readonly SNDeserializationBinder m_inner = new SNDeserializationBinder();

            /// <summary>
            /// A new binder is made for each field read, so the expected type always matches the
            /// member that is being set.
            /// </summary>
            public FieldBinder(Type expected, Type owner)
            {
                m_expected = expected;
                m_owner = owner.Assembly;
            }

            /// <summary>
            /// Resolves the name through the version-tolerant binder first, then rejects it unless
            /// IsAllowed accepts it; a name that cannot be resolved also throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = m_inner.BindToType(assemblyName, typeName);
                if (t != null && IsAllowed(t))
                    return t;
                throw new SerializationException("Type '" + typeName + "' is not expected here");
            }

            /// <summary>
            /// Checks one type, and calls itself again for array element types and generic
            /// arguments. For example, Dictionary&lt;string,int&gt; from the core library passes
            /// because both string and int pass.
            /// </summary>
            private bool IsAllowed(Type t)
            {
                // Basic value types, string, object and the member's own declared type are always
                // accepted.
                if (t.IsPrimitive || t.IsEnum || t == typeof(object) || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan) || t == m_expected)
                    return true;
                // An array is accepted when its element type is, so int[][] comes down to int.
                if (t.IsArray)
                    return IsAllowed(t.GetElementType());
                // Types from the owner's assembly are accepted, and so are types from the expected
                // type's assembly unless that assembly is the core library, which would otherwise
                // let in every framework type.
                if (t.Assembly == m_owner || (t.Assembly == m_expected.Assembly && t.Assembly != typeof(object).Assembly))
                    return true;
                // Generic types from the core library or the expected type's assembly are accepted
                // only when every type argument passes too.
                if (t.IsGenericType && (t.Assembly == typeof(object).Assembly || t.Assembly == m_expected.Assembly))
                {
                    foreach (Type a in t.GetGenericArguments())
                        if (!IsAllowed(a))
                            return false;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Written into the root element's Version attribute; subclasses may override it.
        /// </summary>
        protected virtual float XmlVersion
        {
            get
            {
                return 80322;
            }
        }

        /// <summary>
        /// Written into the root element's Type attribute; "#" is the default when a subclass does
        /// not override it.
        /// </summary>
        protected virtual string ObjectType
        {
            get
            {
                return "#";
            }
        }

        /// <summary>
        /// Builds the whole document in memory and returns a fresh stream that holds its bytes,
        /// positioned at the start.
        /// </summary>
        public virtual MemoryStream ToXml()
        {
            MemoryStream stream = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(stream, Encoding.Unicode);

            w.Formatting = Formatting.Indented;

            // Passing true marks the document as standalone in its XML declaration.
            w.WriteStartDocument(true);

            w.WriteStartElement("Description");
            w.WriteAttributeString("Version", XmlVersion.ToString());
            w.WriteAttributeString("Type", ObjectType);

            Type type = this.GetType();
            // Only non-public instance fields are written, so public fields and auto-property
            // state outside these are left out.
            FieldInfo[] InFields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

            for (int i = 0; i < InFields.Length; i++)
            {
                // Fields marked [NonSerialized] are skipped entirely.
                if (!InFields[i].IsNotSerialized)
                {

                    object fieldvalue = InFields[i].GetValue(this);
                    // A field with the InnerSerialized attribute is written with its own ToXml
                    // only when its value implements the interface; otherwise, null included,
                    // nothing is written for it.
                    object[] att = InFields[i].GetCustomAttributes(typeof(InnerSerialized), true);
                    if (att.Length > 0)
                    {

                        if (fieldvalue is IXmlSerializable)
                        {

                            w.WriteStartElement("Field");
                            w.WriteAttributeString("Name", InFields[i].Name);
                            w.WriteAttributeString("Type", InFields[i].FieldType.ToString());
                            w.WriteAttributeString("Inner", "1");

                            // The nested document is base64-encoded as a whole, so its XML
                            // declaration and root are kept intact inside the CDATA.
                            MemoryStream sp = (fieldvalue as IXmlSerializable).ToXml();
                            string s = Convert.ToBase64String(sp.ToArray());
                            sp.Close();
                            w.WriteCData(s);

                            w.WriteEndElement();
                        }

                        continue;
                    }


                    try
                    {

                        // A DateTime is written as its Ticks long rather than as the struct
                        // itself, and FromXml rebuilds it from those ticks.
                        if (fieldvalue is DateTime)
                        {
                            long l = ((DateTime)fieldvalue).Ticks;
                            IFormatter fm = new BinaryFormatter();
                            (fm as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                            MemoryStream mem = new MemoryStream();
                            fm.Serialize(mem, l);
                            string s = Convert.ToBase64String(mem.ToArray());
                            mem.Close();
                            w.WriteStartElement("Field");
                            w.WriteAttributeString("Name", InFields[i].Name);
                            w.WriteAttributeString("Type", InFields[i].FieldType.ToString());
                            w.WriteAttributeString("Inner", "2");//DateTime
                            w.WriteAttributeString("SpecialType", "DateTime");
                            w.WriteCData(s);
                            w.WriteEndElement();
                        }
                        else
                        {
                            // Any other field goes through BinaryFormatter, so its value must be
                            // serializable or the catch below logs it and skips it.
                            IFormatter fm = new BinaryFormatter();
                            (fm as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                            MemoryStream mem = new MemoryStream();
                            fm.Serialize(mem, fieldvalue); // Сериализуем!
                            string s = Convert.ToBase64String(mem.ToArray());
                            mem.Close();

                            w.WriteStartElement("Field");
                            w.WriteAttributeString("Name", InFields[i].Name);
                            w.WriteAttributeString("Type", InFields[i].FieldType.ToString());
                            w.WriteAttributeString("Inner", "0");
                            w.WriteCData(s);
                            w.WriteEndElement();
                        }
                    }
                    catch
                    {
                        // When a field fails to serialize, its name and type are only printed to
                        // the console and the rest of the document is still written.
                        System.Console.WriteLine("Cannot get info for field '" + InFields[i].Name + "' (" + InFields[i].FieldType.ToString()
                            + ") of class '" + InFields[i].ReflectedType.ToString() + "'");
                    }
                }
            }



            w.WriteEndElement();

            w.WriteEndDocument();

            w.Flush();

            w.Close();

            // Closing the writer also closes the stream, so the bytes are copied into a new open
            // MemoryStream for the caller.
            return new MemoryStream(stream.ToArray());
        }


        /// <summary>
        /// Fills this instance from a stream that ToXml produced; a null stream leaves the object
        /// unchanged. Elements that match no field or property are ignored.
        /// </summary>
        public virtual void FromXml(Stream xmlstream)
        {

            if (xmlstream == null)
                return;


            XmlTextReader r = new XmlTextReader(xmlstream);
            // Ignoring whitespace means the Read after a Field start tag lands directly on its
            // CDATA node.
            r.WhitespaceHandling = WhitespaceHandling.None;

            Type type = this.GetType();


            while (!r.EOF)
            {
                // Each pass moves forward at least one node, then skips ahead to the next element
                // start tag.
                r.Read(); // На исключение с кодировкой

                while ((!r.EOF) && (r.NodeType != XmlNodeType.Element))
                    r.Read();


                if (r.Name == "Description")
                {
                    string ver = r.GetAttribute("Version");
                    string type_name = r.GetAttribute("Type");
                    double v = Convert.ToDouble(ver);
                }


                // Field elements without a Name attribute, or with an empty one, are skipped.
                if (r.Name == "Field")
                {
                    string fieldname = r.GetAttribute("Name");
                    string fieldtype = r.GetAttribute("Type");
                    string isinner = r.GetAttribute("Inner");
                    string inner_type = r.GetAttribute("SpecialType");


                    if ((fieldname != null) && (fieldname != string.Empty))
                    {

                        // Moves onto the CDATA child, whose Value holds the base64 payload.
                        r.Read();

                        FieldInfo inf = type.GetField(fieldname, BindingFlags.Instance | BindingFlags.NonPublic);

                        if (inf == null)// ищем с префиксом m_
                        {
                            // Lets a document name a field "Size" and still set the backing field
                            // "m_Size".
                            inf = type.GetField("m_" + fieldname, BindingFlags.Instance | BindingFlags.NonPublic);
                        }

                        if (inf != null)
                        {

                            string s = r.Value;
                            MemoryStream mem = new MemoryStream(Convert.FromBase64String(s));

                            // A missing Inner attribute gives null and goes to the plain
                            // BinaryFormatter branch.
                            switch (isinner)
                            {
                                case "1":
                                    // внутренняя сериализация
                                    object o = Activator.CreateInstance(inf.FieldType);
                                    if (o is IXmlSerializable)
                                    {
                                        (o as IXmlSerializable).FromXml(mem);
                                        inf.SetValue(this, o);
                                    }
                                    break;

                                case "2":
                                    // специальный тип
                                    switch (inner_type.ToLower())
                                    {
                                        case "datetime":
                                            IFormatter fms = new BinaryFormatter();
                                            (fms as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                                            (fms as BinaryFormatter).Binder = new FieldBinder(typeof(long), type);

                                            object k = fms.Deserialize(mem);
                                            mem.Close();
                                            // A fixed fallback value is stored if the payload
                                            // turns out not to be a long.
                                            DateTime dt = new DateTime(2000, 1, 1);
                                            if (k is long)
                                            {
                                                dt = new DateTime((long)k);
                                            }
                                            inf.SetValue(this, dt);
                                            break;
                                    }
                                    break;

                                // Covers "0" and any other Inner value: the payload is
                                // deserialized with a binder tied to the field's declared type,
                                // and the result is assigned as is.
                                default:
                                    {
                                        // обычная сериализация
                                        IFormatter fm = new BinaryFormatter();
                                        (fm as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                                        (fm as BinaryFormatter).Binder = new FieldBinder(inf.FieldType, type);

                                        object k = fm.Deserialize(mem);
                                        mem.Close();
                                        inf.SetValue(this, k);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Свойство!
                            PropertyInfo pr = type.GetProperty(fieldname);
                            // Used only when no field matched; the property must have a setter, or
                            // SetValue throws.
                            if (pr != null)
                            {

                                string s = r.Value;
                                MemoryStream mem = new MemoryStream(Convert.FromBase64String(s));

                                // Properties get no DateTime special case, so an Inner value of
                                // "2" falls through to plain binary deserialization.
                                if (isinner == "1")
                                {
                                    // внутренняя сериализация
                                    object o = Activator.CreateInstance(pr.PropertyType);
                                    if (o is IXmlSerializable)
                                    {
                                        (o as IXmlSerializable).FromXml(mem);
                                        pr.SetValue(this, o, null);
                                    }
                                }
                                else
                                {
                                    // обычная сериализация
                                    IFormatter fm = new BinaryFormatter();
                                    (fm as BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                                    (fm as BinaryFormatter).Binder = new FieldBinder(pr.PropertyType, type);

                                    object k = fm.Deserialize(mem);
                                    mem.Close();
                                    pr.SetValue(this, k, null);
                                }
                            }
                        }
                    }
                }
            }

            r.Close();


        }

    }


    // для расширения возможностей десериализации объектов между разными версиями

    public sealed class SNDeserializationBinder : SerializationBinder
    {

        /// <summary>
        /// Resolves "type, assembly" exactly first; if that fails, it tries the same type name
        /// against each loaded assembly in turn and uses the first that resolves. It returns null
        /// when none does, and FieldBinder turns that into an exception.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {

            Type typeToDeserialize = null;

            // default
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
             typeName, assemblyName));


            if (typeToDeserialize != null)
                return typeToDeserialize;

            // This lets data written under one assembly version or name resolve to a type of the
            // same name that is currently loaded.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
                typeName, a.FullName));
                if (typeToDeserialize != null)
                    break;
            }

            return typeToDeserialize;
        }
    }

}
