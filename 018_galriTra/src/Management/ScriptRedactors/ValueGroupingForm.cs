/*
 * Dialog for editing a list of value-to-group pairs in a two-column grid, with one column for the
 * item text and one for its group code. The caller sets Items, which stores the result of
 * GetAnotherExample. The caller then calls PrepareShowing, which copies each pair into GridRowVG
 * rows held in the ArrayList ds that is bound to the grid. Add, Insert and Delete buttons edit ds
 * directly, and the group column's combo box rebuilds its choices from all rows each time it
 * opens. Reading Items calls UpdateValue, which rebuilds the pairs from ds and drops repeated item
 * values.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;

#endregion

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Summary description for ValueGroupingForm.
    /// </summary>
    public class ValueGroupingForm : PropertyForm
    {
        /// <summary>
        /// Hint label whose position and size are computed in the constructor by measuring its
        /// text, replacing the designer values.
        /// </summary>
        lanvariaLabel yandexhint;
        PictureBox yandexbox;
        private lanvariaButton BtnAdd;
        private lanvariaButton BtnDel;
        private lanvariaLabel lblHeader;
        private lanvariaButton BtnInsert;
        ORepositoryItemTextBox TextEdit;
        ORepositoryItemComboBox GroupEdit;
        private lanvariaGridUI Grid;
        private System.ComponentModel.Container components;
        private galriTra.Controls.OGrid2.CDataColumn colItem;
        private galriTra.Controls.OGrid2.CDataColumn colGroup;
        //---
        public CValueGroupCollProp Items
        {
            // Calls UpdateValue first, so the returned collection reflects the current grid rows;
            // this needs ds, which exists only after PrepareShowing has run.
            get
            {
                UpdateValue();
                return this.m_Items;
            }
            set
            {
                // A null value yields an empty collection, so PrepareShowing can iterate Pairs
                // without a null check.
                if (value == null)
                {
                    this.m_Items = new CValueGroupCollProp();
                }
                else
                {
                    // Keeps the object returned by GetAnotherExample rather than the passed
                    // collection, and later edits go to that object.
                    this.m_Items = (CValueGroupCollProp)value.GetAnotherExample();
                }
            }
        }
        public ArgumentForm ArgForm
        {
            get { return this.m_ArgForm; }
            set { m_ArgForm = value; }
        }

        public CScriptHandle ScriptH
        {
            get { return this.m_ScriptH; }
            set { m_ScriptH = value; }
        }

        public EVarType VarType
        {
            set { this.m_VarType = value; }
        }

        public EArgumentType ArgType
        {
            set { this.m_ArgType = value; }
        }
        /// <summary>
        /// Replaces the tab caption that the constructor sets from the header language key, so it
        /// takes effect only when called after construction.
        /// </summary>
        public void SetCaption(string caption)
        {
            Tab.Caption = caption;
        }
        public void EnableYandexBottom(bool enable)
        {
        }


        EVarType m_VarType = EVarType.Text;
        EArgumentType m_ArgType = EArgumentType.String;
        private CValueGroupCollProp m_Items;
        private ArgumentForm m_ArgForm;
        private CScriptHandle m_ScriptH;
        /// <summary>
        /// Working list of GridRowVG rows bound to the grid; it is null until PrepareShowing
        /// creates it, and m_Items is refreshed from it only by UpdateValue.
        /// </summary>
        private ArrayList ds;
        protected EColorGroup m_ColorGroup;

        /// <summary>
        /// Prefix for every Lang.Get key used here; the second argument of each Lang.Get call is
        /// the fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.valuegrouping.";

        /// <summary>
        /// ctor
        /// </summary>
        public ValueGroupingForm(EColorGroup cg)
        {
            // Required for Windows Form Designer support.
            InitializeComponent();
            // Order matters: InitializeComponent creates Grid and the buttons,
            // InitializeGridControl creates colItem and colGroup, and only then can SetLanguage
            // set the column captions.
            InitializeGridControl();
            SetLanguage();
            KeyPreview = false;
            this.m_ColorGroup = cg;
            // The color group's integer value indexes ClientColors.c_MainColor, and the same group
            // is pushed to every button, the grid and both editors so they share one palette.
            Tab.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.BtnOk.UseColorGroup = true;
            this.BtnOk.ColorGroup = this.m_ColorGroup;
            this.BtnCancel.UseColorGroup = true;
            this.BtnCancel.ColorGroup = this.m_ColorGroup;
            this.Grid.ColorGroup = this.m_ColorGroup;
            this.BtnAdd.UseColorGroup = true;
            this.BtnAdd.ColorGroup = this.m_ColorGroup;
            this.BtnDel.UseColorGroup = true;
            this.BtnDel.ColorGroup = this.m_ColorGroup;
            this.BtnInsert.UseColorGroup = true;
            this.BtnInsert.ColorGroup = this.m_ColorGroup;
            TextEdit.ColorGroup = this.m_ColorGroup;
            GroupEdit.UseColorGroup = true;
            GroupEdit.ColorGroup = this.m_ColorGroup;
            this.UpdateSizes();
            this.Tab.Caption = Lang.Get(this.m_LangPref + "header", "Группировка вариантов");
            {
                Image img2 = XmlResource.GetImageByName("ICON_speechkit_yandexsmall");
                this.yandexbox.Image = img2;
                this.yandexbox.Size = img2.Size;
                // Places the picture so its bottom ends 2 pixels below the bottom of BtnOk.
                this.yandexbox.Top = this.BtnOk.Bottom - this.yandexbox.Height+2;
                string yandexInfo = Lang.Get(this.m_LangPref + "yandexhint", "Доступ к сервису распознавания Yandex SpeechKit Cloud задается в общих настройках");
                int textBoxSpace = this.BtnOk.Left - this.yandexbox.Right;
                 // Width available for the hint between the picture and BtnOk, less 32 pixels of
                 // margin and capped at 208; for instance, with BtnOk.Left at 279 and
                 // yandexbox.Right at 112, the space is 167 and panelWidth is 135.
                 int panelWidth = Math.Min(textBoxSpace - 32, 208); //208 = 336 - 128
                    // The hint starts 16 pixels right of the picture; the fallback branches below
                    // may move it 8 pixels left.
                    int startWidth = this.yandexbox.Right + 16;
                    int startHeight = this.yandexbox.Top ;
                    int textWidth = 0;
                    int textHeight = 0;
                    {
                        // This Graphics is used only to measure the text and is disposed at the
                        // end of the block.
                        using (Graphics gr = Graphics.FromHwnd(ClientStatic.MainForm.Handle))
                        {
                            int wdth = panelWidth;
                            int hght = 30;
                            int NumCharFit;
                            int NumLinesFit;
                            SizeF size;
                            // Fit loop: starting from panelWidth by 30, the box loses 4 pixels of
                            // height while the text would take more than two lines, and once it
                            // fits in two lines it gains 8 pixels of width until every character
                            // fits or MeasureString reports a negative count.
                            while (true)
                            {
                                size = new SizeF(wdth, hght);
                                size = gr.MeasureString(yandexInfo, this.yandexhint.Font, size, ClientStatic.SF_NearFar, out NumCharFit, out NumLinesFit);
                                if (NumLinesFit > 2)
                                {
                                    hght -= 4;
                                    continue;
                                }
                                if (NumCharFit >= yandexInfo.Length || NumCharFit < 0)
                                {
                                    break;
                                }
                                wdth += 8;
                            }
                            // The measured size is rounded up and padded by 3 pixels, and the
                            // label is then bottom-aligned with the picture.
                            textWidth = (int)Math.Ceiling(size.Width) + 3;
                            textHeight = (int)Math.Ceiling(size.Height) + 3;
                            startHeight = this.yandexbox.Bottom - textHeight;
                            // If the two-line text is wider than the panel, an overrun of up to 16
                            // pixels is absorbed by shifting the label 8 pixels left; a larger one
                            // triggers a second measurement.
                            if (panelWidth < textWidth)
                            {
                                // смещаем левее
                                if ((panelWidth + 16) >= textWidth)
                                {
                                    startWidth -= 8;
                                }
                                else
                                {
                                    //попробуем НизПрав - не сбоку, а ниже ОК
                                    wdth = panelWidth;
                                    // Same fit loop, but with a 40-pixel starting height, up to
                                    // three lines and the SF_NearNear format.
                                    hght = 40;
                                    while (true)
                                    {
                                        size = new SizeF(wdth, hght);
                                        size = gr.MeasureString(yandexInfo, this.yandexhint.Font, size, ClientStatic.SF_NearNear, out NumCharFit, out NumLinesFit);
                                        if (NumLinesFit > 3)
                                        {
                                            hght -= 4;
                                            continue;
                                        }
                                        if (NumCharFit >= yandexInfo.Length || NumCharFit < 0)
                                        {
                                            break;
                                        }
                                        wdth += 8;
                                    }
                                    textWidth = (int)Math.Ceiling(size.Width) + 3;
                                    textHeight = (int)Math.Ceiling(size.Height) + 3;
                                    // Bottom-aligned with the picture, but 3 pixels lower than in
                                    // the two-line case.
                                    startHeight = this.yandexbox.Bottom - textHeight + 3;
                                    // If the text is still too wide, the label moves 8 pixels left
                                    // and the panel gains 16 pixels, and any remaining excess is
                                    // cut by clamping the label width to the panel.
                                    if (panelWidth < textWidth)
                                    {
                                        startWidth -= 8;
                                        panelWidth += 16;
                                        //еще не добавили в Controls, поэтому родитель не домен и нельзя обращаться к FormPanelMain.Right, но мы приближенно ориентируемся на размер кнопки.
                                        if (panelWidth < textWidth)
                                        {
                                            textWidth = panelWidth;
                                        }
                                    }

                                }

                            }
                            // Geometry is applied after both measurement passes, so the designer
                            // location and size of the hint are always replaced.
                            this.yandexhint.Left = startWidth;
                            this.yandexhint.Width = textWidth;
                            this.yandexhint.Height = textHeight;
                            this.yandexhint.Top = startHeight;
                            this.yandexhint.Text = yandexInfo;
                            this.EnableYandexBottom(true);
                        }
                    }
            }


            //размещаем кнопки, 
            this.BtnAdd.Width = BtnDel.Width = this.BtnInsert.Width = this.BtnCancel.Width;
            // The side buttons take BtnCancel's width and left edge, so they line up in one column
            // above it.
            this.BtnAdd.Left = BtnDel.Left = this.BtnInsert.Left = this.BtnCancel.Left;
            
            
            // The grid stretches to 16 pixels short of the button column, and its height of 238
            // replaces the designer's 228.
            this.Grid.Width = this.BtnAdd.Left - 16 - this.Grid.Left;
            this.Grid.Height = 238;
        }


        //-------------------------------- INIT COMPONENT 

        private void InitializeGridControl()
        {
            // GroupEdit and TextEdit

            TextEdit = new ORepositoryItemTextBox();
            GroupEdit = new ORepositoryItemComboBox();

            // Sorted keeps the combo list alphabetical, and its items are rebuilt on every popup
            // by UpdateComboItems.
            GroupEdit.Properties.TextEditStyle = TextEditStyles.Standard;
            GroupEdit.Properties.Sorted = true;
            GroupEdit.QueryPopUp += this.GroupEdit_QueryPopUp;
            // column ItemValue
            colItem = new galriTra.Controls.OGrid2.CDataColumn("", "ItemValue");
            // Each column's second constructor argument names the GridRowVG property it shows; the
            // empty caption is filled in by SetLanguage.
            colItem.ColumnEdit = TextEdit;
            colItem.Width = 100;
            // column GroupValue
            colGroup = new galriTra.Controls.OGrid2.CDataColumn("", "GroupValue");
            colGroup.ColumnEdit = GroupEdit;
            colGroup.Width = 100;




            // aGrid
            Grid.AllowSort = false;
            // Sorting is turned off just above, overriding the designer's AllowSort = true, and
            // ResetSort clears any sort state after the columns are replaced.
            Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { colItem, colGroup };
            Grid.ResetSort();
            Grid.CustomDrawCell += this.Grid_CustomDrawCell;
            Grid.CustomUnboundColumnData += this.Grid_CustomUnboundColumnData;
        }

        private void Grid_CustomUnboundColumnData(object sender, galriTra.Controls.OGrid2.CustomColumnDataEventArgs e)
        {
        }
        private void GroupEdit_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.UpdateComboItems();
        }
        /// <summary>
        /// Builds the combo choices from the GroupValue of every row in ds. Each value passes
        /// through Utils.IsNullString with an empty fallback, the Hashtable keys drop repeats, and
        /// the list is sorted; for example, groups 2, 1, 2 give the choices 1 and 2. The editor
        /// text is then set to the focused row's group, or emptied when no row has focus.
        /// </summary>
        private void UpdateComboItems()
        {// варианты групп все группы из всех строк
            GridRowVG curRow = Grid.GetRow(Grid.FocusedRowHandle) as GridRowVG;
            // взять все GroupValue из ds, не дублируя, отсортировать
            var hashGroupValue = new Hashtable();
            for (int i = 0; i < this.ds.Count; i++)
            {
                GridRowVG grid_row = this.ds[i] as GridRowVG;
                if (grid_row != null)
                {
                    hashGroupValue[Utils.IsNullString(grid_row.GroupValue, "")] = true;
                }
            }
            var lst = new System.Collections.Generic.List<string>();
            foreach (DictionaryEntry de in hashGroupValue)
            {
                lst.Add((string)de.Key);
            }
            lst.Sort();
            GroupEdit.Properties.Items.Clear();
            for (int i = 0; i < lst.Count; i++)
            {
                GroupEdit.Properties.Items.Add(lst[i]);
            }
            if (curRow != null)
            {
                GroupEdit.Text = curRow.GroupValue;
            }
            else
            {
                GroupEdit.Text = "";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Texts starting with # are placeholders that SetLanguage replaces, and
        /// the constructor later overrides the grid's size and sort setting, the side buttons'
        /// color groups and the hint's geometry.
        /// </summary>
        private void InitializeComponent()
        {
            this.BtnAdd = new lanvariaButton();
            this.BtnDel = new lanvariaButton();
            this.lblHeader = new lanvariaLabel();
            this.BtnInsert = new lanvariaButton();
            this.Grid = new lanvariaGridUI();
            this.yandexbox = new System.Windows.Forms.PictureBox();
            this.yandexhint = new lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.yandexbox)).BeginInit();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Size = new System.Drawing.Size(529, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(279 , 354  );
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(390, 354);

            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(24, 330);
            this.BVL.Size = new System.Drawing.Size(508, 1);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.BtnAdd);
            this.MainPanel.Controls.Add(this.BtnDel);
            this.MainPanel.Controls.Add(this.BtnInsert);
            this.MainPanel.Controls.Add(this.lblHeader);
            this.MainPanel.Controls.Add(this.Grid);
            this.MainPanel.Size = new System.Drawing.Size(525, 291);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Controls.Add(this.yandexhint);
            this.FormPanelMain.Controls.Add(this.yandexbox);
            this.FormPanelMain.Size = new System.Drawing.Size(529, 409);
            this.FormPanelMain.Controls.SetChildIndex(this.Tab, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BtnOk, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BtnCancel, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.BVL, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.MainPanel, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.yandexbox, 0);
            this.FormPanelMain.Controls.SetChildIndex(this.yandexhint, 0);
            // 
            // BtnAdd
            // 
            this.BtnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnAdd.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnAdd.BackColor3 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnAdd.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.BtnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnAdd.Image = null;
            this.BtnAdd.Location = new System.Drawing.Point(419, 32);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.ShowFocusRect = true;
            this.BtnAdd.Size = new System.Drawing.Size(80, 24);
            this.BtnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnAdd.TabIndex = 2;
            this.BtnAdd.Text = "#Добавить";
            this.BtnAdd.UseColorGroup = false;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // BtnDel
            // 
            this.BtnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnDel.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnDel.BackColor3 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnDel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnDel.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.BtnDel.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnDel.Image = null;
            this.BtnDel.Location = new System.Drawing.Point(419, 96);
            this.BtnDel.Name = "BtnDel";
            this.BtnDel.ShowFocusRect = true;
            this.BtnDel.Size = new System.Drawing.Size(80, 24);
            this.BtnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnDel.TabIndex = 2;
            this.BtnDel.Text = "#Удалить";
            this.BtnDel.UseColorGroup = false;
            this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
            // 

            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(24, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(360, 16);
            this.lblHeader.TabIndex = 4;
            this.lblHeader.Text = "#Заполните таблицу переменных и аргументов:";
            // 
            // BtnInsert
            // 
            this.BtnInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnInsert.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnInsert.BackColor3 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.BtnInsert.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnInsert.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnInsert.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnInsert.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnInsert.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.BtnInsert.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnInsert.Image = null;
            this.BtnInsert.Location = new System.Drawing.Point(419, 64);
            this.BtnInsert.Name = "BtnInsert";
            this.BtnInsert.ShowFocusRect = true;
            this.BtnInsert.Size = new System.Drawing.Size(80, 24);
            this.BtnInsert.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnInsert.TabIndex = 2;
            this.BtnInsert.Text = "#Вставить";
            this.BtnInsert.UseColorGroup = false;
            this.BtnInsert.Click += new System.EventHandler(this.BtnInsert_Click);
            // 
            // Grid
            // 
            this.Grid.AllowColumnResize = true;
            this.Grid.AllowSort = true;
            this.Grid.AllowToolTip = false;
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.DisabledForeColor = System.Drawing.Color.Gray;
            this.Grid.DrawLines = false;
            this.Grid.FocusedColumn = null;
            this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(24, 32);
            this.Grid.MultiSelect = false;
            this.Grid.Name = "Grid";
            this.Grid.ScrollToFocusedRowAfterSort = true;
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.Grid.Size = new System.Drawing.Size(360, 228);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.TabIndex = 16;
            this.Grid.Text = "oGrid1";
            this.Grid.TopPixel = 0;
            this.Grid.TopRowIndex = 0;
            // 
            // yandexbox
            // 
            this.yandexbox.Location = new System.Drawing.Point(24, 346);
            this.yandexbox.Name = "yandexbox";
            this.yandexbox.Size = new System.Drawing.Size(88, 40);
            this.yandexbox.TabIndex = 5;
            this.yandexbox.TabStop = false;
            // 
            // yandexhint
            // 

            this.yandexhint.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.yandexhint.ForeColor = System.Drawing.Color.Gray;
            this.yandexhint.Location = new System.Drawing.Point(128, 354);
            this.yandexhint.Margin = new System.Windows.Forms.Padding(0);
            this.yandexhint.Name = "yandexhint";
            this.yandexhint.Size = new System.Drawing.Size(134, 32);
            this.yandexhint.TabIndex = 6;
            this.yandexhint.Text = "#Доступ к сервису распознавания Yandex SpeechKit Cloud задается в общих настройках";
            // 
            // ValueGroupingForm
            // 
            this.ClientSize = new System.Drawing.Size(529, 409);
            this.Name = "ValueGroupingForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.yandexbox)).EndInit();
            this.ResumeLayout(false);

        }
//-------------------------------- INIT COMPONENT ENDED

        private void SetLanguage()
        {
            // Every text comes from Lang.Get with the fallback shown; the constructor sets the
            // hint text again with the same key.
            this.BtnAdd.Text = Lang.Get(this.m_LangPref + "btnadd", "Добавить");
            this.BtnDel.Text = Lang.Get(this.m_LangPref + "btndelete", "Удалить");
            this.BtnInsert.Text = Lang.Get(this.m_LangPref + "btninsert", "Вставить");
            this.colItem.Caption = Lang.Get(this.m_LangPref + "colitem", "Фраза");
            this.colGroup.Caption = Lang.Get(this.m_LangPref + "colgroup", "Код возврата");
            this.lblHeader.Text = Lang.Get(this.m_LangPref + "table", "Задайте список фраз для распознавания и коды группировки:");
            this.yandexhint.Text = Lang.Get(this.m_LangPref + "yandexhint", "Доступ к сервису распознавания Yandex SpeechKit Cloud задается в общих настройках");
        }

        /// <summary>
        /// Rebuilds ds from m_Items.Pairs with one GridRowVG per pair, in order, and rebinds the
        /// grid. m_Items must already be set through Items, or the loop throws on a null reference.
        /// The finally block keeps EndUpdate paired with BeginUpdate even if a pair fails to cast.
        /// </summary>
        public void PrepareShowing()
        {
            Grid.BeginUpdate();
            try
            {
                if (this.ds == null)
                {
                    this.ds = new ArrayList();
                }

                this.ds.Clear();
                Grid.DataSource = null;

                for (int i = 0; i < this.m_Items.Pairs.Count; i++)
                {
                    CValueGroup info = (CValueGroup)this.m_Items.Pairs[i];
                    GridRowVG row = new GridRowVG(info.ItemValue, info.GroupValue);
                    this.ds.Add(row);
                }
                Grid.DataSource = this.ds;
            }
            finally
            {
                Grid.EndUpdate();
            }
        }

        /// <summary>
        /// Replaces m_Items.Pairs with the grid rows in ds order. Values go through
        /// Utils.IsNullString with an empty fallback, and only the first row for each item value is
        /// kept: rows (yes, 1), (yes, 2), (no, 1) produce the pairs (yes, 1) and (no, 1). This
        /// needs ds, so it must follow PrepareShowing.
        /// </summary>
        public void UpdateValue()
        {
            this.m_Items.Pairs.Clear();
            Hashtable hashTable = new Hashtable();
            for (int i = 0; i < this.ds.Count; i++)
            {
                GridRowVG grid_row = this.ds[i] as GridRowVG;
                if (grid_row != null)
                {
                    string ItemValue = Utils.IsNullString(grid_row.ItemValue, "");
                    string GroupValue = Utils.IsNullString(grid_row.GroupValue, "");
                    if (!hashTable.Contains(ItemValue))
                    {
                        hashTable[ItemValue] = true;
                        CValueGroup ValItem = new CValueGroup(ItemValue, GroupValue);
                        this.m_Items.Pairs.Add(ValItem);
                    }
                }
            }
        }

        /// <summary>
        /// Appends an empty row and focuses it. An ArrayList raises no change events, so the data
        /// source is detached and reattached to make the grid pick up the new row.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            Grid.DataSource = null;
            this.ds.Add(new GridRowVG(null,null));
            Grid.DataSource = this.ds;
            Grid.FocusedRowHandle = this.ds.Count - 1;
        }
        /// <summary>
        /// Inserts an empty row before the focused one and focuses it. With no focused row the
        /// handle falls back to 0, and if that row is not found in ds the insert goes to the top of
        /// the list.
        /// </summary>
        private void BtnInsert_Click(object sender, EventArgs e)
        {
            int focusedrowhandle = Grid.FocusedRowHandle;
            if (focusedrowhandle < 0)
            {
                focusedrowhandle = 0;
            }
            GridRowVG focus_row = Grid.GetRow(focusedrowhandle) as GridRowVG;
            int pos = this.ds.IndexOf(focus_row);
            if (pos < 0)
            {
                pos = 0;
            }
            Grid.DataSource = null;
            this.ds.Insert(pos, new GridRowVG(null, null));
            Grid.DataSource = this.ds;
            Grid.FocusedRowHandle = pos;
        }
        /// <summary>
        /// Deletes the focused row through the grid and then refocuses the same handle, which now
        /// holds the following row; if the last row was deleted, the check fails and focus is left
        /// to the grid. Errors while refocusing are logged, not raised, and nothing happens when no
        /// row has focus.
        /// </summary>
        private void BtnDel_Click(object sender, EventArgs e)
        {
            int focusedrowhandle = Grid.FocusedRowHandle;
            if (focusedrowhandle < 0)
            {
                return;
            }

            GridRowVG focus_row = Grid.GetRow(focusedrowhandle) as GridRowVG;

            Grid.BeginDataUpdate();
            try
            {
                Grid.DeleteRow(focusedrowhandle);
            }
            finally
            {
                Grid.EndDataUpdate();
            }
            try
            {
                if (Grid.RowCount > focusedrowhandle)
                {
                    Grid.FocusedRowHandle = focusedrowhandle;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        /// <summary>
        /// Draws every cell in the grid font and shows the localized not-set text in gray for null
        /// values. New rows from Add and Insert start this way because they pass null to GridRowVG.
        /// Exceptions are logged rather than raised, so drawing continues.
        /// </summary>
        private void Grid_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            try
            {
                e.Appearance.Font = Grid.Font;
                if (e.CellValue == null)
                {
                    e.DisplayText = Lang.Get(m_LangPref + "notset", "<Не задано>");
                    e.Appearance.ForeColor = System.Drawing.Color.Gray;
                }
            }
            catch (Exception exp)
            {
                ClientStatic.Log(exp);
            }
        }
    }

    /// <summary>
    /// One editable grid row: an item value and the group it belongs to. The parameterless
    /// constructor starts both at empty strings, while the two-argument constructor stores what it
    /// is given, null included.
    /// </summary>
    public class GridRowVG
    {
        public string ItemValue
        {
            get
            {
                return this.m_ItemValue;
            }
            set
            {
                this.m_ItemValue = value;
            }
        }
        public string GroupValue
        {
            get
            {
                return this.m_GroupValue;
            }
            set
            {
                this.m_GroupValue = value;
            }
        }

        private string m_ItemValue = "";
        private string m_GroupValue = "";

        public GridRowVG()
        {
        }

        public GridRowVG(string item, string group)
        {
            this.m_ItemValue = item;
            this.m_GroupValue = group;
        }
    }
}
