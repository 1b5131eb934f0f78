/*
 * A grid column with two extra appearance flags. Turning HighLighted on saves the header back
 * color, then tints the header from the owning view's color group, or WhiteSmoke when the view
 * uses none. Turning it off restores the saved color. ShowVertLine is only stored.
 */
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraGrid.Columns;

namespace galriTra.Controls
{
	/// <summary>
	/// Base class for all grid columns. Has new properties - HighLighted and ShowVertLine.
	/// </summary>
	public class lanvariaGridColumn : GridColumn
	{
		private Color m_CellBackColor = Color.Empty;
		private Color m_HeaderBackColor = Color.Empty;
		/// <summary>
		/// Both defaults match the DefaultValue attributes below, so the designer does not
		/// serialize them.
		/// </summary>
		private bool m_HighLighted = false;
		private bool m_ShowVertLine = true;

		public lanvariaGridColumn() : base()
		{
		}


		[DefaultValue( false ), Category( "Appearance" )]
		public bool HighLighted
		{
			get
			{
				return m_HighLighted;
			}
			set
			{
				m_HighLighted = value;
				if( m_HighLighted )
				{
					m_HeaderBackColor = this.AppearanceHeader.BackColor;
					// With no owning view yet, the color is saved but the header is not tinted.
					if( this.View != null )
					{
						if( ( this.View as lanvariaGridView ).UseColorGroup )
						{
							int l_Group = (int)( this.View as lanvariaGridView ).ColorGroup;
							AppearanceHeader.BackColor = ClientColors.c_GridMainColumnBackColor[l_Group];
						}
						else AppearanceHeader.BackColor = Color.WhiteSmoke;
					}
				}
				else this.AppearanceHeader.BackColor = m_HeaderBackColor;
			}
		}

		[DefaultValue( true ), Category( "Appearance" )]
		public bool ShowVertLine
		{
			get{ return m_ShowVertLine; }
			// This class only stores the flag and does not read it.
			set{ m_ShowVertLine = value; }
		}
	}
}
