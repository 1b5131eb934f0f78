/*
 * Converts plain .NET values (strings, numbers, booleans, dates, IList and IDictionary
 * collections) to and from a typed XML form rooted at a websockmessage element, and also defines
 * the exception raised on bad input plus two key/value holders that render themselves as JSON.
 * GetString walks the object graph recursively through WriteObject and WriteStringDictionaryEntry,
 * tagging each scalar with a type attribute. Parse reads that XML back with a forward-only reader,
 * keeping a stack of open lists and dictionaries in a growable array and attaching each finished
 * collection to its parent through EndCurrentCollection. ItemEntry2 and ItemEntry3 fill a
 * Hashtable with short keys and pass it to ParserJSON.GetString.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using lanvaria.Plugins;

#endregion

namespace lanvaria.Objects
{
    /// <summary>
    /// Static-only XML serializer and parser; the private constructor keeps callers from creating
    /// instances, so all state lives in locals of each call.
    /// </summary>
    public class ParserXML
    {
        // Конструктор
        private ParserXML()
        {
        }

        /// <summary>
        /// Parse uses the same literal pattern when reading datetime values, so both must change
        /// together or dates will no longer round-trip; seconds are the finest unit kept.
        /// </summary>
        private static string m_DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Сереализация объекта в XML
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="version">Версия аттач-протокола</param>
        /// <returns></returns>
        public static string GetString(object obj, decimal version)
        {
            // The writer encodes into an in-memory buffer, which is decoded back to a string once
            // writing is done; MemoryStream.ToArray still works after the writer closes the
            // stream.
            var s = new MemoryStream();
            var writer = new XmlTextWriter(s, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("websockmessage");
            // The version attribute is written only for positive versions, formatted with one
            // decimal digit, so 2 becomes "2.0"; the separator follows the current culture.
            if (version > 0)
            {
                writer.WriteAttributeString("version", version.ToString("0.0"));
            }
            // The root is written with simple false and level 0, so a root list or dictionary gets
            // no type attribute and a root scalar becomes its own value element.
            WriteObject(writer, obj, false, 0);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            return Encoding.UTF8.GetString(s.ToArray());
        }

        /// <summary>
        /// When simple is true the caller has already opened a value element (a dictionary entry),
        /// so a scalar writes only its type attribute and text into it; level counts nesting depth
        /// and decides whether a collection carries a type attribute.
        /// </summary>
        private static void WriteObject(XmlTextWriter writer, object obj, bool simple, int level)
        {
            // Null becomes type "null", either on the open entry or as an empty value element,
            // which Parse turns back into null.
            if (obj == null)
            {
                if (simple)
                {
                    writer.WriteAttributeString("type", "null");
                }
                else
                {
                    writer.WriteStartElement("value");
                    writer.WriteAttributeString("type", "null");
                    writer.WriteEndElement();
                }
                return;
            }

            // IList is tested before IDictionary, so arrays and ArrayLists both become list
            // elements; a string is not an IList and falls through to the scalar branch.
            if (obj is IList)
            {
                var lst = (IList)obj;
                writer.WriteStartElement("list");
                if (level > 0)
                {
                    writer.WriteAttributeString("type", "list");
                }

                // Each item is written with simple false, so scalars get their own value element
                // while nested lists and dictionaries appear directly as child elements with no
                // wrapper.
                for (var i = 0; i < lst.Count; i++)
                {
                    var oobj = lst[i];
                    WriteObject(writer, oobj, false, level + 1);
                }
                writer.WriteEndElement();
            }
            else
              if (obj is IDictionary)
            {
                var dic = (IDictionary)obj;
                var de = dic.GetEnumerator();
                writer.WriteStartElement("dictionary");
                if (level > 0)
                {
                    writer.WriteAttributeString("type", "dictionary");
                }

                // Entries are emitted in the dictionary's enumeration order, which for a Hashtable
                // is not the insertion order.
                while (de.MoveNext())
                {
                    var dientry = de.Entry;
                    WriteStringDictionaryEntry(writer, dientry, level);
                }
                writer.WriteEndElement();
            }
            else
            {
                // Each recognised scalar type maps to the type name that the switch in Parse
                // reads; a new type needs a matching case there.
                string v = null;
                var o_type = "";
                if (obj is string)
                {
                    v = (string)obj;
                    o_type = "string";
                }
                else if (obj is int)
                {
                    v = obj.ToString();
                    o_type = "int";
                }
                else
                  if (obj is Int64)
                {
                    v = obj.ToString();
                    o_type = "int64";
                }
                else if (obj is bool)
                {
                    // Boolean.ToString gives "True" or "False", lowered here to "true" or "false",
                    // which Parse accepts case-insensitively.
                    v = obj.ToString().ToLower();
                    o_type = "bool";
                }
                else if (obj is float)
                {
                    // A culture that uses a comma as decimal separator would give "3,5"; replacing
                    // it yields "3.5" so the text is the same on every machine.
                    v = obj.ToString().Replace(",", ".");
                    o_type = "float";
                }
                else if (obj is double)
                {
                    v = obj.ToString().Replace(",", ".");
                    o_type = "double";
                }
                else if (obj is decimal)
                {
                    v = obj.ToString().Replace(",", ".");
                    o_type = "decimal";
                }
                else
                  if (obj is DateTime)
                {
                    // Milliseconds are dropped by the format, so 12:30:45.678 is written as
                    // 12:30:45 and reads back without the fraction.
                    v = ((DateTime)obj).ToString(m_DateTimeFormat);
                    o_type = "datetime";
                }
                else
                {
                    // Any other type is written through ToString with type "other"; Parse has no
                    // case for that name, so such values read back as null.
                    v = obj.ToString();
                    o_type = "other";
                }
                if (v != null)
                {
                    // In simple mode the caller's value element receives the type and text;
                    // otherwise a complete value element is written here.
                    if (simple)
                    {
                        writer.WriteAttributeString("type", o_type);
                        writer.WriteString(v);
                    }
                    else
                    {
                        writer.WriteStartElement("value");
                        writer.WriteAttributeString("type", o_type);
                        writer.WriteString(v);
                        writer.WriteEndElement();
                    }
                }
            }
        }
        /// <summary>
        /// Writes one dictionary entry as a value element holding the key; the key is turned into a
        /// string, so an int key 5 comes back from Parse as the string "5". A scalar value goes
        /// inside this element (simple true), while a collection value becomes a nested list or
        /// dictionary element inside it.
        /// </summary>
        private static void WriteStringDictionaryEntry(XmlTextWriter writer, DictionaryEntry de, int level)
        {
            writer.WriteStartElement("value");
            writer.WriteAttributeString("key", de.Key.ToString());
            WriteObject(writer, de.Value, true, level + 1);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds the object graph from the XML produced by GetString. The result is the first
        /// collection opened or, if the root is a scalar value, that value; malformed typed values
        /// raise ParserException with the line and position.
        /// </summary>
        public static object Parse(string xml)
        {
            var xmlstream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            if (xmlstream == null)
            {
                return null;
            }
            XmlTextReader tr = null;
            try
            {
                tr = new XmlTextReader(xmlstream);
                // Prohibiting DTDs makes the reader throw on a document type declaration instead
                // of expanding its entities.
                tr.DtdProcessing = DtdProcessing.Prohibit;
                // Don't skip any whitespace (save the document as-is)
                tr.WhitespaceHandling = WhitespaceHandling.All;

                //Режим парсинга
                var cap = 8;
                // Stack of open collections, one row per nesting level: slot 0 holds the
                // EXMLObject kind, slot 1 the ArrayList or Hashtable, slot 2 the dictionary key
                // under which a nested collection will be stored. modepos is the index of the top
                // row, -1 when nothing is open.
                var mode = new object[cap, 4];
                var modepos = -1;

                ArrayList currentlist = null;
                Hashtable currenthash = null;

                //хранит ключ-имя текущего элемента { value key="имя" }
                object key = null;
                //значение текущего элемента
                object objInEl = null;
                //хранит значение-значение текущего элемента { value key="oh_my_key" }текст в кавычках
                var value = "";
                //костыль для <list></list>
                var listEmpty = false;

                //обработанный объект
                object retobj = null;

                // Each Read advances one node; element, text and end-element nodes drive a small
                // state machine built from currentlist, currenthash, key, value and objInEl.
                while (!tr.EOF)
                // Use the Read() method to retrieve each node of the 
                // XmlTextReader in succession.  This is a forward-only 
                // cursor.
                {
                    tr.Read();
                    switch (tr.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.

                            switch (tr.Name.ToLower())
                            {
                                case "websockmessage":
                                    try
                                    {
                                        decimal.Parse(tr.GetAttribute("version"));
                                    }
                                    catch
                                    {
                                    }
                                    break;

                                // Opening a list pushes a new frame; the parent's collection is
                                // not touched now, because the finished list is attached to it
                                // only when the list closes.
                                case "list":
                                    currentlist = null;
                                    currenthash = null;
                                    modepos++;
                                    // Array.Copy treats both two-dimensional arrays as flat
                                    // row-major blocks, and since both have four columns every row
                                    // lands at the same index; with cap 8 the ninth nested
                                    // collection grows it to 16.
                                    if (modepos >= cap)
                                    {
                                        cap *= 2;
                                        var old = mode;
                                        mode = new object[cap, 4];
                                        Array.Copy(old, 0, mode, 0, old.Length);
                                    }

                                    currentlist = new ArrayList();
                                    mode[modepos, 0] = EXMLObject.Array;
                                    mode[modepos, 1] = currentlist;
                                    // The first collection opened is the outermost one, so it
                                    // becomes the return value; later collections are reached
                                    // through it.
                                    if (retobj == null)
                                    {
                                        retobj = currentlist;
                                    }
                                    // A self-closing element yields no EndElement node, so the
                                    // list is closed and attached to its parent right away.
                                    if (tr.IsEmptyElement)
                                    {
                                        EndCurrentCollection(ref mode, ref modepos, ref currentlist, ref currenthash, ref key, currentlist);
                                        // Marks that a collection just closed, so a following
                                        // </value> that wrapped it does not store objInEl (still
                                        // null) over it; for example <value key="k"><list
                                        // type="list" /></value> keeps the empty list under "k".
                                        listEmpty = true;
                                    }
                                    break;

                                case "dictionary":
                                    currentlist = null;
                                    currenthash = null;
                                    // The key is cleared because entries of the new dictionary
                                    // must bring their own; the key for this dictionary inside its
                                    // parent is already saved in the parent's frame.
                                    key = null;
                                    modepos++;
                                    if (modepos >= cap)
                                    {
                                        cap *= 2;
                                        var old = mode;
                                        mode = new object[cap, 4];
                                        Array.Copy(old, 0, mode, 0, old.Length);
                                    }

                                    currenthash = new Hashtable();
                                    mode[modepos, 0] = EXMLObject.Object;
                                    mode[modepos, 1] = currenthash;

                                    if (retobj == null)
                                    {
                                        retobj = currenthash;
                                    }
                                    if (tr.IsEmptyElement)
                                    {
                                        EndCurrentCollection(ref mode, ref modepos, ref currentlist, ref currenthash, ref key, currenthash);
                                        listEmpty = true;
                                    }
                                    break;
                                case "value":
                                    // Both calls return null when the attribute is missing; a
                                    // value element with no type, as written around a nested
                                    // collection, leaves value null.
                                    key = tr.GetAttribute("key");
                                    value = tr.GetAttribute("type");
                                    listEmpty = false;
                                    // An empty value element is only valid with type "null" or
                                    // "string" (an empty string). Any other type would give no
                                    // text to parse.
                                    if (tr.IsEmptyElement)
                                    {
                                        // A self-closing value has no text and no end tag, so it
                                        // is stored here instead of at </value>; <value key="a"
                                        // type="string" /> in a dictionary stores an empty string
                                        // under "a".
                                        if (value == "null" || value == "string")
                                        {
                                            object emptyVal = value == "string" ? "" : null;
                                            if (currentlist != null)
                                            {
                                                currentlist.Add(emptyVal);
                                            }
                                            else if (currenthash != null)
                                            {
                                                if (key != null)
                                                {
                                                    currenthash[key] = emptyVal;
                                                }
                                                else
                                                {
                                                    throw new ParserException(
                                                        string.Format(
                                                            "XML parser found invalid parameter. Dictionary entry without key. line:{0}, position:{1}",
                                                            tr.LineNumber, tr.LinePosition));
                                                }
                                            }
                                            else
                                            {
                                                if (retobj == null)
                                                {
                                                    retobj = emptyVal;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            throw new ParserException(
                                                string.Format(
                                                    "XML parser found invalid empty element. line:{0}, position:{1}",
                                                    tr.LineNumber, tr.LinePosition));
                                        }
                                    }
                                    else
                                    {
                                        // The key is saved in the current frame so that, if the
                                        // content is a nested collection, EndCurrentCollection can
                                        // still find it after the nested dictionary has cleared
                                        // the local key.
                                        if (key != null)
                                        {
                                            if (modepos >= 0)
                                            {
                                                mode[modepos, 2] = key;
                                            }
                                        }
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.Whitespace:
                            // Whitespace-only text is kept only inside a string value, so
                            // indentation between elements is ignored while a string of spaces
                            // survives.
                            if (!(tr.NodeType == XmlNodeType.Whitespace  && value != "string") )
                            {
                                var val = tr.Value;
                                objInEl = null;
                                try
                                {
                                    // A null type means the enclosing value element had no type
                                    // attribute, which is only valid when it wraps a nested
                                    // collection, not text.
                                    if (value == null)
                                    {
                                        throw new ParserException(
                                            string.Format("XML parser found unexpected text on position {0} of line {1}",
                                                tr.LinePosition, tr.LineNumber));
                                    }
                                    // Only the converted value is held here; it is added to the
                                    // list, stored under the key or taken as the root result when
                                    // </value> is reached.
                                    switch (value)
                                    {
                                        case "null":
                                            objInEl = null;
                                            break;
                                        case "bool":
                                            // Only "true" or "1", in any letter case, give true;
                                            // any other text, such as "yes", gives false.
                                            if (val.ToLower() == "true" || val.ToLower() == "1")
                                            {
                                                objInEl = true;
                                            }
                                            else
                                            {
                                                objInEl = false;
                                            }
                                            break;
                                        case "int":
                                            objInEl = int.Parse(val);
                                            break;
                                        case "int64":
                                            objInEl = Int64.Parse(val);
                                            break;
                                        case "double":
                                            objInEl = Parser.ParseDouble(val);
                                            break;
                                        case "float":
                                            objInEl = (float)Parser.ParseDouble(val);
                                            break;
                                        case "decimal":
                                            objInEl = Parser.ParseDecimal(val);
                                            break;
                                        case "datetime":
                                            // A null format provider means the current culture is
                                            // used; the pattern matches m_DateTimeFormat used when
                                            // writing.
                                            objInEl = DateTime.ParseExact(val, "yyyy-MM-dd HH:mm:ss", null);
                                            break;
                                        case "string":
                                            objInEl = val;
                                            break;
                                    }
                                }
                                catch
                                {
                                    // Any conversion error, including the ParserException thrown
                                    // above, is replaced by one that carries the reader's
                                    // position.
                                    throw
                                        new ParserException(
                                            string.Format(
                                                "XML parser could not parse value {0} with type {1} on position {2} of line {3}",
                                                value, val, tr.LinePosition, tr.LineNumber));
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            switch (tr.Name.ToLower())
                            {
                                case "value":
                                    if (listEmpty) //если был пустой лист - убираем костыль
                                    {
                                        listEmpty = false;
                                    }
                                    else
                                    {
                                        // The innermost open collection decides where the value
                                        // goes: appended to a list, stored under its key in a
                                        // dictionary, or kept as the result when nothing is open.
                                        if (currentlist != null)
                                        {
                                            currentlist.Add(objInEl);
                                        }
                                        else if (currenthash != null)
                                        {
                                            if (key != null)
                                            {
                                                currenthash[key] = objInEl;
                                            }
                                            else
                                            {
                                                throw
                                                    new ParserException(
                                                        string.Format(
                                                            "XML parser found invalid parameter. Dictionary entry without key. line:{0}, position:{1}",
                                                            tr.LineNumber, tr.LinePosition));
                                            }
                                        }
                                        else
                                        {
                                            if (retobj == null)
                                            {
                                                retobj = objInEl;
                                            }
                                        }
                                    }
                                    // Per-element state is reset after every value so the next
                                    // element starts clean, and the saved key in the current frame
                                    // is cleared so it is not reused.
                                    value = "";
                                    key = null;
                                    objInEl = null;
                                    if (modepos >= 0)
                                    {
                                        mode[modepos, 2] = null;
                                    }
                                    break;
                                case "list":
                                    // The closed list is passed by value before the ref arguments
                                    // are changed, so it is still attached to the parent even
                                    // though currentlist becomes null inside the call.
                                    EndCurrentCollection(ref mode, ref modepos, ref currentlist, ref currenthash, ref key, currentlist);
                                    listEmpty = true;
                                    break;
                                case "dictionary":
                                    EndCurrentCollection(ref mode, ref modepos, ref currentlist, ref currenthash, ref key, currenthash);
                                    listEmpty = true;
                                    break;
                            }
                            break;
                        // Read does not return attribute nodes, so these cases make no change.
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.SignificantWhitespace:
                            break;
                    }
                }
                return retobj;
            }
            finally
            {
                // Closing the reader also closes the memory stream it reads from.
                if (tr != null)
                    tr.Close();
            }
        }

        /// <summary>
        /// Kind of collection in a stack frame: Array marks a list frame, Object a dictionary
        /// frame.
        /// </summary>
        private enum EXMLObject
        {
            None,
            Array,
            Object
        }

        /// <summary>
        /// Pops the top frame and makes the parent current again, adding the closed collection to
        /// it. For {a: [1]} the frames are dictionary (key "a") and list; closing the list drops to
        /// the dictionary frame, reads "a" from slot 2 and stores the list there.
        /// </summary>
        private static void EndCurrentCollection(ref object[,] mode, ref int modepos, ref ArrayList currentlist, ref Hashtable currenthash, ref object currentkey, object add)
        {
            // The popped row is cleared so that a later push at this depth starts with no leftover
            // key or collection.
            mode[modepos, 0] = null;
            mode[modepos, 1] = null;
            mode[modepos, 2] = null; //key
            mode[modepos, 3] = null;

            currentlist = null;
            currenthash = null;
            currentkey = null;

            modepos--;
            // A result of -1 means the root collection was closed; it is already held in retobj,
            // so nothing is attached.
            if (modepos >= 0)
            {
                // Slot 0 of every live frame is set when it is pushed, so the unboxing cast has a
                // value to read.
                switch ((EXMLObject)mode[modepos, 0])
                {
                    case EXMLObject.Array:
                        currentlist = mode[modepos, 1] as ArrayList;
                        if (add != null)
                        {
                            currentlist.Add(add);
                        }
                        break;
                    case EXMLObject.Object:
                        currenthash = mode[modepos, 1] as Hashtable;
                        currentkey = mode[modepos, 2];
                        if (add != null)
                        {
                            currenthash[currentkey] = add;
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Exception whose Message, StackTrace, Source and HelpLink come from its own fields instead of
    /// the base class; it is used for parse errors and can wrap another exception's details.
    /// </summary>
    [Serializable()]
    public class ParserException : Exception
    {
        /// <summary>
        /// The fields start as empty strings so that ToString's checks against "" skip missing
        /// parts.
        /// </summary>
        private string m_StackTrace = "";
        private string m_Message = "";
        private string m_Source = "";
        private string m_HelpLink = "";
        private string m_ExType = "";
        public ParserException()
            : base()
        {
        }
        /// <summary>
        /// Copies the details and type name of another exception instead of linking it as
        /// InnerException, so the result carries its own copy.
        /// </summary>
        public ParserException(Exception ex)
            : this()
        {
            m_StackTrace = ex.StackTrace;
            m_Message = ex.Message;
            m_Source = ex.Source;
            m_HelpLink = ex.HelpLink;
            m_ExType = ex.GetType().ToString();
        }
        public ParserException(string message)
            : this()
        {
            m_Message = message;
        }
        /// <summary>
        /// Reads back the fields under the same names that GetObjectData writes; the names must
        /// stay in step in both methods.
        /// </summary>
        protected ParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            m_Message = info.GetString("m_Message");
            m_StackTrace = info.GetString("m_StackTrace");
            m_Source = info.GetString("m_Source");
            m_HelpLink = info.GetString("m_HelpLink");
            m_ExType = info.GetString("m_ExType");
        }
        /// <summary>
        /// The base constructor gets no message, so this override is the only source of the text
        /// given to the string constructor.
        /// </summary>
        public override string Message
        {
            get
            {
                return m_Message;
            }
        }
        /// <summary>
        /// Returns only the copied trace; for an instance built from a message string it stays
        /// empty even after the exception is thrown.
        /// </summary>
        public override string StackTrace
        {
            get
            {
                return m_StackTrace;
            }
        }
        public override string Source
        {
            get
            {
                return m_Source;
            }
            set
            {
                m_Source = value;
            }
        }
        public override string HelpLink
        {
            get
            {
                return m_HelpLink;
            }
            set
            {
                m_HelpLink = value;
            }
        }
        /// <summary>
        /// Adds the custom fields to the base data so that the serialization constructor can
        /// rebuild them.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("m_Message", m_Message);
            info.AddValue("m_StackTrace", m_StackTrace);
            info.AddValue("m_Source", m_Source);
            info.AddValue("m_HelpLink", m_HelpLink);
            info.AddValue("m_ExType", m_ExType);
        }
        /// <summary>
        /// Wrapping a FormatException with message "bad" gives "ExType: System.FormatException;
        /// bad" followed by a newline and the copied trace; a message-only instance gives just the
        /// message.
        /// </summary>
        public override string ToString()
        {
            return (m_ExType != "" ? "ExType: " + m_ExType + "; " : "") + m_Message + (m_StackTrace != "" ? ("\n" + m_StackTrace) : "");
        }
    }
    /// <summary>
    /// Для объектов сериализации Dictionary-Entry
    /// </summary>
    [Serializable()]
    public class ItemEntry2 : IJSON
    {
        /// <summary>
        /// Key and value of one pair; either may be any object that ParserJSON can write.
        /// </summary>
        public object Key;
        public object Val;
        public ItemEntry2(object key, object val)
            : base()
        {
            Key = key;
            Val = val;
        }
        /// <summary>
        /// Renders the pair as a JSON object with keys "k" and "v" by putting them into a Hashtable
        /// and passing the level and format flags on to ParserJSON.GetString.
        /// </summary>
        public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
        {

            Hashtable toret = new Hashtable();
            toret["k"] = this.Key;
            toret["v"] = this.Val;
            return ParserJSON.GetString(toret, level, useindents, useuhex);
        }
    }
    /// <summary>
    /// Для объектов сериализации Dictionary-Entry
    /// </summary>
    [Serializable()]
    public class ItemEntry3 : IJSON
    {
        /// <summary>
        /// Identifier of the entry, written under "i" next to the key and value.
        /// </summary>
        public object Id;
        public object Key;
        public object Val;
        public ItemEntry3(object id, object key, object val)
            : base()
        {
            Id = id;
            Key = key;
            Val = val;
        }
        /// <summary>
        /// Same as the two-field entry but adds "i" for the identifier; the output order of the
        /// three keys depends on how ParserJSON.GetString walks the Hashtable.
        /// </summary>
        public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
        {
            Hashtable toret = new Hashtable();
            toret["i"] = this.Id;
            toret["k"] = this.Key;
            toret["v"] = this.Val;
            return ParserJSON.GetString(toret, level, useindents, useuhex);
        }
    }
}
