/*
 * Lays out one plain-text settings row: a caption, an optional check box that enables or disables
 * the text edit, the text edit itself and an optional trailing label. The constructor measures the
 * caption and positions everything once. After that, check box changes and text changes both flow
 * through OnModified, and Value and Checked give a host read and write access. The colour
 * properties restyle the children at any time; passing Color.Empty to ColorElementBack resets to
 * white and then restores the stored page and disabled backgrounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class TextSetting : System.Windows.Forms.UserControl, ISettingItem
	{
		public event MethodInvoker OnModified;

		private lanvariaLabel Label;
		private lanvariaTextEdit2 TextEdit;
		private lanvariaCheckBox CheckBox;
		private lanvariaLabel Label2;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A null value clears the edit to "", so the getter returns an empty string rather than
		/// null.
		/// </summary>
		public object Value
		{
			get
			{ 
				return TextEdit.Text;
			}
			set
			{	
				if (value != null) TextEdit.Text = value.ToString();
				else TextEdit.Text = "";
			}
		}	

		private bool m_Checked;
		public bool Checked
		{
			get
			{ 
				return m_Checked;
			}
			set
			{
				// Ignored when the row was built without a check box.
				if (m_UseCheck)
				{
					m_Checked = value;
					CheckBox.Checked = value;
					// Invoked directly so that the edit's enabled state, m_Checked and OnModified
					// change immediately with the assignment.
					CheckBox_CheckedChanged(CheckBox, null);
				}
			}
		}

		private bool m_UseCheck;

		public Color ColorLabelText
		{
			set
			{
				Label.ForeColor = value;
				Label2.ForeColor = value;
			}
		}

		public Color ColorElementBorder
		{
			set
			{
				TextEdit.Properties.Appearance.BorderColor = value;
				TextEdit.Properties.AppearanceFocused.BorderColor = value;

				CheckBox.SelColor = value;
				CheckBox.MarkColor = value;
				CheckBox.RectColor = value;
				// Grey uses the border colour at alpha 50.
				CheckBox.GrayColor = Color.FromArgb(50, value.R, value.G, value.B);
			}
		}

		public Color ColorElementText
		{
			set
			{
				TextEdit.Properties.Appearance.ForeColor = value;
				TextEdit.Properties.AppearanceFocused.ForeColor = value;
				TextEdit.Properties.AppearanceDisabled.ForeColor = value;
				CheckBox.ForeColor = value;
			}
		}

		private Color m_ColorBack = Color.White;
		public Color ColorBack
		{
			set
			{
				this.m_ColorBack = value;
				this.BackColor = value;
				CheckBox.BackColor = value;
			}
		}

		private Color m_ColorElementDisabledBack = Color.White;
		public Color ColorElementDisabledBack
		{
			set
			{
				this.m_ColorElementDisabledBack = value;
				TextEdit.Properties.AppearanceDisabled.BackColor = value;
				CheckBox.DisabledColor = value;
			}
		}

		public Color ColorElementBack
		{
			set
			{
				if (value != Color.Empty)
				{
					TextEdit.BackColor = value;

					TextEdit.Properties.Appearance.Options.UseBackColor = true;
					TextEdit.Properties.Appearance.BackColor = value;

					TextEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
					TextEdit.Properties.AppearanceDisabled.BackColor = value;

					CheckBox.BackColor = value;
				}
				else
				{
					// Resets element backgrounds to white, then reapplies the stored ColorBack and
					// ColorElementDisabledBack, which the white pass had overwritten on the check
					// box and in the disabled appearance.
					this.ColorElementBack = Color.White;
					this.ColorBack = m_ColorBack;
					this.ColorElementDisabledBack = m_ColorElementDisabledBack;
				}
			}
		}

		public Control MainControl
		{
			get
			{ return TextEdit; }
		}

		/// <summary>
		/// offset of -1 places the edit after the caption, and any other value is its left edge;
		/// width of -1 stretches the edit to the right edge; locateunderlabel moves the edit below
		/// the caption.
		/// </summary>
		public TextSetting(string caption1, string caption2, string caption3, bool usecheck, bool ischecked, object val, bool locateunderlabel, int offset, int width)
		{
			InitializeComponent();

			this.SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);

			this.m_UseCheck = usecheck;
			if (!usecheck)
			{
				this.CheckBox.Visible = false;
			}
			else
			{
				this.CheckBox.Checked = ischecked;
				CheckBox_CheckedChanged(CheckBox, null);
			}

			Label.Text = caption1;
			Label2.Text = caption2;
			if (caption2 == String.Empty) Label2.Visible = false;

			SizeF size;
			int w = 300;

			// Width allowed for the caption: 800 under the label, 300 with no offset, otherwise
			// the offset minus 36 with a check box or minus 6 without; offset 200 without a check
			// box gives 194.
			if (locateunderlabel) w = 800;
			else
			{
				if (offset == -1)
				{
					w = 300;
				}
				else
				{
					if (usecheck) w = offset-36;
					else w = offset-6;
				}
			}

            Graphics gp = Graphics.FromHwnd(Label.Handle);
            StringFormat sf = ClientStatic.SF_NearNear;

            int codepointFitted;
            int linesFilled;

			// linesFilled shows whether the caption wraps within the w by 28 area, and that
			// decides the vertical layout below.
			size = gp.MeasureString(caption1, Label.Font, new SizeF(w, 28), sf, out codepointFitted, out linesFilled);

			gp.Dispose();

			// Adds one pixel so that truncating the measured width does not clip the caption.
			Label.Width = (int)size.Width+1;
			if (caption2 != String.Empty) Label2.AutoSize = true;

			Control c = TextEdit;

			// Beside the label, a wrapped caption makes the row 26 high with the edit 3 pixels
			// down; a single line gives height 20 with the edit at the top.
			if (linesFilled > 1 && !locateunderlabel)
			{
				Label.Top = 0;
				Label.Height = 26;
				c.Top = 3;
				this.Height = 26;
			}
			else 
			{
				if (!locateunderlabel)
				{
					Label.Top = 3;
					Label.Height = 16;
					c.Top = 0;
					this.Height = 20;
				}
				else
				{
					Label.Top = 0;
					Label.Height = 16;
					// Under the label the edit starts at 0 + 16 + 4 = 20, so the row is 20 + 19 =
					// 39 high.
					c.Top = Label.Top + Label.Height + 4;
					this.Height = c.Top + c.Height;
				}
			}


			this.Label2.Top = c.Top+3;

			this.CheckBox.Top = c.Top;

			if (locateunderlabel)
			{
				TextEdit.Left = (offset==-1)?Label.Left:offset;
				if (usecheck)
				{
					// Puts the box 6 pixels left of the edit; if that crosses the caption's left
					// edge, both controls move right by the difference.
					this.CheckBox.Left = TextEdit.Left - this.CheckBox.Width - 6;
					if (this.CheckBox.Left < Label.Left)
					{
						int dif = Label.Left-this.CheckBox.Left;
						this.CheckBox.Left += dif;
						this.TextEdit.Left += dif;
					}
				}
			}
			else
			{
				// With an empty caption the edit starts at the caption's left edge instead of 4
				// pixels past its width.
				int left = Label.Left + Label.Width + 4;
				if (Label.Text == string.Empty) left = Label.Left;
				TextEdit.Left = (offset == -1) ? left : offset;
				if (usecheck)
				{
					this.CheckBox.Left = TextEdit.Left - this.CheckBox.Width - 6;
					if (this.CheckBox.Left < left)
					{
						int dif = left - this.CheckBox.Left;
						this.CheckBox.Left += dif;
						this.TextEdit.Left += dif;
					}
				}
			}

			if (width == -1)
			{
				// Fills the remaining width up to the right edge, keeping the caption's left
				// margin and 6 pixels plus Label2's width when Label2 is shown; the right anchor
				// preserves this as the control resizes.
				TextEdit.Width = this.Width - TextEdit.Left - Label.Left - (caption2 != String.Empty?6+Label2.Width:0);

				TextEdit.Anchor |= AnchorStyles.Right;

				Label2.Left = TextEdit.Left + TextEdit.Width + 6;

				Label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			}
			else
			{
				TextEdit.Width = width;

				Label2.Left = TextEdit.Left + TextEdit.Width + 6;

				Label2.Anchor = AnchorStyles.Top|AnchorStyles.Left;
			}

			// Runs last; OnModified cannot have a subscriber during construction, so this change
			// reports nothing.
			TextEdit.Text = "";
			if (val != null) TextEdit.Text = val.ToString();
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

		private void InitializeComponent()
		{
			this.Label = new lanvariaLabel();
			this.TextEdit = new lanvariaTextEdit2();
			this.CheckBox = new lanvariaCheckBox();
			this.Label2 = new lanvariaLabel();
			this.SuspendLayout();
			// 
			// Label
			// 
			this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label.Location = new System.Drawing.Point(7, 4);
			this.Label.Name = "Label";
			this.Label.Size = new System.Drawing.Size(100, 16);
			this.Label.TabIndex = 0;
			this.Label.Text = "Text";
			// 
			// TextEdit
			// 
			this.TextEdit.AutoSize = false;
			this.TextEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(192)), ((System.Byte)(0)));
			this.TextEdit.ColorGroup = EColorGroup.cgOffice;
			this.TextEdit.EditValue = "";
			this.TextEdit.Location = new System.Drawing.Point(80, 0);
			this.TextEdit.MainColor = System.Drawing.Color.Empty;
			this.TextEdit.Name = "TextEdit";
			this.TextEdit.SelectionLength = 0;
			this.TextEdit.SelectionStart = 0;
			this.TextEdit.Size = new System.Drawing.Size(192, 19);
			this.TextEdit.TabIndex = 1;
			this.TextEdit.UseColorGroup = false;
			this.TextEdit.TextChanged += new System.EventHandler(this.TextEdit_TextChanged);
			// 
			// CheckBox
			// 
			this.CheckBox.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.BlockCheckBoxes = false;
			this.CheckBox.CheckByRow = false;
			this.CheckBox.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.CheckBox.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.CheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.CheckBox.Gray = false;
			this.CheckBox.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.GrayText = "";
			this.CheckBox.LeftMargin = 0;
			this.CheckBox.Location = new System.Drawing.Point(48, 0);
			this.CheckBox.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.Name = "CheckBox";
			this.CheckBox.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.CheckBox.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.RectSize = 15;
			this.CheckBox.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.Selected = false;
			this.CheckBox.ShowUpDown = false;
			this.CheckBox.Size = new System.Drawing.Size(20, 20);
			this.CheckBox.TabIndex = 2;
			this.CheckBox.TopMargin = 2;
			this.CheckBox.WordWrap = false;
			this.CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
			// 
			// Label2
			// 
			this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label2.Location = new System.Drawing.Point(280, 4);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(100, 16);
			this.Label2.TabIndex = 0;
			this.Label2.Text = "Text";
			// 
			// TextSetting
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.CheckBox);
			this.Controls.Add(this.TextEdit);
			this.Controls.Add(this.Label);
			this.Controls.Add(this.Label2);
			this.Name = "TextSetting";
			this.Size = new System.Drawing.Size(608, 24);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Keeps the edit enabled only while checked, and stores the state before raising
		/// OnModified so handlers see the current Checked.
		/// </summary>
		private void CheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (CheckBox.Checked)
			{
				TextEdit.Enabled = true;
			}
			else
			{
				TextEdit.Enabled = false;
			}

			m_Checked = CheckBox.Checked;
			ModifiedCheck(m_Checked);
			
		}

		private void TextEdit_TextChanged(object sender, System.EventArgs e)
		{
			ModifiedVal(this.TextEdit.Text);
		}

		#region OnModified
		/// <summary>
		/// Both helpers raise OnModified if anything is subscribed and do nothing otherwise.
		/// </summary>
		private void ModifiedCheck(bool now)
		{
			if (OnModified != null)
			{
				OnModified();
			}
		}

		private void ModifiedVal(object now)
		{
			if (OnModified != null)
			{
				OnModified();
			}
		}
		#endregion
	}
}
