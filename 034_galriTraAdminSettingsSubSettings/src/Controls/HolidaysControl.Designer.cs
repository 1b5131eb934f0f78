using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;

using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;


using galriTra;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    public class HolidaysControl : System.Windows.Forms.UserControl
    {
        #region   Локальные объекты

        private class Field
        {
            private DateTime _Date = DateTime.Now;
            public bool _Type = true;
            public string _Description = "";

            public DateTime Date
            {
                get { return _Date; }
                set { _Date = value; }
            }

            public bool Type
            {
                get { return _Type; }
                set { _Type = value; }
            }

            public string Description
            {
                get { return _Description; }
                set { _Description = value; }
            }
        }
        #endregion

        #region  Компоненты
        galriTra.Controls.lanvariaLabel lblCaption;
        galriTra.Controls.lanvariaComboBox2 ComboYears;
        galriTra.Controls.lanvariaButton ButtonAdd;
        galriTra.Controls.lanvariaButton ButtonDel;
        galriTra.Controls.lanvariaGridUI grdHoliday;

        #endregion

        static string m_LangPref = "cli.modules.admin.settings.holiday." ;


        galriTra.Controls.ORepositoryItemDateEdit cbxDate;
        galriTra.Controls.ORepositoryItemComboBox cbxType;
        galriTra.Controls.ORepositoryItemTextBox txtDescr;

        CDataColumn pDate;
        CDataColumn pType;
        CDataColumn pDescription;
        CDataColumn pNew;
        
        /// <summary>
        /// Признак модификации
        /// </summary>
        bool Modifed;

        ArrayList _Defaults = new ArrayList();
        CHolidaysObject _HolidaysSettings = new CHolidaysObject();

        galriTra.Controls.EColorGroup _ColorGroup;
        
        public HolidaysControl()
        {
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            
            cbxDate.UseColorGroup = true;
            cbxDate.ColorGroup = EColorGroup.Orange;
            txtDescr.ColorGroup = EColorGroup.Orange;
            cbxType.UseColorGroup = true;
            cbxType.ColorGroup = EColorGroup.Orange;

            ComboYears.Properties.Items.Clear();
            DateTime curdate = DateTime.Now;
            for (int i = -3; i < 4; i++)
                ComboYears.Properties.Items.Add(curdate.AddYears(i).Year.ToString());
            ComboYears.SelectedIndex = 3;


            galriTra.Controls.ORepositoryItemComboBox combtype = cbxType;
            combtype.Properties.Items.Clear();
            combtype.Properties.Items.Add(new CIntString(-1,      CHolidaysField.GetTypeString(true , -1)));
            combtype.Properties.Items.Add(new CIntString( 1,      CHolidaysField.GetTypeString(false,  1)));
            combtype.Properties.Items.Add(new CIntString( 2,      CHolidaysField.GetTypeString(false,  2)));
            combtype.Properties.Items.Add(new CIntString( 3,      CHolidaysField.GetTypeString(false,  3)));
            combtype.Properties.Items.Add(new CIntString( 4,      CHolidaysField.GetTypeString(false,  4)));
            combtype.Properties.Items.Add(new CIntString( 5,      CHolidaysField.GetTypeString(false,  5)));
            combtype.Properties.Items.Add(new CIntString( 6,      CHolidaysField.GetTypeString(false,  6)));
            combtype.Properties.Items.Add(new CIntString( 0,      CHolidaysField.GetTypeString(false,  0)));

        }

        void InitializeGridControl()
        {
            cbxDate = new galriTra.Controls.ORepositoryItemDateEdit();
            cbxDate.EditValueChanging += new lanvaria.UI.EditValueChangingEventHandler(cbxDate_EditValueChanging);
            cbxDate.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cbxType = new galriTra.Controls.ORepositoryItemComboBox();
            txtDescr = new galriTra.Controls.ORepositoryItemTextBox();

            // pDate
            pDate = new CDataColumn("", "Date");
            pDate.ColumnEdit = cbxDate;

            // pType
            pType = new CDataColumn("", "TypeField");
            pType.ColumnEdit = cbxType;

            // pDescription
            pDescription = new CDataColumn("", "Description");
            pDescription.ColumnEdit = txtDescr;

            // pNew
            pNew = new CDataColumn("", "IsNew");
            pNew.Visible = false;


            // oGrid1
            this.grdHoliday.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {pDate,pType,pDescription,pNew};
            this.grdHoliday.SortColumn(pDate,true);
            this.grdHoliday.CustomUnboundColumnData += new galriTra.Controls.OGrid2.CustomColumnDataEventHandler(this.grdHoliday_CustomUnboundColumnData);
            this.grdHoliday.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.grdHoliday_CustomDrawCell);
            this.grdHoliday.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.grdHoliday_ShowingEditor);
            this.grdHoliday.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(this.grdHoliday_SelectedIndexChanged);
            this.grdHoliday.CellValueChanged += new galriTra.Controls.OGrid2.CellValueChangedEventHandler(this.grdHoliday_CellValueChanged);
            this.grdHoliday.Resize += new EventHandler(grdHoliday_Resize);
        }
        

        #region ---------------   Вспомогательные компоненты   ----------------

            private System.ComponentModel.Container components = null;

            /// <summary>
            /// Освободить все используемые ресурсы.
            /// </summary>
            /// <param name="disposing">истинно, если управляемый ресурс должен быть уничтожен; иначе ложно.</param>
            protected override void Dispose( bool disposing )
            {
                if( disposing )
                {
                    if(components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose( disposing );
            }

        #endregion
        #region ---------------   Windows Form Designer generated code   ----------------

            /// <summary>
            ///  Required method for Designer support - do not modify
            ///  the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.lblCaption = new galriTra.Controls.lanvariaLabel();
                this.ComboYears = new galriTra.Controls.lanvariaComboBox2();
                this.ButtonAdd = new galriTra.Controls.lanvariaButton();
                this.ButtonDel = new galriTra.Controls.lanvariaButton();
                this.grdHoliday = new galriTra.Controls.lanvariaGridUI();
                this.SuspendLayout();

                //  lblCaption
                this.lblCaption.AutoSize = true;
                this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
                this.lblCaption.ForeColor = System.Drawing.Color.Gray;
                this.lblCaption.Location = new System.Drawing.Point(7, 3);
                this.lblCaption.Name = "lblCaption";
                this.lblCaption.Size = new System.Drawing.Size(415, 16);
                this.lblCaption.TabIndex = 7;
                this.lblCaption.Text = "#Список праздников (нерабочих дней) и исключений из выходных дней на ... ";

                // ComboYears
                this.ComboYears.AutoSize = false;
                this.ComboYears.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
                this.ComboYears.EditValue = null;
                this.ComboYears.ForeColor = System.Drawing.Color.Black;
                this.ComboYears.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
                this.ComboYears.Location = new System.Drawing.Point(400, 0);
                this.ComboYears.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
                this.ComboYears.Name = "ComboYears";
                this.ComboYears.SelectedIndex = -1;
                this.ComboYears.SelectedItem = null;
                this.ComboYears.SelectedText = "";
                this.ComboYears.SelectionStart = 0;
                this.ComboYears.SelectionLength = 0;
                this.ComboYears.Size = new System.Drawing.Size(72, 19);
                this.ComboYears.TabIndex = 8;
                this.ComboYears.UseLeftDots = false;
                this.ComboYears.EditValueChanged += new System.EventHandler(this.ComboYears_EditValueChanged);

                // ButtonAdd
                this.ButtonAdd.Anchor = ((AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top));
                this.ButtonAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
                this.ButtonAdd.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
                this.ButtonAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
                this.ButtonAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
                this.ButtonAdd.BackColorPressedTop = System.Drawing.Color.Empty;
                this.ButtonAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
                this.ButtonAdd.ColorGroup = galriTra.Controls.EColorGroup.Green;
                this.ButtonAdd.DialogResult = System.Windows.Forms.DialogResult.None;
                this.ButtonAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
                this.ButtonAdd.Image = null;
                this.ButtonAdd.Location = new System.Drawing.Point(624, 21);
                this.ButtonAdd.Name = "ButtonAdd";
                this.ButtonAdd.ShowFocusRect = true;
                this.ButtonAdd.Size = new System.Drawing.Size(96, 24);
                this.ButtonAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                this.ButtonAdd.TabIndex = 9;
                this.ButtonAdd.Text = "#Добавить";
                this.ButtonAdd.UseColorGroup = false;
                this.ButtonAdd.Click += new System.EventHandler(this.ButtonAdd_Click);

                // ButtonDel
                this.ButtonDel.Anchor = ((AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top));
                this.ButtonDel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
                this.ButtonDel.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
                this.ButtonDel.BackColorPressedBorder = System.Drawing.Color.Empty;
                this.ButtonDel.BackColorPressedBottom = System.Drawing.Color.Empty;
                this.ButtonDel.BackColorPressedTop = System.Drawing.Color.Empty;
                this.ButtonDel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
                this.ButtonDel.ColorGroup = galriTra.Controls.EColorGroup.Green;
                this.ButtonDel.DialogResult = System.Windows.Forms.DialogResult.None;
                this.ButtonDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
                this.ButtonDel.Image = null;
                this.ButtonDel.Location = new System.Drawing.Point(624, 53);
                this.ButtonDel.Name = "ButtonDel";
                this.ButtonDel.ShowFocusRect = true;
                this.ButtonDel.Size = new System.Drawing.Size(96, 24);
                this.ButtonDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                this.ButtonDel.TabIndex = 10;
                this.ButtonDel.Text = "#Удалить";
                this.ButtonDel.UseColorGroup = false;
                this.ButtonDel.Click += new System.EventHandler(this.ButtonDel_Click);

                // grdHoliday
                this.grdHoliday.Anchor = ((System.Windows.Forms.AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top));
                this.grdHoliday.BackColor = System.Drawing.Color.White;
                this.grdHoliday.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
                this.grdHoliday.BorderWidth = 1;
                this.grdHoliday.ColorGroup = galriTra.Controls.EColorGroup.Green;
                this.grdHoliday.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
                this.grdHoliday.DataSource = null;
                this.grdHoliday.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
                this.grdHoliday.HeaderHeight = 22;
                this.grdHoliday.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
                this.grdHoliday.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
                this.grdHoliday.LoadColumnWidthFromRegistry = true;
                this.grdHoliday.Location = new System.Drawing.Point(8, 21);
                this.grdHoliday.Name = "grdHoliday";
                this.grdHoliday.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
                this.grdHoliday.Size = new System.Drawing.Size(608, 200);
                this.grdHoliday.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
                this.grdHoliday.TabIndex = 18;
                this.grdHoliday.Text = "oGrid1";

                // HolidaysControl
                this.Controls.Add(this.ButtonDel);
                this.Controls.Add(this.ButtonAdd);
                this.Controls.Add(this.ComboYears);
                this.Controls.Add(this.lblCaption);
                this.Controls.Add(this.grdHoliday);
                this.Name = "HolidaysControl";
                this.Size = new System.Drawing.Size(728, 221);
                this.ResumeLayout(false);

            }
        #endregion

        #region- Процедуры

        /// <summary>
        /// Установка языковых свойств
        /// </summary>
        void SetLanguage()
        {
            pDate.Caption = Lang.Get(m_LangPref+"date", "Дата");
            pType.Caption = Lang.Get(m_LangPref+"type", "Тип");
            pDescription.Caption = Lang.Get(m_LangPref+"description", "Описание");
            pNew.Caption = Lang.Get(m_LangPref+"new", "Новый");

            lblCaption.Text = Lang.Get(m_LangPref + "holidaylist", "Список праздников (нерабочих дней) и исключений из выходных дней на                              год:");
            ButtonAdd.Text = Lang.Get(m_LangPref+"add", "Добавить");
            ButtonDel.Text = Lang.Get(m_LangPref + "delete", "Удалить");
        }

        /// <summary>
        /// Объект праздников
        /// </summary>
        public CHolidaysObject Source
        {
            get
            {
                SaveChanged();
                return _HolidaysSettings;
            }
            set
            {
                // The designer's empty calendar (its resource) is not in the sources: none given is an empty one.
                _HolidaysSettings = value ?? new CHolidaysObject();
                _Defaults.Clear();
                for (int i = 0; i < _HolidaysSettings.Holidays.Count; i++)
                {
                    CHolidaysField fld = (CHolidaysField)_HolidaysSettings.Holidays[i];
                    if (fld.Default)
                        _Defaults.Add(new CHolidaysField(fld.Date, fld.Type, fld.AsDayOfWeek, fld.Description, fld.Default));
                }
                Modifed = false;
                UpdateGrid();
           }
        }

        /// <summary>
        /// Цветовая группа для интерфейсных компонент
        /// </summary>
        public galriTra.Controls.EColorGroup ColorGroup
        {
            set
            {
                _ColorGroup = value;
                ComboYears.UseColorGroup = true;
                ComboYears.ColorGroup = value;
                grdHoliday.ColorGroup = value;
                grdHoliday.BorderColor = ClientColors.c_MainColor[(int)value];
                ButtonAdd.UseColorGroup = true;
                ButtonAdd.ColorGroup = value;
                ButtonDel.UseColorGroup = true;
                ButtonDel.ColorGroup = value;
                cbxType.UseColorGroup = true;
                cbxType.ColorGroup = value;
                cbxDate.UseColorGroup = true;
                cbxDate.ColorGroup = value;
                txtDescr.ColorGroup = value;
            }
            get
            {
                return _ColorGroup;
            }
        }

        /// <summary>
        /// Текстовое значение текущего месяца
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        string Month(DateTime Date)
        {
            switch (Date.Month)
            {
                case 1: return Lang.Get("cli.enums.monthsgen.jan", "января");
                case 2: return Lang.Get("cli.enums.monthsgen.feb", "февраля");
                case 3: return Lang.Get("cli.enums.monthsgen.mar", "марта");
                case 4: return Lang.Get("cli.enums.monthsgen.apr", "апреля");
                case 5: return Lang.Get("cli.enums.monthsgen.may", "мая");
                case 6: return Lang.Get("cli.enums.monthsgen.jun", "июня");
                case 7: return Lang.Get("cli.enums.monthsgen.jul", "июля");
                case 8: return Lang.Get("cli.enums.monthsgen.aug", "августа");
                case 9: return Lang.Get("cli.enums.monthsgen.sep", "сентября");
                case 10: return Lang.Get("cli.enums.monthsgen.oct", "октября");
                case 11: return Lang.Get("cli.enums.monthsgen.nov", "ноября");
                case 12: return Lang.Get("cli.enums.monthsgen.dec", "декабря");
                default: return "";
            }
        }

        /// <summary>
        /// День недели текущей даты
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        string DOW(DateTime Date)
        {
            switch (Date.DayOfWeek)
            {
                case DayOfWeek.Sunday: return Lang.Get("cli.enums.dow.sun", "вс");
                case DayOfWeek.Monday: return Lang.Get("cli.enums.dow.mon", "пн"); 
                case DayOfWeek.Tuesday: return Lang.Get("cli.enums.dow.tue", "вт"); 
                case DayOfWeek.Wednesday: return Lang.Get("cli.enums.dow.wed", "ср"); 
                case DayOfWeek.Thursday: return Lang.Get("cli.enums.dow.thu", "чт"); 
                case DayOfWeek.Friday: return Lang.Get("cli.enums.dow.fri", "пт"); 
                case DayOfWeek.Saturday: return Lang.Get("cli.enums.dow.sat", "сб"); 
                default: return "";
            }
        }

        private void grdHoliday_Resize(object sender, EventArgs e)
        {
            grdHoliday.Columns[0].Width = 150;
            grdHoliday.Columns[1].Width = 200;
            grdHoliday.Columns[2].Width = grdHoliday.Width - 150 - 200;
        }

        void UpdateGrid()
        {
            grdHoliday.DataSource = null;
            int CurYear = int.Parse(ComboYears.Text);
            ArrayList Alist = new ArrayList();

            Hashtable holiday = new Hashtable();
            
            for (int i = 0; i < _HolidaysSettings.Holidays.Count; i++)
            {
                CHolidaysField fld = (CHolidaysField)_HolidaysSettings.Holidays[i];
                if (fld.Default)                
                {
                    CHolidaysField fld2 = new CHolidaysField();
                    fld2.Date = fld.Date.AddYears(CurYear - fld.Date.Year);
                    fld2.Type = fld.Type;
                    fld2.AsDayOfWeek = fld.AsDayOfWeek;
                    fld2.Description = fld.Description;
                    fld2.Default = fld.Default;
                    Alist.Add(fld2);
                    holiday[fld2.Date] = Alist.Count - 1;
                }
                else
                {
                    if (fld.Date.Year == CurYear)
                    {
                        CHolidaysField fld2 = new CHolidaysField();
                        fld2.Date = fld.Date.AddYears(CurYear - fld.Date.Year);
                        fld2.Type = fld.Type;
                        fld2.AsDayOfWeek = fld.AsDayOfWeek;
                        fld2.Description = fld.Description;
                        fld2.Default = fld.Default;
                        if (holiday.Contains(fld2.Date))
                        {
                            int index = (int)holiday[fld2.Date];
                            ((CHolidaysField)Alist[index]).Type = fld2.Type;
                            ((CHolidaysField)Alist[index]).AsDayOfWeek = fld2.AsDayOfWeek;
                        }
                        else
                            Alist.Add(fld2);                    
                    }
                }
            }
            grdHoliday.DataSource = Alist;
        }

        #endregion

        #region - События

        private void ComboYears_EditValueChanged(object sender, EventArgs e)
        {
            UpdateGrid();
        }




        private void cbxDate_EditValueChanging(object sender, lanvaria.UI.EditValueChangingEventArgs e)
        {

        }

        private void grdHoliday_CustomUnboundColumnData(object sender, galriTra.Controls.OGrid2.CustomColumnDataEventArgs e)
        {
            if ((e.Column == pDate) && (e.IsSetData))
            {
                int row = e.RowHandle;
                CHolidaysField field = grdHoliday.GetRow(row) as CHolidaysField;
                int iCurYear = int.Parse(ComboYears.Text);

                DateTime dl = (DateTime)e.Value;
                DateTime le = dl.AddYears(iCurYear - dl.Year);
                int i = grdHoliday.LocateByValue(0, pDate, le);
                if (i == grdHoliday.FocusedRowHandle)
                    i = grdHoliday.LocateByValue(i + 1, pDate, le);
                if ((i != grdHoliday.FocusedRowHandle) && grdHoliday.IsValidRowHandle(i))
                {
                    string strdate = le.Day.ToString() + " " + Month(le);
                    string s = "Выбранная дата уже присутствует в списке исключений ({0})";
                    s = Lang.Get(m_LangPref+"dateexists", s);
                    s = string.Format(s, strdate);
                    ClientStatic.Notify.ShowWarning(s);
                    e.Value = field.Date;
                    return;
                }
                e.Value = le;
                field.IsNew = false;
                Modifed = true;
                SaveChanged();
            }
        }

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            try
            {
                ArrayList Alist = (ArrayList)grdHoliday.DataSource;
                if (Alist == null)
                {
                    Alist = new ArrayList();
                    grdHoliday.DataSource = Alist;
                }
                int iCurYear = int.Parse(ComboYears.Text);
                DateTime curdate = new DateTime(iCurYear, 1, 1);
                CHolidaysField field = new CHolidaysField(curdate, true, 0, "", false);
                field.IsNew = true;
                Alist.Add(field);
                grdHoliday.DataSource = Alist;
                Modifed = true;
                SaveChanged();
                int i = grdHoliday.LocateByValue(0, pNew, true);
                if (i >= 0)
                    grdHoliday.FocusedRowHandle = i;

            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        private void ButtonDel_Click(object sender, EventArgs e)
        {
            int rhdl = grdHoliday.FocusedRowHandle;
            if (rhdl < 0)
                return;
            grdHoliday.DeleteRow(rhdl);
            UpdateEnabled();
            Modifed = true;
            SaveChanged();
        }


        public ArrayList ReturnValue()
        {

            if (Modifed)
            {
                ArrayList A = new ArrayList();
                ArrayList ADS = grdHoliday.DataSource as ArrayList;
                for (int i = 0; i < ADS.Count; i++ )
                {
                    CHolidaysField fld = (CHolidaysField)ADS[i];
                    if (!fld.Default)
                        A.Add(fld);
                    else
                        if (!fld.Type)
                            A.Add(fld); 
                }
                Modifed = false;
                return A;
            }
            else
                return null;
        }


        private void SaveChanged()
        {
            int CurYear = int.Parse(ComboYears.Text);
            for (int i = _HolidaysSettings.Holidays.Count - 1; i >= 0; i--)
            {
                CHolidaysField fld = (CHolidaysField)_HolidaysSettings.Holidays[i];
                if (!fld.Default)
                {
                    if (fld.Date.Year == CurYear)
                        _HolidaysSettings.Holidays.Remove(fld);
                }
            }

            ArrayList Alist = (ArrayList)grdHoliday.DataSource;
            int d = 0;
            for (int i = 0; i < Alist.Count; i++)
            {
                CHolidaysField fld = (CHolidaysField)Alist[i];
                if (!fld.Default)
                    _HolidaysSettings.Holidays.Add(fld);
                else if (fld.Type != ((CHolidaysField)_Defaults[d++]).Type)
                    _HolidaysSettings.Holidays.Add(new CHolidaysField(fld.Date, fld.Type, fld.AsDayOfWeek, fld.Description, false));
            }
        }

        private void grdHoliday_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            int rhdl = grdHoliday.GetDataSourceRowIndex(e.RowHandle);
            ArrayList Alist = (ArrayList)grdHoliday.DataSource;
            CHolidaysField fld = (CHolidaysField)Alist[rhdl];
            if (e.Column == pDate)
            {
                if (fld.Default)
                    e.Appearance.ForeColor = Color.Gray;
                else
                    e.Appearance.ForeColor = Color.Black;
                if (fld.Date.Year != 9999)
                    e.DisplayText = fld.Date.Day.ToString() + " " + Month(fld.Date) + ", " + DOW(fld.Date);
                else
                    e.DisplayText = "";
            }
            else if (e.Column == pType)
            {
                if (fld.Type)
                    e.Appearance.ForeColor = Color.FromArgb(200, 60, 60);
                else
                    e.Appearance.ForeColor = Color.Black;
            }
            else if (e.Column == pDescription)
            {
                if (fld.Default)
                    e.Appearance.ForeColor = Color.Gray;
                else
                    e.Appearance.ForeColor = Color.Black;
            }

            if (fld.IsNew)
            {
                e.Appearance.ForeColor = Color.Orange;
            }
        }

        private void grdHoliday_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
           CHolidaysField fld = (CHolidaysField)grdHoliday.GetRow(grdHoliday.FocusedRowHandle);
            switch (grdHoliday.FocusedColumn.FieldName)
            {
                case "Date": e.Cancel = fld.Default;
                    break;
                case "Description": e.Cancel = fld.Default;
                    break;
            }
        }


        private void grdHoliday_SelectedIndexChanged(object sender, galriTra.Controls.OGrid2.FocusedRowChangedEventArgs e)
        {
           UpdateEnabled();
        }

        void UpdateEnabled()
        {
            CHolidaysField fld = (CHolidaysField)grdHoliday.GetRow(grdHoliday.FocusedRowHandle);
            ButtonDel.Enabled = fld != null && !fld.Default;
        }

        private void grdHoliday_CellValueChanged(object sender, galriTra.Controls.OGrid2.CellValueChangedEventArgs e)
        {
            try
            {
                CHolidaysField field = grdHoliday.GetRow(e.RowHandle) as CHolidaysField;
                field.IsNew = false;
                Modifed = true;
                SaveChanged();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        #endregion

    }
}
