using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Projects.Controls
{
    public class CCProjectUResults : UserControl, IClientControl
    {
        private System.ComponentModel.Container components = null;

        private lanvariaLabel lblHeader;
        private lanvariaLabel lblListType;

        private lanvariaRadioBox rUCommon;
        private lanvariaRadioBox rUProject;
        private lanvariaRadioBox rUAll;

        private lanvariaButton btnAdd;
        private lanvariaButton btnDelete;

        private lanvariaLabel lblGrid;
        private lanvariaGridUI gridTable;
        private ORepositoryItemTextBox txtEdit;

        private EColorGroup m_ColorGroup = EColorGroup.Gray;
        private string m_LangPref = "cli.modules.cc.projects.userresults.";

        public CCProjectUResults()
        {
            InitializeComponent();
            InitializeGridControl();

            //#Альтернативные пользовательские статусы задач:
            //#Режим вывода:
            //#Общие статусы call-центра
            //#Индивидуальные статусы для проекта
            //#Индивидуальные и общие статусы
            SetLanguage();

            btnAdd.UseColorGroup = true;
            btnAdd.ColorGroup = m_ColorGroup;

            btnDelete.UseColorGroup = true;
            btnDelete.ColorGroup = m_ColorGroup;

            rUCommon.UseColorGroup = true;
            rUCommon.ColorGroup = m_ColorGroup;

            rUProject.UseColorGroup = true;
            rUProject.ColorGroup = m_ColorGroup;

            rUAll.UseColorGroup = true;
            rUAll.ColorGroup = m_ColorGroup;

            gridTable.ColorGroup = m_ColorGroup;
            txtEdit.ColorGroup = m_ColorGroup;

            rUCommon.Checked = true;

            //cli.modules.cc.projects.userresults.
            //colid=Код
            //coltext=Значение
            //coltasktype=Тип задачи
            //colresulttype=Тип результата

            m_ColumnCaptions["id"] = Lang.Get(m_LangPref + "colid", "Код");
            m_ColumnCaptions["name"] = Lang.Get(m_LangPref + "coltext", "Значение");
            m_ColumnCaptions["isoutput"] = Lang.Get(m_LangPref + "coltasktype", "Тип задачи");
            m_ColumnCaptions["success"] = Lang.Get(m_LangPref + "colresulttype", "Тип результата");

            m_ColumnWidths["id"] = 30;
            m_ColumnWidths["name"] = 200;
            m_ColumnWidths["isoutput"] = 70;
            m_ColumnWidths["success"] = 70;

            m_ColumnVisible["isdefault"] = false;
            m_ColumnVisible["projectid"] = false;

            string inout = Lang.Get(m_LangPref + "tin", "Входящая");
            string outp = Lang.Get(m_LangPref + "tout", "Исходящая");
            string isok = Lang.Get(m_LangPref + "tsuccess", "Успех");
            string nook = Lang.Get(m_LangPref + "tnosuccess", "Неудача");

            ORepositoryItemComboBox rit = new ORepositoryItemComboBox();
            m_ColumnEditors["success"] = rit;
            rit.Properties.Items.Add(new CComboTextBool(false, isok, nook));
            rit.Properties.Items.Add(new CComboTextBool(true, isok, nook));
            rit.Properties.DropDownRows = rit.Properties.Items.Count;

            ORepositoryItemComboBox rin = new ORepositoryItemComboBox();
            m_ColumnEditors["isoutput"] = rin;

            rin.Properties.Items.Add(new CComboTextBool(false, outp, inout));
            rin.Properties.Items.Add(new CComboTextBool(true, outp, inout));
            rin.Properties.DropDownRows = rin.Properties.Items.Count;
        }

        private void InitializeGridControl()
        {
            txtEdit = new ORepositoryItemTextBox();

            gridTable.CustomUnboundColumnData += new OGrid2.CustomColumnDataEventHandler(gridTable_CustomUnboundColumnData);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.lblGrid = new galriTra.Controls.lanvariaLabel();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.lblListType = new galriTra.Controls.lanvariaLabel();
            this.rUCommon = new galriTra.Controls.lanvariaRadioBox();
            this.rUProject = new galriTra.Controls.lanvariaRadioBox();
            this.rUAll = new galriTra.Controls.lanvariaRadioBox();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.gridTable = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblGrid
            // 
            this.lblGrid.AutoSize = true;
            this.lblGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblGrid.ForeColor = System.Drawing.Color.Black;
            this.lblGrid.Location = new System.Drawing.Point(16, 128);
            this.lblGrid.Name = "lblGrid";
            this.lblGrid.Size = new System.Drawing.Size(189, 13);
            this.lblGrid.TabIndex = 12;
            this.lblGrid.Text = "#Список индивидуальных статусов:";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.ForeColor = System.Drawing.Color.Black;
            this.lblHeader.Location = new System.Drawing.Point(16, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(276, 13);
            this.lblHeader.TabIndex = 12;
            this.lblHeader.Text = "#Альтернативные пользовательские статусы задач:";
            // 
            // lblListType
            // 
            this.lblListType.AutoSize = true;
            this.lblListType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblListType.ForeColor = System.Drawing.Color.Gray;
            this.lblListType.Location = new System.Drawing.Point(28, 43);
            this.lblListType.Name = "lblListType";
            this.lblListType.Size = new System.Drawing.Size(93, 13);
            this.lblListType.TabIndex = 12;
            this.lblListType.Text = "#Режим вывода:";
            // 
            // rUCommon
            // 
            this.rUCommon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rUCommon.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.rUCommon.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUCommon.Diameter = 14;
            this.rUCommon.DisabledColor = System.Drawing.Color.LightGray;
            this.rUCommon.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rUCommon.GrayText = "";
            this.rUCommon.Location = new System.Drawing.Point(189, 40);
            this.rUCommon.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUCommon.Name = "rUCommon";
            this.rUCommon.Size = new System.Drawing.Size(443, 24);
            this.rUCommon.TabIndex = 10;
            this.rUCommon.Text = "#Общие статусы call-центра";
            this.rUCommon.UseColorGroup = false;
            this.rUCommon.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
            // 
            // rUProject
            // 
            this.rUProject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rUProject.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.rUProject.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUProject.Diameter = 14;
            this.rUProject.DisabledColor = System.Drawing.Color.LightGray;
            this.rUProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rUProject.GrayText = "";
            this.rUProject.Location = new System.Drawing.Point(189, 64);
            this.rUProject.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUProject.Name = "rUProject";
            this.rUProject.Size = new System.Drawing.Size(443, 24);
            this.rUProject.TabIndex = 11;
            this.rUProject.Text = "#Индивидуальные статусы для проекта";
            this.rUProject.UseColorGroup = false;
            this.rUProject.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
            // 
            // rUAll
            // 
            this.rUAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rUAll.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.rUAll.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUAll.Diameter = 14;
            this.rUAll.DisabledColor = System.Drawing.Color.LightGray;
            this.rUAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rUAll.GrayText = "";
            this.rUAll.Location = new System.Drawing.Point(189, 88);
            this.rUAll.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rUAll.Name = "rUAll";
            this.rUAll.Size = new System.Drawing.Size(443, 24);
            this.rUAll.TabIndex = 12;
            this.rUAll.Text = "#Индивидуальные и общие статусы";
            this.rUAll.UseColorGroup = false;
            this.rUAll.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(544, 144);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.ShowFocusRect = true;
            this.btnAdd.Size = new System.Drawing.Size(88, 24);
            this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnAdd.TabIndex = 21;
            this.btnAdd.Text = "#Добавить";
            this.btnAdd.UseColorGroup = false;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnDelete.BackColor3 = System.Drawing.Color.White;
            this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(544, 176);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.ShowFocusRect = true;
            this.btnDelete.Size = new System.Drawing.Size(88, 24);
            this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnDelete.TabIndex = 22;
            this.btnDelete.Text = "#Удалить";
            this.btnDelete.UseColorGroup = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // gridTable
            // 
            this.gridTable.AllowColumnResize = true;
            this.gridTable.AllowSort = true;
            this.gridTable.AllowToolTip = false;
            this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridTable.BackColor = System.Drawing.Color.White;
            this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.BorderWidth = 1;
            this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridTable.DataSource = null;
            this.gridTable.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridTable.DisabledForeColor = System.Drawing.Color.Gray;
            this.gridTable.DrawLines = false;
            this.gridTable.FocusedColumn = null;
            this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.HeaderHeight = 22;
            this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridTable.LoadColumnWidthFromRegistry = true;
            this.gridTable.Location = new System.Drawing.Point(16, 144);
            this.gridTable.MultiSelect = false;
            this.gridTable.Name = "gridTable";
            this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridTable.Size = new System.Drawing.Size(520, 168);
            this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridTable.TabIndex = 23;
            this.gridTable.TopPixel = 0;
            this.gridTable.TopRowIndex = 0;
            // 
            // CCProjectUResults
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridTable);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.rUCommon);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblListType);
            this.Controls.Add(this.rUProject);
            this.Controls.Add(this.rUAll);
            this.Controls.Add(this.lblGrid);
            this.Name = "CCProjectUResults";
            this.Size = new System.Drawing.Size(648, 320);
            this.SizeChanged += new System.EventHandler(this.CCProjectUResults_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void SetLanguage()
        {
            //cli.modules.cc.projects.userresults.
            //statelist
            //header
            //listtype
            //rcommon
            //rproject
            //rall
            //cli.buttons.add
            //cli.buttons.delete

            lblGrid.Text = Lang.Get(m_LangPref + "statelist", "Список индивидуальных статусов:");
            lblHeader.Text = Lang.Get(m_LangPref + "header", "Альтернативные пользовательские статусы задач:");
            lblListType.Text = Lang.Get(m_LangPref + "listtype", "Режим вывода:");
            rUCommon.Text = Lang.Get(m_LangPref + "rcommon", "Общие статусы call-центра");
            rUProject.Text = Lang.Get(m_LangPref + "rproject", "Индивидуальные статусы для проекта");
            rUAll.Text = Lang.Get(m_LangPref + "rall", "Индивидуальные и общие статусы");
            btnAdd.Text = Lang.Get("cli.buttons.add", "Добавить");
            btnDelete.Text = Lang.Get("cli.buttons.delete", "Удалить");
        }

        public TaskProject Project
        {
            set
            {
                if (value == null) return;

                switch ((TaskProject.EUserResultMode)value.UserResultMode)
                {
                    case TaskProject.EUserResultMode.CommonOnly:
                        rUCommon.Checked = true;
                        break;
                    case TaskProject.EUserResultMode.ProjectOnly:
                        rUProject.Checked = true;
                        break;
                    case TaskProject.EUserResultMode.ProjectWithCommon:
                        rUAll.Checked = true;
                        break;
                }

                //Grid
                RefreshTable(value.Id);

                rUCommon.Focus();
            }
        }

        public void FillProjectBySelected(ref TaskProject tp)
        {
            if (rUCommon.Checked)
            {
                tp.UserResultMode = TaskProject.EUserResultMode.CommonOnly;
            }
            else if (rUProject.Checked)
            {
                tp.UserResultMode = TaskProject.EUserResultMode.ProjectOnly;
            }
            else if (rUAll.Checked)
            {
                tp.UserResultMode = TaskProject.EUserResultMode.ProjectWithCommon;
            }

            SaveDataFromTable(tp.Id);
        }

        private void CCProjectUResults_SizeChanged(object sender, EventArgs e)
        {
            int h = this.Height - 173;
            gridTable.Height = Math.Min(h, 320);
        }

        private bool m_rUSelfChanged = false;

        private void rU_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rUSelfChanged) return;

            lanvariaRadioBox rU = sender as lanvariaRadioBox;

            m_rUSelfChanged = true;

            rUCommon.Checked = false;
            rUProject.Checked = false;
            rUAll.Checked = false;
            rU.Checked = true;

            m_rUSelfChanged = false;

            bool visi = ((rU == rUProject) || (rU == rUAll));
            lblGrid.Visible = gridTable.Visible = btnAdd.Visible = btnDelete.Visible = visi;
        }

        // Grid

        private System.Collections.Hashtable m_ColumnCaptions = new System.Collections.Hashtable();
        private System.Collections.Hashtable m_ColumnWidths = new System.Collections.Hashtable();
        private System.Collections.Hashtable m_ColumnVisible = new System.Collections.Hashtable();
        private System.Collections.Hashtable m_ColumnEditors = new System.Collections.Hashtable();

        private void RefreshTable(System.Guid idproject)
        {
            DataTable dt = ClientStatic.CP.CallCenter_Project_GetProjectUserResults(idproject);

            try
            {
                gridTable.DataSource = null;

                ArrayList arCol = new ArrayList();

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    DataColumn dc = dt.Columns[i];
                    string cname = dc.ColumnName;
                    string cname_l = cname.ToLower();

                    OGrid2.CDataColumn gc = new OGrid2.CDataColumn();
                    gc.Caption = cname;
                    gc.FieldName = cname;
                    gc.Width = 100;

                    string cap = m_ColumnCaptions[cname_l] as string;
                    if (cap != null)
                    {
                        gc.Caption = cap;
                    }
                    gc.Tag = cname;

                    if (m_ColumnVisible.Contains(cname_l))
                    {
                        bool visi = (bool)m_ColumnVisible[cname_l];
                        gc.Visible = visi;
                        if (!visi) continue;
                    }

                    if (m_ColumnWidths.Contains(cname_l))
                    {
                        int wi = (int)m_ColumnWidths[cname_l];
                        gc.Width = wi;
                    }

                    if (m_ColumnEditors.Contains(cname_l))
                    {
                        IRepositoryItem rep = m_ColumnEditors[cname_l] as IRepositoryItem;
                        gc.ColumnEdit = rep;

                        if (rep is ORepositoryItemComboBox)
                        {
                            var combo = rep as ORepositoryItemComboBox;
                            combo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                            combo.UseColorGroup = true;
                            combo.ColorGroup = this.m_ColorGroup;
                        }
                    }
                    else
                    {
                        gc.ColumnEdit = txtEdit;
                    }

                    arCol.Add(gc);
                }

                OGrid2.CDataColumn[] cols = new OGrid2.CDataColumn[arCol.Count];
                for (int i = 0; i < arCol.Count; i++)
                {
                    cols[i] = arCol[i] as OGrid2.CDataColumn;
                }
                gridTable.Columns = cols;

                gridTable.DataSource = dt;

                gridTable.SortColumn(0, true);
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        private void SaveDataFromTable(System.Guid idproject)
        {
            gridTable.CloseEditor();

            bool needsave = false;
            DataTable dt = gridTable.DataSource as DataTable;
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    if (dr.RowState != DataRowState.Unchanged)
                    {
                        needsave = true;
                    }
                }

                if (needsave && ClientStatic.User.RightIsSet("CCProjects_Save"))
                {
                    ClientStatic.CP.CallCenter_Project_SaveProjectUserResults(idproject, dt);
                }
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            DataTable dt = gridTable.DataSource as DataTable;
            DataRow dr = dt.NewRow();

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                object v = null;

                var tp = dt.Columns[i].DataType;

                if (tp == typeof(string)) v = "";
                else if (tp == typeof(bool)) v = false;
                else if (tp == typeof(Int32)) v = 0;
                else if (tp == typeof(decimal)) v = (int)0;
                else if (tp == typeof(System.Guid)) v = System.Guid.Empty;

                dr[dt.Columns[i].ColumnName] = v;
            }

            dt.Rows.Add(dr);

            int newrowpos = dt.Rows.Count - 1;
            gridTable.DataSource = dt;

            gridTable.FocusedRowHandle = gridTable.GetRowHandle(newrowpos);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            int h = gridTable.FocusedRowHandle;
            if (!gridTable.IsValidRowHandle(h)) return;

            gridTable.DeleteRow(h);

            if ((gridTable.RowCount > 0) && gridTable.IsValidRowHandle(h))
            {
                gridTable.FocusedRowHandle = h;
            }
        }

        private void gridTable_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e)
        {
            try
            {
                if (e.IsGetData)
                {
                    string fname = e.Column.Tag as string;
                    if (m_ColumnEditors.Contains(fname.ToLower()))
                    {
                        DataRowView drv = gridTable.GetRow(e.RowHandle) as DataRowView;
                        if (drv == null) return;

                        object v = drv.Row[fname];

                        IRepositoryItem rep = m_ColumnEditors[fname.ToLower()] as IRepositoryItem;
                        if (rep is ORepositoryItemComboBox)
                        {
                            ORepositoryItemComboBox reps = rep as ORepositoryItemComboBox;
                            if (reps.Properties.Items.Count > 0)
                            {
                                IComboTextField ci = reps.Properties.Items[0] as IComboTextField;

                                e.Value = ci.GetText(v);
                            }
                        }
                    }
                }
                else if (e.IsSetData)
                {
                    string fname = e.Column.Tag as string;
                    if (m_ColumnEditors.Contains(fname.ToLower()))
                    {
                        object val = e.Value;

                        if (e.Value is IComboTextField)
                        {
                            val = (e.Value as IComboTextField).GetCurrentValue();
                        }

                        e.Value = val;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        //IClientControl Members
        public void ClientShow()
        {
        }

        public void ClientHide()
        {
        }
    }
}
