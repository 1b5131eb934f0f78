namespace lanvaria.Net.STUN.Client
{
	/// <summary>
	/// This class holds STUN lookup public result.
	/// </summary>
	public class STUN_Result
	{
        private System.Net.IPEndPoint m_pPublicEndPoint;
		/// <summary>
		/// The constructor always overwrites this default.
		/// </summary>
		private STUN_NetType        m_NetType = STUN_NetType.OpenInternet;

		#region Constructor

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="netType">Net type.</param>
		/// <param name="publicEndPoint">Public IP end point.</param>
        public STUN_Result(STUN_NetType netType,System.Net.IPEndPoint publicEndPoint)
		{
			m_NetType = netType;
			// Stored unchanged, so null stays null when no public end point was found.
			m_pPublicEndPoint = publicEndPoint;
		}

		#endregion

		#region Properties Implementation

		/// <summary>
		/// Gets UDP net type.
		/// </summary>
		public STUN_NetType NetType
		{
			get{ return m_NetType;}
		}

		/// <summary>
		/// Gets public IP end point. Returns <b>null</b> if public IP end point is not available.
		/// </summary>
        public System.Net.IPEndPoint PublicEndPoint
		{
			get{ return m_pPublicEndPoint; }
		}

		#endregion

	}
}
