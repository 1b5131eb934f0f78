/*
 * Writes an object's non-public instance fields into an XML document and reads them back. ToXml
 * turns each field into a Field element whose CDATA holds Base64: the nested ToXml output for
 * InnerSerialized fields (Inner=1), BinaryFormatter bytes of DateTime ticks (Inner=2), or
 * BinaryFormatter bytes of the value (Inner=0). FromXml walks the elements and finds the target by
 * field name, then by "m_" plus the name, then by public property. It decodes each value through a
 * FieldBinder, which resolves names with SNDeserializationBinder and then limits which types may
 * bind.
 */
using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// Аттрибут InnnerSerialized 
	/// </summary>
	public class InnerSerialized : Attribute
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public InnerSerialized()
		{
		}
	}
	/// <summary>
	/// Стандартный класс, реализующий интерфейс <c>IXmlSerializable</c> 
	/// </summary>
	[Serializable]
	public class CXmlSerializable : IXmlSerializable
	{
		#region Constructors

		/// <summary>
		/// Конструктор
		/// </summary>
		public CXmlSerializable()
		{
		}

		/// <summary>
		/// Binds only the types expected for the field being read: plain values, the field's own
		/// type and types of the object's or the field type's assembly, collections and arrays of these.
		/// </summary>
		private sealed class FieldBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// The declared type of the field or property being filled. It is accepted itself, and
			/// so are the other types of its assembly.
			/// </summary>
			private readonly Type m_expected;
			/// <summary>
			/// The assembly of the object being filled. Any type from it is accepted.
			/// </summary>
			private readonly System.Reflection.Assembly m_owner;

			public FieldBinder(Type expected, Type owner)
			{
				m_expected = expected;
				m_owner = owner.Assembly;
			}

			/// <summary>
			/// Resolves the name with SNDeserializationBinder and then filters it with IsAllowed.
			/// An unresolved or disallowed type throws, so Deserialize fails for that value.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type t = new SNDeserializationBinder().BindToType(assemblyName, typeName);
				if (t != null && IsAllowed(t))
					return t;
				throw new System.Runtime.Serialization.SerializationException("Type '" + typeName + "' is not expected here");
			}

			private bool IsAllowed(Type t)
			{
				// Plain values pass whatever assembly they come from.
				if (t.IsPrimitive || t.IsEnum || t == typeof(object) || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan) || t == m_expected)
					return true;
				// Arrays are judged by element type, recursively. Guid[][] passes because Guid
				// does.
				if (t.IsArray)
					return IsAllowed(t.GetElementType());
				// The expected type's assembly counts only when it is not the core library that
				// defines object, so core types are not all admitted at once.
				if (t.Assembly == m_owner || (t.Assembly == m_expected.Assembly && t.Assembly != typeof(object).Assembly))
					return true;
				// Generic types from the core library or the expected assembly pass only if every
				// type argument passes. For example, List<string> is accepted.
				if (t.IsGenericType && (t.Assembly == typeof(object).Assembly || t.Assembly == m_expected.Assembly))
				{
					foreach (Type a in t.GetGenericArguments())
						if (!IsAllowed(a))
							return false;
					return true;
				}
				// Everything else is rejected, and BindToType then throws.
				return false;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Фиктивное свойство
		/// Содержит версию данного класса
		/// </summary>
		protected virtual float XmlVersion
		{
			get
			{
				// Written as the Version attribute. FromXml parses it but does not act on it.
				return 80322;
			}
		}

		/// <summary>
		/// Фиктивное свойство
		/// Содержит имя типа объекта класса в xml-описании
		/// </summary>
		protected virtual string ObjectType
		{
			get
			{
				// Written as the Type attribute of the root element. FromXml reads it without
				// using it.
				return "#";
			}
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Реализация метода интерфейса <c>IXmlSerializable</c>
		/// Сохраняет поля класса в поток и возвращает этот поток
		/// </summary>
		/// <returns>Поток с описанием класса</returns>		
		public virtual System.IO.MemoryStream ToXml()
		{
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			// XmlTextWriter writes UTF-16 text into result.
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(result, System.Text.Encoding.Unicode);
			writer.Formatting = System.Xml.Formatting.Indented;
			writer.WriteStartDocument(true);
			writer.WriteStartElement("Description");
			writer.WriteAttributeString("Version", XmlVersion.ToString());
			writer.WriteAttributeString("Type", ObjectType);
			Type objtype = this.GetType();
			// Only non-public instance fields are read, so public fields are never written.
			// GetFields on the runtime type also leaves out private fields declared in base
			// classes.
			System.Reflection.FieldInfo[] fields = objtype.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			for (int i = 0; i < fields.Length; i++)
				if (!fields[i].IsNotSerialized)
				{
					// Fields marked NonSerialized were filtered out by the check above.
					object objvalue = fields[i].GetValue(this);
					object[] arrattr = fields[i].GetCustomAttributes(typeof(InnerSerialized), true);
					// InnerSerialized fields are written only when the value implements
					// IXmlSerializable. A null or other value gives no element, so the field keeps
					// its constructor value on reading.
					if (arrattr.Length > 0)
					{
						if (objvalue is IXmlSerializable)
						{
							writer.WriteStartElement("Field");
							writer.WriteAttributeString("Name", fields[i].Name);
							writer.WriteAttributeString("Type", fields[i].FieldType.ToString());
							writer.WriteAttributeString("Inner", "1");
							// The nested document is Base64-encoded, so its own declaration and
							// markup fit inside one CDATA section.
							System.IO.MemoryStream stmbuf = (objvalue as IXmlSerializable).ToXml();
							string string64 = Convert.ToBase64String(stmbuf.ToArray());
							stmbuf.Close();
							writer.WriteCData(string64);
							writer.WriteEndElement();
						}
					}
					else
					{
						try
						{
							if (objvalue is DateTime)
							{
								// Only Ticks is stored, so DateTimeKind is dropped; FromXml
								// rebuilds the value with new DateTime(ticks).
								long timevalue = ((DateTime)objvalue).Ticks;
								System.Runtime.Serialization.IFormatter formater = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
								(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
								System.IO.MemoryStream stmbuf = new System.IO.MemoryStream();
								formater.Serialize(stmbuf, timevalue);
								string string64 = Convert.ToBase64String(stmbuf.ToArray());
								stmbuf.Close();
								writer.WriteStartElement("Field");
								writer.WriteAttributeString("Name", fields[i].Name);
								writer.WriteAttributeString("Type", fields[i].FieldType.ToString());
								writer.WriteAttributeString("Inner", "2");
								writer.WriteAttributeString("SpecialType", "DateTime");
								writer.WriteCData(string64);
								writer.WriteEndElement();

							}
							else
							{
								// Simple assembly format writes assembly names without version
								// details.
								System.Runtime.Serialization.IFormatter formater = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
								(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
								System.IO.MemoryStream stmbuf = new System.IO.MemoryStream();
								formater.Serialize(stmbuf, objvalue);
								string string64 = Convert.ToBase64String(stmbuf.ToArray());
								stmbuf.Close();
								writer.WriteStartElement("Field");
								writer.WriteAttributeString("Name", fields[i].Name);
								writer.WriteAttributeString("Type", fields[i].FieldType.ToString());
								writer.WriteAttributeString("Inner", "0");
								writer.WriteCData(string64);
								writer.WriteEndElement();
							}
						}
						catch
						{
							// If a value fails to serialize, it is logged and its element is
							// skipped. The remaining fields are still written.
							LogServer.Log.Write("Cannot get info for field '" + fields[i].Name + "' (" + fields[i].FieldType.ToString() + ") of class '" + fields[i].ReflectedType.ToString() + "'");
						}
					}
				}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush(); writer.Close();
			// Closing the writer closes result. ToArray still works on the closed stream, and the
			// copy returned starts at position 0.
			return new System.IO.MemoryStream(result.ToArray());
		}

		/// <summary>
		/// Реализация метода интерфейса <c>IXmlSerializable</c>
		/// Читает xml-описание класса из потока 
		/// </summary>
		/// <param name="xmlstream">Поток с xml-описанием класса</param>
		public virtual void FromXml(System.IO.Stream xmlstream)
		{
			// With a null stream the object is left unchanged.
			if (xmlstream == null) return;
			System.Xml.XmlReader reader = new System.Xml.XmlTextReader(xmlstream);
			(reader as System.Xml.XmlTextReader).WhitespaceHandling = System.Xml.WhitespaceHandling.None;
			(reader as System.Xml.XmlTextReader).XmlResolver = null;
			Type objtype = this.GetType();
			while (!reader.EOF)
			{
				// Read, then skip forward until the reader sits on an element, so GetAttribute
				// reads that element's attributes.
				reader.Read();
				while (!reader.EOF && reader.NodeType != System.Xml.XmlNodeType.Element)
					reader.Read();
				if (reader.Name == "Description")
				{
					string version = reader.GetAttribute("Version");
					string type = reader.GetAttribute("Type");
					// Parsed with the current culture. A non-numeric value throws even though the
					// result is unused.
					double dversion = Convert.ToDouble(version);
				}
				else if (reader.Name == "Field")
				{
					string fieldname = reader.GetAttribute("Name"),
						fieldtype = reader.GetAttribute("Type"),
						fieldinner = reader.GetAttribute("Inner"),
						fieldspectype = reader.GetAttribute("SpecialType");
					// A Field with no Name, or an empty one, is skipped.
					if (fieldname != null && fieldname != string.Empty)
					{
						// Moves onto the CDATA child, so Value holds the Base64 text.
						reader.Read();
						System.Reflection.FieldInfo fi = objtype.GetField(fieldname, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
						// Lets a name such as "Size" fill a backing field "m_Size".
						if (fi == null) fi = objtype.GetField("m_" + fieldname, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
						if (fi != null)
						{
							string string64 = reader.Value;
							// Invalid Base64 throws FormatException. FromXml has no catch, so the
							// whole read stops there.
							System.IO.MemoryStream stmbuf = new System.IO.MemoryStream(Convert.FromBase64String(string64));
							switch (fieldinner)
							{
								case "1":
									// Needs a parameterless constructor. If the new instance is
									// not IXmlSerializable, the field is left unchanged.
									object tmp = Activator.CreateInstance(fi.FieldType);
									if (tmp is IXmlSerializable)
									{
										(tmp as IXmlSerializable).FromXml(stmbuf);
										fi.SetValue(this, tmp);
									}
									break;
								case "2":
									// Only "datetime" is recognised. Other special types leave the
									// field unchanged.
									switch (fieldspectype.ToLower())
									{
										case "datetime":
											{
												System.Runtime.Serialization.IFormatter formater
													= new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
												(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat
													= System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
												(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder
													= new FieldBinder(typeof(long), objtype);

												object obj = formater.Deserialize(stmbuf);
												stmbuf.Close();


												// Falls back to 1 Jan 2000 when the decoded object
												// is not a long.
												DateTime dt = new DateTime(2000, 1, 1);
												if (obj is long)
													dt = new DateTime((long)obj);
												fi.SetValue(this, dt);
												break;
											}
									}
									break;
								default:
									{
										// Covers Inner "0" and any other or missing Inner value.
										System.Runtime.Serialization.IFormatter formater = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
										(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
										(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new FieldBinder(fi.FieldType, objtype);
										object obj = formater.Deserialize(stmbuf);
										stmbuf.Close();
										fi.SetValue(this, obj);
										break;
									}
							}
						}
						else
						{
							// Used only when no field matches. GetProperty with just a name finds
							// public instance and static properties.
							System.Reflection.PropertyInfo pi = objtype.GetProperty(fieldname);
							if (pi != null)
							{
								string string64 = reader.Value;
								System.IO.MemoryStream stmbuf = new System.IO.MemoryStream(Convert.FromBase64String(string64));
								// Properties treat only Inner=1 specially. Every other value goes
								// through BinaryFormatter.
								switch (fieldinner)
								{
									case "1":
										object tmp = Activator.CreateInstance(pi.PropertyType);
										if (tmp is IXmlSerializable)
										{
											(tmp as IXmlSerializable).FromXml(stmbuf);
											pi.SetValue(this, tmp, null);
										}
										break;
									default:
										{
											System.Runtime.Serialization.IFormatter formater = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
											(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
											(formater as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new FieldBinder(pi.PropertyType, objtype);
											object obj = formater.Deserialize(stmbuf);
											stmbuf.Close();
											pi.SetValue(this, obj, null);
											break;
										}
								}
							}
						}
					}
				}
			}
			reader.Close();
		}
		#endregion

	}
	/// <summary>
	/// Класс, необходимый для десериализации объектов
	/// </summary>
	public sealed class SNDeserializationBinder : System.Runtime.Serialization.SerializationBinder
	{
		/// <summary>
		/// Реализует метод интерфейса ISerializable
		/// </summary>
		/// <param name="assemblyName">Имя сборки</param>
		/// <param name="typeName">Имя типа</param>		
		/// <returns>Найденый тип объекта</returns>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type typeToDeserialize = null;
			// First tries the exact assembly-qualified name from the stream.
			typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
			if (typeToDeserialize != null)
			{
				return typeToDeserialize;
			}
			// Then retries the type name against each loaded assembly's full name, and the first
			// match wins. Null comes back when nothing matches, which FieldBinder turns into an
			// exception.
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assembly.FullName));
				if (typeToDeserialize != null)
				{
					break;
				}
			}
			return typeToDeserialize;
		}
	}

}
