/*
 * Builds JavaScript source strings for a browser control to evaluate against the page being
 * designed; nothing in this class runs a script itself. Most methods put a target expression into
 * a property read, a property assignment or a DOM call, and the caller uses the script's last
 * evaluated expression as the result. The target is either the focused element or
 * document.getElementById with an escaped id. Caller strings pass through EscapeJsString so they
 * stay inside single-quoted literals. Several scripts give an element a random id starting with
 * LocalIdPrefix when it has none, so later ElementById calls can reach it.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace galriTra.WebFormDesignerCef
{
    public class JSQuery
    {
        #region active element
        /// <summary>
        /// Every ActiveElement_ method builds on this expression, so each acts on whatever element
        /// has focus when the script runs, not when it was built.
        /// </summary>
        static public string GetActiveElement()
        {
            return "document.activeElement";
        }

        /// <summary>
        /// Returns a script whose result is the focused element's id. If the id is empty, it first
        /// assigns the prefix plus 10 characters picked at random from the alphabet string, for a
        /// 17-character id. Because the id is written into the page, calling again yields the same
        /// id. When the element expression is null, the if block is skipped.
        /// </summary>
        static public string ActiveElement_GetId()
        {
            var result = new StringBuilder();
            // Declares and fills word but leaves the if(!elt.id) block open. The lines appended
            // after it assign the id and close that block, so the braces balance only once the
            // whole sequence is appended.
            var generateidscript = "   if(!elt.id){\r\n"
                   + "        var word = '';\r\n"
                                    + "        var alphabit = 'qwrtsdfghjkvbnm123456789';\r\n"
                                    + "        for( i = 1; i <= 10; i++ ) {\r\n"
                                    + "            word = word + '' + alphabit.substr( Math.ceil( Math.random()*(alphabit.length-1)), 1 );\r\n"
                                    + "        }";

            // The element expression is stored once in elt, so focus is read a single time even
            // though the script refers to the element repeatedly.
            result.Append(string.Format("var elt = {0};\r\n", GetActiveElement()));
            result.Append("if(elt) { \r\n");
            result.Append(generateidscript);
            result.Append("\r\n");
            result.Append(string.Format("elt.id = '{0}' + word;\r\n", LocalIdPrefix));
            result.Append("}\r\n");
            // Evaluated last, this expression is the script's result; the brace that follows
            // closes the if(elt) block.
            result.Append("elt.id;\r\n");
            result.Append("} \r\n");
            return result.ToString();
        }

        static public string ActiveElement_GetValue()
        {
            return GetActiveElement() + ".value";
        }

        static public string ActiveElement_GetTagname()
        {
            return GetActiveElement() + ".tagName";
        }

        static public string ActiveElement_GetType()
        {
            return GetActiveElement() + ".type";
        }

        static public string ActiveElement_SetId(string id)
        {
            // Escaping lets values containing quotes or line breaks be assigned as written, e.g.
            // O'Brien appears in the script as 'O\'Brien'.
            return string.Format("{0}.id = '{1}'", GetActiveElement(), EscapeJsString(id));
        }

        static public string ActiveElement_SetValue(string val)
        {
            return string.Format("{0}.value = '{1}'", GetActiveElement(), EscapeJsString(val));
        }

        /// <summary>
        /// The Border getters and setters use CSS outline properties, which take no layout space,
        /// so changing them does not shift the page. Reads through style return inline values only;
        /// a value that comes only from a stylesheet reads as an empty string.
        /// </summary>
        static public string ActiveElement_GetBorderStyle()
        {
            return string.Format("{0}.style.outlineStyle", GetActiveElement());
        }

        static public string ActiveElement_GetBorderColor()
        {
            return string.Format("{0}.style.outlineColor", GetActiveElement());
        }

        static public string ActiveElement_GetBorderWidth()
        {
            return string.Format("{0}.style.outlineWidth", GetActiveElement());
        }

        static public string ActiveElement_GetBackColor()
        {
            return string.Format("{0}.style.backgroundColor", GetActiveElement());
        }

        static public string ActiveElement_SetBorderStyle(string borderstyle)
        {
            return string.Format("{0}.style.outlineStyle = '{1}'", GetActiveElement(), EscapeJsString(borderstyle));
        }

        static public string ActiveElement_SetBorderColor(string bordercolor)
        {
            return string.Format("{0}.style.outlineColor = '{1}'", GetActiveElement(), EscapeJsString(bordercolor));
        }

        static public string ActiveElement_SetBorderWidth(string borderwidth)
        {
            return string.Format("{0}.style.outlineWidth = '{1}'", GetActiveElement(), EscapeJsString(borderwidth));
        }

        static public string ActiveElement_SetBackColor(string backcolor)
        {
            return string.Format("{0}.style.backgroundColor = '{1}'", GetActiveElement(), EscapeJsString(backcolor));
        }

        /// <summary>
        /// Applies a fixed highlight: a groove outline 3px wide in the given colour, plus the given
        /// background colour. The four assignments are separated only by line breaks and rely on
        /// JavaScript automatic semicolon insertion.
        /// </summary>
        static public string ActiveElement_SetStyle(string bordercolor, string backcolor)
        {
            var result = new StringBuilder();
            result.Append(string.Format("{0}.style.outlineStyle = '{1}'", GetActiveElement(), "groove"));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineColor = '{1}'", GetActiveElement(), EscapeJsString(bordercolor)));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineWidth = '{1}'", GetActiveElement(), "3px"));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.backgroundColor = '{1}'", GetActiveElement(), EscapeJsString(backcolor)));
            return result.ToString();
        }
        #endregion

        #region html page

        /// <summary>
        /// The id is escaped into a single-quoted literal, e.g. a'b gives
        /// document.getElementById('a\'b'). When no element matches, the expression is null, and
        /// any property access appended by the ElementById_ methods fails in the script.
        /// </summary>
        static public string GetElementById(string id)
        {
            return string.Format("document.getElementById('{0}')", EscapeJsString(id));
        }

        /// <summary>
        /// Converts a value to text that can sit between single quotes in a JavaScript literal;
        /// null becomes the empty string.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            if (value == null)
                return string.Empty;
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    // Each character is mapped on its own, so a backslash in the input always
                    // becomes two and cannot pair with a following quote to end the literal.
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    // U+2028 and U+2029 are line terminators in JavaScript source, so left raw
                    // they would break the literal just as a newline would.
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default:
                        if (c < 0x20)
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// When no element has the id, GetElementById yields null and calling focus() fails in the
        /// script.
        /// </summary>
        static public string ActivateElementById(string id)
        {
            return GetElementById(id) + ".focus()";
        }

        /// <summary>
        /// Every id assigned by the generator scripts in this class starts with this prefix,
        /// followed by 10 random characters.
        /// </summary>
        static public string LocalIdPrefix
        {
            get { return "localid"; }
        }

        static public string UniqueClassPrefix
        {
            get { return "oktelluniq"; }
        }

        /// <summary>
        /// создает id родительского объекта в случае если его нет
        /// </summary>
        static public string ElementById_GetGenerateParentId(string id)
        {
            // Uses the same generator as ActiveElement_GetId, aimed at the parent of the element
            // with the given id; the script's result is the parent's id, new or existing. The
            // element itself must exist, since its parentElement is read without a check. With no
            // parent, the if block is skipped and no id is produced.
            var result = new StringBuilder();
            var generateidscript = "   if(!parent.id){\r\n"
                   + "        var word = '';\r\n"
                                   + "        var alphabit = 'qwrtsdfghjkvbnm123456789';\r\n"
                                   + "        for( i = 1; i <= 10; i++ ) {\r\n"
                                   + "            word = word + '' + alphabit.substr( Math.ceil( Math.random()*(alphabit.length-1)), 1 );\r\n"
                                   + "        }";
            result.Append(string.Format("var elt = {0};\r\n", GetElementById(id)));
            result.Append("var parent = elt.parentElement;\r\n");
            result.Append("if(parent) { \r\n");
            result.Append(generateidscript);
            result.Append("\r\n");
            result.Append(string.Format("parent.id = '{0}' + word;\r\n", LocalIdPrefix));
            result.Append("}\r\n");
            result.Append("parent.id;\r\n");
            result.Append("} \r\n");
            return result.ToString();
        }

        static public string ElementById_GetValue(string id)
        {
            return GetElementById(id) + ".value";
        }

        static public string ElementById_GetTagname(string id)
        {
            return GetElementById(id) + ".tagName";
        }
        static public string ElementById_GetType(string id)
        {
            return GetElementById(id) + ".type";
        }

        static public string ElementById_GetName(string id)
        {
            return GetElementById(id) + ".name";
        }

        static public string ElementById_GetTitle(string id)
        {
            return GetElementById(id) + ".title";
        }

        static public string ElementById_GetInnerText(string id)
        {
            return GetElementById(id) + ".innerText";
        }

        static public string ElementById_GetHRef(string id)
        {
            return GetElementById(id) + ".href";
        }

        static public string ElementById_GetSrc(string id)
        {
            return GetElementById(id) + ".src";
        }

        /// <summary>
        /// These three return JavaScript booleans in the script, not strings.
        /// </summary>
        static public string ElementById_GetDisabled(string id)
        {
            return string.Format("{0}.disabled", GetElementById(id));
        }

        static public string ElementById_GetChecked(string id)
        {
            return string.Format("{0}.checked", GetElementById(id));
        }

        static public string ElementById_GetDefaultChecked(string id)
        {
            return string.Format("{0}.defaultChecked", GetElementById(id));
        }

        /// <summary>
        /// устанавливает значение id внутреннего объекта в браузере, кэш объекта в нуичке не обновляю
        /// поэтому для привязки объекта к кэшу, его нужно получать уже с учетом изменений, перезагрузив страницу
        /// </summary>
        static public string ElementById_SetId(string id, string val)
        {
            return string.Format("{0}.id = '{1}'", GetElementById(id), EscapeJsString(val));
        }

        static public string ElementById_SetValue(string id, string val)
        {
            return string.Format("{0}.value = '{1}'", GetElementById(id), EscapeJsString(val));
        }

        static public string ElementById_SetName(string id, string val)
        {
            return string.Format("{0}.name = '{1}'", GetElementById(id), EscapeJsString(val));
        }

        static public string ElementById_SetTitle(string id, string val)
        {
            return string.Format("{0}.title = '{1}'", GetElementById(id), EscapeJsString(val));
        }

        static public string ElementById_SetInnerText(string id, string val)
        {
            return string.Format("{0}.innerText = '{1}'", GetElementById(id), EscapeJsString(val));
        }

        /// <summary>
        /// Unlike the other setters, val is inserted raw, neither quoted nor escaped. The caller
        /// therefore passes a complete JavaScript expression, e.g. 'page.html' including its
        /// quotes.
        /// </summary>
        static public string ElementById_SetHRef(string id, string val)
        {
            return string.Format("{0}.href = {1}", GetElementById(id), val);
        }

        static public string ElementById_SetSrc(string id, string val)
        {
            return string.Format("{0}.src = {1}", GetElementById(id), val);
        }

        static public string ElementById_SetDisabled(string id, bool val)
        {
            // The bool becomes the bare literal true or false. A quoted 'false' would be a
            // non-empty string, which JavaScript treats as true.
            return string.Format("{0}.disabled = {1}", GetElementById(id), (val ? "true" : "false"));
        }

        static public string ElementById_SetChecked(string id, bool val)
        {
            return string.Format("{0}.checked = {1}", GetElementById(id), (val ? "true" : "false"));
        }

        static public string ElementById_SetDefaultChecked(string id, bool val)
        {
            return string.Format("{0}.defaultChecked = {1}", GetElementById(id), (val ? "true" : "false"));
        }

        //тэг = select
        static public string ElementById_GetOptionLength(string id)
        {
            return string.Format("{0}.options.length", GetElementById(id));
        }

        /// <summary>
        /// Setting options.length truncates the list or pads it with empty options, e.g. going from
        /// 5 to 2 removes options 2 to 4.
        /// </summary>
        static public string ElementById_SetOptionLength(string id, int length)
        {
            return string.Format("{0}.options.length = {1}", GetElementById(id), length);
        }
        static public string ElementById_GetSelectedIndex(string id)
        {
            return string.Format("{0}.selectedIndex", GetElementById(id));
        }
        static public string ElementById_SetSelectedIndex(string id, int idx)
        {
            return string.Format("{0}.selectedIndex = {1}", GetElementById(id), idx);
        }

        /// <summary>
        /// Length 0 removes every option; the setter converts the string '0' to the number 0.
        /// </summary>
        static public string ElementById_ClearOptions(string id)
        {
            return string.Format("{0}.options.length = '0'", GetElementById(id));
        }

        /// <summary>
        /// idx must lie in 0..length-1, or options[idx] is undefined and remove() fails. After a
        /// removal, later options shift down by one index.
        /// </summary>
        static public string ElementById_RemoveOption(string id, int idx)
        {
            return string.Format("{0}.options[{1}].remove()", GetElementById(id), idx);
        }

        static public string ElementById_GetOptionValue(string id, int idx)
        {
            return string.Format("{0}.options[{1}].value", GetElementById(id), idx);
        }
        static public string ElementById_GetOptionText(string id, int idx)
        {
            return string.Format("{0}.options[{1}].text", GetElementById(id), idx);
        }

        /// <summary>
        /// Each entry is a pair: element 0 is the value and element 1 is the display text. An entry
        /// with fewer than two elements throws IndexOutOfRangeException while the script is built.
        /// The length assignment resizes the list first, then slots 0..Count-1 are overwritten, so
        /// the select ends with exactly Count options; an empty list clears it.
        /// </summary>
        static public string ElementById_SetOptions(string id, List<string[]> options)
        {
            var setscript = new StringBuilder();
            setscript.Append(string.Format("var oSel = {0};\r\n", GetElementById(id)));
            setscript.Append(string.Format("oSel.options.length = {0};\r\n", options.Count));
            for (int i = 0; i < options.Count; i++)
            {
                setscript.Append(string.Format("oSel.options[{0}].value = '{1}';\r\n", i, EscapeJsString(options[i][0])));
                setscript.Append(string.Format("oSel.options[{0}].text = '{1}';\r\n", i, EscapeJsString(options[i][1])));
            }

            return setscript.ToString();
        }

        static public string ElementById_AddOptions(string id, List<string[]> options)
        {
            var setscript = new StringBuilder();
            setscript.Append(string.Format("var oSel = {0};\r\n", GetElementById(id)));
            // oLen holds the old count before the list grows, so new entries go after the existing
            // ones. With 3 options and 2 new pairs, length becomes 5 and slots 3 and 4 are filled.
            setscript.Append("var oLen = oSel.options.length;");
            setscript.Append(string.Format("oSel.options.length += {0};\r\n", options.Count));
            for (int i = 0; i < options.Count; i++)
            {
                setscript.Append(string.Format("oSel.options[oLen+{0}].value = '{1}';\r\n", i, EscapeJsString(options[i][0])));
                setscript.Append(string.Format("oSel.options[oLen+{0}].text = '{1}';\r\n", i, EscapeJsString(options[i][1])));
            }
            return setscript.ToString();
        }

        static public string ElementById_GetSelectedOptionValue(string id)
        {
            // With nothing selected, selectedIndex is -1, options[-1] is undefined and reading
            // value fails, so an option must be selected first.
            return string.Format("var oSel = {0};\r\n oSel.options[oSel.selectedIndex].value", GetElementById(id));
        }
        static public string ElementById_GetSelectedOptionText(string id)
        {
            return string.Format("var oSel = {0};\r\n oSel.options[oSel.selectedIndex].text", GetElementById(id));
        }
        /// <summary>
        /// Scans options in order and selects the first whose value matches val. When none matches,
        /// selectedIndex keeps its previous value.
        /// </summary>
        static public string ElementById_SelectOptionByValue(string id, string val)
        {
            var result = new StringBuilder();
            result.Append(string.Format("var oSel = {0};\r\n", GetElementById(id)));
            result.Append("for (i = 0; i < oSel.options.length; i++)\r\n");
            result.Append("{\r\n");
            result.Append(string.Format("    if (oSel.options[i].value == '{0}')\r\n", EscapeJsString(val)));
            result.Append("    {\r\n");
            result.Append("        oSel.selectedIndex = i;\r\n");
            result.Append("        break;\r\n");
            result.Append("    }\r\n");
            result.Append("}\r\n");
            return result.ToString();
        }

        //тэг = table
        static public string ElementById_GetRowsLength(string id)
        {
            // table.rows counts the rows of every thead, tbody and tfoot section together.
            return string.Format("{0}.rows.length", GetElementById(id));
        }
        static public string ElementById_GetCellsLength(string id, int row)
        {
            return string.Format("{0}.rows[{1}].cells.length", GetElementById(id), row);
        }

        static public string ElementById_SetCellInnerText(string id, int row, int col, string innerText)
        {
            // row and col must address an existing cell; the text is escaped, so it is shown
            // literally rather than parsed as markup.
            return string.Format("{0}.rows[{1}].cells[{2}].innerText = '{3}'", GetElementById(id), row, col, EscapeJsString(innerText));
        }

        /// <summary>
        /// insertRow accepts -1 to append; a pos below -1 or above rows.length throws in the
        /// script.
        /// </summary>
        static public string ElementById_InsertRow(string id, int pos)
        {
            return string.Format("{0}.insertRow({1})", GetElementById(id), pos);
        }
        /// <summary>
        /// Passing rows.length inserts after the last row, so this appends. The {0} placeholder
        /// expands the element lookup twice in one expression.
        /// </summary>
        static public string ElementById_AddRow(string id)
        {
            return string.Format("{0}.insertRow({0}.rows.length)", GetElementById(id));
        }
        /// <summary>
        /// insertCell follows the same rule: -1 appends, and a cellpos outside -1..cells.length
        /// throws.
        /// </summary>
        static public string ElementById_InsertCell(string id, int row, int cellpos)
        {
            return string.Format("{0}.rows[{1}].insertCell({2})", GetElementById(id), row, cellpos);
        }
        static public string ElementById_AddCell(string id, int row)
        {
            return string.Format("{0}.rows[{1}].insertCell({0}.rows[{1}].cells.length)", GetElementById(id), row);
        }

        /// <summary>
        /// Copies every attribute of the source cell onto the target cell with setAttribute.
        /// Same-named attributes on the target are overwritten, and attributes only the target has
        /// are kept. Source and target may be in different rows, e.g. from (0,0) to (2,1).
        /// </summary>
        static public string ElementById_CopyCellAttributes(string id,
                                                            int fromrow, int fromcell,
                                                            int torow, int tocell)
        {
            var result = new StringBuilder();
            result.Append(string.Format("var lAttrs = {0}.rows[{1}].cells[{2}].attributes;\r\n", GetElementById(id), fromrow, fromcell));
            result.Append(string.Format("var oCell = {0}.rows[{1}].cells[{2}];\r\n", GetElementById(id), torow, tocell));
            result.Append("for ( i = 0; i < lAttrs.length; i++ )\r\n");
            result.Append("{\r\n");
            result.Append(" oCell.setAttribute(lAttrs[i].nodeName, lAttrs[i].nodeValue);\r\n");
            result.Append("}\r\n");
            return result.ToString();
        }

        /// <summary>
        /// In the script the result is null when the attribute is absent.
        /// </summary>
        static public string ElementById_GetAttributeValue(string id, string attrName)
        {
            return string.Format("{0}.getAttribute('{1}')", GetElementById(id), EscapeJsString(attrName));
        }
        static public string ElementById_SetAttributeValue(string id, string attrName, string attrValue)
        {
            return string.Format("{0}.setAttribute('{1}', '{2}')", GetElementById(id), EscapeJsString(attrName), EscapeJsString(attrValue));
        }


        static public string ElementById_GetBorderStyle(string id)
        {
            return string.Format("{0}.style.outlineStyle", GetElementById(id));
        }

        static public string ElementById_GetBorderColor(string id)
        {
            return string.Format("{0}.style.outlineColor", GetElementById(id));
        }

        static public string ElementById_GetBorderWidth(string id)
        {
            return string.Format("{0}.style.outlineWidth", GetElementById(id));
        }

        static public string ElementById_GetBackColor(string id)
        {
            return string.Format("{0}.style.backgroundColor", GetElementById(id));
        }

        static public string ElementById_SetBorderStyle(string id, string borderstyle)
        {
            return string.Format("{0}.style.outlineStyle = '{1}'", GetElementById(id), EscapeJsString(borderstyle));
        }

        static public string ElementById_SetBorderColor(string id, string bordercolor)
        {
            return string.Format("{0}.style.outlineColor = '{1}'", GetElementById(id), EscapeJsString(bordercolor));
        }

        static public string ElementById_SetBorderWidth(string id, string borderwidth)
        {
            return string.Format("{0}.style.outlineWidth = '{1}'", GetElementById(id), EscapeJsString(borderwidth));
        }

        static public string ElementById_SetBackColor(string id, string backcolor)
        {
            return string.Format("{0}.style.backgroundColor = '{1}'", GetElementById(id), EscapeJsString(backcolor));
        }

        static public string ElementById_SetStyle(string id, string bordercolor, string backcolor)
        {
            var result = new StringBuilder();
            result.Append(string.Format("{0}.style.outlineStyle = '{1}'", GetElementById(id), "groove"));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineColor = '{1}'", GetElementById(id), EscapeJsString(bordercolor)));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineWidth = '{1}'", GetElementById(id), "3px"));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.backgroundColor = '{1}'", GetElementById(id), EscapeJsString(backcolor)));
            return result.ToString();
        }

        /// <summary>
        /// In this overload all four style values come from the caller, instead of the fixed groove
        /// and 3px; each value is escaped separately.
        /// </summary>
        static public string ElementById_SetStyle(string id, string borderstyle,
                                                                        string bordercolor,
                                                                        string borderwidth, string backcolor)
        {
            var result = new StringBuilder();
            result.Append(string.Format("{0}.style.outlineStyle = '{1}'", GetElementById(id), EscapeJsString(borderstyle)));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineColor = '{1}'", GetElementById(id), EscapeJsString(bordercolor)));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.outlineWidth = '{1}'", GetElementById(id), EscapeJsString(borderwidth)));
            result.Append("\r\n");
            result.Append(string.Format("{0}.style.backgroundColor = '{1}'", GetElementById(id), EscapeJsString(backcolor)));
            return result.ToString();
        }

        static public string Document_Activate()
        {
            return "document.focus()";
        }

        #endregion

        #region document element search scripts
        /// <summary>
        /// Yields true only when exactly one element has the class and either no element has the
        /// class name as its id or that element is the same one. The trailing else false pairs with
        /// if(list), not with the length test. In other cases no true is produced.
        /// </summary>
        static public string Document_CheckObjectIsUniqueByClassName(string classname)
        {
            var result = new StringBuilder();
            result.Append(string.Format("var list = document.getElementsByClassName('{0}');\r\n", EscapeJsString(classname)));
            result.Append("if ( list ) {\r\n");
            result.Append(" if ( list.length == 1 ) {\r\n");
            // The class name is also looked up as an id here.
            result.Append(string.Format("var byid = {0};\r\n", GetElementById(classname)));
            result.Append("if (!byid) { true; }\r\n");
            result.Append("else if (byid == list[0]) { true; }\r\n");
            result.Append(" } \r\n");
            result.Append("} \r\n");
            result.Append("else false;");
            return result.ToString();
        }

        /// <summary>
        /// Runs the same check using the name attribute through getElementsByName.
        /// </summary>
        static public string Document_CheckObjectIsUniqueByAttrName(string attrname)
        {
            var result = new StringBuilder();
            result.Append(string.Format("var list = document.getElementsByName('{0}');\r\n", EscapeJsString(attrname)));
            result.Append("if ( list ) {\r\n");
            result.Append(" if ( list.length == 1 ) {\r\n");
            result.Append(string.Format("var byid = {0};\r\n", GetElementById(attrname)));
            result.Append("if (!byid) { true; }\r\n");
            result.Append("else if (byid == list[0]) { true; }\r\n");
            result.Append(" } \r\n");
            result.Append("} \r\n");
            result.Append("else false;");
            return result.ToString();
        }

        /// <summary>
        /// Finds the single element with the class and gives it a generated id if it has none. It
        /// then yields that id when no element has the class name as its id, or when that element
        /// is the one found. With zero or several matches, obj stays null and nothing is assigned.
        /// </summary>
        static public string Document_GetElementIdByClassName(string classname)
        {
            var result = new StringBuilder();
            var generateidscript = "   if(!obj.id){\r\n"
                   + "        var word = '';\r\n"
                                   + "        var alphabit = 'qwrtsdfghjkvbnm123456789';\r\n"
                                   + "        for( i = 1; i <= 10; i++ ) {\r\n"
                                   + "            word = word + '' + alphabit.substr( Math.ceil( Math.random()*(alphabit.length-1)), 1 );\r\n"
                                   + "        }";
            result.Append(string.Format("var list = document.getElementsByClassName('{0}');\r\n", EscapeJsString(classname)));
            result.Append("var obj = null;\r\n");
            result.Append("if ( list ) { if ( list.length == 1 ) { obj = list[0];} }\r\n");
            result.Append("if(obj) { \r\n");
            result.Append(generateidscript);
            result.Append("\r\n");
            result.Append(string.Format("obj.id = '{0}' + word;\r\n", LocalIdPrefix));
            result.Append("}\r\n");
            result.Append(string.Format("var byid = {0};\r\n", GetElementById(classname)));
            result.Append("if (!byid) { obj.id; }\r\n");
            result.Append("else if (byid == obj) { obj.id; }\r\n");
            // Closes the if(obj) block, so the id comparison runs only when exactly one element
            // was found.
            result.Append("} \r\n");

            return result.ToString();
        }

        /// <summary>
        /// Runs the same sequence as the class-name version, keyed on the name attribute.
        /// </summary>
        static public string Document_GetElementIdByAttrName(string attrname)
        {
            var result = new StringBuilder();
            var generateidscript = "   if(!obj.id){\r\n"
                     + "        var word = '';\r\n"
                                     + "        var alphabit = 'qwrtsdfghjkvbnm123456789';\r\n"
                                     + "        for( i = 1; i <= 10; i++ ) {\r\n"
                                     + "            word = word + '' + alphabit.substr( Math.ceil( Math.random()*(alphabit.length-1)), 1 );\r\n"
                                     + "        }";
            result.Append(string.Format("var list = document.getElementsByName('{0}');\r\n", EscapeJsString(attrname)));
            result.Append("var obj = null;\r\n");
            result.Append("if ( list ) { if ( list.length == 1 ) { obj = list[0];} }\r\n");
            result.Append("if(obj) { \r\n");
            result.Append(generateidscript);
            result.Append("\r\n");
            result.Append(string.Format("obj.id = '{0}' + word;\r\n", LocalIdPrefix));
            result.Append("}\r\n");
            result.Append(string.Format("var byid = {0};\r\n", GetElementById(attrname)));
            result.Append("if (!byid) { obj.id; }\r\n");
            result.Append("else if (byid == obj) { obj.id; }\r\n");
            result.Append("} \r\n");
            return result.ToString();
        }

        /// <summary>
        /// Returns a script that installs a document-level click handler. On each click it gives
        /// the clicked element a generated id if it lacks one, then passes the id to
        /// boundClassName.boundFunctionName. Both names are inserted raw, so together they must
        /// form a JavaScript member path reachable from the page. The false argument registers the
        /// listener for the bubbling phase.
        /// </summary>
        static public string Document_HandleClick(string boundClassName, string boundFunctionName)
        {
            var result = new StringBuilder();
            result.Append(
                "function clickListener(e) {\r\n"
                + "    var clickedElt = e.target;\r\n"
                + "    if(!clickedElt.id){\r\n"
                + "        var word = '';\r\n"
                + "        var alphabit = 'qwrtsdfghjkvbnm123456789';\r\n"
                + "        for( i = 1; i <= 10; i++ ) {\r\n"
                + "            word = word + '' + alphabit.substr( Math.ceil( Math.random()*(alphabit.length-1)), 1 );\r\n"
                + "        }");
            // This runs inside if(!clickedElt.id), so only elements without an id get a new one;
            // the call below runs on every click.
            result.Append(string.Format("clickedElt.id = '{0}' + word;", LocalIdPrefix));
            result.Append(" }\r\n");
            result.Append(string.Format(" {0}.{1}(clickedElt.id);\r\n", boundClassName, boundFunctionName));
            result.Append(" }\r\n");
            result.Append("\r\n");
            result.Append("document.addEventListener('click', clickListener, false );");

            return result.ToString();
        }


        /// <summary>
        /// Calls submit() on each form found; a form submitted this way does not fire its submit
        /// event.
        /// </summary>
        static public string Document_SubmitForms()
        {
            return "var _forms = document.getElementsByTagName('form');\r\n"
        + "    for ( var _formNumber in _forms){\r\n"
        + "        var _form = _forms[_formNumber];\r\n"
        + "        _form.submit();\r\n"
        + "    }";
        }
        #endregion

        #region document options validation scripts
        /// <summary>
        /// These compare the text of an evaluated result with the string forms of script values,
        /// e.g. "undefined" for a missing property. Each one except CheckValueIsNull calls Equals
        /// on val, so a null val throws NullReferenceException.
        /// </summary>
        static public bool CheckValueIsObject(string val)
        {
            return val.Equals("[object]");
        }
        static public bool CheckValueIsEmpty(string val)
        {
            return val.Equals("");
        }
        static public bool CheckValueIsUndefined(string val)
        {
            return val.Equals("undefined");
        }
        static public bool CheckValueIsNull(string val)
        {
            return val == null || val.Equals("null");
        }
        /// <summary>
        /// The null check comes first and short-circuits, so a null val returns true here instead
        /// of reaching the Equals calls.
        /// </summary>
        static public bool CheckValueIsNullUndefinedOrEmpty(string val)
        {
            return (CheckValueIsNull(val) || CheckValueIsUndefined(val) || CheckValueIsEmpty(val));
        }

        //что бы быстро обрабатывать часто запрашиваемые действия
        //отдельные методы для выделения элемента
        //используются при захватывании / отзывании обьектов в формы

        static public bool CheckElementShouldBorder(string tag, string type)
        {
            // Only tag decides; type is never read. The comparison is case-sensitive against
            // upper-case names, the form tagName takes for HTML elements.
            return (tag == "INPUT" || tag == "SELECT");
        }

        #endregion
    }
}
