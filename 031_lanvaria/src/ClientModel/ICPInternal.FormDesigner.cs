using System;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the operator's card (016 DialogFormCommon, the talk form preview).</summary>
	public partial interface ICPInternal
	{
		/// <summary>Gives the server the operator's answer to a card.</summary>
		void Card_Client_SetOperatorAnswer(CShowCardAnswerParams answer);
	}

	public partial class SCProvider_B
	{
		public void Card_Client_SetOperatorAnswer(CShowCardAnswerParams answer)
		{
			Exec("Card_Client_SetOperatorAnswer", new object[] { answer });
		}
	}
}
