namespace lanvaria.Net.STUN.Message
{
		/// <summary>
		/// Implements STUN CHANGE_REQUEST value. Defined in RFC 3489 11.2.4.
		/// </summary>
		public class STUN_t_ChangeRequest
		{
				#region Members

				/// <summary>
				/// Both flags default to true, so the parameterless constructor asks the server to
				/// answer from its alternate IP and its alternate port.
				/// </summary>
				private bool m_ChangeIP  = true;
				private bool m_ChangePort  = true;

				#endregion

				#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
				public STUN_t_ChangeRequest()
				{
				}

		/// <summary>
		/// Constructor with explicit change flags.
		/// </summary>
		/// <param name="changeIP">Specifies if server has to send response to alternate IP.</param>
		/// <param name="changePort">Specifies if server has to send response to alternate port.</param>
				public STUN_t_ChangeRequest(bool changeIP, bool changePort)
				{
						// The flags are stored as given, and any combination of the two is
						// allowed.
						m_ChangeIP = changeIP;
						m_ChangePort = changePort;
				}

				#endregion

				#region Properties

		/// <summary>
		/// Gets or sets if server has to send rsponse to alternate IP.
		/// </summary>
				public bool ChangeIP
				{
						get{ return m_ChangeIP; }

						set{ m_ChangeIP = value; }
				}

		/// <summary>
		/// Gets or sets if server has to send rsponse to alternate port.
		/// </summary>
				public bool ChangePort
				{
						get{ return m_ChangePort; }

						set{ m_ChangePort = value; }
				}

				#endregion
    

		}
}
