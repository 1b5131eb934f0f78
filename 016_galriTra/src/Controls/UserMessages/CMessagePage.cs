/*
 * Holds one message page's state: a user id and name, the list of history entries shown, the text
 * being typed, and a multi-page flag. It is marked Serializable, and every member is a plain
 * read/write property with no checks.
 */
using System;
using System.Collections;

namespace galriTra.Controls.UserMessages
{
	[Serializable]
	public class CMessagePage
	{
		private	bool	m_IsMultiPage;
		
		private Guid	m_UserId;
		/// <summary>
		/// Starts as an empty string rather than null until a name is assigned.
		/// </summary>
		private string	m_UserName = "";
		
		/// <summary>
		/// Untyped list created empty by the constructor; the setter replaces it with whatever list
		/// is given, null included.
		/// </summary>
		private ArrayList	m_VisibleHistory;
		private string		m_CurrentText = "";
		
		public CMessagePage(Guid userid)
		{
			m_UserId = userid;
			m_VisibleHistory = new ArrayList();
		}
		#region IsMultiPage
		public bool IsMultiPage
		{
			get
			{
				return m_IsMultiPage;
			}
			set
			{
				m_IsMultiPage = value;
			}
		}
		#endregion
		#region UserId
		public Guid UserId
		{
			get
			{
				return m_UserId;
			}
			set
			{
				m_UserId = value;
			}
		}
		#endregion
		#region UserName
		public string UserName
		{
			get
			{
				return m_UserName;
			}
			set
			{
				m_UserName = value;
			}
		}
		#endregion
		#region VisibleHistory
		public ArrayList VisibleHistory
		{
			get
			{
				return m_VisibleHistory;
			}
			set
			{
				m_VisibleHistory = value;
			}
		}
		#endregion
		#region CurrentText
		public string CurrentText
		{
			get
			{
				return m_CurrentText;
			}
			set
			{
				m_CurrentText = value;
			}
		}
		#endregion
	}
}
