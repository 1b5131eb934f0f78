/*
 * Holds one histogram entry: a caption wrapped in a CGuidString with an empty Guid, a list of
 * float values, and an optional list of column captions. Which lists exist depends on the
 * constructor: the string-only one creates both empty, the value-taking ones create a one-element
 * value list, and only the one taking a view caption creates ViewCaptions.
 */
using System;
using System.Collections;
using lanvaria.Objects;

namespace galriTra.Controls
{
	public class lanvariaHistogrammItem
	{
		#region Fields

		private CGuidString m_Caption;			//описание
		private ArrayList m_ViewCaptions;		//описание колонки
		private ArrayList m_Values;				//значения, хранящиеся float

		#endregion

		#region Properties

		public CGuidString Caption
		{
			get
			{
				return m_Caption;
			}
			set
			{
				m_Caption = value;
			}
		}

		public float Value
		{
			get
			{
				// This reads slot 0 of Values, and the setter writes it, so the item must hold at
				// least one value; after the string-only constructor the list is empty and both
				// accessors throw.
				return (float)m_Values[0];
			}
			set
			{
				m_Values[0] = value;
			}
		}

		public ArrayList ViewCaptions
		{
			get
			{
				return m_ViewCaptions;
			}
			set
			{
				m_ViewCaptions = value;
			}
		}

		public ArrayList Values
		{
			get
			{
				return m_Values;
			}
			set
			{
				m_Values = value;
			}
		}

		#endregion

		#region .ctor

		public lanvariaHistogrammItem( string caption )
		{
			m_Caption = new CGuidString( Guid.Empty, caption );
			m_Values = new ArrayList();
			m_ViewCaptions = new ArrayList();
		}

		public lanvariaHistogrammItem( CGuidString caption, float val )
		{
			// m_ViewCaptions stays null here unless a chained constructor fills it in afterwards.
			m_Caption = caption;
			m_Values = new ArrayList( 1 );
			m_Values.Add( val );
		}

		public lanvariaHistogrammItem( string caption, float val, string viewcaption ) :
			this( new CGuidString( Guid.Empty, caption ), val )
		{
			m_ViewCaptions = new ArrayList( 1 );
			m_ViewCaptions.Add( viewcaption );
		}
		public lanvariaHistogrammItem( string caption, float val ) :
			this( new CGuidString( Guid.Empty, caption ), val )
		{
		}

		#endregion
	}
}
