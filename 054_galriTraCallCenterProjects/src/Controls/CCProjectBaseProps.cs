/*
 * Edits a project's name, its sharing mode and the set of users allowed to see it. The Project
 * setter fills the name box, checks one of the two radio boxes and lists every user returned by
 * ClientStatic.CP, ticking those found in the project's SupervisorsCanView. FillProjectBySelected
 * later copies the edited values back into a project. The radio handler keeps exactly one radio
 * box checked and shows the user list only in the restricted mode.
 */
namespace galriTra.CallCenter.Projects.Controls
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using lanvaria;
    using lanvaria.Objects;
    using lanvaria.Service.TaskManagerSpace;
    using galriTra.Controls;

    public class CCProjectBaseProps : System.Windows.Forms.UserControl, IClientControl
    {
        private galriTra.Controls.lanvariaCheckBoxList cblUsers;
        private System.ComponentModel.Container components = null;
        private galriTra.Controls.lanvariaTextEdit2 teName;
        private galriTra.Controls.lanvariaLabel lblName;
        private galriTra.Controls.lanvariaLabel lblInfo;
        private galriTra.Controls.lanvariaLabel lblRights;
        private galriTra.Controls.lanvariaRadioBox rAllowAll;
        private galriTra.Controls.lanvariaRadioBox rAllowSelected;
        private galriTra.Controls.lanvariaLabel lblUsers;
        private galriTra.Controls.EColorGroup m_ColorGroup = EColorGroup.Green;
        private string m_LangPref = "cli.modules.cc.projects.";
        /// <summary>
        /// True while rAllow_CheckedChanged is changing the radio boxes itself, so the change
        /// events this causes are ignored.
        /// </summary>
        private bool m_SelfRChanged = false;

        public CCProjectBaseProps()
        {
            this.InitializeComponent();
            this.SetLanguage();
            // These lines override the designer settings: they switch the radio boxes onto the
            // colour group and put all four controls in Green.
            this.cblUsers.UseColorGroup = true;
            this.cblUsers.ColorGroup = m_ColorGroup;
            this.teName.UseColorGroup = true;
            this.teName.ColorGroup = m_ColorGroup;
            this.rAllowAll.UseColorGroup = true;
            this.rAllowAll.ColorGroup = m_ColorGroup;
            this.rAllowSelected.UseColorGroup = true;
            this.rAllowSelected.ColorGroup = m_ColorGroup;
            // Starts the page in the shared mode before any project is loaded.
            this.rAllowAll.Checked = true;
        }

        protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.cblUsers = new galriTra.Controls.lanvariaCheckBoxList();
            this.teName = new galriTra.Controls.lanvariaTextEdit2();
            this.lblInfo = new galriTra.Controls.lanvariaLabel();
            this.lblRights = new galriTra.Controls.lanvariaLabel();
            this.rAllowAll = new galriTra.Controls.lanvariaRadioBox();
            this.rAllowSelected = new galriTra.Controls.lanvariaRadioBox();
            this.lblUsers = new galriTra.Controls.lanvariaLabel();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblName.ForeColor = System.Drawing.Color.Gray;
            this.lblName.Location = new System.Drawing.Point(24, 41);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(144, 16);
            this.lblName.TabIndex = 11;
            this.lblName.Text = "#Название проекта:";
            // 
            // cblUsers
            // 
            this.cblUsers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.cblUsers.BlockCheckBoxes = false;
            this.cblUsers.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cblUsers.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.cblUsers.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.cblUsers.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
            this.cblUsers.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.cblUsers.DisabledBackColor = System.Drawing.Color.White;
            this.cblUsers.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
            this.cblUsers.FirstVisible = 0;
            this.cblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cblUsers.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(230)), ((System.Byte)(220)));
            this.cblUsers.Location = new System.Drawing.Point(192, 136);
            this.cblUsers.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cblUsers.Name = "cblUsers";
            this.cblUsers.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cblUsers.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(230)));
            this.cblUsers.ShowUpDown = false;
            this.cblUsers.Size = new System.Drawing.Size(400, 259);
            this.cblUsers.TabIndex = 30;
            this.cblUsers.UseColorGroup = true;
            // 
            // teName
            // 
            this.teName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.teName.AutoSize = false;
            this.teName.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.teName.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.teName.EditValue = "";
            this.teName.Location = new System.Drawing.Point(192, 38);
            this.teName.MainColor = System.Drawing.Color.Empty;
            this.teName.Name = "teName";
            this.teName.SelectionLength = 0;
            this.teName.SelectionStart = 0;
            this.teName.Size = new System.Drawing.Size(400, 19);
            this.teName.TabIndex = 10;
            this.teName.UseColorGroup = true;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblInfo.ForeColor = System.Drawing.Color.Black;
            this.lblInfo.Location = new System.Drawing.Point(16, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(144, 16);
            this.lblInfo.TabIndex = 10;
            this.lblInfo.Text = "#Характеристики проекта:";
            // 
            // lblRights
            // 
            this.lblRights.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblRights.ForeColor = System.Drawing.Color.Gray;
            this.lblRights.Location = new System.Drawing.Point(24, 72);
            this.lblRights.Name = "lblRights";
            this.lblRights.Size = new System.Drawing.Size(144, 16);
            this.lblRights.TabIndex = 9;
            this.lblRights.Text = "#Права доступа:";
            // 
            // rAllowAll
            // 
            this.rAllowAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rAllowAll.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rAllowAll.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.rAllowAll.Diameter = 14;
            this.rAllowAll.DisabledColor = System.Drawing.Color.LightGray;
            this.rAllowAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.rAllowAll.GrayText = "";
            this.rAllowAll.Location = new System.Drawing.Point(189, 72);
            this.rAllowAll.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.rAllowAll.Name = "rAllowAll";
            this.rAllowAll.Size = new System.Drawing.Size(408, 24);
            this.rAllowAll.TabIndex = 20;
            this.rAllowAll.Text = "#Доступен всем";
            this.rAllowAll.UseColorGroup = false;
            this.rAllowAll.CheckedChanged += new System.EventHandler(this.rAllow_CheckedChanged);
            // 
            // rAllowSelected
            // 
            this.rAllowSelected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rAllowSelected.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rAllowSelected.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.rAllowSelected.Diameter = 14;
            this.rAllowSelected.DisabledColor = System.Drawing.Color.LightGray;
            this.rAllowSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.rAllowSelected.GrayText = "";
            this.rAllowSelected.Location = new System.Drawing.Point(189, 96);
            this.rAllowSelected.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.rAllowSelected.Name = "rAllowSelected";
            this.rAllowSelected.Size = new System.Drawing.Size(408, 24);
            this.rAllowSelected.TabIndex = 21;
            this.rAllowSelected.Text = "#Доступен только определенным пользователям";
            this.rAllowSelected.UseColorGroup = false;
            this.rAllowSelected.CheckedChanged += new System.EventHandler(this.rAllow_CheckedChanged);
            // 
            // lblUsers
            // 
            this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblUsers.ForeColor = System.Drawing.Color.Gray;
            this.lblUsers.Location = new System.Drawing.Point(24, 136);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(144, 16);
            this.lblUsers.TabIndex = 9;
            this.lblUsers.Text = "#Разрешить доступ:";
            // 
            // CCProjectBaseProps
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.rAllowAll);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.cblUsers);
            this.Controls.Add(this.teName);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblRights);
            this.Controls.Add(this.rAllowSelected);
            this.Controls.Add(this.lblUsers);
            this.Name = "CCProjectBaseProps";
            this.Size = new System.Drawing.Size(616, 408);
            this.ResumeLayout(false);

        }

        private void SetLanguage()
		{
			lblName.Text = Lang.Get(m_LangPref + "label.name", "Название проекта:");
			lblInfo.Text = Lang.Get(m_LangPref + "label.info", "Характеристики проекта:");
			lblRights.Text = Lang.Get(m_LangPref + "label.privileges", "Права доступа:");
			rAllowAll.Text = Lang.Get(m_LangPref + "label.shared", "Доступен всем");
			rAllowSelected.Text = Lang.Get(m_LangPref + "label.notshared", "Доступен только определенным пользователям");
			lblUsers.Text = Lang.Get(m_LangPref + "label.allowedusers", "Разрешить доступ:");
		}

		public TaskProject Project
		{
			set
			{
				// A null project is ignored, which leaves the previous contents on screen.
				if(value == null)
					return;
				TaskProject tp = value;
				teName.Text = tp.Name;
				if(tp.Shared)
					rAllowAll.Checked = true;
				else
					rAllowSelected.Checked = true;

				// Turns the allowed ids into a key set so that each user can be looked up below.
				Hashtable selected = new Hashtable();
				for(int i=0; i<tp.SupervisorsCanView.Count; i++)
				{
					Guid gid = (Guid)tp.SupervisorsCanView[i];
					selected[gid] = true;
				}

				GuidStringItemCollection users = ClientStatic.CP.Info_GetAllUsersGS();
				// Clearing first keeps repeated assignments from duplicating entries. For example,
				// if SupervisorsCanView holds A and the users are A and B, then A is shown ticked
				// and B unticked.
				cblUsers.Items.Clear();
				for(int i=0; i<users.Count; i++)
				{
					CGuidString ws = (CGuidString)users[i];
					ItemInfo ii = new galriTra.Controls.ItemInfo(ws.Id, ws.Id, ws.Name, "", selected.Contains(ws.Id));
					cblUsers.Items.Add(ii);
				}
				cblUsers.Items.SortByName();
				cblUsers.Redraw();

				teName.Focus();
			}
		}

		public void FillProjectBySelected(ref TaskProject tp)
		{
			tp.Name = teName.Text;
			tp.Shared = rAllowAll.Checked;

			// Every ticked user is collected, even when the list is hidden in shared mode, so
			// earlier choices are kept; the result replaces SupervisorsCanView with a new list.
			ArrayList users = new ArrayList();
			for(int i=0; i<cblUsers.Items.Count; i++)
			{
				ItemInfo ii = (ItemInfo)cblUsers.Items[i];
				if(ii.Checked)
				{
					users.Add(ii.ID);
				}
			}
			tp.SupervisorsCanView = users;
		} 

		private void rAllow_CheckedChanged(object sender, System.EventArgs e)
		{
			if(m_SelfRChanged)
				return;
			lanvariaRadioBox obj = sender as lanvariaRadioBox;
			m_SelfRChanged = true;
			// Clearing both boxes and re-checking the sender keeps exactly one of them checked.
			// For example, clicking rAllowSelected unchecks rAllowAll and shows lblUsers and
			// cblUsers.
			rAllowAll.Checked = false;
			rAllowSelected.Checked = false;
			obj.Checked = true;
			m_SelfRChanged = false;
			bool onlySelected = obj == rAllowSelected;
			lblUsers.Visible = onlySelected;
			cblUsers.Visible = onlySelected;
		}

		#region IClientControl Members
		public void ClientShow()
		{ }

		public void ClientHide()
		{ }
		#endregion
    }
}
