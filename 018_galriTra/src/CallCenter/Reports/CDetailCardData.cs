/*
 * Holds the card id, index and type that the journal's RefreshData passes to the journal query.
 * The parameterless constructor gives Guid.Empty and -1 for both numbers.
 */
using System;

namespace galriTra.CallCenter.Reports
{
	

	/// <summary>
	/// Данные для фильтрации звонков из карточки
	/// </summary>
	public class CDetailCardData
    {
		
		private Guid m_CardId;
		private int m_Index;
		private int m_Type;

		public CDetailCardData()
		{
			m_CardId = Guid.Empty;
			m_Index  = -1;
			m_Type   = -1;
		}

		public CDetailCardData(Guid cardId, int index, int ntype)
		{
			m_CardId = cardId;
			m_Index  = index;
			m_Type   = ntype;
		}

		public Guid CardId
		{
			get {return m_CardId;}
		}

		public int Index
		{
			get {return m_Index;}
		}

		public int Type
		{
			get {return m_Type;}
		}
	}
}
