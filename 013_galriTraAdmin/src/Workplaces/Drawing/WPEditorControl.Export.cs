/*
 * Exports the editor's map objects to a JSON or CSV file, maps type codes read from imported files
 * back to object types, and drives navigation, mouse-wheel scrolling, the floating object panel
 * and level management for the drawing editor. Both exporters read m_Script.ObjectList and
 * m_Script.Levels, write only regions, rooms, computers and IP phones, and can restrict output to
 * m_CurrentLevel. Navigation keeps offsX/offsY and the ScrollH/ScrollV values in step. Level
 * handlers change m_Script.Levels and the cbLevel items together, then switch CurrentLevel. The
 * hover, focus and popup flags decide whether the level combo shows its bordered or plain look.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Data;

using DevExpress.XtraEditors;

using lanvaria;
using lanvaria.Objects;
using lanvaria.Net;

using galriTra.Controls;
using static galriTra.Controls.CProperties;

namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        private EObjectWPType internal_GetImportedObjectType(string type)
        {
            // Lowercases the text first, so "SIPPhone" and "sipphone" both give wptypeIpPhone; a
            // null argument throws here. Each type accepts a numeric code or word aliases. The
            // words "region", "room", "computer" and "sipphone" are the same type strings the
            // exporters write, so those values map back to the types they came from.
            switch (type.ToLower())
            {
                default:
                    // Any unrecognised text falls here, so callers get wptypeNone rather than an
                    // exception for an unknown type.
                    return EObjectWPType.wptypeNone;

                case "50":
                case "region":
                    return EObjectWPType.wptypeRegion;

                case "60":
                case "room":
                    return EObjectWPType.wptypeRoom;

                case "100":
                case "server":
                case "srv":
                    return EObjectWPType.wptypeServer;

                case "200":
                case "gate":
                case "sipgate":
                    return EObjectWPType.wptypeSipGate;

                case "300":
                case "computer":
                case "comp":
                case "client":
                case "cli":
                    return EObjectWPType.wptypeComputer;

                case "400":
                case "fxs":
                case "fxsphone":
                    return EObjectWPType.wptypeAnalogPhone;

                case "600":
                case "sip":
                case "sipphone":
                    return EObjectWPType.wptypeIpPhone;
            }
        }

        /// <summary>
        /// Builds {"levels":[{"name","objects":[...]}]} in two passes. The first pass groups the
        /// exported objects by level. The second pass replaces each object in those lists with a
        /// dictionary of its fields, and the result is serialized as UTF-8 JSON.
        /// </summary>
        private void ExportSettingsJSON(string filepath, bool onlycurrentlevel)
        {
            string lang_main_level = Lang.Get("cli.modules.admin.map.level0", "Основной слой");

            Hashtable rootobj = new Hashtable();
            ArrayList levels = new ArrayList();
            rootobj["levels"] = levels;

            // Maps a level number to its output entry so that each level gets one entry. Levels
            // appear in "levels" in the order their first object is met in ObjectList, not by
            // level number.
            Hashtable dicts = new Hashtable();

            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
                // Types not listed as exported are skipped before a level entry is created, so a
                // level holding only servers, gates or analog phones does not appear in the output
                // at all.
                switch (obj.Type)
                {
                    case EObjectWPType.wptypeNone:
                    case EObjectWPType.wptypeServer:
                    case EObjectWPType.wptypeSipGate:
                    case EObjectWPType.wptypeAnalogPhone:
                    case EObjectWPType.wptypeUSBPhone:
                    case EObjectWPType.wptypeVirtualPhone:
                        continue;

                    case EObjectWPType.wptypeRegion:
                    case EObjectWPType.wptypeRoom:
                    case EObjectWPType.wptypeComputer:
                    case EObjectWPType.wptypeIpPhone:
                        break;
                }

                int level = obj.Level;
                if (onlycurrentlevel && level != m_CurrentLevel)
                    continue;

                Hashtable leveldata = dicts[level] as Hashtable;
                if (leveldata == null)
                {
                    leveldata = new Hashtable();
                    dicts[level] = leveldata;
                    levels.Add(leveldata);
                    // The stored level name goes through Utils.IsNullString with the localized
                    // main-level name as the alternative.
                    leveldata["name"] = Utils.IsNullString(m_Script.Levels[level], lang_main_level);
                    leveldata["objects"] = new ArrayList();
                }

                ArrayList objectslist = leveldata["objects"] as ArrayList;
                // At this point the list holds the CObjectWP itself. The loop below swaps it for
                // its field dictionary in place.
                objectslist.Add(obj);
            }

            for (int i = 0; i < levels.Count; i++)
            {
                Hashtable leveldata = levels[i] as Hashtable;
                ArrayList objectslist = leveldata["objects"] as ArrayList;

                for (int k = 0; k < objectslist.Count; k++)
                {
                    CObjectWP obj = objectslist[k] as CObjectWP;
                    Hashtable dict = new Hashtable();
                    // The dictionary takes the object's slot before its fields are filled, so even
                    // a skipped type would leave an empty dictionary rather than the live object.
                    objectslist[k] = dict;

                    switch (obj.Type)
                    {
                        case EObjectWPType.wptypeNone:
                        case EObjectWPType.wptypeServer:
                        case EObjectWPType.wptypeSipGate:
                        case EObjectWPType.wptypeAnalogPhone:
                        case EObjectWPType.wptypeUSBPhone:
                        case EObjectWPType.wptypeVirtualPhone:
                            continue;

                        case EObjectWPType.wptypeRegion:
                            {
                                dict["id"] = obj.WorkPlaceId.ToString();
                                dict["name"] = obj.Name;
                                dict["description"] = obj.Info;
                                dict["left"] = obj.Left;
                                dict["top"] = obj.Top;

                                CObjectWPRegion region = obj as CObjectWPRegion;
                                dict["type"] = "region";
                                // ToArgb packs alpha into the top byte, which makes an opaque
                                // colour a negative int. The uint cast and the modulo by 0x1000000
                                // keep only the 24 RGB bits. Example: ARGB FF 12 34 56 becomes
                                // 0x123456, which is 1193046.
                                dict["color"] = ((uint)region.BackColor.ToArgb() % 0x1000000u);
                                dict["width"] = obj.Width;
                                dict["height"] = obj.Height;
                                continue;
                            }
                        case EObjectWPType.wptypeRoom:
                            {
                                dict["id"] = obj.WorkPlaceId;
                                dict["name"] = obj.Name;
                                dict["description"] = obj.Info;
                                dict["left"] = obj.Left;
                                dict["top"] = obj.Top;

                                CObjectWPRoom room = obj as CObjectWPRoom;
                                dict["type"] = "room";
                                dict["color"] = ((uint)room.BackColor.ToArgb() % 0x1000000u);
                                dict["width"] = obj.Width;
                                dict["height"] = obj.Height;
                                continue;
                            }
                        case EObjectWPType.wptypeComputer:
                            {
                                dict["id"] = obj.WorkPlaceId;
                                dict["name"] = obj.Name;
                                dict["description"] = obj.Info;
                                dict["left"] = obj.Left;
                                dict["top"] = obj.Top;

                                CObjectWPComputer comp = obj as CObjectWPComputer;

                                dict["type"] = "computer";
                                dict["address"] = comp.Address;
                                // Written as 1 when the computer has a ParentLAN link and 0 when
                                // it has none.
                                dict["connected"] = comp.ParentLAN == null ? 0 : 1;
                                continue;
                            }
                        case EObjectWPType.wptypeIpPhone:
                            // IP phones leave the switch and are written by the code after it. The
                            // other types have already been skipped or written above.
                            break;

                        default:
                            continue;
                    }

                    dict["id"] = obj.WorkPlaceId;
                    dict["name"] = obj.Name;
                    dict["description"] = obj.Info;
                    dict["left"] = obj.Left;
                    dict["top"] = obj.Top;

                    CObjectWPIpPhone phone = obj as CObjectWPIpPhone;

                    dict["type"] = "sipphone";
                    dict["useregistration"] = phone.UseRegistration ? 1 : 0;
                    dict["address"] = phone.Address;
                    dict["username"] = phone.AccountName;
                    dict["password"] = phone.AccountPass;

                    // Joins the codec values with commas. Three codecs give "a,b,c", and an empty
                    // list gives an empty string.
                    StringBuilder sb = new StringBuilder();
                    for (int c = 0; c < phone.CodecList.Count; c++)
                    {
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append(phone.CodecList[c].ToString());
                    }

                    dict["codecs"] = sb.ToString();
                    dict["connected"] = phone.ParentLAN == null ? 0 : 1;
                    // A phone without a ParentLogic still gets a "computer" value, the string form
                    // of Guid.Empty, so this key is present for every phone.
                    dict["computer"] = phone.ParentLogic != null ? phone.ParentLogic.WorkPlaceId.ToString() : Guid.Empty.ToString();

                    // The user and department keys are added only when the reference exists and
                    // its Id is not Guid.Empty. Otherwise the key is missing from the phone's
                    // dictionary, so readers must treat it as optional.
                    if (phone.DefaultUser != null && phone.DefaultUser.Id != Guid.Empty)
                        dict["defaultuserid"] = phone.DefaultUser.Id.ToString();
                    if (phone.WebsockUser != null && phone.WebsockUser.Id != Guid.Empty)
                        dict["websockuserid"] = phone.WebsockUser.Id.ToString();
                    if (phone.Department != null && phone.Department.Id != Guid.Empty)
                        dict["department"] = phone.Department.Name;

                    if (phone.IntLine != null)
                    {
                        dict["translitmode"] = phone.IntLine.SipMakeTranslit;
                        // SipBusyMode 1 is written as "busytone", and any other value is written
                        // as "bye".
                        dict["disconnectmode"] = phone.IntLine.SipBusyMode == 1 ? "busytone" : "bye";
                    }
                }
            }

            // Serialization happens only after every object has been turned into a dictionary, so
            // no CObjectWP reaches ParserJSON.
            string data = ParserJSON.GetString(rootobj, true, false);
            FileOperator.WriteTextFileUTF8(filepath, data);

            string msg = "Экспорт настроек завершен";
            msg = Lang.Get(m_LangPref + "notify.exportfinished", msg);

            // The notice appears only after the file write returns. If the write throws, the user
            // sees no notice.
            ClientStatic.Notify.ShowMild(msg);
        }
        /// <summary>
        /// Writes one row per exported object with the level name in its own column, then saves the
        /// table as a CSV file separated by semicolons. Column names match the JSON keys, so both
        /// formats carry the same fields.
        /// </summary>
        private void ExportSettingsCSV(string filepath, bool onlycurrentlevel)
        {
            string lang_main_level = Lang.Get("cli.modules.admin.map.level0", "Основной слой");

            // Columns are declared once for every type, so a row simply leaves the columns its
            // type doesn't use empty, as DBNull.
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(string));
            table.Columns.Add("type", typeof(string));
            table.Columns.Add("level", typeof(string));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("description", typeof(string));
            table.Columns.Add("left", typeof(int));
            table.Columns.Add("top", typeof(int));
            // The colour column is an int. The 24-bit RGB value, at most 0xFFFFFF, fits in its
            // range.
            table.Columns.Add("color", typeof(int));
            table.Columns.Add("width", typeof(int));
            table.Columns.Add("height", typeof(int));
            table.Columns.Add("address", typeof(string));
            table.Columns.Add("connected", typeof(int));
            table.Columns.Add("useregistration", typeof(int));
            table.Columns.Add("username", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("codecs", typeof(string));
            table.Columns.Add("computer", typeof(string));
            table.Columns.Add("defaultuserid", typeof(string));
            table.Columns.Add("websockuserid", typeof(string));
            table.Columns.Add("department", typeof(string));
            table.Columns.Add("translitmode", typeof(string));
            table.Columns.Add("disconnectmode", typeof(string));

            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
                int level = obj.Level;
                // Unlike the JSON export, the level filter runs before the type check. Both orders
                // produce the same set of rows.
                if (onlycurrentlevel && level != m_CurrentLevel)
                    continue;

                switch(obj.Type)
                {
                    case EObjectWPType.wptypeNone:
                    case EObjectWPType.wptypeServer:
                    case EObjectWPType.wptypeSipGate:
                    case EObjectWPType.wptypeAnalogPhone:
                    case EObjectWPType.wptypeUSBPhone:
                    case EObjectWPType.wptypeVirtualPhone:
                        continue;

                    case EObjectWPType.wptypeRegion:
                    {
                        DataRow dr = table.NewRow();
                        // The row is attached to the table first and filled afterwards. The later
                        // assignments still land in the table because the row object is the one
                        // that was added.
                        table.Rows.Add(dr);

                        dr["id"] = obj.WorkPlaceId.ToString();
                        dr["level"] = Utils.IsNullString(m_Script.Levels[obj.Level], lang_main_level);
                        dr["name"] = obj.Name;
                        dr["description"] = obj.Info;
                        dr["left"] = obj.Left;
                        dr["top"] = obj.Top;

                        CObjectWPRegion region = obj as CObjectWPRegion;
                        dr["type"] = "region";
                        // Keeps the RGB bits and drops alpha in the same way as the JSON export.
                        dr["color"] = (uint)region.BackColor.ToArgb() % 0x1000000u;
                        dr["width"] = obj.Width;
                        dr["height"] = obj.Height;
                        continue;
                    }
                    case EObjectWPType.wptypeRoom:
                    {
                        DataRow dr = table.NewRow();
                        table.Rows.Add(dr);

                        dr["id"] = obj.WorkPlaceId;
                        dr["level"] = Utils.IsNullString(m_Script.Levels[obj.Level], lang_main_level);
                        dr["name"] = obj.Name;
                        dr["description"] = obj.Info;
                        dr["left"] = obj.Left;
                        dr["top"] = obj.Top;

                        CObjectWPRoom room = obj as CObjectWPRoom;
                        dr["type"] = "room";
                        dr["color"] = (uint)room.BackColor.ToArgb() % 0x1000000u;
                        dr["width"] = obj.Width;
                        dr["height"] = obj.Height;
                        continue;
                    }
                    case EObjectWPType.wptypeComputer:
                    {
                        DataRow dr = table.NewRow();
                        table.Rows.Add(dr);

                        dr["id"] = obj.WorkPlaceId;
                        dr["level"] = Utils.IsNullString(m_Script.Levels[obj.Level], lang_main_level);
                        dr["name"] = obj.Name;
                        dr["description"] = obj.Info;
                        dr["left"] = obj.Left;
                        dr["top"] = obj.Top;

                        CObjectWPComputer comp = obj as CObjectWPComputer;

                        dr["type"] = "computer";
                        dr["address"] = comp.Address;
                        dr["connected"] = comp.ParentLAN == null ? 0 : 1;
                        continue;
                    }
                    case EObjectWPType.wptypeIpPhone:
                        // Only IP phones get past the switch. The block below is their row.
                        break;
                    default:
                        continue;
                }

                {
                    DataRow dr = table.NewRow();
                    table.Rows.Add(dr);

                    dr["id"] = obj.WorkPlaceId;
                    dr["level"] = Utils.IsNullString(m_Script.Levels[obj.Level], lang_main_level);
                    dr["name"] = obj.Name;
                    dr["description"] = obj.Info;
                    dr["left"] = obj.Left;
                    dr["top"] = obj.Top;

                    CObjectWPIpPhone phone = obj as CObjectWPIpPhone;

                    dr["type"] = "sipphone";
                    dr["useregistration"] = phone.UseRegistration ? 1 : 0;
                    dr["address"] = phone.Address;
                    dr["username"] = phone.AccountName;
                    dr["password"] = phone.AccountPass;

                    StringBuilder sb = new StringBuilder();
                    for (int k = 0; k < phone.CodecList.Count; k++)
                    {
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append(phone.CodecList[k].ToString());
                    }

                    dr["codecs"] = sb.ToString();
                    dr["connected"] = phone.ParentLAN == null ? 0 : 1;
                    // Phones without a ParentLogic get the string form of Guid.Empty here too, so
                    // this cell is never empty.
                    dr["computer"] = phone.ParentLogic != null ? phone.ParentLogic.WorkPlaceId.ToString() : Guid.Empty.ToString();

                    // Optional cells stay empty when the reference is null or has a Guid.Empty Id.
                    if (phone.DefaultUser != null && phone.DefaultUser.Id != Guid.Empty)
                        dr["defaultuserid"] = phone.DefaultUser.Id.ToString();
                    if (phone.WebsockUser != null && phone.WebsockUser.Id != Guid.Empty)
                        dr["websockuserid"] = phone.WebsockUser.Id.ToString();
                    if (phone.Department != null && phone.Department.Id != Guid.Empty)
                        dr["department"] = phone.Department.Name;

                    if (phone.IntLine != null)
                    {
                        dr["translitmode"] = phone.IntLine.SipMakeTranslit;
                        dr["disconnectmode"] = phone.IntLine.SipBusyMode == 1 ? "busytone" : "bye";
                    }
                }
            }

            // The semicolon separator keeps values with commas, such as the codec list, in one
            // cell.
            ParserCSV.ExportToCsv(table, filepath, ';');

            string msg = "Экспорт настроек завершен";
            msg = Lang.Get(m_LangPref + "notify.exportfinished", msg);

            ClientStatic.Notify.ShowMild(msg);
        }
        /// <summary>
        /// Returns a new list holding the selection only when exactly one object is selected. Zero
        /// or several selected objects give null, so callers must check for null before changing
        /// properties.
        /// </summary>
        public ArrayList GetSelectedObjectsForPropertyChange()
        {
            if (SelectedObjects.Count == 1)
            {
                ArrayList aL = new ArrayList();
                aL.AddRange(SelectedObjects);
                return aL;
            }
            return null;
        }
        /// <summary>
        /// Jumps the view to an absolute scroll offset after clearing the selection. The caller
        /// chooses whether to repaint now or later.
        /// </summary>
        private void Locate(System.Drawing.Point pt, bool redraw)
        {
            UnselectObjects(false);

            offsX = pt.X;
            offsY = pt.Y;

            // The offsets and scrollbars are set together so the scrollbars show the position the
            // painting code uses.
            ScrollH.Value = offsX;
            ScrollV.Value = offsY;
            ScrollH.Refresh();
            ScrollV.Refresh();

            if (redraw)
                RedrawWindowSelf();
        }
        /// <summary>
        /// Selects the object alone and scrolls it into view with a full repaint.
        /// </summary>
        public void Locate(CObjectWP obj)
        {
            inner_Locate(obj, true);
        }
        /// <summary>
        /// Scrolls the view just enough to bring obj into view with a margin, switching level first
        /// if needed. When unselect is true, the object also becomes the only selection.
        /// </summary>
        private void inner_Locate(CObjectWP obj, bool unselect)
        {
            if (unselect)
            {
                UnselectObjects(false);
                this.SelectedObjects.Add(obj);
                obj.Selected = true;
                obj.PrevSelected = true;
            }

            // Servers never cause a level switch, so locating a server keeps the current level.
            if (obj.Level != m_CurrentLevel && obj.Type != EObjectWPType.wptypeServer)
                this.CurrentLevel = obj.Level;

            int left = obj.Left;
            int top = obj.Top;
            // The margins are half the visible area, reduced by MaxTitleWidth horizontally and by
            // 30 pixels vertically. Example: a pBox width of 800 with MaxTitleWidth 200 gives dx =
            // 300.
            int dx = (pBox.Width - MaxTitleWidth) / 2;
            int dy = (pBox.Height - 30) / 2;

            // The object is too far left of the margin, so the view scrolls back to put its left
            // edge dx from the view edge, never below 0. Example: Left 1000, offsX 900, dx 300
            // gives 900 > 700, so offsX becomes 700.
            if (offsX > left - dx)
            {
                offsX = Math.Max(0, left - dx);
                ScrollH.Value = offsX;
            }
            if (offsY > top - dy)
            {
                offsY = Math.Max(0, top - dy);
                ScrollV.Value = offsY;
            }
            // The right-edge check runs after the left-edge check and can override it. The new
            // offset is capped at RealMaxX minus the view width and floored at 0.
            if (offsX < left + obj.Width + dx - (pBox.Width - MaxTitleWidth / 2))
            {
                offsX = Math.Max(0, Math.Min(left + obj.Width + dx - (pBox.Width - MaxTitleWidth / 2), RealMaxX - pBox.Width));
                ScrollH.Value = offsX;
            }
            // Same as the right-edge case but vertical, capped by RealMaxY minus the view height.
            if (offsY + pBox.Height < top + obj.Height + dy)
            {
                offsY = Math.Max(0, Math.Min(top + obj.Height + dy - pBox.Height, RealMaxY - pBox.Height));
                ScrollV.Value = offsY;

            }

            // A changed selection needs a full redraw. A pure scroll uses SmartInvalidate.
            if (unselect)
                RedrawWindowSelf();
            else
                SmartInvalidate();

            ScrollH.Refresh();
            ScrollV.Refresh();
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            // Passes a null sender, so WPEditorControl_KeyDown must not rely on its sender
            // argument.
            WPEditorControl_KeyDown(null, e);
        }
        public void KeyUpFromMainForm(KeyEventArgs e)
        {
            WPEditorControl_KeyUp(null, e);
        }


        /// <summary>
        /// Refreshes user links and redraws, then shows the floating object panel, creating it on
        /// the first call. ClientHide depends on this having run, because it uses ObjectForm
        /// without a null check.
        /// </summary>
        public void ClientShow()
        {
            m_Script.UpdateUserLinks();
            RedrawWindowSelf();

            if (ObjectForm == null)
            {
                Rectangle r = RectangleToScreen(this.ClientRectangle);
                ObjectForm = new ObjectPanelForm(this);
                ObjectForm.Owner = this.ParentForm;
                ObjectForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                ObjectForm.Width = 100;
                ObjectForm.StartPosition = FormStartPosition.Manual;

                // Places the panel just left of the control's screen rectangle and 15 pixels below
                // its top. This placement happens only when the panel is created, so later shows
                // keep wherever the user moved it.
                ObjectForm.Left = r.Left - ObjectForm.Width;
                ObjectForm.Top = r.Top + 15;
            }

            // Owner is set again on every show because ClientHide clears it.
            ObjectForm.Owner = this.ParentForm;
            ObjectForm.Show();
            ObjectForm.SetSelection();
        }

        public void ClientHide()
        {
            ObjectForm.Hide();
            // Clearing Owner detaches the hidden panel from the parent form until the next
            // ClientShow.
            ObjectForm.Owner = null;
        }

        private void WPEditorControl_MouseWheel(object sender, MouseEventArgs e)
        {
            // A zero delta returns early. Without it, the division below would divide by zero.
            if (e.Delta == 0)
                return;

            ClearReversAll();

            Point pp = new Point(e.X, e.Y);
            Form form = ParentForm;
            // Converts the mouse point into the horizontal scrollbar's coordinates to test whether
            // the pointer is over it.
            pp = this.PointToScreen(pp);
            pp = ScrollH.PointToClient(pp);
            bool bCtrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;

            // The wheel scrolls horizontally when the pointer is over the horizontal scrollbar or
            // Ctrl is held, and vertically otherwise.
            if (ScrollH.ClientRectangle.Contains(pp) || bCtrl)
            {
                if (!ScrollH.Visible)
                    return;

                // Delta divided by its absolute value gives the direction, +1 or -1, and each
                // notch moves five SmallChange steps. Example: Delta 120 with SmallChange 10 moves
                // 50 toward the start.
                int value = e.Delta / Math.Abs(e.Delta) * ScrollH.SmallChange * 5;
                // Clamps the new value to the range Minimum through Maximum minus LargeChange, the
                // largest value a thumb drag can reach.
                int n = Math.Max(Math.Min(ScrollH.Value - value, ScrollH.Maximum - ScrollH.LargeChange), ScrollH.Minimum);

                ScrollH.Value = n;
                ScrollH.Update();

                ScrollEventArgs sea = new ScrollEventArgs(ScrollEventType.ThumbPosition, n);
                // The scroll handler is called directly with a ThumbPosition event, so a wheel
                // step takes the same update path as dragging the thumb.
                ScrollH_Scroll(null, sea);
            }
            else
            {
                if (!ScrollV.Visible)
                    return;

                int value = e.Delta / Math.Abs(e.Delta) * ScrollV.SmallChange * 5;
                int n = Math.Max(Math.Min(ScrollV.Value - value, ScrollV.Maximum - ScrollV.LargeChange), ScrollV.Minimum);

                ScrollV.Value = n;
                ScrollV.Update();

                ScrollEventArgs sea = new ScrollEventArgs(ScrollEventType.ThumbPosition, n);
                ScrollV_Scroll(null, sea);
            }
        }
        private void cbLevel_SelectedValueChanged(object sender, EventArgs e)
        {
            // The items are CObjectString values whose ObjIndex is the level number. Any other
            // selection, including null, is ignored.
            CObjectString item = cbLevel.SelectedItem as CObjectString;
            if (item == null)
                return;

            Graphics g = Graphics.FromHwnd(cbLevel.Handle);
            SizeF zs = g.MeasureString(item.Caption, cbLevel.Font, 300, ClientStatic.SF_NearNear_dots);
            // Sizes the combo to its caption plus 25 pixels, kept between 100 and 300. Example: a
            // caption measured at 140.2 pixels gives 141 + 25 = 166.
            int width = Math.Min(300, Math.Max(100, (int)Math.Ceiling(zs.Width) + 25));
            cbLevel.Width = width;

            CurrentLevel = (int)item.ObjIndex;
            // Focus goes back to the drawing area, so the keyboard keeps working on the map after
            // a level is picked.
            pBox.Focus();
        }
        private void cbLevel_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Shows the combo in its active look, with an admin-colour border, black regular text and
        /// m_LevelBordered set.
        /// </summary>
        private void MakeLevelBordered()
        {
            m_LevelBordered = true;
            cbLevel.Properties.Appearance.BorderColor = ClientColors.c_ButtonBackColor[(int)EColorGroup.cgAdmin];
            cbLevel.Properties.Appearance.ForeColor = Color.Black;

            Font oldf = cbLevel.Font;
            // The new font is assigned before the old one is disposed, so the combo never holds a
            // disposed font.
            cbLevel.Font = new Font(cbLevel.Font, FontStyle.Regular);
            oldf.Dispose();

            cbLevel.Refresh();
        }
        /// <summary>
        /// Shows the combo in its plain look: white border, gray underlined text, and
        /// m_LevelBordered cleared.
        /// </summary>
        private void MakeLevelUnbordered()
        {
            m_LevelBordered = false;
            cbLevel.Properties.Appearance.BorderColor = Color.White;
            cbLevel.Properties.Appearance.ForeColor = Color.Gray;

            Font oldf = cbLevel.Font;
            cbLevel.Font = new Font(cbLevel.Font, FontStyle.Underline);
            oldf.Dispose();

            cbLevel.Refresh();
        }
        /// <summary>
        /// Returns to the plain look only when the combo is bordered and is not hovered, focused or
        /// showing its popup. Any one of those flags keeps the border.
        /// </summary>
        private void CheckLevelUnborder()
        {
            if (!m_LevelBordered)
                return;
            if (m_LevelHovered || m_LevelFocused || m_LevelPopup)
                return;

            MakeLevelUnbordered();
            // Moving focus to pBox here can raise LostFocus on the combo, which calls back into
            // this check. The check is then skipped because m_LevelBordered is already false.
            pBox.Focus();
        }
        private void CheckLevelBorder()
        {
            if (m_LevelBordered)
                return;

            MakeLevelBordered();
        }
        private void cbLevel_MouseEnter(object sender, EventArgs e)
        {
            m_LevelHovered = true;
            CheckLevelBorder();
        }
        private void cbLevel_MouseHover(object sender, EventArgs e)
        {
            m_LevelHovered = true;
            CheckLevelBorder();
        }
        private void cbLevel_MouseMove(object sender, MouseEventArgs e)
        {
            m_LevelHovered = true;
            CheckLevelBorder();
        }
        private void cbLevel_MouseLeave(object sender, EventArgs e)
        {
            m_LevelHovered = false;
            CheckLevelUnborder();
        }
        private void cbLevel_QueryPopUp(object sender, CancelEventArgs e)
        {
            m_LevelPopup = true;
            CheckLevelBorder();
        }
        /// <summary>
        /// The popup flag is cleared before the check, so closing the list can drop the border if
        /// the pointer has left and focus is gone.
        /// </summary>
        private void cbLevel_QueryCloseUp(object sender, CancelEventArgs e)
        {
            m_LevelPopup = false;
            CheckLevelUnborder();
        }
        private void cbLevel_GotFocus(object sender, EventArgs e)
        {
            m_LevelFocused = true;
            CheckLevelBorder();
        }
        private void cbLevel_LostFocus(object sender, EventArgs e)
        {
            m_LevelFocused = false;
            CheckLevelUnborder();
        }
        /// <summary>
        /// Prompts for a name and adds the new level under the lowest unused level number, then
        /// switches to it. Example: with levels 0, 1 and 3 in use, the new level gets 2.
        /// </summary>
        private void miLevelCreate_Click(object sender, EventArgs e)
        {
            string prompt = "Введите название для нового слоя";
            prompt = Lang.Get(m_LangPref + "enternewlevelname", prompt);

            string newlevel = Lang.Get(m_LangPref + "newlevel", "Новый слой");
            string name = "";
            DialogResult dr = lanvariaMB.ShowInput(prompt, newlevel, ref name);
            if (dr == DialogResult.OK)
            {
                int i = 0;
                while (m_Script.Levels.Contains(i))
                    i++;

                // m_Script.Levels is updated before the combo item is added and CurrentLevel is
                // set, so the level already exists when the view switches to it.
                m_Script.Levels[i] = name;
                CObjectString level = new CObjectString(i, name);

                cbLevel.Properties.Items.Add(level);
                CurrentLevel = i;
            }
        }

        /// <summary>
        /// Asks for a new name for the current level, starting from its current name, and updates
        /// both m_Script.Levels and the matching combo item.
        /// </summary>
        private void miLevelRename_Click(object sender, EventArgs e)
        {
            string oldname = m_Script.Levels[m_CurrentLevel] as string;

            string prompt = "Введите новое название для текущего слоя";
            prompt = Lang.Get(m_LangPref + "enterlevelname", prompt);

            string newlevel = oldname;
            string name = "";
            DialogResult dr = lanvariaMB.ShowInput(prompt, newlevel, ref name);
            if (dr == DialogResult.OK)
            {
                m_Script.Levels[m_CurrentLevel] = name;
                CObjectString level = new CObjectString(m_CurrentLevel, name);

                // The lookup uses a newly built CObjectString, so finding the existing entry
                // depends on CObjectString's Equals matching the stored item.
                int index = cbLevel.Properties.Items.IndexOf(level);
                cbLevel.Properties.Items[index] = level;

                //Bug DevExpress: чтобы обновить внешний вид
                cbLevel.SelectedItem = null;
                cbLevel.SelectedItem = level;
            }
        }

        /// <summary>
        /// After confirmation, level 0 is never removed; only its name is reset to the localized
        /// default. Any other level has its objects moved to level 0 before the level entry and its
        /// combo item are removed.
        /// </summary>
        private void miLevelDeleteSimple_Click(object sender, EventArgs e)
        {
            string prompt = "Удалить слой?";
            prompt = Lang.Get("cli.modules.admin.map.deletelevel", prompt);
            if (lanvariaMB.ShowQuestion(prompt) != DialogResult.Yes)
                return;

            int index = m_CurrentLevel;

            if (index == 0)
            {
                // Resetting the name is the only change made to level 0, and the method returns
                // without touching any objects.
                string newlevel = Lang.Get("cli.modules.admin.map.level0", "Основной слой");
                m_Script.Levels[index] = newlevel;
                CObjectString level0 = new CObjectString(index, newlevel);

                int inx = cbLevel.Properties.Items.IndexOf(level0);
                cbLevel.Properties.Items[inx] = level0;

                cbLevel.SelectedItem = level0;
                CurrentLevel = index;
                return;
            }

            // Each object in m_LevelObjectList is given level 0, so no object is left on a level
            // number that no longer exists.
            for (int i = 0; i < m_LevelObjectList.Count; i++)
            {
                var o = m_LevelObjectList[i] as CObjectWP;
                o.Level = 0;
            }

            // The view switches to level 0 before the item is removed, so the combo's selection
            // has already moved off the item that is about to go.
            CurrentLevel = 0;

            m_Script.Levels.Remove(index);
            // The name is left empty because only the level number is needed to find the item,
            // which depends on CObjectString's Equals matching by level number.
            CObjectString level = new CObjectString(index, "");
            int ix = cbLevel.Properties.Items.IndexOf(level);
            cbLevel.Properties.Items.RemoveAt(ix);
        }
    }
}
