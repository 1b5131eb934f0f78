/*
 * A multiline editor with SQL highlighting that opens a larger SQL editing dialog on double-click
 * and copies that dialog's text back when it closes. The size and position of the large dialog are
 * stored in ClientStatic and reused the next time it opens.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using lanvaria.Objects;
using lanvaria.UI;

namespace galriTra.Controls
{
	public class lanvariaSqlTextEditor : OMultilineEditor
	{
		private System.ComponentModel.Container components = null;
		private string m_LargeFormCaption = "";
		private bool m_ShowLargeByDblClick = true;
		private bool m_HideScrolls = true;
		private bool m_SqlVisibleType = true;

		public lanvariaSqlTextEditor()
		{
			this.InitializeComponent();
			// Highlighting is on by default; UseHighlighting switches between SQL and empty
			// keyword sets.
			this.Keywords = new SQLKeywords();
			m_LargeFormCaption = Lang.Get("cli.controls.sqleditorheader","Редактор SQL");
			this.Tag = "oktellsqltexteditor";
			this.Font = ClientSettings.font_SqlEditor;
		}
	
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		public string LargeFormCaption
		{
			get{return m_LargeFormCaption;}
			set{m_LargeFormCaption = value;}
		}

		public bool ShowLargeByDblClick
		{
			get{return m_ShowLargeByDblClick;}
			set{m_ShowLargeByDblClick = value;}
		}

		public bool HideScrolls
		{
			get{return m_HideScrolls;}
			set{m_HideScrolls = value;}
		}

		
		public bool UseHighlighting
		{
			get
			{
				// Reports highlighting as on for every keyword set except NoneKeywords.
				return (this.Keywords is NoneKeywords) ? false : true;
			
			}
			set
			{
				if(value)
				  this.Keywords = new SQLKeywords();
				else
				  this.Keywords = new NoneKeywords();
			}
		}
		
		
		public bool SqlVisibleType
		{
			get{return m_SqlVisibleType;}
			set{m_SqlVisibleType = value;}
		}
		
		
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick (e);
			// Setting ShowLargeByDblClick to false keeps the normal double-click behaviour without
			// opening the dialog.
			if(!m_ShowLargeByDblClick) return;
			SqlTextEditor.SqlLargeForm f = new SqlTextEditor.SqlLargeForm();
			f.Caption = m_LargeFormCaption;
			f.Size= ClientStatic.SqlTextFormSize;
			
			Rectangle formRect = new Rectangle(ClientStatic.SqlTextFormLocation,ClientStatic.SqlTextFormSize);
			Rectangle screenRect = Screen.GetWorkingArea(ClientStatic.SqlTextFormLocation);
			
			// The saved position is reused only if the saved rectangle overlaps the working area
			// of the screen that contains its location; otherwise the system places the dialog.
			Rectangle intersect = Rectangle.Intersect(formRect,screenRect);
			
			if(intersect.Width > 0 && intersect.Height > 0)
			{
				f.Location = ClientStatic.SqlTextFormLocation;
				f.StartPosition = FormStartPosition.Manual;
			}
			else
			{
			   f.StartPosition = FormStartPosition.WindowsDefaultLocation;
			}
			f.SqlText = this.MultilineText;
			f.ReadOnly = this.ReadOnly;
			f.UpdateSize();
			// Modal call; the text, size and location are read back only after the dialog closes,
			// and the text is copied back whatever the dialog result.
			f.ShowDialog();
			this.MultilineText = f.SqlText;
			ClientStatic.SqlTextFormSize = f.Size;
			ClientStatic.SqlTextFormLocation = f.Location;
		}
	}




}
