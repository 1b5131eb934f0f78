/*
 * Wraps the base scroll component as a vertical bar with a WinForms-style
 * Minimum/Maximum/Value/LargeChange interface, mapping each onto the base's page and screen
 * fields. The base's own scroll notification is re-raised as a standard Scroll event carrying the
 * current Value. A subclass keeps fixed color and auto-size properties so designer code can set
 * them.
 */
using System;
using System.Drawing;
namespace galriTra.Controls
{
	public class LanvariaScrollV : galriTra.Activation.Components.OScroll
	{
		public LanvariaScrollV()
		{
			this.FramesPerSecond=15;
			// Forwards each base OnScroll as a ThumbPosition event, so handlers read Value already
			// updated.
			this.OnScroll += delegate { if (Scroll != null) Scroll(this, GenerateParamScrollEvent(System.Windows.Forms.ScrollEventType.ThumbPosition)); };
		}

		/// <summary>Raised on each move of the bar, with the new Value.</summary>
		public new event System.Windows.Forms.ScrollEventHandler Scroll;
		#region Color
		private EColorGroup m_ColorGroup;
		public EColorGroup ColorGroup
		{
			get{return m_ColorGroup;}
			set{m_ColorGroup=value;}
		}
		#endregion

		#region Integers
		// Упрощенный интерфейс
		private int m_Minimum;

		/// <summary>
		/// The page step is the base's visible screen height, so setting it changes how much of the
		/// page counts as visible.
		/// </summary>
		public int LargeChange
		{
			get{return base.ScreenHeight;}
			set{base.ScreenHeight=value;}
		}


		public int SmallChange
		{
			get{return base.SmallChange;}
			set{base.SmallChange=value;}
		}


		/// <summary>
		/// Value is the negated page offset shifted by Minimum; with Minimum 0, PageTop -30 reads
		/// as 30, and writing 30 sets PageTop back to -30.
		/// </summary>
		public int Value
		{
			get{return -this.PageTop + this.m_Minimum;}
			set{this.PageTop=-(value-this.m_Minimum);}
		}


		public int Maximum
		{
			get{return this.PageHeight + this.m_Minimum;}
			// Stores the span above Minimum as PageHeight, then pulls Value back so the visible
			// window ends at Maximum; with Maximum 100, screen height 10 and Value 95, Value
			// becomes 90, never below 0.
			set
			{
				base.PageHeight=value-this.m_Minimum;
				if(this.Value+base.ScreenHeight>this.Maximum)
				{
					this.Value=Math.Max(0,this.Maximum-base.ScreenHeight);
					GenerateParamScrollEvent(System.Windows.Forms.ScrollEventType.ThumbPosition);
				}
			}
		}


		public int Minimum
		{
			get{return this.m_Minimum;}
			// Adjusts PageHeight by the shift so Maximum is unchanged; with Minimum 0 and
			// PageHeight 100, setting Minimum 20 leaves PageHeight 80 and Maximum still 100.
			set
			{
				int d=this.m_Minimum;
				this.m_Minimum=value;
				this.PageHeight += d - value;
			}
		}
		#endregion

		#region Prepaire message
		protected virtual System.Windows.Forms.ScrollEventArgs GenerateParamScrollEvent(System.Windows.Forms.ScrollEventType type)
		{
			return new System.Windows.Forms.ScrollEventArgs(type, this.Value);
		}
		#endregion
	}

	public class lanvariaScrollV_up : LanvariaScrollV
	{
		public lanvariaScrollV_up()
		{
		}
		#region Color
		public Color ArrowColor
		{
			set{return;}
			get { return Color.Empty; }
		}

		public Color BarColor
		{
			set{return;}
			get { return Color.Empty; }
		}


		public Color EmptyColor
		{
			set{return;}
			get { return Color.Empty; }
		}
		#endregion


		#region Bool
		new public System.Boolean ScrollBarAutoSize
		{
			set{return;}
			get{return true;}
		}
		#endregion
	}
}
