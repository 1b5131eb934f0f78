using System.Drawing;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>A row of the script check's results: the element, its state, the description, the colour it shows in and the object it is about.</summary>
	public class OneGridRow
	{
		public OneGridRow(Color forecolor, string element, string status, string description)
		{
			ForeColor = forecolor;
			Element = element;
			Status = status;
			Description = description;
		}

		public string Element { get; set; }
		public string Status { get; set; }
		public string Description { get; set; }
		public Color ForeColor { get; set; }
		/// <summary>The object of the script the row is about (null for the script's own rows).</summary>
		public object Object { get; set; }
	}
}
