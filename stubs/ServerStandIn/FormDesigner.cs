// Stand-in for the product's telephony server: the operators' answers to their cards (016
// DialogFormCommon). The answers are kept in memory, in the order given; no script runs on.
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		public void Card_Client_SetOperatorAnswer(CShowCardAnswerParams answer)
		{
			RequireLogin();
			lock (Server.CardAnswers)
				Server.CardAnswers.Add(answer);
		}
	}

	public partial class StandInServer
	{
		/// <summary>The operators' answers to their cards.</summary>
		public readonly List<CShowCardAnswerParams> CardAnswers = new List<CShowCardAnswerParams>();
	}
}
