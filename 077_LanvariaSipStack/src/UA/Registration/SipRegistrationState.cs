/*
 * Carries the state of one registration: the registration flag, the accepted lifetimes, both end
 * points, the Call-ID, the digest nonce data and the contact URIs. It is a plain holder with no
 * checks. RegisterSessionServer fills it in PrepareRegState and reads the nonce, count, opaque and
 * realm from it when an account arrives, and SipRegistrationStateSerializer turns it into JSON and
 * back.
 */
using System.Collections.Generic;
using System.Net;

using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.UA.Registration
{
	public class SipRegistrationState
	{
		private bool m_Registered;
		private uint m_ExpiresEstablished;
		private uint m_ExpiresActual;
		/// <summary>
		/// Addresses start as IPAddress.None and strings as empty, so reading them before they are
		/// set gives a value rather than null.
		/// </summary>
		private IPAddress m_LocalAddress = IPAddress.None;
		private int m_LocalPort;
		private IPAddress m_RemoteAddress = IPAddress.None;
		private int m_RemotePort;
		private string m_CallID = "";
		private string m_Nonce = "";
		private uint m_NonceCount;
		private string m_Opaque = "";
		private string m_Realm = "";
		/// <summary>
		/// The list is created once and Contacts has no setter, so callers add URIs to it in place.
		/// </summary>
		private List<SipUri> m_Contacts = new List<SipUri>();
		private bool m_Stopping;

		public bool Registered
		{
			get { return m_Registered; }
			set { m_Registered = value; }
		}

		public uint ExpiresEstablished
		{
			get { return m_ExpiresEstablished; }
			set { m_ExpiresEstablished = value; }
		}

		public uint ExpiresActual
		{
			get { return m_ExpiresActual; }
			set { m_ExpiresActual = value; }
		}

		public IPAddress LocalAddress
		{
			get { return m_LocalAddress; }
			set { m_LocalAddress = value; }
		}

		public int LocalPort
		{
			get { return m_LocalPort; }
			set { m_LocalPort = value; }
		}

		public IPAddress RemoteAddress
		{
			get { return m_RemoteAddress; }
			set { m_RemoteAddress = value; }
		}

		public int RemotePort
		{
			get { return m_RemotePort; }
			set { m_RemotePort = value; }
		}

		public string CallID
		{
			get { return m_CallID; }
			set { m_CallID = value; }
		}

		public string Nonce
		{
			get { return m_Nonce; }
			set { m_Nonce = value; }
		}

		public uint NonceCount
		{
			get { return m_NonceCount; }
			set { m_NonceCount = value; }
		}

		public string Opaque
		{
			get { return m_Opaque; }
			set { m_Opaque = value; }
		}

		public string Realm
		{
			get { return m_Realm; }
			set { m_Realm = value; }
		}

		public List<SipUri> Contacts
		{
			get { return m_Contacts; }
		}

		public bool Stopping
		{
			get { return m_Stopping; }
			set { m_Stopping = value; }
		}

		public SipRegistrationState()
		{
		}
	}
}
