/*
 * Holds the client's colour palette as public static fields and moves it to and from an XML file
 * through reflection. Save walks every public Color and Color[] field. It writes one individual
 * element per Color and one group element per array slot, each holding a six-digit RGB hex value.
 * LoadOnStart reads the same shape back and overwrites the matching fields in place, so a file
 * only needs the entries it changes; fields it does not name keep their initializer defaults.
 * UpdateOnStart calls LoadOnStart only when the file exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace galriTra
{
    /// <summary>
    /// Static-only holder: the private constructor below prevents instances. Both the loader and
    /// the saver read and write fields through reflection with a null target, which works because
    /// every field here is static.
    /// </summary>
    public class ClientColors
    {
        private ClientColors()
        {
        }

        /// <summary>
        /// Applies colour overrides from the XML file at filepath to the static fields. An empty
        /// path or a missing file returns without changes. Any exception while reading is logged
        /// with the entry being processed and ends the read, but entries applied before it stay in
        /// effect.
        /// </summary>
        public static void LoadOnStart(string filepath)
        {
            // This dump of the current palette runs before any path check and outside the try, so
            // it happens even when no file is loaded, and an error while saving leaves this method
            // before loading starts.
            if (lanvaria.Classes.AppConfiguration.AppSettings["DEBUG_SaveColors"] == "1")
            {
                ClientColors.Save(lanvaria.Objects.LanvariaApp.StartupDirectory + "\\lanvaria.col.xml.test");
            }
            if (filepath == "")
            {
                return;
            }
            if (!File.Exists(filepath))
            {
                return;
            }
            // currentEntry holds the attributes of the element being applied, so the log message
            // in the catch can name the entry that failed; it stays empty if reading fails before
            // any element.
            Type colorsType = typeof(ClientColors);
            string currentEntry = "";
            XmlTextReader xmlTextReader = null;
            try
            {
                xmlTextReader = new XmlTextReader(filepath);
                // With no resolver the reader does not fetch external resources such as a DTD the
                // file refers to; dropping whitespace nodes leaves the loop only elements and
                // other content nodes.
                xmlTextReader.XmlResolver = null;
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                while (xmlTextReader.Read())
                {
                    XmlNodeType nodeType = xmlTextReader.NodeType;
                    if (nodeType == XmlNodeType.Element)
                    {
                        // Element names are lower-cased, so Group or GROUP match as well;
                        // attribute names are not, so name, groupindex and color must be written
                        // in lower case.
                        string elementName = xmlTextReader.Name.ToLower();
                        if (elementName != null)
                        {
                            if (elementName == "group")
                            {
                                string fieldName = xmlTextReader.GetAttribute("name");
                                string groupIndex = xmlTextReader.GetAttribute("groupindex");
                                string colorHex = xmlTextReader.GetAttribute("color");
                                currentEntry = string.Format("{0}, {1}, {2}", fieldName, groupIndex, colorHex);
                                // IgnoreCase lets the name attribute differ in letter case from
                                // the field name. An element is skipped without any message when
                                // its field does not exist or is not a Color[].
                                FieldInfo field = colorsType.GetField(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                if (!(field == null) && !(field.FieldType != typeof(Color[])))
                                {
                                    object value = field.GetValue(null);
                                    Color[] colors = value as Color[];
                                    if (colors != null)
                                    {
                                        double parsedIndex;
                                        // The index is parsed with NumberStyles.Any in the current
                                        // culture and truncated by the cast, so "2.9" selects slot
                                        // 2 where the dot is the decimal separator. Indexes past
                                        // the end, such as 5 for the five-entry arrays, are
                                        // ignored.
                                        if (double.TryParse(groupIndex, NumberStyles.Any, null, out parsedIndex))
                                        {
                                            int index = (int)parsedIndex;
                                            if (colors.Length > index)
                                            {
                                                // Only the low 24 bits are kept and alpha is forced
                                                // to 255. "98C06D" becomes 0x0098C06D, then
                                                // 0xFF98C06D, which is (152, 192, 109), the first
                                                // c_MainColor default. An eight-digit value such as
                                                // "80FF0000" loses its leading byte the same way. A
                                                // value that is not hex throws and ends the load
                                                // through the catch.
                                                uint argb = uint.Parse(colorHex, NumberStyles.HexNumber);
                                                argb %= 16777216u;
                                                argb += 4278190080u;
                                                // The array is changed in place, so any code holding
                                                // the same array reference sees the new colour;
                                                // SetValue stores that same array back in the field.
                                                // FromArgb yields an unnamed colour, which does not
                                                // compare equal to a named one like Color.White even
                                                // when the ARGB value is the same.
                                                colors[index] = Color.FromArgb((int)argb);
                                                field.SetValue(null, colors);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (elementName == "individual")
                            {
                                // Individual elements follow the same rules for single Color
                                // fields: the field name is matched regardless of case, alpha is
                                // forced to 255, and the element is skipped without notice when
                                // the field is missing or of another type.
                                string fieldName = xmlTextReader.GetAttribute("name");
                                string colorHex = xmlTextReader.GetAttribute("color");
                                currentEntry = string.Format("{0}, {1}", fieldName, colorHex);
                                FieldInfo field = colorsType.GetField(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                if (!(field == null) && !(field.FieldType != typeof(Color)))
                                {
                                    uint argb = uint.Parse(colorHex, NumberStyles.HexNumber);
                                    argb %= 16777216u;
                                    argb += 4278190080u;
                                    field.SetValue(null, Color.FromArgb((int)argb));
                                }
                            }
                        }
                    }
                }
                xmlTextReader.Close();
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so startup continues with whatever
                // palette had been built up to that point.
                lanvaria.LogServer.Log.Write("XmlColors - Load (" + currentEntry + ")", ex.ToString());
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }
            }
        }

        /// <summary>
        /// Unlike a direct LoadOnStart call, a missing file here also skips the DEBUG_SaveColors
        /// dump, because LoadOnStart runs that dump before it checks the path.
        /// </summary>
        public static void UpdateOnStart(string filepath)
        {
            if (File.Exists(filepath))
            {
                ClientColors.LoadOnStart(filepath);
            }
        }

        /// <summary>
        /// Writes every public Color and Color[] field to filepath as a UTF-8 colorvalues document,
        /// replacing an existing file. Fields of other types, such as s_PopupMessageTypes, are not
        /// written. There is no catch, so an I/O error reaches the caller after the finally closes
        /// the writer.
        /// </summary>
        public static void Save(string filepath)
        {
            Type colorsType = typeof(ClientColors);
            XmlTextWriter xmlTextWriter = null;
            try
            {
                xmlTextWriter = new XmlTextWriter(filepath, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlTextWriter.WriteStartDocument();
                xmlTextWriter.WriteStartElement("colorvalues");
                FieldInfo[] fields = colorsType.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                foreach (FieldInfo fieldInfo in fields)
                {
                    if (fieldInfo.FieldType == typeof(Color[]))
                    {
                        Color[] colors = (Color[])fieldInfo.GetValue(null);
                        // One group element is written per slot, with groupindex equal to the
                        // array position, so a saved file reloads slot by slot.
                        for (int j = 0; j < colors.Length; j++)
                        {
                            Color color = colors[j];
                            // ToArgb gives AARRGGBB, and dropping the first two hex digits removes
                            // alpha. (152, 192, 109) is written as 98C06D, and any alpha below 255
                            // is lost, which matches the loader forcing alpha back to 255.
                            string hex = color.ToArgb().ToString("X8").Remove(0, 2);
                            xmlTextWriter.WriteStartElement("group");
                            xmlTextWriter.WriteAttributeString("name", fieldInfo.Name);
                            xmlTextWriter.WriteAttributeString("groupindex", j.ToString());
                            xmlTextWriter.WriteAttributeString("color", hex);
                            xmlTextWriter.WriteEndElement();
                        }
                    }
                    else if (fieldInfo.FieldType == typeof(Color))
                    {
                        Color color = (Color)fieldInfo.GetValue(null);
                        string hex = color.ToArgb().ToString("X8").Remove(0, 2);
                        xmlTextWriter.WriteStartElement("individual");
                        xmlTextWriter.WriteAttributeString("name", fieldInfo.Name);
                        xmlTextWriter.WriteAttributeString("color", hex);
                        xmlTextWriter.WriteEndElement();
                    }
                }
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteEndDocument();
                xmlTextWriter.Close();
            }
            finally
            {
                if (xmlTextWriter != null)
                {
                    xmlTextWriter.Close();
                }
            }
        }

        /// <summary>
        /// Every array from here down to c_HistogramFillColor has five entries, and group elements
        /// in the file address them by position 0 to 4.
        /// </summary>
        public static Color[] c_MainColor = new Color[]
        {
            Color.FromArgb(152, 192, 109),
            Color.FromArgb(191, 186, 111),
            Color.FromArgb(186, 74, 67),
            Color.FromArgb(120, 133, 144),
            Color.FromArgb  ( 23, 108, 167 )
        };
        public static Color[] c_ButtonBackColor = new Color[]
        {
            Color.FromArgb(221, 231, 197),
            Color.FromArgb(228, 231, 210),
            Color.FromArgb(236, 223, 224),
            Color.FromArgb(195, 202, 208),
            Color.FromArgb  ( 222, 226, 233 )
        };
        public static Color[] c_ButtonBackTopColor = new Color[]
        {
            Color.FromArgb(235, 240, 220),
            Color.FromArgb(241, 241, 230),
            Color.FromArgb(247, 241, 241),
            Color.FromArgb(236, 238, 243),
            Color.FromArgb  ( 250, 251, 255 )
        };
        public static Color[] c_ButtonBorderColor = new Color[]
        {
            Color.FromArgb(152, 192, 109),
            Color.FromArgb(191, 186, 111),
            Color.FromArgb(186, 74, 67),
            Color.FromArgb(120, 133, 144),
            Color.FromArgb  ( 72, 93, 110 )
        };
        public static Color[] c_ButtonBackTopDownColor = new Color[]
        {
            Color.White,
            Color.White,
            Color.White,
            Color.White,
            Color.White
        };
        public static Color[] c_ButtonShortCutColor = new Color[]
        {
            Color.FromArgb(197, 220, 169),
            Color.FromArgb(212, 213, 188),
            Color.FromArgb(184, 146, 148),
            Color.FromArgb(163, 171, 180),
            Color.FromArgb( 178, 206, 227 )
        };
        public static Color[] c_FilterPanel = new Color[]
        {
            Color.FromArgb(235, 240, 220),
            Color.FromArgb(240, 235, 220),
            Color.FromArgb(240, 225, 225),
            Color.FromArgb(230, 230, 230),
            Color.FromArgb(235, 237, 240)
        };
        public static Color[] c_FilterPanelLevel2 = new Color[]
        {
            Color.FromArgb(245, 250, 230),
            Color.FromArgb(250, 245, 230),
            Color.FromArgb(250, 245, 230),
            Color.FromArgb(229, 229, 229),
            Color.FromArgb(232, 239, 245)
        };
        public static Color[] c_DisabledColor = new Color[]
        {
            Color.FromArgb(235, 240, 220),
            Color.FromArgb(241, 241, 230),
            Color.FromArgb(229, 221, 220),
            Color.FromArgb(220, 235, 240),
            Color.FromArgb( 220, 235, 240 )
        };
        public static Color[] c_GridFocusedRowBackColor = new Color[]
        {
            Color.FromArgb(230, 240, 230),
            Color.FromArgb(240, 240, 230),
            Color.FromArgb(245, 238, 240),
            Color.FromArgb(236, 238, 243),
            Color.FromArgb( 216, 228, 238 )
        };
        public static Color[] c_GridVertLineColor = new Color[]
        {
            Color.FromArgb(235, 240, 220),
            Color.FromArgb(241, 241, 230),
            Color.FromArgb(230, 220, 220),
            Color.FromArgb(225, 225, 225),
            Color.FromArgb(225, 225, 225)
        };
        public static Color[] c_GridSortPolygonColor = new Color[]
        {
            Color.FromArgb(152, 192, 109),
            Color.FromArgb(191, 186, 111),
            Color.FromArgb(186, 74, 67),
            Color.FromArgb(120, 133, 144),
            Color.FromArgb( 139, 182, 211 )
        };
        public static Color[] c_GridMainColumnBackColor = new Color[]
        {
            Color.FromArgb(248, 250, 248),
            Color.FromArgb(250, 250, 248),
            Color.FromArgb(250, 248, 248),
            Color.FromArgb(248, 249, 250),
            Color.FromArgb( 248, 249, 250 )
        };
        public static Color[] c_Shadow = new Color[]
        {
            Color.FromArgb(220, 230, 220),
            Color.FromArgb(230, 230, 220),
            Color.FromArgb(230, 220, 220),
            Color.FromArgb(220, 220, 220),
            Color.FromArgb( 220, 220, 220 )
        };
        public static Color[] c_WeekGridFillColor = new Color[]
        {
            Color.FromArgb(183, 207, 131),
            Color.FromArgb(203, 203, 140),
            Color.FromArgb(216, 104, 97),
            Color.FromArgb(150, 166, 177),
            Color.FromArgb( 121, 168, 201 )
        };
        public static Color[] c_HistogramFillColor = new Color[]
        {
            Color.FromArgb(0, 0, 0),
            Color.FromArgb(0, 0, 0),
            Color.FromArgb(216, 104, 97),
            Color.FromArgb(150, 166, 177),
            Color.FromArgb( 121, 168, 201 )
        };

        /// <summary>
        /// This array has fourteen colours, the same count as s_PopupMessageTypes below, so every
        /// index has an entry in both. Group elements can override slots 0 to 13.
        /// </summary>
        public static Color[] c_PopupMessageTypes = new Color[]
        {
            Color.White,
            Color.FromArgb(162, 187, 247),
            Color.FromArgb(255, 165, 156),
            Color.White,
            Color.FromArgb(66, 144, 233),
            Color.FromArgb(203, 227, 251),
            Color.FromArgb(198, 237, 148),
            Color.FromArgb(255, 197, 250),
            Color.FromArgb(189, 196, 213),
            Color.FromArgb(255, 250, 197),
            Color.White,
            Color.FromArgb(255, 212, 181),
            Color.FromArgb(203, 227, 251),
            Color.FromArgb(255, 204, 199)
        };
        /// <summary>
        /// This is a string array, so neither Save nor LoadOnStart touches it, and the colour file
        /// cannot change it.
        /// </summary>
        public static string[] s_PopupMessageTypes = new string[]
        {
            "",
            "ALERT_lamp",
            "ALERT_sign",
            "ALERT_user",
            "ALERT_star",
            "ALERT_info",
            "ALERT_call",
            "",
            "ALERT_timer",
            "ALERT_hook",
            "ALERT_infowhite",
            "ALERT_warn",
            "ALERT_info",
            "ALERT_err"
        };

        // Текст
        public static Color c_GrayTextColor = Color.FromArgb(168, 168, 168);
        public static Color c_GrayHightLightColor = Color.FromArgb(235, 235, 235);

        // Новый дизайн
        public static Color c_LightTextColor = Color.FromArgb(192, 192, 192);
        /// <summary>
        /// From here on, single colours are saved and loaded as individual elements under their
        /// field names.
        /// </summary>
        public static Color c_FormBorder = Color.FromArgb(20, 20, 20);
        public static Color c_HeaderBack = Color.FromArgb(23, 108, 167);
        public static Color c_HeaderText = Color.White;
        public static Color c_MainMenuChapterText = Color.White;
        public static Color c_MainMenuModuleText = Color.DimGray;
		public static Color c_MainMenuChapterBack = Color.LightSteelBlue;
        public static Color c_MainMenuModuleBack = Color.White;
		public static Color c_DefaultMainColor = Color.LightSteelBlue;

        // Цвета плана
        public static Color c_CorrectBackground = Color.FromArgb(223, 254, 218);
        public static Color c_IncorrectBackground = Color.FromArgb(252, 203, 203);
        public static Color c_ModifiedBackground = Color.FromArgb(252, 205, 120);
        public static Color c_DifferentBackground = Color.FromArgb(154, 226, 244);

        public static Color c_PhoneBtn1 = Color.FromArgb(184, 204, 213);
        public static Color c_PhoneBtn2 = Color.FromArgb(214, 220, 226);
        public static Color c_PhoneBtn3 = Color.FromArgb(244, 249, 255);
        public static Color c_PhoneBtnBorder = Color.FromArgb(109, 129, 141);
        public static Color c_PhoneBtnFore = Color.White;
        public static Color c_PhoneBtnFore2 = Color.FromArgb(109, 129, 141);

        // Цвета контента
        public static Color c_ResourcesGreen = Color.FromArgb(170, 213, 106);
        public static Color c_ResourcesBlue = Color.FromArgb(78, 156, 205);
        public static Color c_ResourcesRed = Color.FromArgb(236, 100, 105);
        public static Color c_ResourcesYellow = Color.FromArgb(199, 195, 132);
        public static Color c_ResourcesQueue = Color.FromArgb(236, 100, 105);
        public static Color c_ResourcesOpersInner = Color.FromArgb(170, 213, 106);
        public static Color c_ResourcesLinesInner = Color.FromArgb(78, 156, 205);
        public static Color c_ResourceSquareBorder = Color.FromArgb(180, 180, 180);
        public static Color c_ResourceSquareBorderT = Color.FromArgb(160, 160, 160);
        public static Color c_ResourceEnlargeBack = Color.FromArgb(251, 250, 245);
        public static Color c_ResourceEnlargeBorder = Color.FromArgb(238, 233, 205);

        public static Color c_PhoneBtnCmdFore = Color.Black;
        public static Color c_PhoneBtnCmdBorder = Color.FromArgb(184, 204, 213);
        public static Color c_PhoneBtnCmd1 = Color.FromArgb(224, 230, 240);
        public static Color c_PhoneBtnCmd2 = Color.FromArgb(244, 249, 255);
        public static Color c_PhoneBtnCmd3 = Color.FromArgb(247, 252, 255);
        public static Color c_PhoneBtnCmdPressedTop = Color.FromArgb(155, 180, 191); // активные кнопки оборудования
        public static Color c_PhoneBtnCmdPressedBottom = Color.FromArgb(196, 208, 216);
        public static Color c_PhoneBtnCmdPressedBorder = Color.FromArgb(120, 133, 144);

        // Окно инфо
        public static Color c_DialogInfoBack = Color.FromArgb(238, 244, 226 );
        public static Color c_DialogInfoHeader = Color.FromArgb(185, 217, 146);
        /// <summary>
        /// This value is computed once when the type is initialised, by darkening and then
        /// lightening the same green literal used for the header. It does not follow later changes
        /// to c_DialogInfoHeader, and a file entry replaces it with a fixed colour.
        /// </summary>
        public static Color c_DialogInfoBorder = ControlPaint.Light(ControlPaint.Dark(Color.FromArgb(185, 217, 146)));
        
        public static Color c_FormDesignerBack = Color.FromArgb(255, 255, 255);
        public static Color c_FormDesignerGroupOpenBack = Color.FromArgb(243, 247, 249);
        public static Color c_FormDesignerGroupTriangle = Color.FromArgb(66, 92, 114);
        public static Color c_FormDesignerCellSelectedBack = Color.FromArgb(205, 219, 231);
        public static Color c_FormDesignerCellAddBack = Color.FromArgb(226, 233, 240);
        public static Color c_FormDesignerCellAddSelectedBack = Color.FromArgb(205, 219, 231);
        public static Color c_FormDesignerElementBorder = Color.FromArgb(23, 108, 167);
        public static Color c_FormDesignerCellBorder = Color.FromArgb(175, 192, 205);
        public static Color c_FormDesignerSelectedBorder = Color.FromArgb(120, 133, 144);
        public static Color c_FormDesignerElementDisabledBack = Color.FromArgb(236, 238, 243);
        public static Color c_FormDesignerText = Color.FromArgb(77, 73, 72);
        public static Color c_FormDesignerGroupText = Color.FromArgb(20, 21, 22);
        public static Color c_FormDesignerElementText = Color.FromArgb(20, 21, 22);
        public static Color c_FormDesignerElementDisabledText = Color.FromArgb(170, 170, 170);
        public static Color c_FormDesignerElementSubscriptionText = Color.FromArgb(77, 73, 72);

        public static Color c_TextSoftBlue = Color.FromArgb(50, 150, 200);
        public static Color c_BorderSoftGray = Color.FromArgb(168, 168, 168);
        

    }
}
