/*
 * Shows the number plans for one user in a list above an editor, and keeps the two in step.
 * Focusing a record in the list loads that plan into the editor, and changes made in the editor
 * are passed back to the list with RefreshList. SetUser has to run before Create is used, because
 * the list is filtered by the user's ID and new plans are created for the stored user.
 * ApplyAndSaveChanges writes the editor's pending changes and then saves the whole list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.UsersRoles
{
	public class UserNumbersControl : System.Windows.Forms.UserControl
	{
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaButton CrButton;
		private galriTra.Admin.Numbers.InnerNumbersList innerNumbersList;
		private galriTra.Admin.Numbers.InnerNumberEditor innerNumberEditor;
		private galriTra.Controls.lanvariaButton DelButton;
	
		private System.ComponentModel.Container components = null;

		private lanvaria.Objects.CUser m_User = null;

		public UserNumbersControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();	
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.innerNumbersList = new galriTra.Admin.Numbers.InnerNumbersList();
			this.CrButton = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.innerNumberEditor = new galriTra.Admin.Numbers.InnerNumberEditor();
			this.DelButton = new galriTra.Controls.lanvariaButton();
			this.SuspendLayout();
			// 
			// innerNumbersList
			// 
			this.innerNumbersList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.innerNumbersList.BackColor = System.Drawing.Color.White;
			this.innerNumbersList.ControlType = galriTra.Admin.Numbers.EInnerNumbersControlsType.User;
			this.innerNumbersList.Location = new System.Drawing.Point(0, 0);
			this.innerNumbersList.Name = "innerNumbersList";
			this.innerNumbersList.Size = new System.Drawing.Size(648, 152);
			this.innerNumbersList.TabIndex = 0;
			this.innerNumbersList.UserID = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.innerNumbersList.InnerNumbersListFocusedRecordChanged += new galriTra.Admin.Numbers.InnerNumbersListEventHandler(this.innerNumbersList_InnerNumbersListFocusedRecordChanged);
			// 
			// CrButton
			// 
			this.CrButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.CrButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.CrButton.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.CrButton.BackColor3 = System.Drawing.Color.White;
			this.CrButton.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.CrButton.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.CrButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.CrButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.CrButton.Image = null;
			this.CrButton.Location = new System.Drawing.Point(648, 40);
			this.CrButton.Name = "CrButton";
			this.CrButton.Size = new System.Drawing.Size(110, 24);
			this.CrButton.TabIndex = 1;
			this.CrButton.Text = "Создать";
			this.CrButton.UseColorGroup = false;
			this.CrButton.Click += new System.EventHandler(this.CrButton_Click);
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(8, 160);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(752, 1);
			this.lanvariaBevel1.TabIndex = 3;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// innerNumberEditor
			// 
			this.innerNumberEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.innerNumberEditor.BackColor = System.Drawing.Color.White;
			this.innerNumberEditor.ControlType = galriTra.Admin.Numbers.EInnerNumbersControlsType.User;
			this.innerNumberEditor.Location = new System.Drawing.Point(0, 168);
			this.innerNumberEditor.Name = "innerNumberEditor";
			this.innerNumberEditor.NumberPlan = null;
			this.innerNumberEditor.Size = new System.Drawing.Size(768, 328);
			this.innerNumberEditor.TabIndex = 4;
			this.innerNumberEditor.UserNumberParamsChanged += new galriTra.Admin.Numbers.InnerNumbersListEventHandler(this.innerNumberEditor_UserNumberParamsChanged);
			// 
			// DelButton
			// 
			this.DelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.DelButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.DelButton.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.DelButton.BackColor3 = System.Drawing.Color.White;
			this.DelButton.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DelButton.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.DelButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.DelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.DelButton.Image = null;
			this.DelButton.Location = new System.Drawing.Point(648, 80);
			this.DelButton.Name = "DelButton";
			this.DelButton.Size = new System.Drawing.Size(110, 24);
			this.DelButton.TabIndex = 5;
			this.DelButton.Text = "Удалить";
			this.DelButton.UseColorGroup = false;
			this.DelButton.Click += new System.EventHandler(this.DelButton_Click);
			// 
			// AdminUserNumbersControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.DelButton);
			this.Controls.Add(this.innerNumberEditor);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.CrButton);
			this.Controls.Add(this.innerNumbersList);
			this.Name = "AdminUserNumbersControl";
			this.Size = new System.Drawing.Size(768, 496);
			this.ResumeLayout(false);

		}
		#endregion

		public void SetUser(lanvaria.Objects.CUser user)
		{
			m_User = user;
			// A null user throws here when ID is read.
			innerNumbersList.UserID = user.ID;
		}

		private void innerNumbersList_InnerNumbersListFocusedRecordChanged(CNumberPlan numberPlan)
		{
			innerNumberEditor.NumberPlan = numberPlan;
		}

		private void CrButton_Click(object sender, System.EventArgs e)
		{
			// A new plan is created only after the current plan's edits apply, so a failed apply
			// leaves the editor on the unsaved plan.
			if (innerNumberEditor.ApplyChanges())
			{			
				// The editor gets the new plan first, and that same object is then added to the
				// list.
				innerNumberEditor.NumberPlan = innerNumbersList.CreateUserNumberPlan(m_User);
				innerNumbersList.AddUserNumberPlan(innerNumberEditor.NumberPlan);
			}
		}

		private void DelButton_Click(object sender, System.EventArgs e)
		{
			innerNumbersList.DeleteNumber();
		}

		public bool ApplyAndSaveChanges()
		{
			innerNumberEditor.ApplyChanges();
			// The result comes only from the list save; the editor is applied first, so its
			// pending edits are part of what is saved.
			return innerNumbersList.SaveUserNumberList();
		}

		private void innerNumberEditor_UserNumberParamsChanged(CNumberPlan numberPlan)
		{
			innerNumbersList.RefreshList(numberPlan);
		}
	}
}
