using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>What the server sends to show an operator a card (a form of a talk script).</summary>
	[Serializable]
	public partial class CShowCardCommandParams
	{
		public Guid TaskId { get; set; } = Guid.Empty;
		public string Caption { get; set; } = "";
		/// <summary>The card's data (the form and its values).</summary>
		public object Data { get; set; }
	}

	/// <summary>The operator's answer to a card: the button pressed and the values filled in.</summary>
	[Serializable]
	public partial class CShowCardAnswerParams
	{
		public Guid TaskId { get; set; } = Guid.Empty;
		public int Result { get; set; }
		public string Comment { get; set; } = "";
		public Hashtable Values { get; set; } = new Hashtable();
	}
}
