/*
 * Provides two separate facilities: transliteration of character codes into Latin strings through
 * a fixed table, and a reflection-based base class that saves an object's non-public instance
 * fields to XML and restores them. ToXml writes a Description root and then one Field element per
 * field, each holding a base64 payload in CDATA and an Inner code telling FromXml how to decode
 * it: nested ToXml output, a DateTime stored as its tick count, or a binary-formatted value.
 * FromXml walks the elements in order, finds the matching field or public property by name and
 * decodes it with a binary formatter. That formatter's FieldBinder resolves type names through
 * SNDeserializationBinder and then limits them to a set tied to the member's declared type and the
 * object's assembly. Nested objects round-trip by the parent calling the child's own ToXml and
 * FromXml.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.Runtime.Serialization;

namespace lanvaria.Objects
{
	public class Translit {
		/// <summary>
		/// Private so the class is used only through its static method.
		/// </summary>
		private Translit() {
		}

		/// <summary>
		/// Maps each input character through a table keyed by character code, and copies characters
		/// without an entry unchanged, so the output can grow or shrink. For example, code 1064
		/// becomes the two letters SH, and code 1066 disappears. A null input yields an empty
		/// string because the StringBuilder starts empty.
		/// </summary>
		public static string TranslitString(string strInput) {
			StringBuilder sbSource = new StringBuilder(strInput);
			StringBuilder sbTarget = new StringBuilder();
			// The table is rebuilt on every call, and Add throws on a duplicate key, so each code
			// may appear only once across both blocks.
			Hashtable transTable = new Hashtable();

			// Регистр верхних букв
			transTable.Add(1025, "YO");
			transTable.Add(1040, "A");
			transTable.Add(1041, "B");
			transTable.Add(1042, "V");
			transTable.Add(1043, "G");
			transTable.Add(1044, "D");
			transTable.Add(1045, "E");
			transTable.Add(1046, "ZH");
			transTable.Add(1047, "Z");
			transTable.Add(1048, "I");
			transTable.Add(1049, "Y");
			transTable.Add(1050, "K");
			transTable.Add(1051, "L");
			transTable.Add(1052, "M");
			transTable.Add(1053, "N");
			transTable.Add(1054, "O");
			transTable.Add(1055, "P");
			transTable.Add(1056, "R");
			transTable.Add(1057, "S");
			transTable.Add(1058, "T");
			transTable.Add(1059, "U");
			transTable.Add(1060, "F");
			transTable.Add(1061, "KH");
			transTable.Add(1062, "TS");
			transTable.Add(1063, "CH");
			transTable.Add(1064, "SH");
			transTable.Add(1065, "SHCH");
			// An empty value removes the character from the output rather than leaving it
			// unmapped.
			transTable.Add(1066, "");
			transTable.Add(1067, "Y");
			transTable.Add(1068, "");
			transTable.Add(1069, "E");
			transTable.Add(1070, "U");
			transTable.Add(1071, "YA");

			// Регистр нижних букв
			transTable.Add(1105, "yo");
			transTable.Add(1072, "a");
			transTable.Add(1073, "b");
			transTable.Add(1074, "v");
			transTable.Add(1075, "g");
			transTable.Add(1076, "d");
			transTable.Add(1077, "e");
			transTable.Add(1078, "zh");
			transTable.Add(1079, "z");
			transTable.Add(1080, "i");
			transTable.Add(1081, "y");
			transTable.Add(1082, "k");
			transTable.Add(1083, "l");
			transTable.Add(1084, "m");
			transTable.Add(1085, "n");
			transTable.Add(1086, "o");
			transTable.Add(1087, "p");
			transTable.Add(1088, "r");
			transTable.Add(1089, "s");
			transTable.Add(1090, "t");
			transTable.Add(1091, "u");
			transTable.Add(1092, "f");
			transTable.Add(1093, "kh");
			transTable.Add(1094, "ts");
			transTable.Add(1095, "ch");
			transTable.Add(1096, "sh");
			transTable.Add(1097, "shch");
			transTable.Add(1098, "");
			transTable.Add(1099, "y");
			transTable.Add(1100, "");
			transTable.Add(1101, "e");
			transTable.Add(1102, "u");
			transTable.Add(1103, "ya");

			// The char is cast to int before lookup because the keys are boxed ints, and a boxed
			// char never equals a boxed int, so without the cast every lookup would miss.
			for(int i = 0; i < sbSource.Length; i++)
				if(transTable.ContainsKey((int)sbSource[i]))
					sbTarget.Append(transTable[(int)sbSource[i]]);
				else
					sbTarget.Append(sbSource[i]);
			return sbTarget.ToString();
		}
	}

	/// <summary>
	/// Marker attribute, also found on inherited lookup: a field carrying it is saved through its
	/// own ToXml instead of the binary formatter.
	/// </summary>
	public class InnerSerialized : System.Attribute {}

	/// <summary>
	/// сериализуемый класс
	/// </summary>
	[Serializable]
	public class CXmlSerializable : IXmlSerializable {
		public CXmlSerializable() {
		}

		/// <summary>
		/// Written as the Version attribute of the root element; subclasses override it to stamp
		/// their own value.
		/// </summary>
		protected virtual float XmlVersion {
			get { return (float)80322; }
		}

		/// <summary>
		/// Written as the Type attribute of the root element; subclasses override it to label their
		/// output.
		/// </summary>
		protected virtual string ObjectType { 
			get { return "#"; } 
		}

		#region IXmlSerializable member
		public virtual System.IO.MemoryStream ToXml() {
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.Unicode);
			xmlWriter.Formatting = System.Xml.Formatting.Indented;
			xmlWriter.WriteStartDocument(true);
			xmlWriter.WriteStartElement("Description");
			xmlWriter.WriteAttributeString("Version", XmlVersion.ToString());
			xmlWriter.WriteAttributeString("Type", ObjectType);
			Type myType = this.GetType();

			// Only non-public instance fields are saved. Public fields and private fields declared
			// in base classes are not returned by this lookup, and properties are never written.
			FieldInfo[] myInfo = myType.GetFields(BindingFlags.NonPublic|BindingFlags.Instance);
			for(int i = 0; i < myInfo.Length; i++) {
				if(myInfo[i].IsNotSerialized == false) {
					object val = myInfo[i].GetValue(this);
					object[] arrayAttrib = myInfo[i].GetCustomAttributes(typeof(InnerSerialized), true);      
					if(arrayAttrib.Length > 0) {
						// A null value, or one lacking the interface, produces no element, so on
						// reading the field keeps whatever value the receiving object already has.
						if(!(val is IXmlSerializable)) continue;
						xmlWriter.WriteStartElement("Field");
						xmlWriter.WriteAttributeString("Name", myInfo[i].Name);
						xmlWriter.WriteAttributeString("Type", myInfo[i].FieldType.ToString());
						xmlWriter.WriteAttributeString("Inner", "1");
						System.IO.MemoryStream mse = (val as IXmlSerializable).ToXml();
						// The child's XML bytes are base64-encoded so they fit inside CDATA
						// without clashing with the outer markup.
						string sval = Convert.ToBase64String(mse.ToArray());
						mse.Close();
						xmlWriter.WriteCData( sval );
						xmlWriter.WriteEndElement();
					}
					else {
                        try{
						    // A DateTime is stored as its Ticks long and tagged Inner 2, so that
						    // FromXml can rebuild it from the tick count; its Kind is not kept.
						    if(val is DateTime) {
							    DateTime uuu  = (DateTime) val;
							    long @ulong = uuu.Ticks;
							    System.Runtime.Serialization.IFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
							    (f as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
							    System.IO.MemoryStream ms1 = new System.IO.MemoryStream();
							    f.Serialize(ms1, @ulong);
							    string sArr = System.Convert.ToBase64String(ms1.ToArray());
							    ms1.Close();

							    // The element is written only after serialization succeeds, so a
							    // failing value leaves no partial Field element behind.
							    xmlWriter.WriteStartElement("Field");
							    xmlWriter.WriteAttributeString("Name", myInfo[i].Name);
							    xmlWriter.WriteAttributeString("Type", myInfo[i].FieldType.ToString());
							    xmlWriter.WriteAttributeString("Inner", "2");
							    xmlWriter.WriteAttributeString("SpecialType", "DateTime");
							    xmlWriter.WriteCData(sArr);
							    xmlWriter.WriteEndElement();
						    }
						    else {
							    // Any other value is binary-formatted whole. The Simple assembly
							    // style records assembly names without version details, so reading
							    // resolves types by name.
							    System.Runtime.Serialization.IFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
							    (f as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
							    System.IO.MemoryStream ms1 = new System.IO.MemoryStream();
							    f.Serialize(ms1, val);
							    string sArr = System.Convert.ToBase64String(ms1.ToArray());
							    ms1.Close();

							    xmlWriter.WriteStartElement("Field");
							    xmlWriter.WriteAttributeString("Name", myInfo[i].Name);
							    xmlWriter.WriteAttributeString("Type", myInfo[i].FieldType.ToString());
							    xmlWriter.WriteAttributeString("Inner", "0");
							    xmlWriter.WriteCData( sArr );
							    xmlWriter.WriteEndElement();
                            }
						}
                        catch {
                                    // A value that cannot be serialized is logged with its field,
                                    // type and class names and then skipped; the rest of the
                                    // document is still written.
                                    lanvaria.LogServer.Log.Write("Cannot get info for field '" + myInfo[i].Name + "' (" + myInfo[i].FieldType.ToString() + ") of class '" + myInfo[i].ReflectedType.ToString() + "'");
						}
					}
				}
			}

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			// Closing the writer also closes ms.
			xmlWriter.Close();

			// ToArray still works on a closed MemoryStream, so the bytes are copied into a new
			// open stream positioned at zero.
			return new System.IO.MemoryStream(ms.ToArray());
		}

		/// <summary>
		/// Binds only the types expected for the field being read: plain values, the field's own
		/// type and types of the object's or the field type's assembly, collections and arrays of these.
		/// </summary>
		private sealed class FieldBinder : System.Runtime.Serialization.SerializationBinder {
			private readonly Type m_expected;
			private readonly Assembly m_owner;

			/// <summary>
			/// owner is the object being filled, and every type from its assembly is accepted.
			/// </summary>
			public FieldBinder(Type expected, Type owner) {
				m_expected = expected;
				m_owner = owner.Assembly;
			}

			/// <summary>
			/// Resolves the name the same way SNDeserializationBinder does, then throws for
			/// anything outside the allowed set, which aborts the whole Deserialize call.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				Type t = new SNDeserializationBinder().BindToType(assemblyName, typeName);
				if(t != null && IsAllowed(t))
					return t;
				throw new System.Runtime.Serialization.SerializationException("Type '" + typeName + "' is not expected here");
			}

			/// <summary>
			/// Checks are recursive. With long expected, int[] passes through its element type and
			/// List&lt;int&gt; passes because int does. A non-generic core-library type not listed
			/// here fails, because the assembly rule below excludes the core library.
			/// </summary>
			private bool IsAllowed(Type t) {
				if(t.IsPrimitive || t.IsEnum || t == typeof(object) || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan) || t == m_expected)
					return true;
				if(t.IsArray)
					return IsAllowed(t.GetElementType());
				// Any type from the object's assembly is accepted as is, and so is any type from
				// the expected type's assembly when that assembly is not the core library.
				if(t.Assembly == m_owner || (t.Assembly == m_expected.Assembly && t.Assembly != typeof(object).Assembly))
					return true;
				// Generic types from the core library or from the expected type's assembly pass
				// only if every type argument passes.
				if(t.IsGenericType && (t.Assembly == typeof(object).Assembly || t.Assembly == m_expected.Assembly)) {
					foreach(Type a in t.GetGenericArguments())
						if(!IsAllowed(a))
							return false;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reads a document produced by ToXml and overwrites the matching members of this object,
		/// ignoring elements it cannot match. A null stream leaves the object untouched.
		/// </summary>
		public virtual void FromXml(System.IO.Stream xmlstream) {
			if(xmlstream == null) return;
			XmlTextReader xmlr = new XmlTextReader(xmlstream);
			// ToXml writes indented output, so ignoring whitespace makes the Read after a Field
			// start land directly on its CDATA node instead of on indentation.
			xmlr.WhitespaceHandling = WhitespaceHandling.None;

			Type myType = this.GetType();
			while(!xmlr.EOF) {
				xmlr.Read();
				// Skips ahead to the next element start, passing over end tags, CDATA and
				// declarations.
				while(!xmlr.EOF && (xmlr.NodeType != XmlNodeType.Element))
					xmlr.Read();

				if(xmlr.Name == "Description") {
					string sver = xmlr.GetAttribute("Version");
					string stype = xmlr.GetAttribute("Type");
					double ver = Convert.ToDouble(sver);
				}
				else if(xmlr.Name == "Field") {
					string fldName = xmlr.GetAttribute("Name");
					string fldType = xmlr.GetAttribute("Type");
					string fldInner = xmlr.GetAttribute("Inner");
					string spParamType = xmlr.GetAttribute("SpecialType");

					if(fldName != null && fldName != string.Empty) {
						xmlr.Read(); // и выходим на данные
						// Tries the exact name, then the name with an m_ prefix, so a stored name
						// Count can fill a field m_Count. If both fail, it falls back to a public
						// property of that name.
						FieldInfo myInfo = myType.GetField(fldName, BindingFlags.NonPublic|BindingFlags.Instance);
						if(myInfo == null)
							myInfo = myType.GetField("m_" + fldName, BindingFlags.NonPublic|BindingFlags.Instance);

						if(myInfo != null) {
							// The CDATA node's value is the base64 payload written by ToXml.
							string xmlElem = xmlr.Value;
							System.IO.MemoryStream mse = new System.IO.MemoryStream(System.Convert.FromBase64String(xmlElem));
							switch (fldInner) {
								case "1":
									// Requires a public parameterless constructor on the field
									// type; the new instance replaces whatever the field held.
									object objInner = Activator.CreateInstance(myInfo.FieldType);
									// continue applies to the outer while loop, so an unsuitable
									// type leaves the field unchanged and reading moves on to the
									// next element.
									if(!(objInner is IXmlSerializable)) continue;
									(objInner as IXmlSerializable).FromXml(mse);
									myInfo.SetValue(this, objInner);
									break;
								case "2":// специальные вещи
									// Only the datetime special type is recognised,
									// case-insensitively; any other name sets nothing.
									switch (spParamType.ToLower()) {
										case "datetime":
											System.Runtime.Serialization.IFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
											(f as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
											(f as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new FieldBinder(typeof(long), myType);
											object objbb = (object)f.Deserialize(mse);
											mse.Close();
											// Fallback value, used when the payload is not a long.
											System.DateTime dt = new System.DateTime(2000,1,1);
											if(objbb is long) dt = new System.DateTime((long)objbb);
											myInfo.SetValue(this,  dt);
											break;
									}
									break;
								// Inner 0, and any other or missing Inner value, is decoded as a
								// binary-formatted value limited to types related to the field's
								// declared type. SetValue throws if the result does not fit the
								// field.
								default:
									System.Runtime.Serialization.IFormatter ff = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
									(ff as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
									(ff as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new FieldBinder(myInfo.FieldType, myType);
									object obj = (object)ff.Deserialize(mse);
									mse.Close();
									myInfo.SetValue(this, obj);
									break;
							}
						}
						else {
							// Looks up a public instance property by the stored name. Because
							// ToXml never writes properties, this path serves only names that
							// match no field.
							PropertyInfo propInfo = myType.GetProperty(fldName);
							if(propInfo != null) {
								string xmlElem = xmlr.Value;
								System.IO.MemoryStream mse = new System.IO.MemoryStream(System.Convert.FromBase64String(xmlElem));
								if(fldInner == "1") {
									object objInner = Activator.CreateInstance(propInfo.PropertyType);
									if(objInner is IXmlSerializable) {
										(objInner as IXmlSerializable).FromXml(mse);
										propInfo.SetValue(this, objInner, null);
									}
								}
								else {
										// Every Inner value other than 1, including 2, goes
										// through the binary formatter here, since properties have
										// no special-type branch.
										System.Runtime.Serialization.IFormatter ff = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
										(ff as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
										(ff as System.Runtime.Serialization.Formatters.Binary.BinaryFormatter).Binder = new FieldBinder(propInfo.PropertyType, myType);
										object obj = (object)ff.Deserialize(mse);
										mse.Close();
										propInfo.SetValue(this, obj, null);
								}
							}
						}
					}
				}
			}
			xmlr.Close();
		}
		#endregion
	}

	/// <summary>
	/// Класс, позволяющий десериализовать классы из плагинов.
	/// </summary>
	public sealed class SNDeserializationBinder : System.Runtime.Serialization.SerializationBinder {
		/// <summary>
		/// First tries the recorded assembly-qualified name. If that returns null, it tries each
		/// assembly already loaded into the domain, and the first match wins. Returns null when
		/// nothing matches, which FieldBinder turns into an exception.
		/// </summary>
		public override System.Type BindToType(string assemblyName, string typeName) {
			System.Type typeToDeserialize = null;

			typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			if(typeToDeserialize != null)
			    return typeToDeserialize;

			Assembly[] assb = AppDomain.CurrentDomain.GetAssemblies();
			foreach(Assembly asem in assb) {
				// Each loaded assembly's full name replaces the recorded one, so a type recorded
				// under an assembly name that does not resolve can still be found in any loaded
				// assembly that defines it.
				typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, asem.FullName));
				if(typeToDeserialize != null) break;
			}

			return typeToDeserialize;
		}
	}
}
