using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Office.Contragents
{
    public partial class ClientEditorGroup : System.Windows.Forms.UserControl, IContragentEditor, IContragentPage
	{
        private galriTra.Controls.lanvariaLabel lanvariaLabel1;
        private galriTra.Controls.lanvariaButton btnAdd;
        private galriTra.Controls.lanvariaButton btnEdit;
        private galriTra.Controls.lanvariaButton btnDelete;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaTreeSimple treeGroups;
		
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private lanvaria.Objects.CContragent m_Contragent = null;

		public ClientEditorGroup() : this(galriTra.Controls.EColorGroup.Default)
		{
		}

        private galriTra.Controls.EColorGroup m_eColorGroup = galriTra.Controls.EColorGroup.Default;
        public ClientEditorGroup(galriTra.Controls.EColorGroup eColorGroup)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            m_bNeedRefresh = true;
            m_htTreeItems = new Hashtable();

            m_eColorGroup = eColorGroup;
            treeGroups.ColorGroup = btnAdd.ColorGroup = btnEdit.ColorGroup = btnDelete.ColorGroup = ButtonBar.ColorGroup = m_eColorGroup;

            btnAdd.UseColorGroup = btnEdit.UseColorGroup = btnDelete.UseColorGroup = true;

            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Сохранить", "F2", System.Windows.Forms.Keys.F2, 1));
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Отмена", "Esc", System.Windows.Forms.Keys.Escape, 2));
            ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);
        }



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not 
        /// modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.treeGroups = new galriTra.Controls.lanvariaTreeSimple();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnEdit = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.SuspendLayout();
            // 
            // treeGroups
            // 
            this.treeGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeGroups.AutoCheckParent = false;
            this.treeGroups.BackColor = System.Drawing.Color.White;
            this.treeGroups.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeGroups.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.treeGroups.DrawCheckBoxes = true;
            this.treeGroups.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.treeGroups.Location = new System.Drawing.Point(16, 34);
            this.treeGroups.MainColor = System.Drawing.Color.Empty;
            this.treeGroups.MultiSelect = false;
            this.treeGroups.Name = "treeGroups";
            this.treeGroups.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeGroups.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
            this.treeGroups.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            this.treeGroups.Size = new System.Drawing.Size(488, 366);
            this.treeGroups.TabIndex = 19;
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(184, 16);
            this.lanvariaLabel1.TabIndex = 17;
            this.lanvariaLabel1.Text = "Группы, в которые входит клиент:";
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(512, 34);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(110, 24);
            this.btnAdd.TabIndex = 53;
            this.btnAdd.Text = "Добавить";
            this.btnAdd.UseColorGroup = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnEdit.BackColor3 = System.Drawing.Color.White;
            this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.btnEdit.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.btnEdit.Image = null;
            this.btnEdit.Location = new System.Drawing.Point(512, 66);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(110, 24);
            this.btnEdit.TabIndex = 52;
            this.btnEdit.Text = "Изменить";
            this.btnEdit.UseColorGroup = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnDelete.BackColor3 = System.Drawing.Color.White;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(512, 98);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(110, 24);
            this.btnDelete.TabIndex = 51;
            this.btnDelete.Text = "Удалить";
            this.btnDelete.UseColorGroup = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 54;
            // 
            // ClientEditorGroup
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.treeGroups);
            this.Controls.Add(this.lanvariaLabel1);
            this.Name = "ClientEditorGroup";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientEditorGroup_VisibleChanged);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
