/*
 * Handles keyboard shortcuts, context-menu commands, the enlarged scheme popup, image export and
 * JSON saving for the script editor control. Keys reach RedactorControl_KeyDown and
 * RedactorControl_KeyUp either directly or through KeyDownFromMainForm and KeyUpFromMainForm, and
 * both handlers do nothing unless m_Editor is set. RedactorControl_Load sets m_Editor only when
 * the parent implements IRedactorChangeParent, and it also copies the parent's buffers used by
 * cut, copy and paste. Digit keys raise KeyInt flags on key down and lower them on key up. The
 * scheme popup and the image export both render the whole field through RedrawFull into a scaled
 * bitmap.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Базовый класс редакторов сценариев
    /// Каждый конкретный редактор создается добавлением на форму редактора сценариев панели с классом производным от этого класса
    /// </summary>
    public partial class ScriptRedactor : UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp
    {
        #region Обработчики

        #region KeyDown

        /// <summary> действия при нажатии клавиши </summary>
        private void RedactorControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception is logged and the key is marked unhandled, so it still reaches other
            // handlers.
            try
            {
                // Marked handled up front; only the view-only exit and the default branch set it
                // back to false.
                e.Handled = true;

                // In view-only mode every key is passed on untouched.
                if (!m_Editor)
                {
                    e.Handled = false;
                    return;
                }

                // Runs before the switch on every key in edit mode, so a digit case below sets its
                // flag after this reset.
                ClearDigitalKeys();

                switch (e.KeyData)
                {
                    case (Keys.Control | Keys.C):

                        // Keyboard copy, paste and cut reset the stored popup position to -1
                        // first; the menu handlers further down leave it as it was.
                        PopupMouseX = -1;
                        PopupMouseY = -1;

                        OperationCopyObject();
                        break;

                    case (Keys.Delete):

                        OperationDeleteObject();
                        break;

                    case (Keys.Control | Keys.A):

                        // Adds only the objects not already in SelectedObjects; with 5 objects of
                        // which 2 are selected, 3 are added and the flag turns true.
                        bool isobjectselected = false;
                        for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
                        {
                            // ObjectList is an untyped ArrayList, so each item is cast to CObject.
                            CObject o = m_ScriptH.ObjectList[i] as CObject;
                            if (!SelectedObjects.Contains(o))
                            {
                                isobjectselected = true;
                                o.Selected = true;
                                o.PrevSelected = true;
                                SelectedObjects.Add(o);
                            }
                        }
                        // When every object was already selected, the redraw and the selection
                        // record are both skipped.
                        if (!isobjectselected)
                        {
                            break;
                        }

                        RedrawWindowSelf();

                        // Called with the whole selection after the additions, not only the newly
                        // added objects.
                        MakeChangeSelectionArray(SelectedObjects);

                        break;

                    // Each digit flag stays true while the key is held; RedactorControl_KeyUp
                    // clears it on release.
                    case Keys.D1:
                        KeyInt1 = true;
                        break;

                    case Keys.D2:
                        KeyInt2 = true;
                        break;

                    case Keys.D3:
                        KeyInt3 = true;
                        break;

                    case Keys.D4:
                        KeyInt4 = true;
                        break;

                    case Keys.D5:
                        KeyInt5 = true;
                        break;

                    case Keys.D6:
                        KeyInt6 = true;
                        break;

                    case Keys.D7:
                        KeyInt7 = true;
                        break;

                    case Keys.D8:
                        KeyInt8 = true;
                        break;

                    case Keys.D9:
                        KeyInt9 = true;
                        break;

                    case Keys.D0:

                        KeyInt0 = true;

                        break;

                    case (Keys.Control | Keys.V):

                        PopupMouseX = -1;
                        PopupMouseY = -1;

                        OperationPasteObject();
                        break;

                    case (Keys.Control | Keys.Z):

                        OperationUndo();
                        break;

                    case Keys.Escape:

                        // Digit flags are reset again before the cancel attempt.
                        ClearDigitalKeys();
                        // True means a running operation was cancelled and nothing more is done;
                        // otherwise the parent is switched back to its selection tool.
                        if (CancelOperation())
                        {
                            break;
                        }

                        (Parent as IRedactorChangeParent).SetSelectionObjectActive();
                            break;

                    // Ctrl+Shift+S runs the same local save as Ctrl+S.
                    case (Keys.Control | Keys.S):
                    case (Keys.Control | Keys.Shift | Keys.S):

                        SaveFile();
                        break;

                    case (Keys.Control | Keys.X):

                        PopupMouseX = -1;
                        PopupMouseY = -1;

                        OperationCutObject();
                        break;

                    case Keys.F3:
                    case (Keys.Control | Keys.F):

                        string usrinput = "";
                        usrinput = "Введите текстовую информацию для поиска объекта:";
                        usrinput = Lang.Get(m_LangPref + "notify.searchtext", usrinput);
                        // Cancelling the input dialog ends the search with no message.
                        if (lanvariaMB.ShowInput(usrinput) != DialogResult.OK)
                        {
                            break;
                        }

                        try
                        {
                            string searchstring = lanvariaMB.TextValue;
                            // An empty string would match every name, so it is rejected with a
                            // warning.
                            if (searchstring.Length == 0)
                            {
                                usrinput = "Необходимо ввести непустое значение для поиска";
                                usrinput = Lang.Get(m_LangPref + "notify.emptysearchstring", usrinput);
                                ClientStatic.Notify.ShowWarning(usrinput);
                                break;
                            }

                            // Object matching order: case-insensitive substring of the name, then
                            // substring of the localized default hint with leading '#' removed,
                            // then the id string equal to the whole lowercased input; the first
                            // rule that matches adds the object once.
                            ArrayList finded = new ArrayList();
                            for (int i = 0; i < ScriptH.ObjectList.Count; i++)
                            {
                                CObjectH o = ScriptH.ObjectList[i] as CObjectH;
                                if (o.Name.ToLower().IndexOf(searchstring.ToLower()) >= 0)
                                {
                                    finded.Add(o);
                                }
                                else
                                {
                                    // Hint text is the built-in default for the object's Type2,
                                    // localized through a per-type language tag.
                                    string objectdescription = CObjectH.GetDefaultHint(o.Type2).TrimStart('#');
                                    string lngtag = "cli.modules.admin.scripts.objects." + o.Type2 + ".defaulthint";
                                    objectdescription = Lang.Get(lngtag, objectdescription);
                                    if (objectdescription.ToLower().IndexOf(searchstring.ToLower()) >= 0)
                                    {
                                        finded.Add(o);
                                    }
                                    else if (o.Id.ToString().Equals(searchstring.ToLower()))
                                    {
                                        finded.Add(o);
                                    }
                                }
                            }
                            if (finded.Count == 0)
                            {
                                usrinput = "Объектов не найдено";
                                usrinput = Lang.Get(m_LangPref + "notify.searchnotfound", usrinput);
                                ClientStatic.Notify.ShowInfo(usrinput);
                                break;
                            }
                            // With a single match the editor navigates to that object through
                            // Locate instead of changing the selection here.
                            if (finded.Count == 1)
                            {
                                usrinput = "Объект найден";
                                usrinput = Lang.Get(m_LangPref + "notify.searchfound1", usrinput);
                                ClientStatic.Notify.ShowInfo(usrinput);
                                Locate(finded[0] as CObjectH);
                                break;
                            }

                            // With several matches the old selection is dropped first, so the
                            // result set replaces it rather than adding to it.
                            UnselectObjects(false);

                            usrinput = "Найдено объектов: {0}";
                            usrinput = Lang.Get(m_LangPref + "notify.searchfoundn", usrinput);
                            usrinput = string.Format(usrinput, finded.Count.ToString());
                            ClientStatic.Notify.ShowInfo(usrinput);

                            // Every match gets Selected and PrevSelected, the same pair that
                            // Ctrl+A sets.
                            for (int i = 0; i < finded.Count; i++)
                            {
                                CObjectH o = finded[i] as CObjectH;
                                SelectedObjects.Add(o);
                                o.Selected = true;
                                o.PrevSelected = true;
                            }
                            RedrawWindowSelf();
                        }
                        catch (Exception exc)
                        {
                            // A search failure is logged and reported, but the key still counts as
                            // handled.
                            ClientStatic.Log(exc);
                            usrinput = "Ошибка при выполнении операции";
                            usrinput = Lang.Get(m_LangPref + "notify.searcherror", usrinput);
                            ClientStatic.Notify.ShowError(usrinput);
                            break;
                        }

                        break;

                    default:
                        // Keys with no case here are passed on to other handlers.
                        e.Handled = false;
                        break;
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc.ToString());
                e.Handled = false;
            }
        }

        /// <summary> снятие интовой клавиши </summary>
        private void RedactorControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Same handled and view-only pattern as key down.
                e.Handled = true;

                if (!m_Editor)
                {
                    e.Handled = false;
                    return;
                }

                // KeyData includes modifiers, so only a plain digit release matches these cases.
                switch (e.KeyData)
                {
                    case Keys.D1:
                        KeyInt1 = false;
                        break;

                    case Keys.D2:
                        KeyInt2 = false;
                        break;

                    case Keys.D3:
                        KeyInt3 = false;
                        break;

                    case Keys.D4:
                        KeyInt4 = false;
                        break;

                    case Keys.D5:
                        KeyInt5 = false;
                        break;

                    case Keys.D6:
                        KeyInt6 = false;
                        break;

                    case Keys.D7:
                        KeyInt7 = false;
                        break;

                    case Keys.D8:
                        KeyInt8 = false;
                        break;

                    case Keys.D9:
                        KeyInt9 = false;
                        break;

                    case Keys.D0:
                        KeyInt0 = false;
                        break;

                    case Keys.Escape:
                        // Releasing Escape clears all ten digit flags at once.
                        KeyInt1 = KeyInt2 = KeyInt3 = KeyInt4 = KeyInt5 = KeyInt6 = KeyInt7 = KeyInt8 = KeyInt9 = KeyInt0 = false;
                        break;

                    default:
                        e.Handled = false;
                        break;
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
                e.Handled = false;
            }
        }

        /// <summary>
        /// Lets the main form forward keys; the control itself is passed as sender, so the result
        /// matches a key pressed on the control.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e) { RedactorControl_KeyDown(this, e); }

        public void KeyUpFromMainForm(KeyEventArgs e) { RedactorControl_KeyUp(this, e); }

        #endregion KeyDown

        #region События меню

        /// <summary> отмена последнего действия редактирования объектов </summary>
        private void menuUndo_Click(object sender, EventArgs e)
        {
            // Menu editing commands do nothing in view-only mode.
            if (!m_Editor)
            {
                return;
            }

            OperationUndo();
        }

        /// <summary> сохранение изображения в файл </summary>
        private void menuSaveImage_Click(object sender, EventArgs e)
        {
            // The dialog opens in the user's Documents folder with png as the default extension;
            // the chosen extension later picks the encoder in SaveToBitmap.
            SaveFileDialog saveimagefile = new SaveFileDialog();
            saveimagefile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveimagefile.DefaultExt = "png";
            saveimagefile.AddExtension = true;
            saveimagefile.OverwritePrompt = true;
            string promptimagefile = Lang.Get(m_LangPref + "imagefiles", "Изображения");
            string promptallfiles = Lang.Get(m_LangPref + "allfiles", "Все файлы");
            saveimagefile.Filter = promptimagefile + " (*.png,*.jpg,*.bmp)|*.png;*.jpg;*.bmp|" + promptallfiles + " (*.*)|*.*";
            string saveflt = "Укажите файл для сохранения изображения сценария";
            saveflt = Lang.Get(m_LangPref + "selectimagefile", saveflt);
            saveimagefile.Title = saveflt;
            if (saveimagefile.ShowDialog() == DialogResult.OK)
            {
                // autoscale is true, so the 1f scale is ignored and only very large fields get
                // scaled down.
                SaveToBitmap(saveimagefile.FileName, true, 1f);
            }
        }

        /// <summary> событие плея для включения плея </summary>
        private void menuPlay_Click(object sender, EventArgs e)
        {
            // Playback needs exactly one selected object; any other count returns silently.
            if (SelectedObjects.Count != 1)
            {
                return;
            }

            CObjectH obj = SelectedObjects[0] as CObjectH;
            CAttachedFile playedfile = null;

                //для объектов плей
            if (obj.TypeH == EObjectH.PlayFile)
            {
                CObjectHPlayFile playfile = obj as CObjectHPlayFile;
                playedfile = playfile.PlayedFile;
            }
            else if (obj.TypeH == EObjectH.PlayInput)
            {
                CObjectHPlayInput playfile = obj as CObjectHPlayInput;
                playedfile = playfile.PlayedFile;
            }

                //выходим из неподдерживаемых
            else
            {
                string loc_strerrorobject = "Объект не поддерживает команду";
                loc_strerrorobject = Lang.Get(m_LangPref + "notify.playerrorobject", loc_strerrorobject);
                ClientStatic.Notify.ShowWarning(loc_strerrorobject);
                return;
            }

                //свойство установлено
            if (playedfile == null)
            {
                string loc_strerrorproperty = "Свойство не установлено";
                loc_strerrorproperty = Lang.Get(m_LangPref + "notify.playerrorproperty", loc_strerrorproperty);
                ClientStatic.Notify.ShowWarning(loc_strerrorproperty);
                return;
            }

            // Only static addresses can be resolved to a local file while editing, so other
            // address types are refused.
            if (playedfile.AddressType != EFileAddressType.Static)
            {
                string loc_strerrordynamic = "Путь к файлу формируется динамически. Воспроизведение невозможно.";
                loc_strerrordynamic = Lang.Get(m_LangPref + "notify.playerrordynamic", loc_strerrordynamic);
                ClientStatic.Notify.ShowWarning(loc_strerrordynamic);
                return;
            }

            // Sound files are looked up under the script folder, for example LocalDirectory
            // "C:\s\a" and file "x.wav" give "C:\s\a\_StaticSound\x.wav".
            string dirname = "_StaticSound";
            string playfilename = System.IO.Path.Combine(m_ScriptH.LocalDirectory, dirname, playedfile.SelfOwnedFileName);
            if (!System.IO.File.Exists(playfilename))
            {
                string loc_strerrorfile = "Файл не найден:\r\n{0}";
                loc_strerrorfile = Lang.Get(m_LangPref + "notify.playerrorfile", loc_strerrorfile);
                loc_strerrorfile = string.Format(loc_strerrorfile, playedfile.SelfOwnedFileName);
                ClientStatic.Notify.ShowWarning(loc_strerrorfile);
                return;
            }

            // The player is configured first, then given the file, then started; the arguments are
            // passed as they stand.
            ClientPlayer.CPlayerSetup loc_setup = new ClientPlayer.CPlayerSetup(
                                                                                true,
                                                                                true,
                                                                                false,
                                                                                0,
                                                                                Guid.Empty,
                                                                                "",
                                                                                false,
                                                                                EColorGroup.YellowOrange);
            ClientPlayer.Setup(loc_setup);
            ClientPlayer.PlayLocalFile(this.ParentForm, playfilename);
            ClientPlayer.StartPlay();
        }

        /// <summary> операция вырезать объекты </summary>
        private void menuCut_Click(object sender, EventArgs e)
        {
            // Unlike the keyboard path, the menu commands do not reset PopupMouseX and PopupMouseY
            // before running.
            if (!m_Editor)
            {
                return;
            }

            OperationCutObject();
        }

        /// <summary> операция копировать объекты </summary>
        private void menuCopy_Click(object sender, EventArgs e)
        {
            if (!m_Editor)
            {
                return;
            }

            OperationCopyObject();
        }

        /// <summary> операция вставить объекты </summary>
        private void menuPaste_Click(object sender, EventArgs e)
        {
            if (!m_Editor)
            {
                return;
            }

            OperationPasteObject();
        }

        /// <summary> операция удалить объекты </summary>
        private void menuDel_Click(object sender, EventArgs e)
        {
            if (!m_Editor)
            {
                return;
            }

            OperationDeleteObject();
        }

        #endregion События меню

        #region Обработка SchemeBox

        /// <summary> отображение крупной картинки схемы сценария при наведении на малую схемку </summary>
        private void SchemeBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Renders the whole field into a thumbnail, shows it in the modal SchemeF centred on
            // the click, then scrolls the editor to any offset changed in the popup.
            try
            {
                //позиция мыши в окне
                Point p = SchemeBox.PointToScreen(new Point(e.X, e.Y));

                // Width starts at the maximum and height follows the field's aspect ratio; with a
                // 400x300 limit, a 2000x1000 field gives 400x200, while a 1000x2000 field first
                // gives height 800, is capped to 300, and width becomes 150.
                int w = m_SchemaMaxWidth;
                int h = w * m_FieldRect.Height / m_FieldRect.Width;

                if (h > m_SchemaMaxHeight)
                {
                    h = m_SchemaMaxHeight;
                    w = h * m_FieldRect.Width / m_FieldRect.Height;
                }

                // One zoom factor from the width ratio applies to both axes, e.g. 400/2000 gives
                // 0.2.
                float zoom = (float) w / m_FieldRect.Width;
                System.Drawing.Bitmap bmpscheme = new Bitmap(w, h, pf);

                Graphics graph = Graphics.FromImage(bmpscheme);
                SetRenderingForGraphics(graph);

                graph.ScaleTransform(zoom, zoom);
                RedrawFull(graph);
                graph.Dispose();

                // The visible client area and the scroll offsets are scaled with the same w/width
                // ratio; at 0.2 a 1000x600 view with offsX 500 becomes a 200x120 frame at x 100.
                Rectangle r = pBox.ClientRectangle;
                int viswidth = w * r.Width / m_FieldRect.Width;
                int visheight = w * r.Height / m_FieldRect.Width;
                int offsscale_x = w * offsX / m_FieldRect.Width;
                int offsscale_y = w * offsY / m_FieldRect.Width;

                SchemeF.SchemeBitmap = bmpscheme;
                SchemeF.VisWidth = viswidth;
                SchemeF.VisHeight = visheight;
                SchemeF.OffsetX = offsscale_x;
                SchemeF.OffsetY = offsscale_y;
                SchemeF.SetSize(w, h);
                // The popup is centred on the click, then moved left or up only when it runs past
                // the right or bottom edge of the working area.
                SchemeF.Left = p.X - (SchemeF.Width / 2);
                SchemeF.Top = p.Y - (SchemeF.Height / 2);

                Rectangle sr = Screen.GetWorkingArea(p);
                if (SchemeF.Left + SchemeF.Width > sr.Right)
                {
                    SchemeF.Left = sr.Right - SchemeF.Width;
                }
                if (SchemeF.Top + SchemeF.Height > sr.Bottom)
                {
                    SchemeF.Top = sr.Bottom - SchemeF.Height;
                }

                // Search for the hosting form begins above Parent and stops at the first Form
                // ancestor.
                Form f = null;
                Control c = Parent;
                while (c.Parent != null)
                {
                    c = c.Parent;
                    if (c is Form)
                    {
                        f = c as Form;
                        break;
                    }
                }
                if (f != null)
                {
                    // The host form is made topmost while the popup is open and its MDI parent is
                    // kept below it.
                    if (f.MdiParent != null)
                    {
                        f.MdiParent.TopMost = false;
                    }

                    f.TopMost = true;
                }

                // Blocks until the popup closes; SchemeF may have changed OffsetX and OffsetY in
                // the meantime.
                SchemeF.ShowDialog(this);

                // The cursor goes back to the click point and its clip is set to
                // CGraphic.ScreenBounds.
                Cursor.Position = p;
                Cursor.Clip = CGraphic.ScreenBounds;

                // A changed thumbnail offset is converted back to field units; offset 120 with
                // field width 2000 and w 400 gives m_FieldRect.Left + 600, which is also written
                // to the scroll bar.
                if (offsscale_x != SchemeF.OffsetX)
                {
                    offsX = m_FieldRect.Left + SchemeF.OffsetX * m_FieldRect.Width / w;
                    ScrollH.Value = offsX;
                }
                if (offsscale_y != SchemeF.OffsetY)
                {
                    offsY = m_FieldRect.Top + SchemeF.OffsetY * m_FieldRect.Width / w;
                    ScrollV.Value = offsY;
                }

                // The editor is redrawn at its new offset and the thumbnail bitmap is released
                // only after the popup has finished with it.
                RedrawWindowSelf();
                bmpscheme.Dispose();
                bmpscheme = null;

                // Focus returns to the host form and topmost is turned off for it and its MDI
                // parent.
                if (f != null)
                {
                    f.Focus();
                    f.TopMost = false;
                    if (f.MdiParent != null)
                    {
                        f.MdiParent.TopMost = false;
                    }
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc.ToString());
            }
        }

        private void SchemeBox_MouseUp(object sender, MouseEventArgs e)
        { }

        #endregion Обработка SchemeBox

        #region Сохранение изображения сценария

        /// <summary> сохранение сценария в файл </summary>
        /// <param name="filepath">путь к файлу</param>
        /// <param name="autoscale">автомаштабирование изображения</param>
        /// <param name="usedscale">используемый масштаб</param>
        public void SaveToBitmap(string filepath, bool autoscale, float usedscale)
        {
            // The target folder is created if missing and any existing file at that path is
            // deleted before rendering.
            try
            {
                string pathonly = System.IO.Path.GetDirectoryName(filepath);
                if (!System.IO.Directory.Exists(pathonly))
                {
                    System.IO.Directory.CreateDirectory(pathonly);
                }

                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }

                // Zoom 1 draws the field at full size, one pixel per field unit.
                float zoom = 1.0f;
                int newW = m_FieldRect.Width;
                int newH = m_FieldRect.Height;
                long totalsize = newW * newH;
                // Pixel cap of one hundred million for the output image.
                long maximagesize = 100000000;
                if (autoscale)
                {
                    // Autoscale shrinks by the square root of the ratio so the area lands near the
                    // cap; a 20000x10000 field (2e8 pixels) gets zoom about 0.7071 and becomes
                    // 14142x7071; fields under the cap stay at zoom 1.
                    if (totalsize > maximagesize)
                    {
                        zoom = (float)Math.Sqrt((double)maximagesize/totalsize);
                        newW = (int) (m_FieldRect.Width*zoom);
                        newH = (int) (m_FieldRect.Height*zoom);
                    }
                }
                else
                {
                    // With a manual scale the size is not reduced; a result over the cap produces
                    // a warning and no file is written.
                    zoom = usedscale;
                    newW = (int)(m_FieldRect.Width * zoom);
                    newH = (int)(m_FieldRect.Height * zoom);
                    totalsize = newW * newH;
                    if (totalsize > 100000000)
                    {
                        string toolarge = "Слишком большое изображение при выбранном масштабе. Попробуйте уменьшить масштаб.";
                        toolarge = Lang.Get(m_LangPref + "notify.saveimagetoolarge", toolarge);
                        ClientStatic.Notify.ShowWarning(toolarge);
                        return;
                    }
                }

                // The bitmap uses the same pixel format field pf as the scheme thumbnail, and the
                // scale transform lets RedrawFull draw in field coordinates.
                using (Bitmap bmp = new Bitmap(newW, newH, pf))
                {
                    Graphics graph = Graphics.FromImage(bmp);
                    SetRenderingForGraphics(graph);
                    graph.ScaleTransform(zoom, zoom);
                    RedrawFull(graph);
                    graph.Dispose();

                    // The extension picks the encoder; jpg and jpeg share one, and any other
                    // extension goes to Save without an explicit format.
                    string extension = System.IO.Path.GetExtension(filepath).Trim('.').ToLower();
                    switch (extension)
                    {
                        case "bmp":
                            bmp.Save(filepath, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case "jpg":
                        case "jpeg":
                            bmp.Save(filepath, System.Drawing.Imaging.ImageFormat.Jpeg);
                            break;
                        case "png":
                            bmp.Save(filepath, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                        default:
                            bmp.Save(filepath);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while preparing or writing the file is logged and reported, and
                // nothing is returned to the caller.
                ClientStatic.Log(exc);
                string s = "Ошибка при сохранении изображения";
                s = Lang.Get(m_LangPref + "notify.saveimageerror", s);
                ClientStatic.Notify.ShowError(s);
            }
        }

        #endregion Сохранение изображения сценария

        #region Обработка данных сценария при загрузке контрола и сохранении

        /// <summary> установим параметры контрола при загрузке </summary>
        private void RedactorControl_Load(object sender, EventArgs e)
        {
            // m_Editor and the clipboard buffers are set only when the parent implements
            // IRedactorChangeParent; otherwise the control stays view-only.
            try
            {
                if (Parent is IRedactorChangeParent)
                {
                    m_Editor = true;

                    IRedactorChangeParent parent = (IRedactorChangeParent) Parent;
                    // The four buffers come from the parent, so this redactor uses the parent's
                    // values for its cut, copy and paste.
                    Buffer = parent.Buffer;
                    Buffer2 = parent.Buffer2;
                    BufferLine = parent.BufferLine;
                    BufferOffset = parent.BufferOffset;
                }

                // The mouse-copy list is created in both modes, with initial capacity 50.
                BufferForMouseCopying = new ArrayList(50);
                RedrawWindow();
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc.ToString());
            }
        }

        #endregion Обработка данных сценария при загрузке контрола и сохранении

        /// <summary> сохранение сценария в файл сценария в формате json </summary>
        /// <returns>полное имя файла сохраненного сценария</returns>
        public string SaveFile()
        {
            // Returns an empty string in view-only mode or when saving fails; otherwise returns
            // the full path of the written JSON file.
            if (!m_Editor)
            {
                return "";
            }

            string ret = "";

            try
            {
                // Runs before the script is serialized, so the saved JSON reflects its result.
                ShiftToZero();
                string localfile = m_ScriptH.LocalAddress;
                string localdir = m_ScriptH.LocalDirectory;
                if (!System.IO.Directory.Exists(localdir))
                {
                    System.IO.Directory.CreateDirectory(localdir);
                }

                // The current user's non-empty name is passed into the JSON built for the script.
                string grname = ClientStatic.User.NonEmptyName;
                object savescript = m_ScriptH.GetJson(grname);
                string savetext = ParserJSON.GetString(savescript, true, false);
                // The output name is LocalAddress with its extension replaced by .json, written as
                // UTF-8 text.
                string savename = System.IO.Path.ChangeExtension(localfile, ".json");
                FileOperator.WriteTextFileUTF8(savename, savetext);
                localfile = savename;
                ret = localfile;
                if (Parent is IRedactorChangeParent)
                {
                    // The parent gets the name of the folder holding the file, e.g.
                    // "...\Scripts\Main\script.json" gives "Main".
                    string fname = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(localfile));
                    (Parent as IRedactorChangeParent).SetTextProperty(fname);
                }

                // The modified flag is cleared only after the write has succeeded.
                ModifiedFlag = false;

                string savedone = "Произведено локальное сохранение";
                savedone = Lang.Get(m_LangPref + "notify.savelocalsuccess", savedone);
                // The previous save notice is hidden before a new one is shown, and its id is kept
                // so repeated saves leave a single notice.
                ClientStatic.Notify.Hide(m_IdNotifySave);
                m_IdNotifySave = ClientStatic.Notify.ShowInfo(savedone);
            }
            catch (Exception exc)
            {
                // On failure the path is logged and the full exception text is shown in a message
                // box, and ret stays empty.
                ClientStatic.Log("ScriptRedactor SaveFile filename='" + m_ScriptH.LocalAddress + "'", exc);
                string save = "Не удалось сохранить сценарий.\r\n\r\nОписание:\r\n{0}";
                save = Lang.Get(m_LangPref + "notify.scriptsaveerror", save);
                save = string.Format(save, exc.ToString());
                lanvariaMB.ShowError(save);
            }

            return ret;
        }

        #endregion Обработчики
    }
}
