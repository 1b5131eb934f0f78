using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>Which kind of card an operator's answer comes from.</summary>
	public enum ECardAnswerType
	{
		/// <summary>A card of the client's own (a talk form in DialogFormCommon).</summary>
		Ext,
		/// <summary>A web form card.</summary>
		catWEBFORMAWE,
	}

	/// <summary>What an operator's card (DialogFormCommon) shows: the client's data, the call's direction, the buttons it allows.</summary>
	public partial class CShowCardCommandParams
	{
		/// <summary>The showing of the card the answer belongs to.</summary>
		public Guid IdShow { get; set; } = Guid.Empty;
		/// <summary>The client's data shown beside the form (captions and values, FormInfo).</summary>
		public ArrayList TextClientArray { get; set; } = new ArrayList();
		/// <summary>The card's caption: the call's direction.</summary>
		public string TextDirection { get; set; } = "";
		public string Comment { get; set; } = "";
		/// <summary>The card's own parameters (what the form it shows is filled from).</summary>
		public byte[] ExtParam { get; set; }
		public bool AllowStop { get; set; }
		public bool ShowSwitch { get; set; }
		/// <summary>Whether (above 0) the operator may go back to the card before.</summary>
		public int BackMode { get; set; }
		/// <summary>Whether going back keeps what was entered.</summary>
		public bool SaveIfBack { get; set; }
	}

	/// <summary>The operator's answer to a card: the button (Reaction), the card's kind and what was entered (ExtInfo).</summary>
	public partial class CShowCardAnswerParams
	{
		public Guid IdShow { get; set; } = Guid.Empty;
		public EOperatorReaction Reaction { get; set; }
		public ECardAnswerType CardType { get; set; }
		public int ExtraType { get; set; }
		public object ExtInfo { get; set; }
	}
}
