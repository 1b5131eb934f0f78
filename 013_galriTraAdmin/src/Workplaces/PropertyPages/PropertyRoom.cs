/*
 * Edits the name, description and background color of a single room object and previews the color
 * with the name drawn along the bottom. Assigning Objects with exactly one room fills the editors
 * and m_CurrentColor. Typed color text is parsed on every change into m_CurrentColor, which marks
 * the cached preview bitmap for repainting. The color button opens a picker whose result is
 * written back as text and re-parsed by the same handler. OK calls SaveChanges and reports true to
 * the closing handler only if the save completed; Cancel reports false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.UI;
using lanvaria;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using galriTra.Controls;

namespace galriTra.Admin.Workplaces.PropertyPages
{
    public partial class PropertyRoom : UserControl, IWPPropertyCtrl, IClientKeyDown
    {
        #region Fields

        /// <summary>
        /// Stays null until Objects is assigned, and both the OK handler and SaveChanges read its
        /// Count, so it must be set before either runs.
        /// </summary>
        private ArrayList m_Objects;
        /// <summary>
        /// Multicast closing callback built through OnCloseClick; it is null while nobody
        /// subscribes, hence the checks before each call.
        /// </summary>
        private ClosingHandler cj = null;
        /// <summary>
        /// Cached preview image; PreviewBox_Paint builds it lazily and copies from it on each
        /// paint.
        /// </summary>
        private Bitmap bmp = null;
        /// <summary>
        /// Set by name or color edits and by a new bitmap; cleared once the bitmap has been
        /// repainted.
        /// </summary>
        private bool m_NeedRedraw = false;
        /// <summary>
        /// Limits the color-format notice to one showing; the Objects setter resets it for each
        /// loaded room.
        /// </summary>
        private bool m_FormatShown = false;
        /// <summary>
        /// Becomes true only at the end of SaveChanges, so the OK handler can tell a finished save
        /// from an early return.
        /// </summary>
        private bool m_Saved = false;
        private EColorGroup m_ColorGroup = EColorGroup.Secondary;
        /// <summary>
        /// Color shown in the preview. SaveChanges does not read it: it parses the color text
        /// again.
        /// </summary>
        private Color m_CurrentColor = Color.White;

        #endregion

        #region Ctor

        public PropertyRoom()
        {
            InitializeComponent();
            SetLanguage();

            string t;
            t = lanvaria.Objects.Lang.Get("cli.buttons.ok", "ОK");
            // The tag values 0 and 1 given here are the ones ButtonBar_OnButtonPressed compares
            // against.
            ButtonBar.RightButtons.Add(new ButtonProperty(t, "F2", Keys.F2, 0));
            t = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new ButtonProperty(t, "Esc", Keys.Escape, 1));

            // Replaces the designer's UseColorGroup = false on the text editors so that every
            // control uses m_ColorGroup.
            NameEdit.UseColorGroup = true;
            NameEdit.ColorGroup = m_ColorGroup;
            DescriptionEdit.UseColorGroup = true;
            DescriptionEdit.ColorGroup = m_ColorGroup;
            ColorEdit.UseColorGroup = true;
            ColorEdit.ColorGroup = m_ColorGroup;

            ButtonBar.ColorGroup = m_ColorGroup;
        }

        #endregion

        #region Lang

        /// <summary>
        /// Prefix for every translation key; each Lang.Get call falls back to the Russian default
        /// text.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.map.";

        private void SetLanguage()
        {
            InfoLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
            TypeLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
            NameLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.name", "Название:");
            DescriptionLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.description", "Описание:");
            ColorLabel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.color", "Цвет:");
            TypeLabel2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.room", "Комната");
            Preview.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.preview", "Просмотр");
        }

        #endregion

        #region Form

        private void PropertyRoom_Load(object sender, System.EventArgs e)
        {
        }

        private void ButtonBar_Load(object sender, System.EventArgs e)
        {
        }

        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Tag is unboxed as int, matching the ints passed to ButtonProperty. OK does nothing
            // unless exactly one object is loaded.
            if ((int)Tag == 0) // Ok
            {
                if (m_Objects.Count == 1)
                {
                    // Cleared first so that a save the user abandons in the color prompt does not
                    // close the page.
                    m_Saved = false;
                    this.SaveChanges();
                    if (cj != null && m_Saved) cj(true);
                }
            }
            else if ((int)Tag == 1) // Cancel
            {
                if (cj != null) cj(false);
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Сохраняет изменения внесённые в данный элемент.
        /// </summary>
        public void SaveChanges()
        {
            if (m_Objects.Count == 1)
            {
                CObjectWPRoom room = m_Objects[0] as CObjectWPRoom;

                int red = -1, green = -1, blue = -1;
                bool parseSuccess = false;
                // Matches three digit runs separated by semicolons, commas or whitespace anywhere
                // in the text; "125; 52; 0" gives red 125, green 52, blue 0. With no match the
                // values stay -1 and fail the range check. A digit run too long for int makes
                // int.Parse throw, which the empty catch turns into a failed parse.
                Regex rx = new Regex(@"(\d+)\s*[;,\s]+\s*(\d+)\s*[;,\s]+\s*(\d+)");
                Match match = rx.Match(this.ColorEdit.Text, 0, ColorEdit.Text.Length);

                try
                {
                    if (match.Success)
                    {
                        red = int.Parse(match.Groups[1].ToString());
                        green = int.Parse(match.Groups[2].ToString());
                        blue = int.Parse(match.Groups[3].ToString());
                    }

                    if (red >= 0 && red <= 255 && green >= 0 && green <= 255 && blue >= 0 && blue <= 255)
                    {
                        // Задано корректное значение цвета r, g, b в переменнных, можно применять
                        room.BackColor = System.Drawing.Color.FromArgb(red, green, blue);
                        parseSuccess = true;
                    }
                }
                catch { };
                // Answering No returns before name and description are written and leaves m_Saved
                // false, so the page stays open; Yes saves them and keeps the room's previous
                // color.
                if (!parseSuccess)
                {
                    // По каким-либо причинам не удалось задать цвет
                    string message = "Формат цветового значения должен задаваться в виде строки \"125; 52; 0\", где каждое из трех чисел находится в отрезке [0, 255].\n\nВыйти не сохраняя это значение? ";
                    message = lanvaria.Objects.Lang.Get(m_LangPref + "notify.colorstringerror", message);
                    if (lanvariaMB.ShowQuestion(message) == DialogResult.No)
                        return;
                }
                room.Name = NameEdit.Text;
                room.Info = DescriptionEdit.Text;
                m_Saved = true;
            }
        }

        #endregion

        #region IWPPropertyCtrl Members

        public System.Collections.ArrayList Objects
        {
            get
            {
                return m_Objects;
            }
            set
            {
                m_Objects = value;
                // A list with any other count is stored but leaves the editors unchanged.
                if (m_Objects.Count == 1)
                {
                    CObjectWPRoom room = (CObjectWPRoom)m_Objects[0];

                    NameEdit.Text = room.Name;
                    DescriptionEdit.Text = room.Info;
                    m_CurrentColor = room.BackColor;
                    UpdateColorEdit();
                    // Reset after the color text is loaded, so the format notice can appear again
                    // for this room.
                    m_FormatShown = false;
                }
            }
        }

        public event ClosingHandler OnCloseClick
        {
            add { cj += value; }
            remove { cj -= value; }
        }
        #endregion

        #region Preview

        private void PreviewBox_Paint(object sender, PaintEventArgs e)
        {
            // A Bitmap cannot be created with a zero or negative size.
            if (PreviewBox.Width <= 0 || PreviewBox.Height <= 0) return; // невалидный рект

            // Only a width change rebuilds the cache; the new bitmap takes the current height.
            if (bmp != null && bmp.Width != PreviewBox.Width)
            {
                bmp.Dispose();
                bmp = null;
            }
            if (bmp == null)
            {
                bmp = new Bitmap(PreviewBox.Width, PreviewBox.Height);
                m_NeedRedraw = true;
            }
            if (m_NeedRedraw)
            {
                Graphics g = Graphics.FromImage(bmp);
                g.TextRenderingHint = CGraphic.TextRenderingHint;
                Brush b = new SolidBrush(m_CurrentColor);
                g.FillRectangle(b, this.PreviewBox.ClientRectangle);
                b.Dispose();
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                // The name is centered in a 20-pixel strip along the bottom; with a height of 192
                // the strip spans y 172 to 192.
                Rectangle r = new Rectangle(0, PreviewBox.Height - 20, PreviewBox.Width, 20);
                g.DrawString(this.NameEdit.Text, this.Font, Brushes.Gray, r, format);
                format.Dispose();
                g.Dispose();
                m_NeedRedraw = false;
            }
            // Copies only the invalidated clip region from the cache, so the pixel offsets equal
            // the clip coordinates.
            e.Graphics.DrawImage(bmp, e.ClipRectangle, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);
        }

        private void ColorEdit_Properties_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // The dialog starts at the current color; on OK the new color is written as text, and
            // that text change runs through ColorEdit_EditValueChanged.
            ColorDialog d = new ColorDialog();
            d.Color = m_CurrentColor;
            DialogResult res = d.ShowDialog();
            if (res == DialogResult.OK)
            {
                m_CurrentColor = d.Color;
                UpdateColorEdit();
            }
        }

        private void UpdateColorEdit()
        {
            // Produces the "R; G; B" form the regex reads back; the alpha channel is dropped.
            ColorEdit.Text = string.Format("{0}; {1}; {2}", m_CurrentColor.R, m_CurrentColor.G, m_CurrentColor.B);
        }

        /// <summary>
        /// Same parse as SaveChanges but applied live: a valid triple updates m_CurrentColor and
        /// repaints the preview, while invalid text such as a half-typed "12; 3" leaves the
        /// previous color in place.
        /// </summary>
        private void ColorEdit_EditValueChanged(object sender, EventArgs e)
        {
            int red = -1, green = -1, blue = -1;
            bool parseSuccess = false;
            Regex rx = new Regex(@"(\d+)\s*[;,\s]+\s*(\d+)\s*[;,\s]+\s*(\d+)");
            Match match = rx.Match(this.ColorEdit.Text, 0, ColorEdit.Text.Length);

            try
            {
                if (match.Success)
                {
                    red = int.Parse(match.Groups[1].ToString());
                    green = int.Parse(match.Groups[2].ToString());
                    blue = int.Parse(match.Groups[3].ToString());
                }

                if (red >= 0 && red <= 255 && green >= 0 && green <= 255 && blue >= 0 && blue <= 255)
                {
                    m_CurrentColor = System.Drawing.Color.FromArgb(red, green, blue);
                    m_NeedRedraw = true;
                    PreviewBox.Refresh();
                    parseSuccess = true;
                }
            }
            catch { };
            if (!parseSuccess && !m_FormatShown)
            {
                // По каким-либо причинам не удалось задать цвет
                m_FormatShown = true;
                string message = "Формат цветового значения должен задаваться в виде строки \"255; 255; 255\",\nгде каждое из трех чисел находится в отрезке [0, 255] ";
                message = lanvaria.Objects.Lang.Get(m_LangPref + "notify.colorstringformat", message);
                lanvariaMB.ShowInfo(message);
            }
        }

        private void NameEdit_EditValueChanged(object sender, EventArgs e)
        {
            // The preview draws the name text, so a name edit also needs a repaint.
            m_NeedRedraw = true;
            PreviewBox.Refresh();
        }

        #endregion
        /// <summary>
        /// Passes key presses from the main form to the button bar, where the F2 and Esc shortcuts
        /// were registered.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }
    }
}
