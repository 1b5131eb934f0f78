/*
 * Converts a tree of CMapperXmlItemSet and CMapperXmlItemSetCollection objects to and from XML,
 * writing to a string or a file and parsing from a string or a file. The document has a root
 * element with a version attribute, and that root wraps one data element. Writing recurses set,
 * collection, set, and writes each item as a simple element or a CDATA element. Parsing walks the
 * reader one node at a time and tracks the current set and collection instead of recursing. All
 * state is static and shared by every caller: the tag style changes only the element names
 * written, because the parser accepts both full and short names. The encoding is used both to
 * write and to read text and base64 payloads, so payloads round-trip only if the same encoding
 * setting is in effect for both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using lanvaria.LogServer;

namespace lanvaria.Classes
{

    public class CMapperXmlTransformer
    {
        #region ----- private constructor -----------
        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private CMapperXmlTransformer()
        {

        }
        #endregion
        /// <summary>
        /// Picks which element names the writer uses. The parser understands both sets no matter
        /// which style is chosen.
        /// </summary>
        public enum EMapperXmlTagType
        {
            Full,
            Short
        }
        /// <summary>
        /// Mapped to a System.Text.Encoding by SetCurrentEncoding.
        /// </summary>
        public enum EMapperXmlEncoding
        {
            Default,
            ASCII,
            BigEndianUnicode,
            UTF7,
            UTF8,
            UTF16
        }

        #region tags
        /// <summary>
        /// Full-style names, copied into the current-name fields when the style is Full.
        /// </summary>
        private static string m_tagcoll1 = @"property_collection";
        private static string m_tagset1 = @"property_set";
        private static string m_tagpropsimple1 = @"property_simple";
        private static string m_tagpropcdata1 = @"property_cdata";
        private static string m_attkey1 = @"key";
        private static string m_attvalue1 = @"value";
        private static string m_attname1 = @"name";
        private static string m_attcount1 = @"count";

        /// <summary>
        /// Short-style names for the same elements and attributes. The parser checks both this set
        /// and the full set at each step.
        /// </summary>
        private static string m_tagcoll2 = @"prc";
        private static string m_tagset2 = @"prs";
        private static string m_tagpropsimple2 = @"s";
        private static string m_tagpropcdata2 = @"c";
        private static string m_attkey2 = @"k";
        private static string m_attvalue2 = @"v";
        private static string m_attname2 = @"n";
        private static string m_attcount2 = @"cn";

        /// <summary>
        /// Names the writer actually uses. The root and data names are the same in both styles. The
        /// others start out equal to the full names, so a write made before any SetCurrentTagType
        /// call uses Full tags.
        /// </summary>
        private static string m_tagstart = @"oktellxmlmapper";
        private static string m_tagdata = @"data";
        private static string m_tagcoll = @"property_collection";
        private static string m_tagset = @"property_set";
        private static string m_tagpropsimple = @"property_simple";
        private static string m_tagpropcdata = @"property_cdata";
        private static string m_attkey = @"key";
        private static string m_attvalue = @"value";
        private static string m_attname = @"name";
        private static string m_attcount = @"count";


        /// <summary>
        /// Shared by all callers: changing it affects every later write, but not parsing.
        /// </summary>
        private static EMapperXmlTagType m_CurrentTagType = EMapperXmlTagType.Full;
        /// <summary>
        /// Copies one of the two name sets into the current-name fields. Apart from m_tagstart and
        /// m_tagdata, the parser never reads those fields.
        /// </summary>
        private static void _SetCurrentTags()
        {
            switch (m_CurrentTagType)
            {
                case EMapperXmlTagType.Full://1
                    m_tagcoll = m_tagcoll1;
                    m_tagset = m_tagset1;
                    m_tagpropsimple = m_tagpropsimple1;
                    m_tagpropcdata = m_tagpropcdata1;
                    m_attkey = m_attkey1;
                    m_attvalue = m_attvalue1;
                    m_attname = m_attname1;
                    m_attcount = m_attcount1;
                    break;
                case EMapperXmlTagType.Short://2
                    m_tagcoll = m_tagcoll2;
                    m_tagset = m_tagset2;
                    m_tagpropsimple = m_tagpropsimple2;
                    m_tagpropcdata = m_tagpropcdata2;
                    m_attkey = m_attkey2;
                    m_attvalue = m_attvalue2;
                    m_attname = m_attname2;
                    m_attcount = m_attcount2;
                    break;
            }
        }
        #endregion

        // public interface
        public static void SetCurrentTagType(EMapperXmlTagType type)
        {
            // The style is stored first because _SetCurrentTags switches on the field, not on the
            // argument.
            m_CurrentTagType = type;
            _SetCurrentTags();
        }
        private static EMapperXmlTagType GetCurrentTagType()
        {
            return m_CurrentTagType;
        }
        /// <summary>
        /// Sets the encoding used for the XML text, for the byte-to-string conversions in
        /// GetXmlString and ParseXmlString, and for the bytes behind base64 CDATA payloads.
        /// </summary>
        public static void SetCurrentEncoding(EMapperXmlEncoding type)
        {
            switch (type)
            {
                case EMapperXmlEncoding.Default: m_CurrentEncoding = System.Text.Encoding.Default; break;
                case EMapperXmlEncoding.ASCII: m_CurrentEncoding = System.Text.Encoding.ASCII; break;
                case EMapperXmlEncoding.BigEndianUnicode: m_CurrentEncoding = System.Text.Encoding.BigEndianUnicode; break;
                case EMapperXmlEncoding.UTF7: m_CurrentEncoding = System.Text.Encoding.UTF7; break;
                case EMapperXmlEncoding.UTF8: m_CurrentEncoding = System.Text.Encoding.UTF8; break;
                // UTF16 maps to little-endian UTF-16 (Encoding.Unicode).
                case EMapperXmlEncoding.UTF16: m_CurrentEncoding = System.Text.Encoding.Unicode; break;
                // A value outside the enum, such as a cast integer, falls back to Unicode, the
                // same as the field's starting value.
                default: m_CurrentEncoding = System.Text.Encoding.Unicode; break;
            }
        }
        private static System.Text.Encoding GetCurrentEncoding()
        {
            return m_CurrentEncoding;
        }

        /// <summary>
        /// Starting value, used until SetCurrentEncoding is called.
        /// </summary>
        private static System.Text.Encoding m_CurrentEncoding = System.Text.Encoding.Unicode;

        /// <summary>
        /// Constant written into the root element's version attribute.
        /// </summary>
        private static double GetVersion()
        {
            return 80710d;
        }

        #region ==== encoding ====
        /// <summary>
        /// Opens the document, writes the root element with its version attribute, and opens the
        /// data element. The writer is left inside data, so callers can still add attributes to
        /// data before any child content.
        /// </summary>
        private static System.Xml.XmlTextWriter _CreateXmlHeader(System.IO.MemoryStream ms)
        {
            System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(ms, GetCurrentEncoding());
            xw.Formatting = System.Xml.Formatting.Indented;
            xw.WriteStartDocument();
            xw.WriteStartElement(m_tagstart);
            xw.WriteAttributeString("version", GetVersion().ToString());
            xw.WriteStartElement(m_tagdata);
            return xw;
        }
        /// <summary>
        /// Writes the same header as the stream overload, but the writer creates the file at path.
        /// </summary>
        private static System.Xml.XmlTextWriter _CreateXmlHeader(string path)
        {
            System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(path, GetCurrentEncoding());
            xw.Formatting = System.Xml.Formatting.Indented;
            xw.WriteStartDocument();
            xw.WriteStartElement(m_tagstart);
            xw.WriteAttributeString("version", GetVersion().ToString());
            xw.WriteStartElement(m_tagdata);
            return xw;
        }
        /// <summary>
        /// Closes data and then the root, in that order, and closes the writer so all output
        /// reaches the stream or file. GetXmlString reads the stream only after this call.
        /// </summary>
        private static void _FinishXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteEndElement(); // m_tagdata
            writer.WriteEndElement(); // m_tagstart
            writer.WriteEndDocument();
            writer.Close();
        }
        /// <summary>
        /// Writes a set's items as child elements and then, if the set has subsets, one collection
        /// element that holds them. This method and _InsertXmlColl call each other to walk down the
        /// tree. A null set writes nothing.
        /// </summary>
        private static void _InsertXmlSet(System.Xml.XmlTextWriter writer, CMapperXmlItemSet items)
        {
            if (items != null)
            {
                foreach (CMapperXmlItem elt in items)
                {
                    string key = elt.Key;
                    string val = elt.Value;
                    string nam = elt.Name;
                    // Item types other than Simple and CData write nothing.
                    switch (elt.Type)
                    {
                        case CMapperXmlItem.EItemType.Simple:
                            // The element name follows the tag style, but the attribute names are
                            // always written in full form. The parser's GetAttribute accepts
                            // either form.
                            writer.WriteStartElement(m_tagpropsimple);
                            if (key != null) writer.WriteAttributeString(@"key", key);
                            if (val != null) writer.WriteAttributeString(@"value", val);
                            if (nam != null) writer.WriteAttributeString(@"name", nam);
                            writer.WriteEndElement();
                            break;

                        case CMapperXmlItem.EItemType.CData:
                            // For CDATA items, Name becomes the element's CDATA content rather
                            // than an attribute.
                            writer.WriteStartElement(m_tagpropcdata);
                            if (key != null) writer.WriteAttributeString(@"key", key);
                            if (val != null) writer.WriteAttributeString(@"value", val);
                            if (nam != null)
                            {
                                // A "]]" sequence could end the CDATA section early, so such text
                                // is base64-encoded and flagged with a content-type attribute. The
                                // attribute has to be written here, before the CDATA content
                                // starts.
                                if (nam.IndexOf("]]") >= 0)
                                {
                                    writer.WriteAttributeString(@"content-type", @"base64");
                                    writer.WriteCData(System.Convert.ToBase64String(m_CurrentEncoding.GetBytes(nam)));
                                }
                                else
                                {
                                    try
                                    {
                                        writer.WriteCData(nam);
                                    }
                                    catch
                                    {
                                        // If writing the raw text throws, the content becomes this
                                        // marker followed by the base64 bytes. When no
                                        // content-type attribute is present, the parser strips the
                                        // marker and decodes the rest.
                                        string mark = @"(#b64#)_";
                                        writer.WriteCData(mark + System.Convert.ToBase64String(m_CurrentEncoding.GetBytes(nam)));
                                    }
                                }
                            }
                            writer.WriteEndElement();
                            break;
                    }
                }
                // Subsets are wrapped in a single collection element that carries their count, so
                // a set's own items always come before its nested sets.
                if (items.SubSets.Count > 0)
                {
                    writer.WriteStartElement(m_tagcoll);
                    string name = items.SubSets.Name;
                    if (name != null && name != string.Empty) writer.WriteAttributeString(@"name", name);
                    writer.WriteAttributeString(@"count", items.SubSets.Count.ToString());
                    _InsertXmlColl(writer, items.SubSets);
                    writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Wraps each set in a set element, adding the name and id attributes only when they are
        /// not empty, then writes the set's contents through _InsertXmlSet.
        /// </summary>
        private static void _InsertXmlColl(System.Xml.XmlTextWriter writer, CMapperXmlItemSetCollection items)
        {
            if (items != null)
            {
                foreach (CMapperXmlItemSet elt in items)
                {
                    writer.WriteStartElement(m_tagset);
                    if (elt.Name != null && elt.Name != string.Empty) writer.WriteAttributeString(@"name", elt.Name);
                    if (elt.IdName != null && elt.IdName != string.Empty) writer.WriteAttributeString(@"id", elt.IdName);
                    _InsertXmlSet(writer, elt);
                    writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Writes one set's items directly under data, using description as the data element's name
        /// attribute. ParseXmlString reads them back into one set, together with any nested
        /// subsets, inside the returned collection.
        /// </summary>
        public static string GetXmlString(string description, CMapperXmlItemSet items)
        {
            
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Xml.XmlTextWriter writer = _CreateXmlHeader(ms);
            // Must come before _InsertXmlSet, because attributes have to precede child elements.
            writer.WriteAttributeString("name", description);
            _InsertXmlSet(writer, items);
            _FinishXml(writer);
            // The bytes are turned back into text with the same encoding the writer used.
            return GetCurrentEncoding().GetString(ms.ToArray());
        }
        /// <summary>
        /// Writes the sets directly under data, with name and count attributes. A null collection
        /// gives count 0 and an empty data element, which the parser returns as an empty
        /// collection.
        /// </summary>
        public static string GetXmlString(string description, CMapperXmlItemSetCollection items)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Xml.XmlTextWriter writer = _CreateXmlHeader(ms);
            int itemcount = 0;
            if (items != null)
            {
                itemcount = items.Count;
            }
            writer.WriteAttributeString("name", description);
            writer.WriteAttributeString("count", itemcount.ToString());
            _InsertXmlColl(writer, items);
            _FinishXml(writer);
            return GetCurrentEncoding().GetString(ms.ToArray());
        }

        /// <summary>
        /// Uses the same layout as the collection overload of GetXmlString, written to path. An
        /// existing file is deleted first.
        /// </summary>
        public static void CreateXmlFile(string description, CMapperXmlItemSetCollection items, string path)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            System.Xml.XmlTextWriter writer = _CreateXmlHeader(path);
            writer.WriteAttributeString("name", description);
            writer.WriteAttributeString("count", items.Count.ToString());
            _InsertXmlColl(writer, items);
            _FinishXml(writer);
        }
            #endregion

        #region ---- parser --------------
        /// <summary>
        /// Looks up the full attribute name first and falls back to the short one, so both tag
        /// styles parse. Returns null if neither attribute is present.
        /// </summary>
        private static string GetAttribute(System.Xml.XmlTextReader reader, string an1, string an2)
        {
            string s = reader.GetAttribute(an1);
            if (s == null) s = reader.GetAttribute(an2);
            return s;
        }
        /// <summary>
        /// Called with the reader on the data element, and reads to the end of the document. It
        /// keeps coll and set as the current position in the tree: start tags move down, and end
        /// tags move back up through ParentCollection and ParentSet.
        /// </summary>
        private static void _ParseDataChapter(System.Xml.XmlTextReader reader, CMapperXmlItemSetCollection basecoll)
        {
            CMapperXmlItemSetCollection coll = basecoll;
            CMapperXmlItemSet set = null;

            // A self-closing data element holds nothing, so basecoll stays empty.
            if (reader.IsEmptyElement) return;

            // Placeholder set for items written directly under data, which is the single-set
            // layout of GetXmlString. It is removed again if a set element appears while still at
            // the top level, which is the collection layout.
            CMapperXmlItemSet rootset = new CMapperXmlItemSet();
            rootset.ParentCollection = basecoll;
            rootset.Name = GetAttribute(reader, m_attname1, m_attname2);
            basecoll.Add(rootset);
            set = rootset;

            while (!reader.EOF)
            {
                reader.Read();

                // Skips every node other than a start or end tag, so the switch sees only tags.
                while (!reader.EOF && (reader.NodeType != System.Xml.XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement))
                {
                    reader.Read();
                }
                // The closing tags of data and of the root are also read by this loop; they match
                // no case below.
                if (reader.EOF) return;

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // coll
                        if (reader.Name == m_tagcoll1 || reader.Name == m_tagcoll2)
                        {
                            string name = GetAttribute(reader, m_attname1, m_attname2);
                            string count = GetAttribute(reader, m_attcount1, m_attcount2);
                            CMapperXmlItemSetCollection collop = null;
                            // At the top level with no current set, the collection's name goes
                            // onto the base collection itself. Otherwise the collection is the
                            // current set's SubSets.
                            if (coll == basecoll && set == null)
                            {
                                collop = basecoll;
                            }
                            else
                            {
                                collop = set.SubSets;
                            }
                            // A self-closing collection has no end tag that would move back up, so
                            // coll descends only into a non-empty one. The name is stored either
                            // way.
                            if (!reader.IsEmptyElement) coll = collop;
                            collop.Name = name;
                        }
                        // set
                        else if (reader.Name == m_tagset1 || reader.Name == m_tagset2)
                        {
                            // проверить - может вставка была пуста
                            if (set == rootset && coll == basecoll)
                            {
                                // Example: in the collection layout the first child of data is a
                                // set element, so set is still rootset and coll is basecoll, and
                                // the empty placeholder is dropped.
                                basecoll.Remove(rootset);
                            }
                            string name = GetAttribute(reader, m_attname1, m_attname2);
                            string idname = reader.GetAttribute("id");
                            CMapperXmlItemSet lset = new CMapperXmlItemSet();
                            lset.Name = name;
                            lset.IdName = idname;
                            // The new set always joins the current collection, whether it is empty
                            // or not.
                            lset.ParentCollection = coll;
                            
                            // A self-closing set produces no end tag that would restore the
                            // previous set, so it never becomes the current one.
                            if (!reader.IsEmptyElement)
                                set = lset; // если он не пус
                           

                            coll.Add(lset);
                        }
                        // prop simple
                        else if (reader.Name == m_tagpropsimple1 || reader.Name == m_tagpropsimple2)
                        {
                            string key = GetAttribute(reader, m_attkey1, m_attkey2);
                            string val = GetAttribute(reader, m_attvalue1, m_attvalue2);
                            string name = GetAttribute(reader, m_attname1, m_attname2);
                            // Takes key, value and name from attributes in either naming style.
                            CMapperXmlItem item = new CMapperXmlItem(CMapperXmlItem.EItemType.Simple, key, val, name);
                            set.Add(item);
                        }
                        // prop cdata
                        else if (reader.Name == m_tagpropcdata1 || reader.Name == m_tagpropcdata2)
                        {
                            string key = GetAttribute(reader, m_attkey1, m_attkey2);
                            string val = GetAttribute(reader, m_attvalue1, m_attvalue2);
                            // A content-type (or ct) attribute marks base64 content written by
                            // _InsertXmlSet.
                            string ct = GetAttribute(reader, "content-type", "ct");
                            string name = null;
                            if (!reader.IsEmptyElement)
                            {
                                // MoveToContent returns Element for the start tag the reader is
                                // on, and the loop below then reads forward. It stops at the first
                                // text or CDATA node, or at an end tag when there is no text. Any
                                // nested start tags it passes are not treated as items.
                                XmlNodeType xmlnt = reader.MoveToContent();
                                if (xmlnt == XmlNodeType.CDATA || xmlnt == XmlNodeType.Text)
                                {
                                    name = reader.Value;
                                }
                                else if (xmlnt == XmlNodeType.Element)
                                {
                                    // fix for MSSQL
                                    while (reader.NodeType != XmlNodeType.CDATA && reader.NodeType != XmlNodeType.Text && reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        reader.Read();
                                    }
                                    // ----
                                    xmlnt = reader.NodeType;
                                    // If the loop stopped on an end tag, name stays null.
                                    if (xmlnt == XmlNodeType.CDATA || xmlnt == XmlNodeType.Text)
                                    {
                                        name = reader.Value;
                                    }
                                }
                            }
                            string mark = @"(#b64#)_";
                            // When a content-type attribute is present, it alone decides: "base64"
                            // (any case) is decoded, any other value leaves the text unchanged,
                            // and the marker prefix is not checked.
                            if (ct != null)
                            {
                                if (ct.ToLower() == @"base64")
                                {
                                    name = m_CurrentEncoding.GetString(System.Convert.FromBase64String(name));
                                }
                            }
                            else if (name != null && name.StartsWith(mark))
                            {                                
                                // Example: content made of the 8-character marker followed by
                                // base64 text loses the marker, and the rest is decoded with the
                                // current encoding.
                                name = name.Remove(0, mark.Length);
                                name = m_CurrentEncoding.GetString(System.Convert.FromBase64String(name));
                            }
                            CMapperXmlItem item = new CMapperXmlItem(CMapperXmlItem.EItemType.CData, key, val, name);
                            set.Add(item);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Leaving a collection returns to the collection that holds the current
                        // set, which is the set that owned the collection just closed.
                        if (reader.Name == m_tagcoll1 || reader.Name == m_tagcoll2)
                        {
                            coll = set.ParentCollection;
                        }
                        else if (reader.Name == m_tagset1 || reader.Name == m_tagset2)
                        {
                            // Leaving a set returns to the set that owns the current collection.
                            set = coll.ParentSet;
                        }
                        break;
                }
                
            }

        }
        /// <summary>
        /// Moves from one start tag to the next: the root element supplies the version, and the
        /// data element's name becomes the result's name before its contents are parsed. Because
        /// _ParseDataChapter reads to the end of the document, only the first data element is
        /// handled. A null reader gives null.
        /// </summary>
        private static CMapperXmlItemSetCollection _ParseXmlReader(System.Xml.XmlTextReader reader)
        {
            if (reader == null) return null;

            CMapperXmlItemSetCollection ret = new CMapperXmlItemSetCollection();
            double version = GetVersion();

            while (!reader.EOF)
            {
                reader.Read();
                while (!reader.EOF && reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                }
                if (reader.EOF)
                {
                    break;
                }

                // Names are compared in lower case, so case variants of the root and data tags are
                // accepted.
                if (reader.Name.ToLower() == m_tagstart)
                {
                    version = Double.Parse(reader.GetAttribute(@"version"));
                }
                else if (reader.Name.ToLower() == m_tagdata)
                {
                    ret.Name = GetAttribute(reader, m_attname1, m_attname2);
                    _ParseDataChapter(reader, ret);
                }
            }
            return ret;
        }

        /// <summary>
        /// Encodes the string with the current encoding and parses it from memory. Any exception is
        /// logged and gives null, and the reader is closed either way.
        /// </summary>
        public static CMapperXmlItemSetCollection ParseXmlString(string xml)
        {
            if (xml == null) return null;
            System.Xml.XmlTextReader reader = null;
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(GetCurrentEncoding().GetBytes(xml));
                reader = new System.Xml.XmlTextReader(ms);
                // With no resolver, external DTDs and entities are not fetched. Whitespace-only
                // nodes are skipped by the reader.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                return _ParseXmlReader(reader);
            }
            catch(System.Exception ex)
            {
                Log.Write(ex.ToString());
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return null;
        }
        /// <summary>
        /// Works like ParseXmlString but reads the file directly. A null or missing path returns
        /// null without logging.
        /// </summary>
        public static CMapperXmlItemSetCollection ParseXmlFile(string path)
        {
            if (path == null) return null;
            if (!System.IO.File.Exists(path)) return null;
            System.Xml.XmlTextReader reader = null;
            try
            {
                reader = new System.Xml.XmlTextReader(path);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                return _ParseXmlReader(reader);
            }
            catch(System.Exception ex)
            {
                Log.Write(ex.ToString());
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return null;
        }
        #endregion

    }
}
