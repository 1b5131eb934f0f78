using System.Drawing;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		public partial class CDataColumn
		{
			/// <summary>The font of the column's header and of its cells (null: the grid's); the form designer's grid follows the form's font size.</summary>
			public Font HeaderFont { get; set; }
			public Font Font { get; set; }
		}
	}
}
