/*
 * Holds a gateway's settings: the server domain and port, an optional outbound proxy, the PBX
 * address, port and side, whether registration is used, and the registration state. All three
 * ports default to 5060, the standard SIP port. Routes maps strings to GatewayRoute objects; the
 * dictionary is created once and has no setter, so callers change its contents but cannot replace
 * it.
 */
using System.Collections.Generic;

namespace Lanvaria.AntiRobot.Core
{
	public class Gateway
	{
		#region --External types--

		public enum EPbxLocation
		{
			ClientSide,
			ServerSide
		}

		#endregion

		#region --Members--

		private string m_ID = "";
		private string m_Name = "";
		private bool m_WithRegistration = false;
		private string m_ServerDomain = "";
		private int m_ServerPort = 5060;
		private bool m_UseOutboundProxy = false;
		private string m_ProxyDomain = "";
		private int m_ProxyPort = 5060;
		private string m_PbxAddress = "";
		private int m_PbxPort = 5060;
		/// <summary>
		/// RegState and PbxLocation have no initializer and start at their enums' zero value; for
		/// PbxLocation that is ClientSide.
		/// </summary>
		private EGatewayRegState m_RegState;
		private Dictionary<string, GatewayRoute> m_Routes = new Dictionary<string, GatewayRoute>();
		private Gateway.EPbxLocation m_PbxLocation;

		#endregion

		#region --Properties--

		public string ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// Backed by m_WithRegistration; the property and field names differ.
		/// </summary>
		public bool UseRegistration
		{
			get { return m_WithRegistration; }
			set { m_WithRegistration = value; }
		}

		public string ServerDomain
		{
			get { return m_ServerDomain; }
			set { m_ServerDomain = value; }
		}

		public int ServerPort
		{
			get { return m_ServerPort; }
			set { m_ServerPort = value; }
		}

		/// <summary>
		/// Backed by m_UseOutboundProxy.
		/// </summary>
		public bool UseProxy
		{
			get { return m_UseOutboundProxy; }
			set { m_UseOutboundProxy = value; }
		}

		public string ProxyDomain
		{
			get { return m_ProxyDomain; }
			set { m_ProxyDomain = value; }
		}

		public int ProxyPort
		{
			get { return m_ProxyPort; }
			set { m_ProxyPort = value; }
		}

		public string PbxAddress
		{
			get { return m_PbxAddress; }
			set { m_PbxAddress = value; }
		}

		public int PbxPort
		{
			get { return m_PbxPort; }
			set { m_PbxPort = value; }
		}

		public EGatewayRegState RegState
		{
			get { return m_RegState; }
			set { m_RegState = value; }
		}

		public Dictionary<string, GatewayRoute> Routes
		{
			get { return m_Routes; }
		}

		public Gateway.EPbxLocation PbxLocation
		{
			get { return m_PbxLocation; }
			set { m_PbxLocation = value; }
		}

		#endregion
	}

}
