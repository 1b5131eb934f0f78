// Stand-in for the product's telephony server: messages between users. What the server delivers
// is kept in memory, sent on to the addressee's clients (UserMessage) and given back as their
// history (Messaging_GetHistory, 016 HistoryForm).
using System;
using System.Collections;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		private readonly List<CUserMessage> m_Messages = new List<CUserMessage>();

		/// <summary>Delivers a message from one user to another: kept, and raised to the addressee's clients.</summary>
		public CUserMessage SendUserMessage(Guid from, Guid to, string text)
		{
			UserRecord a = FindUser(from), b = FindUser(to);
			CUserMessage msg = new CUserMessage()
			{
				Id = Guid.NewGuid(), SentDate = DateTime.Now, Text = text,
				UserAId = from, UserAName = a == null ? "" : a.User.NonEmptyName,
				UserBId = to, UserBName = b == null ? "" : b.User.NonEmptyName,
			};
			Session[] sessions;
			lock (m_Lock)
			{
				m_Messages.Add(msg);
				sessions = m_Sessions.FindAll(s => s.User.ID == to).ToArray();
			}
			foreach (Session s in sessions) s.Post(EMessageFromServerToClient.UserMessage, new object[] { msg });
			return msg;
		}

		/// <summary>The messages between the two users sent in the period whose text holds the given one, oldest first.</summary>
		public ArrayList MessageHistory(Guid user, Guid other, DateTime from, DateTime to, string text)
		{
			lock (m_Lock)
				return new ArrayList(m_Messages.FindAll(m =>
					((m.UserAId == user && m.UserBId == other) || (m.UserAId == other && m.UserBId == user))
					&& m.SentDate >= from && m.SentDate <= to
					&& (String.IsNullOrEmpty(text) || (m.Text ?? "").IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)));
		}
	}
}
