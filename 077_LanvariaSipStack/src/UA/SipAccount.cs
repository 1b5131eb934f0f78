/*
 * Holds the settings of one SIP account: domain and proxy with their ports, the local port,
 * lifetimes for outgoing and incoming registration, credentials, keep-alive settings and the
 * registration direction. The fields start empty and the string setters throw
 * ArgumentNullException on null, so these strings are never null. Ports start at 5060, the
 * standard SIP port. CopyFrom overwrites every field with another account's values, and
 * RegisterSessionServer uses it to take over the account returned by a lookup.
 */
using System;

namespace Lanvaria.SipStack.UA
{
	public class SipAccount
	{
		private string m_Domain = "";					// m_Domain
		private int m_DomainPort = 5060;				// Порт на m_Domain
		private string m_Proxy = "";					// Прокси сервер для m_Domain
		private int m_ProxyPort = 5060;					// Порт на m_Proxy
		private int m_LocalPort = 5060;					// Локальный порт

		private uint m_OutcomingExpires;				// Время жизни outcoming регистрации
		/// <summary>
		/// RegisterSessionServer answers 423 to an incoming REGISTER that asks for less than this
		/// value, unless it asks for 0.
		/// </summary>
		private uint m_MinIncomingExpires;				// Минимальный Expires incoming регистрации
		private uint m_MaxIncomingExpires;				// Максимальный Expires incoming регистрации

		private string m_UserName = "";					// Username аккаунта
		private string m_Password = "";					// Пароль для доступа к аккаунту

		/// <summary>
		/// The interval is stored as given, with no range check here.
		/// </summary>
		private bool m_KeepAliveEnabled;				// Нужно ли слать keepalive-запросы
		private int m_KeepAliveInterval;				// Интервал между отправками keepalives

		public enum ERegistrationDirection
		{
			None,
			Incoming,
			Outcoming
		}

		/// <summary>
		/// Fields are assigned directly, bypassing the setters' null checks, but the source's
		/// strings are non-null by the same rules. Strings are shared rather than duplicated, which
		/// is harmless because they are immutable. A null account throws NullReferenceException.
		/// </summary>
		public void CopyFrom(SipAccount account)
		{
			m_OutcomingExpires = account.m_OutcomingExpires;

			m_Domain = account.m_Domain;
			m_DomainPort = account.m_DomainPort;
			m_Proxy = account.m_Proxy;
			m_ProxyPort = account.m_ProxyPort;
			m_LocalPort = account.m_LocalPort;

			m_MaxIncomingExpires = account.m_MaxIncomingExpires;
			m_MinIncomingExpires = account.m_MinIncomingExpires;

			m_Password = account.m_Password;
			this.RegistrationDirection = account.RegistrationDirection;
			m_UserName = account.m_UserName;
		
			m_KeepAliveEnabled = account.m_KeepAliveEnabled;
			m_KeepAliveInterval = account.m_KeepAliveInterval;
		}

		/// <summary>
		/// As an auto-property it starts at None, its first enum value.
		/// </summary>
		public ERegistrationDirection RegistrationDirection { get; set; }

		public string Domain
		{
			get
			{
				return m_Domain;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				m_Domain = value;
			}
		}

		public int DomainPort
		{
			get
			{
				return m_DomainPort;
			}
			set
			{
				m_DomainPort = value;
			}
		}

		public string Proxy
		{
			get
			{
				return m_Proxy;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				m_Proxy = value;
			}
		}

		public int ProxyPort
		{
			get
			{
				return m_ProxyPort;
			}
			set
			{
				m_ProxyPort = value;
			}
		}

		public int LocalPort
		{
			get
			{
				return m_LocalPort;
			}
			set
			{
				m_LocalPort = value;
			}
		}

		public uint OutcomingExpires
		{
			get
			{
				return m_OutcomingExpires;
			}
			set
			{
				m_OutcomingExpires = value;
			}
		}

		public uint MinIncomingExpires
		{
			get
			{
				return m_MinIncomingExpires;
			}
			set
			{
				m_MinIncomingExpires = value;
			}
		}

		public uint MaxIncomingExpires
		{
			get
			{
				return m_MaxIncomingExpires;
			}
			set
			{
				m_MaxIncomingExpires = value;
			}
		}

		public string UserName
		{
			get
			{
				return m_UserName;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				m_UserName = value;
			}
		}

		public string Password
		{
			get
			{
				return m_Password;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				m_Password = value;
			}
		}

		public bool KeepAliveEnabled
		{
			get
			{
				return m_KeepAliveEnabled;
			}
			set
			{
				m_KeepAliveEnabled = value;
			}
		}

		public int KeepAliveInterval
		{
			get
			{
				return m_KeepAliveInterval;
			}
			set
			{
				m_KeepAliveInterval = value;
			}
		}
	}
}
