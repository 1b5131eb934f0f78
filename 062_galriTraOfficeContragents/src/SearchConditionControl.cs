/*
 * Provides one row of a search filter: a field picker, a value text box, and a delete link with a
 * red cross. A change in either editor re-evaluates IsSet and is then passed on through
 * OnEditValueChanged. The delete link raises OnRemove, and every resize lays the children out
 * again from left to right.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

using galriTra.Controls;

using System.Collections;

using lanvaria.Data;

namespace galriTra.Office.Contragents
{
    public class SearchConditionControl : UserControl
    {
        private galriTra.Controls.lanvariaLabel lanvariaLabel1;
        private galriTra.Controls.lanvariaLabel lanvariaLabel2;
        private galriTra.Controls.lanvariaTextEdit txtValue;
        private galriTra.Controls.lanvariaLinkLabel lbtnDelete;
        private galriTra.Controls.lanvariaComboCheckSet cbxField;
        private System.Windows.Forms.PictureBox pbDelete;

        public bool IsSet
        {
            get { return m_bIsSet; }
        }
        /// <summary>
        /// Only a leaf item that has both a parent and a grandparent counts as a form field. Root
        /// items, second-level items and group items with children give null.
        /// </summary>
        public TreeSimpleItemInfo FormField
        {
            get
            {
                if (cbxField.BoxTree != null)
                {
                    TreeSimpleItemInfo objSelectedItem = cbxField.BoxTree.SelectedItem;

                    if (objSelectedItem != null && objSelectedItem.Children.Count == 0 && objSelectedItem.Parent != null && objSelectedItem.Parent.Parent != null)
                    {
                        return objSelectedItem;
                    }
                }
                
                return null;
            }
        }
        public string Value
        {
            get { return txtValue.Text; }
        }

        private Hashtable m_htFormControls;
        private bool m_bIsSet = false;

        public EventHandler OnRemove = null;
        public EventHandler OnEditValueChanged = null;

        /// <summary>
        /// These set where the cross is drawn and how big it is: the centre sits dstx pixels from
        /// the right edge and dsty pixels down, and each arm reaches w1 pixels from the centre.
        /// </summary>
        int dstx = 7;
        int dsty = 7;
        int w1 = 3;

        public SearchConditionControl() : this(EColorGroup.Green)
        {
        }

        private EColorGroup m_eColorGroup;
        public SearchConditionControl(EColorGroup eColorGroup)
        {
            InitializeComponent();

            m_eColorGroup = eColorGroup;

            cbxField.ColorGroup = m_eColorGroup;
            cbxField.BoxTree.BorderColor = Color.White;

            txtValue.ColorGroup = m_eColorGroup;
            
            // DrawCross must run after InitializeComponent because it sizes its bitmap from
            // pbDelete, which is 12x16 by then.
            DrawCross();
        }

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The bitmap from DrawCross is released here whatever the value of disposing.
            if (pbDelete.Image != null)
            {
                pbDelete.Image.Dispose();
                pbDelete.Image = null;
            }

            base.Dispose(disposing);
        }
        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.txtValue = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.lbtnDelete = new galriTra.Controls.lanvariaLinkLabel();
            this.cbxField = new galriTra.Controls.lanvariaComboCheckSet();
            this.pbDelete = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.txtValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxField.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel1.Location = new System.Drawing.Point(15, 2);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(56, 16);
            this.lanvariaLabel1.TabIndex = 0;
            this.lanvariaLabel1.Text = "и:";
            // 
            // txtValue
            // 
            this.txtValue.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.txtValue.EditValue = "";
            this.txtValue.Location = new System.Drawing.Point(384, 0);
            this.txtValue.MainColor = System.Drawing.Color.Empty;
            this.txtValue.Name = "txtValue";
            this.txtValue.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtValue.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.txtValue.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txtValue.Properties.Appearance.Options.UseBackColor = true;
            this.txtValue.Properties.Appearance.Options.UseBorderColor = true;
            this.txtValue.Properties.Appearance.Options.UseFont = true;
            this.txtValue.Properties.AutoHeight = false;
            this.txtValue.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtValue.Size = new System.Drawing.Size(176, 19);
            this.txtValue.TabIndex = 2;
            this.txtValue.UseColorGroup = true;
            this.txtValue.EditValueChanged += new System.EventHandler(this.txtValue_EditValueChanged);
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel2.Location = new System.Drawing.Point(325, 2);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(58, 16);
            this.lanvariaLabel2.TabIndex = 3;
            this.lanvariaLabel2.Text = "содержит:";
            // 
            // lbtnDelete
            // 
            this.lbtnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lbtnDelete.LinkColor = System.Drawing.SystemColors.ControlText;
            this.lbtnDelete.Location = new System.Drawing.Point(585, 2);
            this.lbtnDelete.Name = "lbtnDelete";
            this.lbtnDelete.Size = new System.Drawing.Size(47, 16);
            this.lbtnDelete.TabIndex = 4;
            this.lbtnDelete.TabStop = true;
            this.lbtnDelete.Text = "Убрать";
            this.lbtnDelete.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbtnDelete_LinkClicked);
            // 
            // cbxField
            // 
            this.cbxField.AutoWidth = true;
            this.cbxField.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.cbxField.EditValue = "";
            this.cbxField.Location = new System.Drawing.Point(30, 0);
            this.cbxField.Name = "cbxField";
            this.cbxField.PopupWindowHeight = 150;
            this.cbxField.Properties.AllowFocused = false;
            this.cbxField.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxField.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxField.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxField.Properties.Appearance.Options.UseFont = true;
            this.cbxField.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxField.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxField.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxField.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxField.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxField.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxField.Properties.AutoHeight = false;
            this.cbxField.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cbxField.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbxField.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cbxField.Properties.PopupBorderStyle = DevExpress.XtraEditors.Controls.PopupBorderStyles.Simple;
            this.cbxField.Properties.PopupFormWidth = 200;
            this.cbxField.Properties.PopupSizeable = false;
            this.cbxField.Properties.ShowPopupCloseButton = false;
            this.cbxField.Properties.ShowPopupShadow = false;
            this.cbxField.ShouldUpdateText = true;
            this.cbxField.Size = new System.Drawing.Size(274, 19);
            this.cbxField.TabIndex = 5;
            this.cbxField.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cbxField.EditValueChanged += new System.EventHandler(this.cbxField_EditValueChanged);
            // 
            // pbDelete
            // 
            this.pbDelete.Location = new System.Drawing.Point(574, 2);
            this.pbDelete.Name = "pbDelete";
            this.pbDelete.Size = new System.Drawing.Size(12, 16);
            this.pbDelete.TabIndex = 6;
            this.pbDelete.TabStop = false;
            // 
            // SearchConditionControl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Controls.Add(this.pbDelete);
            this.Controls.Add(this.cbxField);
            this.Controls.Add(this.lbtnDelete);
            this.Controls.Add(this.lanvariaLabel2);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.lanvariaLabel1);
            this.Name = "SearchConditionControl";
            this.Size = new System.Drawing.Size(680, 20);
            this.Load += new System.EventHandler(this.SearchConditionControl_Load);
            this.SizeChanged += new System.EventHandler(this.SearchConditionControl_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.txtValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxField.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public void RefreshData()
        {
        }

        private void DrawCross()
        {
            pbDelete.Image = new Bitmap(pbDelete.Width, pbDelete.Height);
            Graphics gr = Graphics.FromImage(pbDelete.Image);
            gr.SmoothingMode = SmoothingMode.AntiAlias;

            Pen p = new Pen(Color.FromArgb(220, 49, 39), 2);

            // With a width of 12, the centre is (5,7), so the two strokes run from (2,4) to (8,10)
            // and from (2,10) to (8,4).
            gr.DrawLine(p, pbDelete.Width - dstx - w1, dsty - w1, pbDelete.Width - dstx + w1, dsty + w1);
            gr.DrawLine(p, pbDelete.Width - dstx - w1, dsty + w1, pbDelete.Width - dstx + w1, dsty - w1);

            gr.Dispose();
        }

        private void SetConditionIsSet()
        {
            // A condition counts as set only when a field is selected and the value text is
            // non-empty. Both edit handlers call this before notifying listeners, so IsSet is
            // current when they read it.
            m_bIsSet = cbxField.SelectedText != string.Empty && txtValue.Text != string.Empty;
        }

        private void SearchConditionControl_Load(object sender, EventArgs e)
        {
        }

        private void SearchConditionControl_SizeChanged(object sender, EventArgs e)
        {
            // At Width 680, txtValue becomes 176 (680 × 0.26 = 176.8, truncated). The combo then
            // gets 680 − 30 − 80 − 176 − 18 − 12 − 1 − 47 = 316. That places label2 at 358,
            // txtValue at 416, the cross at 604 and the link at 615.
            txtValue.Width = (int)(Width * 0.26);

            cbxField.Width = Width - 30 - 80 - txtValue.Width - 18 - pbDelete.Width - 1 - lbtnDelete.Width;

            lanvariaLabel2.Left = cbxField.Left + cbxField.Width + 12;

            txtValue.Left = lanvariaLabel2.Left + lanvariaLabel2.Width;

            pbDelete.Left = txtValue.Left + txtValue.Width + 12;

            // The link starts one pixel inside the cross image's right edge.
            lbtnDelete.Left = pbDelete.Left + pbDelete.Width-1;
        }

        private void lbtnDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (OnRemove != null)
            {
                // The sender is this control, so the owner can tell which condition row to remove.
                OnRemove(this, new EventArgs());
            }
        }

        private void txtValue_EditValueChanged(object sender, EventArgs e)
        {
            SetConditionIsSet();

            if (OnEditValueChanged != null)
            {
                // The sender passed on is the inner editor, not this control.
                OnEditValueChanged(sender, e);
            }
        }

        private void cbxField_EditValueChanged(object sender, EventArgs e)
        {
            SetConditionIsSet();

            if (OnEditValueChanged != null)
            {
                OnEditValueChanged(sender, e);
            }
        }
    }
}
