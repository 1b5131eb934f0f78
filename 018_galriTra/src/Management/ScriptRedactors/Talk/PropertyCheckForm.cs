/*
 * A dialog that edits one CObjectHDlgCheck in place: its name, its static message, a transfer
 * target and a grid of CCheckString variants. The caller sets CheckObject and then calls
 * CreateView, which fills the transfer list and snapshots the variants. OK commits edits, drops
 * blank variants and writes the text fields back. Closing the form only hides it, so the instance
 * is reused, and if OK was not pressed the snapshot is restored. The caller reads IsSelected to
 * tell whether the dialog was confirmed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.UI;

using System.ComponentModel;
using System.Drawing.Drawing2D;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using static galriTra.Controls.CProperties;
using lanvaria.Objects;

namespace galriTra.Management.ScriptRedactors.Talk
{
    public class PropertyCheckForm : lanvariaForm
    { // lanvariaForm
        private lanvariaTextEdit2 ObjectNameEdit;

        private lanvariaLabel lblName;
        private lanvariaLabel lblVariants;
        private OMultilineEditor SimpleTextEdit;
        private lanvariaLabel lblMessage;
        private lanvariaLabel lblTransfer;
        private lanvariaComboBox2 TransferEdit;

        private lanvariaButton CancelBtn;
        private lanvariaButton OKBtn;
        /// <summary>
        /// Edited directly: the grid's DataSource is this object's CheckVariants.Arr, so row edits,
        /// additions and deletions change it at once.
        /// </summary>
        private lanvaria.Service.ScriptLogicSpace.CObjectHDlgCheck m_CheckObject;

        public lanvaria.Service.ScriptLogicSpace.CObjectHDlgCheck CheckObject
        {
            get
            {
                return this.m_CheckObject;
            }
            set
            {
                this.m_CheckObject = value;
            }
        }

        /// <summary>
        /// Reset to false by CreateView and set to true by OK; the Closing handler uses it to
        /// decide whether to roll back.
        /// </summary>
        public bool IsSelected;

        public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH;

		private EColorGroup m_ColorGroup;

		private lanvariaButton AddBtn;
		private lanvariaButton DelBtn;
		private lanvariaBevel lanvariaBevel1;
		private lanvariaGridUI gridVals;

        /// <summary>
        /// Prefix for every Lang key; each Lang.Get call also passes a default text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";
        /// <summary>
        /// Placeholder text shown for empty labels; OK also treats a label equal to it as blank.
        /// </summary>
        private string m_Empty = "";
        /// <summary>
        /// Holds the same CCheckString objects the grid edits, so their labels are saved separately
        /// in m_SavedLabels, index for index.
        /// </summary>
        private ArrayList m_SavedVariants;
        private string[] m_SavedLabels;

		/// <summary>
		/// InitializeGridControl must run before SetLanguage and the txtEdit colouring, because
		/// both use colVal and txtEdit, which it creates.
		/// </summary>
		public PropertyCheckForm(EColorGroup cg)
		{
			InitializeComponent();
			InitializeGridControl();
			this.SetLanguage();
			this.m_ColorGroup = cg;
			this.gridVals.ColorGroup = this.m_ColorGroup;
			this.txtEdit.ColorGroup = this.m_ColorGroup;
			this.ObjectNameEdit.UseColorGroup = true;
			this.ObjectNameEdit.ColorGroup = m_ColorGroup;
			// The main colour table is indexed by the colour group's integer value.
			this.SimpleTextEdit.BorderColor = ClientColors.c_MainColor[(int) m_ColorGroup];
			this.SimpleTextEdit.Font = this.Font;
			this.TransferEdit.UseColorGroup = true;
			this.TransferEdit.ColorGroup = m_ColorGroup;
			this.lanvariaBevel1.LineColor = ClientColors.c_MainColor[(int) m_ColorGroup];
			this.OKBtn.UseColorGroup = true;
			this.OKBtn.ColorGroup = m_ColorGroup;
			this.CancelBtn.UseColorGroup = true;
			this.CancelBtn.ColorGroup = m_ColorGroup;
			this.AddBtn.UseColorGroup = true;
			this.AddBtn.ColorGroup = m_ColorGroup;
			this.DelBtn.UseColorGroup = true;
			this.DelBtn.ColorGroup = m_ColorGroup;
		}

        protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region OObjectForm
		private System.ComponentModel.Container components = null;
		#endregion

		private void InitializeComponent() {
			this.ObjectNameEdit = new lanvariaTextEdit2();
			this.lblName = new lanvariaLabel();
			this.lblVariants = new lanvariaLabel();
			this.SimpleTextEdit = new OMultilineEditor();
			this.lblMessage = new lanvariaLabel();
			this.lblTransfer = new lanvariaLabel();
			this.TransferEdit = new lanvariaComboBox2();
			this.CancelBtn = new lanvariaButton();
			this.OKBtn = new lanvariaButton();
			this.AddBtn = new lanvariaButton();
			this.DelBtn = new lanvariaButton();
			this.lanvariaBevel1 = new lanvariaBevel();
			this.gridVals = new lanvariaGridUI();
			this.SuspendLayout();
			this.ObjectNameEdit.AutoSize = false;
			this.ObjectNameEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.ObjectNameEdit.ColorGroup = EColorGroup.Green;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.ForeColor = Color.Black;
			this.ObjectNameEdit.Location = new Point(16, 30);
			this.ObjectNameEdit.MainColor = Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			this.ObjectNameEdit.SelectionLength = 0;
			this.ObjectNameEdit.SelectionStart = 0;
			this.ObjectNameEdit.Size = new Size(232, 19);
			this.ObjectNameEdit.TabIndex = 15;
			this.ObjectNameEdit.UseColorGroup = false;
			this.lblName.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblName.Location = new Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new Size(224, 15);
			this.lblName.TabIndex = 6;
			this.lblName.Text = "#Название элемента:";
			this.lblVariants.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblVariants.Location = new Point(16, 156);
			this.lblVariants.Name = "lblVariants";
			this.lblVariants.Size = new Size(400, 15);
			this.lblVariants.TabIndex = 32;
			this.lblVariants.Text = "#Предлагаемые варианты";
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Location = new Point(16, 74);
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.BackColor = Color.White;
			this.SimpleTextEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.SimpleTextEdit.Size = new Size(496, 67);
			this.SimpleTextEdit.TabIndex = 30;
			this.lblMessage.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblMessage.Location = new Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new Size(496, 15);
			this.lblMessage.TabIndex = 29;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			this.lblTransfer.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblTransfer.Location = new Point(280, 15);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new Size(224, 15);
			this.lblTransfer.TabIndex = 32;
			this.lblTransfer.Text = "#Переход:";
			this.TransferEdit.AutoSize = false;
			this.TransferEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.TransferEdit.EditValue = "lanvariaComboBox1";
			this.TransferEdit.ForeColor = Color.Black;
			this.TransferEdit.HighLightColor = Color.FromArgb(187, 194, 200);
			this.TransferEdit.Location = new Point(280, 30);
			this.TransferEdit.MainColor = Color.FromArgb(120, 133, 144);
			this.TransferEdit.Name = "TransferEdit";
			this.TransferEdit.ReadOnly = true;
			this.TransferEdit.SelectedIndex = -1;
			this.TransferEdit.SelectedItem = "lanvariaComboBox1";
			this.TransferEdit.SelectedText = "";
			this.TransferEdit.SelectionLength = 0;
			this.TransferEdit.SelectionStart = 0;
			this.TransferEdit.Size = new Size(232, 19);
			this.TransferEdit.TabIndex = 36;
			this.TransferEdit.Text = "lanvariaComboBox1";
			this.TransferEdit.UseLeftDots = false;
			this.TransferEdit.ViewOnly = true;
			this.CancelBtn.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.CancelBtn.BackColor = Color.FromArgb(222, 226, 233);
			this.CancelBtn.BackColor2 = Color.White;
			this.CancelBtn.BackColor3 = Color.FromArgb(250, 251, 255);
			this.CancelBtn.BackColorPressedBorder = Color.Empty;
			this.CancelBtn.BackColorPressedBottom = Color.Empty;
			this.CancelBtn.BackColorPressedTop = Color.Empty;
			this.CancelBtn.BorderColor = Color.FromArgb(72, 93, 110);
			this.CancelBtn.ColorGroup = EColorGroup.Green;
			this.CancelBtn.DialogResult = DialogResult.Cancel;
			this.CancelBtn.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.CancelBtn.Image = (null);
			this.CancelBtn.Location = new Point(424, 349);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.ShowFocusRect = true;
			this.CancelBtn.Size = new Size(88, 22);
			this.CancelBtn.SmoothingMode = SmoothingMode.HighQuality;
			this.CancelBtn.TabIndex = 37;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new EventHandler(this.CancelBtn_Click);
			this.OKBtn.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.OKBtn.BackColor = Color.FromArgb(222, 226, 233);
			this.OKBtn.BackColor2 = Color.White;
			this.OKBtn.BackColor3 = Color.FromArgb(250, 251, 255);
			this.OKBtn.BackColorPressedBorder = Color.Empty;
			this.OKBtn.BackColorPressedBottom = Color.Empty;
			this.OKBtn.BackColorPressedTop = Color.Empty;
			this.OKBtn.BorderColor = Color.FromArgb(72, 93, 110);
			this.OKBtn.ColorGroup = EColorGroup.Green;
			this.OKBtn.DialogResult = DialogResult.OK;
			this.OKBtn.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.OKBtn.Image = (null);
			this.OKBtn.Location = new Point(328, 349);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.ShowFocusRect = true;
			this.OKBtn.Size = new Size(88, 22);
			this.OKBtn.SmoothingMode = SmoothingMode.HighQuality;
			this.OKBtn.TabIndex = 38;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
			this.AddBtn.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
			this.AddBtn.BackColor = Color.FromArgb(222, 226, 233);
			this.AddBtn.BackColor2 = Color.White;
			this.AddBtn.BackColor3 = Color.FromArgb(250, 251, 255);
			this.AddBtn.BackColorPressedBorder = Color.Empty;
			this.AddBtn.BackColorPressedBottom = Color.Empty;
			this.AddBtn.BackColorPressedTop = Color.Empty;
			this.AddBtn.BorderColor = Color.FromArgb(72, 93, 110);
			this.AddBtn.ColorGroup = EColorGroup.Green;
			this.AddBtn.DialogResult = DialogResult.None;
			this.AddBtn.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.AddBtn.Image = (null);
			this.AddBtn.Location = new Point(424, 171);
			this.AddBtn.Name = "AddBtn";
			this.AddBtn.ShowFocusRect = true;
			this.AddBtn.Size = new Size(88, 22);
			this.AddBtn.SmoothingMode = SmoothingMode.HighQuality;
			this.AddBtn.TabIndex = 39;
			this.AddBtn.Text = "#Добавить";
			this.AddBtn.UseColorGroup = false;
			this.AddBtn.Click += new EventHandler(this.AddBtn_Click);
			this.DelBtn.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
			this.DelBtn.BackColor = Color.FromArgb(222, 226, 233);
			this.DelBtn.BackColor2 = Color.White;
			this.DelBtn.BackColor3 = Color.FromArgb(250, 251, 255);
			this.DelBtn.BackColorPressedBorder = Color.Empty;
			this.DelBtn.BackColorPressedBottom = Color.Empty;
			this.DelBtn.BackColorPressedTop = Color.Empty;
			this.DelBtn.BorderColor = Color.FromArgb(72, 93, 110);
			this.DelBtn.ColorGroup = EColorGroup.Green;
			this.DelBtn.DialogResult = DialogResult.None;
			this.DelBtn.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.DelBtn.Image = (null);
			this.DelBtn.Location = new Point(424, 201);
			this.DelBtn.Name = "DelBtn";
			this.DelBtn.ShowFocusRect = true;
			this.DelBtn.Size = new Size(88, 22);
			this.DelBtn.SmoothingMode = SmoothingMode.HighQuality;
			this.DelBtn.TabIndex = 40;
			this.DelBtn.Text = "#Удалить";
			this.DelBtn.UseColorGroup = false;
			this.DelBtn.Click += new EventHandler(this.DelBtn_Click);
			this.lanvariaBevel1.BevelType = EBevelType.Bottom;
			this.lanvariaBevel1.LineColor = Color.FromArgb(120, 133, 144);
			this.lanvariaBevel1.LineDashStyle = DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new Point(16, 327);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new Size(496, 7);
			this.lanvariaBevel1.TabIndex = 41;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			this.gridVals.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this.gridVals.BackColor = Color.White;
			this.gridVals.BorderColor = Color.FromArgb(152, 192, 109);
			this.gridVals.BorderWidth = 1;
			this.gridVals.ColorGroup = EColorGroup.Green;
			this.gridVals.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridVals.DataSource = null;
			this.gridVals.HeaderColor = Color.FromArgb(15, 152, 192, 109);
			this.gridVals.HeaderHeight = 22;
			this.gridVals.HighLightColor = Color.FromArgb(248, 251, 245);
			this.gridVals.HoverColor = Color.FromArgb(40, 152, 192, 109);
			this.gridVals.LoadColumnWidthFromRegistry = true;
			this.gridVals.Location = new Point(16, 171);
			this.gridVals.Name = "gridVals";
			this.gridVals.SelectColor = Color.FromArgb(229, 239, 218);
			this.gridVals.Size = new Size(400, 148);
			this.gridVals.SplitterColor = Color.FromArgb(0, 0, 0, 0);
			this.gridVals.TabIndex = 42;
			this.gridVals.Text = "ogridVals1";
			this.AutoScaleBaseSize = new Size(5, 13);
			this.BackColor = Color.White;
			this.ClientSize = new Size(530, 383);
			this.Controls.Add( (Control)this.lanvariaBevel1);
			this.Controls.Add( (Control)this.DelBtn);
			this.Controls.Add( (Control)this.AddBtn);
			this.Controls.Add( (Control)this.OKBtn);
			this.Controls.Add( (Control)this.CancelBtn);
			this.Controls.Add( (Control)this.TransferEdit);
			this.Controls.Add( (Control)this.ObjectNameEdit);
			this.Controls.Add( (Control)this.lblVariants);
			this.Controls.Add( (Control)this.SimpleTextEdit);
			this.Controls.Add( (Control)this.lblMessage);
			this.Controls.Add( (Control)this.lblName);
			this.Controls.Add( (Control)this.lblTransfer);
			this.Controls.Add( (Control)this.gridVals);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyCheckForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "#Свойства компонента «Выбор нескольких вариантов»";
			this.Closing += new CancelEventHandler(this.PropertyCheckForm_Closing);
			this.Load += new EventHandler(this.PropertyCheckForm_Load);
			this.Closed += new EventHandler(this.PropertyCheckForm_Closed);
			this.ResumeLayout(false);
		}//InitializeComponent
        #region SetLanguage
        private void SetLanguage()
        {
            this.lblName.Text = Lang.Get(this.m_LangPref + "lblname", "Название элемента:");
            this.lblVariants.Text = Lang.Get(this.m_LangPref + "lblvariants", "Предлагаемые варианты");
            this.lblMessage.Text = Lang.Get(this.m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:");
            this.lblTransfer.Text = Lang.Get(this.m_LangPref + "lbltransfer", "Переход:");
            this.CancelBtn.Text = Lang.Get(this.m_LangPref + "btncancel", "Отмена");
            this.OKBtn.Text = Lang.Get(this.m_LangPref + "btnok", "ОК");
            this.AddBtn.Text = Lang.Get(this.m_LangPref + "btnadd", "Добавить");
            this.DelBtn.Text = Lang.Get(this.m_LangPref + "btndelete", "Удалить");
            this.Text = Lang.Get(this.m_LangPref + "checkheader", "Свойства компонента «Выбор нескольких вариантов»");

			this.colVal.Caption = Lang.Get(this.m_LangPref + "colvalue", "Значение");


			// Must be set before the grid draws or OK runs, since both compare against this text.
			m_Empty = Lang.Get(this.m_LangPref + "empty", "<Не назначено>");
        }//SetLanguage
        #endregion SetLanguage

		/// <summary>
		/// Builds the grid's single column, bound to the CheckLabel field and edited through a text
		/// box.
		/// </summary>
		private void InitializeGridControl()
		{
			this.txtEdit = new ORepositoryItemTextBox();
			this.txtEdit.Name = "txtEdit";

			this.colVal = new CDataColumn();

			this.colVal.Caption = "#Значение";
			this.colVal.FieldName = "CheckLabel";

			this.colVal.ColumnEdit = this.txtEdit;

			this.colVal.Alignment = StringAlignment.Near;
			this.colVal.Width = 188;

			this.gridVals.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(this.gridVals_CustomColumnDisplayText);

			this.gridVals.LostFocus += new EventHandler(this.gridVals_LostFocus);

			this.gridVals.AllowSort = false;
			this.gridVals.Columns = new CDataColumn[]{this.colVal};
		}

		private ORepositoryItemTextBox txtEdit;
		#region OTempEdit
		private CDataColumn colVal;
		#endregion

        #region eventhandlers
		/// <summary>
		/// Closing is cancelled and the form hidden, so the same instance can be shown again;
		/// during session end the close proceeds normally.
		/// </summary>
		private void PropertyCheckForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (ClientStatic.SessionEnding) return;
            if (!this.IsSelected) this.RestoreVariants();
            // CreateView adds the transfer items again each time, so they are cleared here to
            // avoid duplicates.
            this.TransferEdit.Properties.Items.Clear();
            e.Cancel = true;
			this.Hide();
		}

		/// <summary>
		/// Pressing OK sets DialogResult, which raises Closing with IsSelected true, so nothing is
		/// rolled back.
		/// </summary>
		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// Commits any open cell edit to its CCheckString before the labels are checked.
			this.gridVals.CloseEditor();
			IsSelected = true;
			this.m_CheckObject.Transfer = (lanvaria.Service.ScriptLogicSpace.CObjectH)TransferEdit.SelectedItem;
			// Walks backwards so RemoveAt does not shift unvisited rows: for labels "a", "", "b",
			// i=2 is kept, i=1 is removed and i=0 is kept, which leaves "a", "b".
			for(int i = this.m_CheckObject.CheckVariants.Arr.Count - 1; i >= 0 ; i--)
			{
				CCheckString chl = (CCheckString)this.m_CheckObject.CheckVariants.Arr[i];
				if (chl.CheckLabel.Trim() == "" || chl.CheckLabel.Trim() == this.m_Empty)
				{
					this.m_CheckObject.CheckVariants.Arr.RemoveAt(i);
				}
			}
			this.m_CheckObject.StaticMessage = SimpleTextEdit.MultilineText;
			this.m_CheckObject.Name = ObjectNameEdit.Text;
		}

		public void CreateView(CScriptHandle script, ArrayList SelectedObj)
		{
			this.IsSelected = false;
			this.ScriptH = script; 

			// Transfer candidates are the script objects that are not in SelectedObj.
			for(int i=0; i < this.ScriptH.ObjectList.Count; i++)
            {
				if (!SelectedObj.Contains((lanvaria.Service.ScriptLogicSpace.CObjectH)this.ScriptH.ObjectList[i]))
				{
                    this.TransferEdit.Properties.Items.Add((lanvaria.Service.ScriptLogicSpace.CObjectH)this.ScriptH.ObjectList[i]);
				}
			}
            this.TransferEdit.Properties.Sorted = true;
			// Selects the current target only after the items are loaded and sorted.
			this.TransferEdit.SelectedItem = this.m_CheckObject.Transfer;
			if (this.m_CheckObject.CheckVariants == null)
			{
				this.m_CheckObject.CheckVariants = new lanvaria.Service.ScriptLogicSpace.Talk.CCheckArray();
			}
			// The snapshot is taken before the blank row below is added, so a cancelled edit of an
			// empty list restores it to empty.
			this.m_SavedVariants = new ArrayList(this.m_CheckObject.CheckVariants.Arr);
			this.m_SavedLabels = new string[this.m_SavedVariants.Count];
			for(int i = 0; i < this.m_SavedVariants.Count; i++)
			{
				this.m_SavedLabels[i] = ((CCheckString)this.m_SavedVariants[i]).CheckLabel;
			}
			// Gives the user one blank row to type into.
			if(this.m_CheckObject.CheckVariants.Arr.Count == 0)
			{
				this.m_CheckObject.CheckVariants.Arr.Add(new lanvaria.Service.ScriptLogicSpace.Talk.CCheckString(""));
			}
			if(this.m_CheckObject.CheckVariants.Arr.Count > 0)
			{
				this.gridVals.DataSource = this.m_CheckObject.CheckVariants.Arr;
				this.gridVals.Refresh();
			}
			this.SimpleTextEdit.MultilineText = this.m_CheckObject.StaticMessage;

			this.ObjectNameEdit.Text = this.m_CheckObject.Name;
		}

		/// <summary>
		/// Re-assigns DataSource and refreshes so the grid shows the row just appended to the list.
		/// </summary>
		private void AddBtn_Click(object sender, System.EventArgs e)
		{
			this.m_CheckObject.CheckVariants.Arr.Add(new CCheckString(""));
			this.gridVals.DataSource = this.m_CheckObject.CheckVariants.Arr;
			this.gridVals.Refresh();
		}

		/// <summary>
		/// Maps the focused grid row to its list index; for an invalid handle or a negative index
		/// nothing is removed, but the grid is still rebound.
		/// </summary>
		private void DelBtn_Click(object sender, System.EventArgs e)
		{
			int rowHandle = this.gridVals.FocusedRowHandle;
			if(this.gridVals.IsValidRowHandle(rowHandle))
			{
				int dataSourceIndex = this.gridVals.GetDataSourceRowIndex(rowHandle);
				if(dataSourceIndex >= 0)
				{
					this.m_CheckObject.CheckVariants.Arr.RemoveAt(dataSourceIndex);
				}
			}
			this.gridVals.DataSource = this.m_CheckObject.CheckVariants.Arr;
			this.gridVals.Refresh();
		}

		/// <summary>
		/// Puts back the objects saved by CreateView with their saved labels. For example, if row
		/// "x" was edited to "y", a row was added and another was deleted, the list returns to its
		/// original objects, order and text. Nulling the snapshot makes this run at most once for
		/// each CreateView.
		/// </summary>
		private void RestoreVariants()
		{
			if (this.m_SavedVariants == null) return;
			this.gridVals.CloseEditor();
			this.m_CheckObject.CheckVariants.Arr.Clear();
			for(int i = 0; i < this.m_SavedVariants.Count; i++)
			{
				CCheckString chs = (CCheckString)this.m_SavedVariants[i];
				chs.CheckLabel = this.m_SavedLabels[i];
				this.m_CheckObject.CheckVariants.Arr.Add(chs);
			}
			this.m_SavedVariants = null;
		}

		private void PropertyCheckForm_Closed(object sender, System.EventArgs e)
		{
		
		}

		private void CancelBtn_Click(object sender, System.EventArgs e)
		{
		
		}

		private void PropertyCheckForm_Load(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Shows the placeholder only in place of an empty label; the stored value stays "".
		/// </summary>
		private void gridVals_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			if(e.Column == this.colVal)
			{
				CCheckString chs = e.RowObject as CCheckString;
				if (chs.CheckLabel == "")
				{
					e.DisplayText = this.m_Empty;
				}
			}
		}

		/// <summary>
		/// Commits a pending cell edit when focus leaves the grid.
		/// </summary>
		private void gridVals_LostFocus(object sender, System.EventArgs e)
		{
			this.gridVals.CloseEditor();
		}
		#endregion eventhandlers
	}//class PropertyCheckForm
}//galriTra.Management.ScriptRedactors.Talk
