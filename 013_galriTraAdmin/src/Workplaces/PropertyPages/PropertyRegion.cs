/*
 * Edits the name, description and background color of a single region object and shows a live
 * preview of the color with the name. Assigning Objects loads the fields when the list holds
 * exactly one element. The working color lives in m_CurrentColor, which the color dialog or the
 * "R; G; B" text in ColorEdit can change. The preview is drawn into a cached bitmap that is
 * rebuilt only when m_NeedRedraw is set. The OK button (tag 0) runs SaveChanges and reports true
 * to OnCloseClick subscribers only if saving completed; Cancel (tag 1) reports false.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

using lanvaria.Objects;
using galriTra.Controls;
#endregion

namespace galriTra.Admin.Workplaces.PropertyPages
{
    public partial class PropertyRegion : UserControl, IWPPropertyCtrl, IClientKeyDown
    {
        #region Static

        /// <summary>
        /// Prefix for every localization key used here, joined with suffixes such as "labels.name".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.map.";

        #endregion

        #region Other methods and properties

        /// <summary>
        /// Cached preview image, sized to PreviewBox and recreated when its width no longer
        /// matches.
        /// </summary>
        private Bitmap bmp = null;

        private EColorGroup m_ColorGroup = EColorGroup.Blue;

        private ArrayList m_Objects = null;

        /// <summary>
        /// Delegate chain behind OnCloseClick, called with true after a completed save or false on
        /// cancel.
        /// </summary>
        private ClosingHandler ci;

        /// <summary>
        /// Color shown in the preview and in ColorEdit; it reaches the region object only in
        /// SaveChanges.
        /// </summary>
        private Color m_CurrentColor = Color.White;

        /// <summary>
        /// Set when the color or the name changes or the bitmap is recreated; cleared once the
        /// bitmap has been repainted.
        /// </summary>
        private bool m_NeedRedraw = false;

        /// <summary>
        /// Keeps the format hint to one showing per loaded object; the Objects setter resets it.
        /// </summary>
        private bool m_FormatShown = false;

        /// <summary>
        /// True only when the last SaveChanges reached the point of writing the name and
        /// description; OK checks it before closing.
        /// </summary>
        private bool m_Saved = false;


        public PropertyRegion()
            : base()
        {
            // Required by Windows.Form
            InitializeComponent();

            // Localization
            SetLanguage();

            // The button tags 0 and 1 must match the branches in ButtonBar_OnButtonPressed; F2 and
            // Escape are their shortcuts.
            string text = "";
            text = Lang.Get("cli.buttons.ok", "ОK");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(text, "F2", Keys.F2, 0));
            text = Lang.Get("cli.buttons.cancel", "Отмена");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(text, "Esc", Keys.Escape, 1));
                        

            // ColorGroup
            this.NameEdit.UseColorGroup = true;
            // Replaces the color groups set by the designer with m_ColorGroup.
            this.NameEdit.ColorGroup = m_ColorGroup;
            this.DescriptionEdit.UseColorGroup = true;
            this.DescriptionEdit.ColorGroup = m_ColorGroup;
            this.ColorEdit.UseColorGroup = true;
            this.ColorEdit.ColorGroup = m_ColorGroup;
            this.ButtonBar.ColorGroup = m_ColorGroup;
        }

        /// <summary>
        /// Each label gets its text from Lang.Get, using a key built from m_LangPref and passing
        /// the Russian text as the second argument.
        /// </summary>
        private void SetLanguage()
        {
            // LabelInfo
            InfoLabel.Text = Lang.Get(m_LangPref + "labels.elementinfo", "Информация об элементе");
            TypeLabel.Text = Lang.Get(m_LangPref + "labels.elementtype", "Тип элемента:");
            NameLabel.Text = Lang.Get(m_LangPref + "labels.name", "Название:");
            DescriptionLabel.Text = Lang.Get(m_LangPref + "labels.description", "Описание:");
            ColorLabel.Text = Lang.Get(m_LangPref + "labels.color", "Цвет:");
            this.TypeLabel2.Text = Lang.Get(m_LangPref + "sets.wpc.region", "Регион");
            this.Preview.Text = Lang.Get(m_LangPref + "labels.preview", "Просмотр");
        }

        private void PropertyRegion_Load(object sender, System.EventArgs e)
        {
            

        }

        private void ButtonBar_Load(object sender, System.EventArgs e)
        {

        }

        private void ButtonBar_OnButtonPressed(object Tag)
        {
            if ((int)Tag == 0)
            {
                // OK does nothing unless exactly one object is loaded.
                if (m_Objects.Count == 1)
                {
                    SaveChanges();
                    // m_Saved stays false when the user declined to leave with a bad color, so the
                    // control stays open.
                    if (ci != null && m_Saved)
                        ci(true);
                }
            }

            else if ((int)Tag == 1)
            {
                if(ci != null)
                    ci(false);
            }
        }

        public void SaveChanges()
        {
            if (m_Objects.Count == 1)
            {
                m_Saved = false;
                CObjectWPRegion cobj = m_Objects[0] as CObjectWPRegion;

                int colorR = -1, colorG = -1, colorB = -1;
                bool colorOk = false;
                // Accepts three runs of digits separated by semicolons, commas or whitespace,
                // anywhere in the text; for example "125; 52; 0" gives 125, 52 and 0.
                Regex regx = new Regex(@"(\d+)\s*[;,\s]+\s*(\d+)\s*[;,\s]+\s*(\d+)");
                Match m = regx.Match(this.ColorEdit.Text, 0, this.ColorEdit.Text.Length);
                try
                {
                    if (m.Success)
                    {
                        // Very long digit runs overflow int.Parse; the catch below turns that into
                        // colorOk = false.
                        colorR = int.Parse(m.Groups[1].ToString());
                        colorG = int.Parse(m.Groups[2].ToString());
                        colorB = int.Parse(m.Groups[3].ToString());
                    }
                    // When there is no match the values stay -1, so this check fails.
                    if (colorR >= 0 && colorR <= 255 &&
                        colorG >= 0 && colorG <= 255 &&
                        colorB >= 0 && colorB <= 255)
                    {
                        cobj.BackColor = Color.FromArgb(colorR, colorG, colorB);
                        colorOk = true;
                    }
                }
                catch
                {
                    // Пробразуем исключение в false
                }

                // On a bad color, answering No returns with m_Saved false; answering Yes keeps the
                // old BackColor but still saves the name and description.
                if (!colorOk)
                {
                    string str = "Формат цветового значения должен задаваться в виде строки " +
                        "\"125; 52; 0\", где каждое из трех чисел находится в отрезке [0, 255].\n\n" +
                        "Выйти не сохраняя это значение? ";
                    str = Lang.Get(m_LangPref + "notify.colorstringerror", str);
                    if (lanvariaMB.ShowQuestion(str) == System.Windows.Forms.DialogResult.No)
                        return;
                }

                cobj.Name = this.NameEdit.Text;
                cobj.Info = this.DescriptionEdit.Text;
                m_Saved = true;
            }
        }

        public ArrayList Objects
        {
            set
            {
                m_Objects = value;

                // With zero or several objects the edit fields are left unchanged.
                if (m_Objects.Count == 1)
                {
                    // A direct cast, so an element that is not a CObjectWPRegion throws here.
                    CObjectWPRegion cobj = (CObjectWPRegion)m_Objects[0];
                    NameEdit.Text = cobj.Name;
                    DescriptionEdit.Text = cobj.Info;
                    this.m_CurrentColor = cobj.BackColor;
                    this.UpdateColorEdit();
                    // Allows the format hint to be shown again for the newly loaded object.
                    this.m_FormatShown = false;
                }
            }

            get
            {
                return m_Objects;
            }
        }

        /// <summary>
        /// Custom accessors store the handlers in ci so that the button handler can call them
        /// directly.
        /// </summary>
        public event ClosingHandler OnCloseClick
        {
            add
            {
                ci = (ClosingHandler)Delegate.Combine(ci, value);
            }
            remove
            {
                ci = (ClosingHandler)Delegate.Remove(ci, value);
            }
        }

        #endregion

        private void PreviewBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Guards against a zero-sized Bitmap, whose constructor throws.
            if (PreviewBox.Width <= 0 || PreviewBox.Height <= 0)
                return;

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
                Graphics bg = Graphics.FromImage(bmp);
                bg.TextRenderingHint = CGraphic.TextRenderingHint;
                Brush br = new SolidBrush(this.m_CurrentColor);
                bg.FillRectangle(br, PreviewBox.ClientRectangle);
                br.Dispose();

                // Format текста (выравнивание в строке по середине)
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                // The name is drawn in a 20-pixel strip along the bottom, centered horizontally.
                Rectangle rText = new Rectangle(0, PreviewBox.Height - 20, PreviewBox.Width, 20);
                bg.DrawString(NameEdit.Text, this.Font, Brushes.Gray, rText, format);
                format.Dispose();

                bg.Dispose();

                m_NeedRedraw = false;
            }

            // Copies only the invalidated clip area from the cached bitmap to the screen.
            e.Graphics.DrawImage(
                bmp,
                e.ClipRectangle,
                e.ClipRectangle.X,
                e.ClipRectangle.Y,
                e.ClipRectangle.Width,
                e.ClipRectangle.Height,
                System.Drawing.GraphicsUnit.Pixel
                );
        }

        #region Color button

        /// <summary>
        /// The dialog opens on the current color; if the user confirms, the color is written back
        /// as "R; G; B" text.
        /// </summary>
        private void ColorEdit_Properties_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = m_CurrentColor;
            DialogResult drDialogResult = dlg.ShowDialog();
            if (drDialogResult == DialogResult.OK)
            {
                m_CurrentColor = dlg.Color;
                this.UpdateColorEdit();
            }
        }

        private void UpdateColorEdit()
        {
            // Writes the color in the form the parser accepts; for example white gives "255; 255;
            // 255".
            this.ColorEdit.Text = String.Format("{0}; {1}; {2}", m_CurrentColor.R, m_CurrentColor.G, m_CurrentColor.B);
        }

        /// <summary>
        /// Parses the text the same way as SaveChanges, but updates the preview at once; invalid
        /// text leaves the previous color.
        /// </summary>
        private void ColorEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            int colorR = -1, colorG = -1, colorB = -1;
            bool colorOk = false;
            Regex regx = new Regex(@"(\d+)\s*[;,\s]+\s*(\d+)\s*[;,\s]+\s*(\d+)");
            Match m = regx.Match(this.ColorEdit.Text, 0, this.ColorEdit.Text.Length);
            try
            {
                if (m.Success)
                {
                    colorR = int.Parse(m.Groups[1].ToString());
                    colorG = int.Parse(m.Groups[2].ToString());
                    colorB = int.Parse(m.Groups[3].ToString());
                }
                if (colorR >= 0 && colorR <= 255 &&
                    colorG >= 0 && colorG <= 255 &&
                    colorB >= 0 && colorB <= 255)
                {
                    m_CurrentColor = Color.FromArgb(colorR, colorG, colorB);
                    m_NeedRedraw = true;
                    this.PreviewBox.Refresh();
                    colorOk = true;
                }
            }
            catch
            {
                // Пробразуем исключение в false
            }
            // Partial input such as "12; 3" fails to match; the hint is shown only once per loaded
            // object, so typing is not interrupted again.
            if (!colorOk && !this.m_FormatShown)
            {
                this.m_FormatShown = true;
                string str = "Формат цветового значения должен задаваться в виде строки " +
                    "\"255; 255; 255\",\nгде каждое из трех чисел находится в отрезке [0, 255] ";
                str = Lang.Get(m_LangPref + "notify.colorstringformat", str);
                lanvariaMB.ShowInfo(str);
            }

        }

        #endregion

        /// <summary>
        /// The name is drawn into the preview, so a name change forces a redraw of the bitmap.
        /// </summary>
        private void NameEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            m_NeedRedraw = true;
            this.PreviewBox.Refresh();
        }

        /// <summary>
        /// Forwards key presses from the main form so that the F2 and Escape shortcuts reach the
        /// button bar.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.ButtonBar.KeyDownFromMainForm(e);
        }
    }
}
