/*
 * A labeled checkbox row for a settings list: the constructor measures the caption and places a
 * label and a custom checkbox either side by side or stacked, and the checked state is exposed
 * both as Checked and through the untyped Value. Every change of state, whether from the user or
 * from code, runs through CheckBox_CheckedChanged, which copies the box's state into m_Checked and
 * raises OnModified. The color setters push colors straight into the child controls, and
 * ColorElementBack can restore the remembered back colors.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class CheckSetting : System.Windows.Forms.UserControl, galriTra.Controls.ISettingItem
	{
		public object Value
		{
			get
			{
				return this.Checked;
			}
			set
			{
				// Only a boxed bool is applied; a value of any other type is ignored and leaves
				// the state unchanged.
				if(value.GetType() == typeof(bool))
					this.Checked = (bool)value;
			}
		}


		private lanvariaLabel Label;
		private lanvariaCheckBox CheckBox;
					
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private bool m_Checked;

		public bool Checked
		{
			get
			{
				return this.m_Checked;
			}
			set
			{
				this.m_Checked = value;
				this.CheckBox.Checked = value;
				// The handler is called directly so that m_Checked is resynced and OnModified is
				// raised on every assignment, even when the value does not change.
				CheckBox_CheckedChanged(this.CheckBox, null);
			}
		}

		public Color ColorLabelText
		{
			set
			{
				Label.ForeColor = value;
				CheckBox.ForeColor = value;
			}
		}

		public Color ColorElementBorder
		{
			set
			{
				CheckBox.SelColor = value;
				CheckBox.MarkColor = value;
				CheckBox.RectColor = value;
				// The gray color is the border color at alpha 50, a faint version of the same hue.
				CheckBox.GrayColor = Color.FromArgb(50, value.R, value.G, value.B);
			}
		}

		public Color ColorElementText
		{
			set
			{
				CheckBox.ForeColor = value;
			}
		}

		private Color m_ColorBack = Color.White;

		public Color ColorBack
		{
			set
			{
				m_ColorBack = value;
				this.BackColor = value;
				CheckBox.BackColor = value;
			}
		}

		private Color m_ColorElementDisabledBack = Color.White;

		public Color ColorElementDisabledBack
		{
			set
			{
				m_ColorElementDisabledBack = value;
				CheckBox.DisabledColor = value;
			}
		}

		public Color ColorElementBack
		{
			set
			{
				// Color.Empty means the element has no back color of its own, so both remembered
				// colors are reapplied through their setters.
				if(value != Color.Empty)
				{
					CheckBox.BackColor = value;
				}
				else
				{
					ColorBack = m_ColorBack;
					ColorElementDisabledBack = m_ColorElementDisabledBack;
				}
			}
		}

		public event System.Windows.Forms.MethodInvoker OnModified;

		public System.Windows.Forms.Control MainControl
		{
			get
			{
				return CheckBox;
			}
		}

		public CheckSetting(string caption1, string caption2, string caption3, bool ischecked, bool locateunderlabel, int offset)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.SetStyle(ControlStyles.Selectable|ControlStyles.UserMouse, true);

			CheckBox.Checked = ischecked;
			// This call only syncs m_Checked, because no handler can be attached to OnModified
			// before the constructor returns.
			CheckBox_CheckedChanged(this.CheckBox, null);
			
			Label.Text = caption1;
			CheckBox.Text = caption2;
			CheckBox.GrayText = caption3;

			SizeF sz;
			// An offset of -1 means default placement. Otherwise the label is measured within
			// offset - 6 pixels so that it ends before the checkbox; for example, offset 150 gives
			// 144.
			int mwidth = 300;
			if(locateunderlabel)
			{
				mwidth = 800;
			}
			else
			{
				if(offset == -1)
					mwidth = 300;
				else
					mwidth = offset - 6;
			}
			Graphics g = Graphics.FromHwnd(Label.Handle);
			StringFormat sf = ClientStatic.SF_NearNear;
			int charsfit;
			int linesfit;
			sz = g.MeasureString(caption1, Label.Font, new SizeF(mwidth,28), sf, out charsfit, out linesfit);
			g.Dispose();

			Label.Width = (int)sz.Width+1;
			Control lastcheckbox = CheckBox;

			// A caption that wraps within the measuring box gets a two-line row 26 pixels high.
			// The stacked layout puts the checkbox 4 pixels under a 16-pixel label, so with a
			// 20-pixel box the row is 40 high.
			if(linesfit > 1 && !locateunderlabel)
			{
				Label.Top = 0;
				Label.Height = 26;
				CheckBox.Top = 3;
				this.Height = 26;
			}
			else if(!locateunderlabel)
			{
				Label.Top = 3;
				Label.Height = 16;
				CheckBox.Top = 0;
				this.Height = 20;
			}
			else
			{
				Label.Top = 0;
				Label.Height = 16;
				CheckBox.Top = Label.Top + Label.Height + 4;
				this.Height = lastcheckbox.Top + lastcheckbox.Height;
			}
          
			if(locateunderlabel)
				CheckBox.Left = (offset == -1)? Label.Left:offset;
			else
			{
				int previouslabelright = Label.Left+Label.Width+10;
				if(Label.Text == string.Empty)
					previouslabelright = Label.Left;
				CheckBox.Left = (offset == -1)? previouslabelright:offset;
			}
			
			int fitrightmargin = -1;
			if(fitrightmargin == -1)
			{
				// The box stretches to the right edge and keeps the label's left margin on the
				// right as well. With the designer width 528, label left 7 and checkbox left 150,
				// the box is 371 wide.
				CheckBox.Width = this.Width-CheckBox.Left-Label.Left;
				CheckBox.Anchor |= AnchorStyles.Right;
			}
			else
				CheckBox.Width = fitrightmargin;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Designer code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Label = new lanvariaLabel();
			this.CheckBox = new lanvariaCheckBox();
			this.SuspendLayout();
			// 
			// Label
			// 
			this.Label.Location = new System.Drawing.Point(7, 4);
			this.Label.Name = "Label";
			this.Label.Size = new System.Drawing.Size(100, 16);
			this.Label.TabIndex = 0;
			this.Label.Text = "Label";
			this.Label.TextRendering = CGraphic.TextRenderingHint;
			// 
			// CheckBox
			// 
			this.CheckBox.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.CheckBox.ForeColor = System.Drawing.Color.Black;
			this.CheckBox.Gray = false;
			this.CheckBox.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.CheckBox.GrayText = "asdfasdf";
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
			this.CheckBox.Size = new System.Drawing.Size(152, 20);
			this.CheckBox.TabIndex = 1;
			this.CheckBox.Text = "CheckBox";
			this.CheckBox.TopMargin = 2;
			this.CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
			// 
			// CheckSetting
			// 
			this.Controls.Add(this.CheckBox);
			this.Controls.Add(this.Label);
			this.Name = "CheckSetting";
			this.Size = new System.Drawing.Size(528, 24);
			this.ResumeLayout(false);

		}
		#endregion

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.m_Checked = CheckBox.Checked;
			ModifiedCheck(this.m_Checked);
		}

		private void ModifiedCheck(bool now)
		{
			if(this.OnModified != null)
				this.OnModified.Invoke();
		}
	}
}
