/*
 * A multi-line SQL editor built on MemoEdit. The constructor sets a fixed font, turns off word
 * wrap, accepts Tab and Return, and draws a simple black border on white. On each text change it
 * estimates the content size from the line count and the longest line, and chooses scroll bars by
 * comparing that with the control's size. A double-click opens a larger modal editor, copies the
 * text in and back, and stores that form's size and position in static ClientStatic settings for
 * the next time it opens.
 */
namespace galriTra.Controls
{
	using System;
	using DevExpress.Utils;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using System.Drawing;
	using System.Windows.Forms;		
	using System.ComponentModel;		
	using lanvaria.Objects;
	using lanvaria.Embedded;

	public class lanvariaSqlTextEditor_old: MemoEdit
	{
		private System.ComponentModel.Container components = null;

		#region MainColor
		/// <summary>
		/// Has no backing field: it reads and writes the border colour in the editor's Properties
		/// appearance directly.
		/// </summary>
		public Color MainColor
		{
			get { return ((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.BorderColor; }
			set {((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.BorderColor = value;}
		}
		#endregion
		private string m_LargeFormCaption = "";
		public string LargeFormCaption
		{
			get { return m_LargeFormCaption; }
			set { m_LargeFormCaption = value; }
		} // LargeFormCaption

		private bool m_ShowLargeByDblClick = true;
		public bool ShowLargeByDblClick
		{
			get { return m_ShowLargeByDblClick; }
			set { m_ShowLargeByDblClick = value; }
		} // ShowLargeByDblClick

		private bool m_HideScrolls = true;
		public bool HideScrolls
		{
			get { return m_HideScrolls; }
			set { m_HideScrolls = value; }
		} // HideScrolls

		private bool m_SqlVisibleType = true;
		public bool SqlVisibleType
		{
			get { return m_SqlVisibleType; }
			set { m_SqlVisibleType = value; }
		} // SqlVisibleType
		
		public lanvariaSqlTextEditor_old(): base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The caption comes from a localized lookup with a fallback, and the large form reads
			// it on each double-click unless LargeFormCaption replaces it.
			m_LargeFormCaption = Lang.Get("cli.controls.sqleditorheader", "Редактор SQL");
			this.Tag = "oktellsqltexteditor";
			this.Font = ClientSettings.font_SqlEditor;

			// Starts with no scroll bars; OnTextChanged adds them only when the estimated content
			// no longer fits.
			this.Properties.ScrollBars = ScrollBars.None;
			this.Properties.WordWrap = false;
			this.Properties.AcceptsTab = true;
			this.Properties.AcceptsReturn = true;
			
			((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.Options.UseBorderColor = true;
			((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.Options.UseBackColor = true;
			((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.BackColor = Color.White;
			((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).Appearance.BorderColor = Color.Black;
			((DevExpress.XtraEditors.Repository.RepositoryItem)this.Properties).BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;

			((DevExpress.XtraEditors.Repository.RepositoryItemTextEdit)this.Properties).HideSelection = false;
		} //lanvariaSqlTextEditor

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
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			// When SqlVisibleType is false, the only change made is forcing a vertical bar while
			// HideScrolls is off; otherwise the bars stay as they are.
			if(m_SqlVisibleType)
			{
				if(!m_HideScrolls)
				{
					// With HideScrolls off, both bars are shown permanently and no measuring is
					// done.
					if(this.Properties.ScrollBars != ScrollBars.Both) this.Properties.ScrollBars = ScrollBars.Both;
					return;
				}

				// Skips the measuring while the control is hidden or in the designer, leaving the
				// current bars unchanged.
				if(!this.Visible || this.DesignMode) return;
				
				bool i_VScroll = false;
				bool i_HScroll = false;

				// Assumes 16 px per line, 8 px per character, 4 px of border and an 18 px bar.
				// Example: Height 100 with 6 lines gives 96 > 96, false, so no vertical bar; Width
				// 200 with a 30-character line gives 240 > 196, so a horizontal bar is needed.
				i_VScroll = this.Lines.Length * 16 > this.Height - 4;
				int i_MaxLineLength = 0;
				for(int i=0;i<this.Lines.Length;++i)
					i_MaxLineLength = Math.Max(i_MaxLineLength, this.Lines[i].Length);
				i_HScroll = i_MaxLineLength * 8 > this.Width - 4 - (i_VScroll ? 18 : 0);

				// A horizontal bar takes 18 px of height, so vertical fit is checked again. In the
				// example, 96 > 78 becomes true, giving code 3 and both bars.
				if(!i_VScroll)
				{
					if(i_HScroll) i_VScroll = this.Lines.Length * 16 > this.Height - 4 - 18;
				}

				// Bit 1 means vertical and bit 2 means horizontal, so the switch maps 0 to 3 onto
				// None, Vertical, Horizontal and Both.
				int i_code = (i_VScroll ? 1 : 0) + (i_HScroll ? 2 : 0);
				ScrollBars i_NewScrollBars = ScrollBars.None;
				switch(i_code)
				{
					case 0:
						i_NewScrollBars = ScrollBars.None;
						break;
					case 1:
						i_NewScrollBars = ScrollBars.Vertical;
						break;
					case 2:
						i_NewScrollBars = ScrollBars.Horizontal;
						break;
					case 3:
						i_NewScrollBars = ScrollBars.Both;
						break;
				}

				// Reassigns the bars only when they change, then scrolls the caret back into view
				// after the layout shift.
				if(this.Properties.ScrollBars != i_NewScrollBars) 
				{ 
					this.Properties.ScrollBars = i_NewScrollBars;
					this.ScrollToCaret();
				}
			}
			else
			{
				if(!m_HideScrolls && this.Properties.ScrollBars != ScrollBars.Vertical)
					this.Properties.ScrollBars = ScrollBars.Vertical;
			}
		} // OnTextChanged

		
		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged ();
		} // OnEditValueChanged

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

			if(!this.m_ShowLargeByDblClick) return;

			SqlTextEditor.SqlLargeForm f = new SqlTextEditor.SqlLargeForm();
			f.Caption = this.m_LargeFormCaption;
			f.Size = ClientStatic.SqlTextFormSize;

			// The stored location is reused only when the whole stored rectangle lies inside the
			// primary screen's working area; otherwise Windows picks the position.
			if (Screen.PrimaryScreen.WorkingArea.Contains(new Rectangle(ClientStatic.SqlTextFormLocation, ClientStatic.SqlTextFormSize)))
			{
				f.Location = ClientStatic.SqlTextFormLocation;
				f.StartPosition = FormStartPosition.Manual;
			}
			else
				f.StartPosition = FormStartPosition.WindowsDefaultLocation;

			f.SqlText = this.Text;
			f.UpdateSize();
			f.ShowDialog();
			
			// The form's text is copied back however the dialog was closed, because the ShowDialog
			// result is not checked.
			this.Text = f.SqlText;
			// These ClientStatic values are static, so every editor instance opens its large form
			// with the last saved size and position.
			ClientStatic.SqlTextFormSize = f.Size;
			ClientStatic.SqlTextFormLocation = f.Location;
		} //OnDoubleClick
	} // class lanvariaSqlTextEditor
} // namespace
