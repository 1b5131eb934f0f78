/*
 * Holds the client's palette as public static fields and lets the palette be changed from an XML
 * file or written out to one. Each palette entry is either a Color[] array, with one entry per
 * group index, or a single Color. LoadOnStart finds fields by their names through reflection and
 * replaces their values, so anything that reads a colour before it runs sees the compiled-in
 * value. Save writes each public static Color and Color[] field using the same element and
 * attribute layout that LoadOnStart reads. Colours are stored in the file as six hex digits with
 * no alpha, and every loaded colour is made opaque. LightenColor is a separate helper that blends
 * a colour toward white.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
namespace galriTra
{
    public class ClientColors
    {
        /// <summary>
        /// The constructor is private and every member is static, so code outside this class never
        /// creates an instance.
        /// </summary>
        private ClientColors() { }

        /// <summary>
        /// Moves each RGB channel toward 255 by (1 - percent), so percent is how much of the
        /// original colour is kept: 1 returns the same RGB and 0 returns white. For example, R =
        /// 100 with percent = 0.5 gives 100 + 155 * 0.5 = 177.5, which is floored to 177. The alpha
        /// of c is dropped, so the result is always opaque.
        /// </summary>
        public static Color LightenColor(Color c, float percent)
        {
            // A percent outside 0..1 can push a channel outside 0..255, and Color.FromArgb then
            // throws ArgumentException.
            float percent2 = 1f - percent;

            int i_R = (int)Math.Floor(c.R + (255 - c.R) * percent2);
            int i_G = (int)Math.Floor(c.G + (255 - c.G) * percent2);
            int i_B = (int)Math.Floor(c.B + (255 - c.B) * percent2);
            
            return Color.FromArgb(i_R, i_G, i_B);
        }

        #region ֽפ - ككסע ֲטלטחךאולוסע

        /// <summary>
        /// Each Color[] in this region except c_PopupMessageTypes has five entries, addressed by
        /// index 0 to 4. LoadOnStart can replace a single entry through a "group" element's
        /// "groupindex" attribute, and Save writes one "group" element for each entry.
        /// </summary>
        public static Color[] c_MainColor = new Color[]
        {
            Color.FromArgb(152, 192, 109), 
            Color.FromArgb(191, 186, 111), 
            Color.FromArgb(186, 74, 67), 
            Color.FromArgb(120, 133, 144), 
            Color.FromArgb(23, 108, 167) 
        };

        public static Color[] c_ButtonBackColor = new Color[]
        {
            Color.FromArgb(221, 231, 197),
            Color.FromArgb(228, 231, 210),
            Color.FromArgb(236, 223, 224),
            Color.FromArgb(195, 202, 208),
            Color.FromArgb(222, 226, 233)
        };

        public static Color[] c_ButtonBackTopColor = new Color[]
        {
            Color.FromArgb(235, 240, 220),
            Color.FromArgb(241, 241, 230),
            Color.FromArgb(247, 241, 241),
            Color.FromArgb(236, 238, 243),
            Color.FromArgb(250, 251, 255)
        };

        public static Color[] c_ButtonBorderColor = new Color[]
        {
            Color.FromArgb(152, 192, 109),
            Color.FromArgb(191, 186, 111),
            Color.FromArgb(186, 74, 67),
            Color.FromArgb(120, 133, 144),
            Color.FromArgb(72, 93, 110)
        };

        /// <summary>
        /// All five entries are white, so this colour is the same for every group index unless the
        /// XML file overrides an entry.
        /// </summary>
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
            Color.FromArgb(178, 206, 227)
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
            Color.FromArgb(220, 235, 240)
        };

        public static Color[] c_GridFocusedRowBackColor = new Color[]
        {
            Color.FromArgb(230, 240, 230),
            Color.FromArgb(240, 240, 230),
            Color.FromArgb(245, 238, 240),
            Color.FromArgb(236, 238, 243),
            Color.FromArgb(216, 228, 238)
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
            Color.FromArgb(139, 182, 211)
        };

        public static Color[] c_GridMainColumnBackColor = new Color[]
        {
            Color.FromArgb(248, 250, 248),
            Color.FromArgb(250, 250, 248),
            Color.FromArgb(250, 248, 248),
            Color.FromArgb(248, 249, 250),
            Color.FromArgb(248, 249, 250)
        };

        public static Color[] c_Shadow = new Color[]
        {
            Color.FromArgb(220, 230, 220),
            Color.FromArgb(230, 230, 220),
            Color.FromArgb(230, 220, 220),
            Color.FromArgb(220, 220, 220),
            Color.FromArgb(220, 220, 220)
        };

      

        public static Color[] c_WeekGridFillColor = new Color[]
        {   
            Color.FromArgb(183, 207, 131),
            Color.FromArgb(203, 203, 140),
            Color.FromArgb(216, 104, 97),
            Color.FromArgb(150, 166, 177),
            Color.FromArgb(121, 168, 201)
        };

        public static Color[] c_HistogramFillColor = new Color[]
        {   
            Color.FromArgb(0, 0, 0),
            Color.FromArgb(0, 0, 0),           
            Color.FromArgb(216, 104, 97),
            Color.FromArgb(150, 166, 177),
            Color.FromArgb(121, 168, 201)
        };

        /// <summary>
        /// Has fourteen entries that line up index by index with s_PopupMessageTypes, so one index
        /// selects a colour here and the string at the same position there. LoadOnStart can
        /// override these colours but not the matching strings.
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
        /// Save writes only Color and Color[] fields, so this string array is never written to the
        /// file, and LoadOnStart cannot change it.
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

        #endregion 

        /// <summary>
        /// From here on, each single Color field can be overridden on its own through an
        /// "individual" element in the XML file, and Save writes it back the same way.
        /// </summary>
        public static Color c_GrayTextColor = Color.FromArgb(168, 168, 168);
        public static Color c_GrayHightLightColor = Color.FromArgb(235, 235, 235);
        public static Color c_LightTextColor = Color.FromArgb(192, 192, 192);
        public static Color c_FormBorder = Color.FromArgb(20, 20, 20);

        public static Color c_HeaderBack = Color.FromArgb(23, 108, 167);
        public static Color c_HeaderText = Color.White;

        public static Color c_MainMenuChapterText = Color.White;
        public static Color c_MainMenuModuleText = Color.DimGray;
        public static Color c_MainMenuChapterBack = Color.LightSteelBlue;
        public static Color c_MainMenuModuleBack = Color.White;
                

        public static Color c_DefaultMainColor = Color.LightSteelBlue;
       
        public static Color c_CorrectBackground = Color.FromArgb(223, 254, 218);
        public static Color c_IncorrectBackground = Color.FromArgb(252, 203, 203);

        #region Кнопки в диалоге сегодня


        public static Color c_PhoneBtn1 = Color.FromArgb(184, 204, 213);
        public static Color c_PhoneBtn2 = Color.FromArgb(214, 220, 226);
        public static Color c_PhoneBtn3 = Color.FromArgb(244, 249, 255);
        public static Color c_PhoneBtnBorder = Color.FromArgb(109, 129, 141);
        public static Color c_PhoneBtnFore = Color.White;
        public static Color c_PhoneBtnFore2 = Color.FromArgb(109, 129, 141);

        public static Color c_ResourcesGreen = Color.FromArgb(170, 213, 106);
        public static Color c_ResourcesBlue = Color.FromArgb(78, 156, 205);
        public static Color c_ResourcesRed = Color.FromArgb(236, 100, 105);
        public static Color c_ResourcesYellow = Color.FromArgb(199, 195, 132);
        public static Color c_ResourcesQueue = Color.FromArgb(236, 100, 105);
        public static Color c_ResourcesOpersInner = Color.FromArgb(170, 213, 106);
        public static Color c_ResourcesLinesInner = Color.FromArgb(78, 156, 205);

        #region кнопка выбрада комманды

        public static Color c_PhoneBtnCmdFore = Color.Black;
        public static Color c_PhoneBtnCmdBorder = Color.FromArgb(184, 204, 213);

        public static Color c_PhoneBtnCmd1 = Color.FromArgb(224, 230, 240);
        public static Color c_PhoneBtnCmd2 = Color.FromArgb(244, 249, 255);
        public static Color c_PhoneBtnCmd3 = Color.FromArgb(247, 252, 255);

        public static Color c_PhoneBtnCmdPressedTop = Color.FromArgb(155, 180, 191);
        public static Color c_PhoneBtnCmdPressedBottom = Color.FromArgb(196, 208, 216);
        public static Color c_PhoneBtnCmdPressedBorder = Color.FromArgb(120, 133, 144);

        #endregion  
        #endregion

        #region ДИАЛОГ - ИНФОРМАЦИЯ ДЛЯ ОПЕРАТОРА(ОКНО ЖЕЛТОГО ЦВЕТА)
        public static Color c_DialogInfoBack   = Color.FromArgb(238, 244, 226);
        public static Color c_DialogInfoHeader = Color.FromArgb(185, 217, 146);
        /// <summary>
        /// Computed during type initialisation by darkening and then lightening c_DialogInfoHeader
        /// by ControlPaint's default amounts. Static initialisers run in textual order, so
        /// c_DialogInfoHeader must stay declared above this line, or it would still be Color.Empty
        /// when read. When LoadOnStart overrides c_DialogInfoHeader, this value is not recomputed;
        /// it can only be changed through its own "individual" element.
        /// </summary>
        public static Color c_DialogInfoBorder = ControlPaint.Light(ControlPaint.Dark(c_DialogInfoHeader));
        #endregion

        #region Дизайнер запросов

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

        #endregion


        #region WorkWith - xml colors

        /// <summary>
        /// Overrides palette fields from an XML file in the layout Save writes. An empty path or a
        /// missing file returns with nothing changed. Elements other than "group" and "individual"
        /// are ignored, as are elements whose name attribute matches no public field of the right
        /// type. Any exception, for example a colour attribute that is not hex, is logged and ends
        /// the load, but changes made by earlier elements stay in place.
        /// </summary>
        public static void LoadOnStart(string filepath)
        {
            if (filepath.CompareTo(string.Empty) == 0)
                return;

            if (!File.Exists(filepath))
                return;
            

            Type t = typeof(ClientColors);
            // Holds the attributes of the element being processed, so the log entry in the catch
            // block can name the element that failed.
            string sFieldName = "";

                        
            XmlTextReader r = null;
            try
            {
                r = new XmlTextReader(filepath);
                // DTDs are ignored and no resolver is set, so the reader does not load external
                // entities or documents while parsing.
                r.DtdProcessing = DtdProcessing.Ignore;
                r.XmlResolver = null;
                r.WhitespaceHandling = WhitespaceHandling.None;
                
                while (r.Read())
                {                                        
                    XmlNodeType nt = r.NodeType;
                    if (nt == XmlNodeType.Element)
                    {
                        // Element names are compared after lowering them, so "Group" also matches.
                        // Attribute lookups by GetAttribute are case-sensitive, so "name",
                        // "groupindex" and "color" must be written in lower case.
                        switch (r.Name.ToLower())
                        {
                            case "group":
                                string sName = r.GetAttribute("name");
                                string sGroupIndex = r.GetAttribute("groupindex");
                                string sColor = r.GetAttribute("color");

                                sFieldName = String.Format("{0}, {1}, {2}", sName, sGroupIndex, sColor);

                                // Field names are matched ignoring case, so "C_MAINCOLOR" finds
                                // c_MainColor. A continue inside this switch skips the rest of the
                                // element and moves on to the next XML node.
                                FieldInfo fi = t.GetField(sName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                if (fi == null)
                                    continue;

                                if (fi.FieldType != typeof(Color[]))
                                    continue;

                                Object o = fi.GetValue(null);
                                Color[] aColors = o as Color[];
                                if (aColors == null)
                                    continue;

                                double group_index = 0;
                                // The index is parsed with the current culture, because the
                                // provider is null, and is then truncated toward zero. For
                                // example, "3" selects entry 3. A value that does not parse skips
                                // the element.
                                if (!double.TryParse(sGroupIndex, System.Globalization.NumberStyles.Any, null, out group_index)) 
                                    continue;

                                int i_gr_ind = (int)group_index; 
                                // An index equal to or beyond the array length skips the element,
                                // so for the five-entry arrays only 0 to 4 take effect.
                                if (aColors.Length <= i_gr_ind)
                                    continue;

                                // Keeps the low 24 RGB bits and then sets the alpha to FF, so any
                                // alpha digits in the file are discarded. For example, "80FF0000"
                                // becomes 0xFF0000 and then 0xFFFF0000, which is opaque red. The
                                // unchecked cast to int reinterprets those bits as the ARGB value
                                // Color.FromArgb expects. Bad hex or a missing attribute makes
                                // uint.Parse throw, which ends the whole load in the catch block.
                                uint color_val = uint.Parse(sColor, System.Globalization.NumberStyles.HexNumber);
                                color_val %= 0x1000000; // cut out transparent
                                color_val += 0xFF000000;
                                Color cColor = Color.FromArgb((int)color_val);

                                // The entry is changed inside the array the field already
                                // references, and SetValue then stores that array reference back
                                // in the field.
                                aColors[i_gr_ind] = cColor;
                                fi.SetValue(null, aColors);
                                
                                break;
                            case "individual":
                                string sInd_Name = r.GetAttribute("name");
                                string sInd_Color = r.GetAttribute("color");

                                sFieldName = String.Format("{0}, {1}", sInd_Name, sInd_Color);

                                FieldInfo fi_col = t.GetField(sInd_Name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                if (fi_col == null)
                                    continue;

                                if (fi_col.FieldType != typeof(Color))
                                    continue;

                                // Uses the same conversion as group entries: the low 24 bits are
                                // kept and the alpha is forced to FF, so "176CA7" becomes opaque
                                // (23, 108, 167).
                                uint color_value = uint.Parse(sInd_Color, System.Globalization.NumberStyles.HexNumber);
                                color_value %= 0x1000000; // cut out transparent
                                color_value += 0xFF000000;
                                Color col_Color = Color.FromArgb((int)color_value);

                                fi_col.SetValue(null, col_Color);

                                break;
                        }
                    }                   
                }
                r.Close();
            }
            catch (Exception ex)
            {
                // Failures are logged with the text kept in sFieldName instead of being rethrown,
                // so the caller cannot tell a partial load from a complete one.
                lanvaria.LogServer.Log.Write("XmlColors - Load (" + sFieldName + ")", ex.ToString());
            }
            finally
            {
                if (r != null)
                    r.Close();
            }
            
            return;
        }
        /// <summary>
        /// Writes each public static Color and Color[] field into an XML file that LoadOnStart can
        /// read back. The file has a "colorvalues" root element. Each array entry becomes a "group"
        /// element with name, groupindex and color attributes, and each single colour becomes an
        /// "individual" element with name and color. There is no catch block, so I/O and write
        /// errors reach the caller after the finally block closes the writer.
        /// </summary>
        public static void Save(string filepath)
        {
            Type t = typeof(ClientColors);
            XmlTextWriter w = null;
            try
            {
                w = new XmlTextWriter(filepath, Encoding.UTF8);
                w.Formatting = Formatting.Indented;
                w.WriteStartDocument();
                w.WriteStartElement("colorvalues");

                // Reflection does not guarantee any field order, so the order of elements in the
                // file may vary. LoadOnStart does not depend on that order, because each element
                // names its own field.
                FieldInfo[] fi_all = t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                foreach (FieldInfo fi in fi_all)
                { 
                    if (fi.FieldType == typeof(Color[]))
                    {
                        Color[] aColors = (Color[])fi.GetValue(null);
                        for (int i = 0; i < aColors.Length; i++)
                        {
                            Color c = aColors[i];
                            // ToArgb().ToString("X8") gives AARRGGBB, and Remove(0, 2) drops the
                            // alpha pair, leaving six RGB digits. For example, (23, 108, 167)
                            // gives FF176CA7 and is written as 176CA7. Any alpha is lost, which
                            // matches LoadOnStart making every loaded colour opaque.
                            string sColor = c.ToArgb().ToString("X8").Remove(0, 2);
                            w.WriteStartElement("group");
                            w.WriteAttributeString("name", fi.Name);
                            w.WriteAttributeString("groupindex", i.ToString());
                            w.WriteAttributeString("color", sColor);
                            w.WriteEndElement();
                        }
                    }
                    else if (fi.FieldType == typeof(Color)) 
                    {
                        Color c = (Color)fi.GetValue(null);
                        string sColor = c.ToArgb().ToString("X8").Remove(0, 2);
                        w.WriteStartElement("individual");
                        w.WriteAttributeString("name", fi.Name);
                        w.WriteAttributeString("color", sColor);
                        w.WriteEndElement();
                    }
                }
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Close();
            }
            finally
            {
                if (w != null)
                    w.Close();
            }

            return;
        }
        #endregion 
    }
}
