/*
 * Requests a user's details by UIN and collects the replies into an IcqUserInformationSet. Start
 * creates the result set and sends one meta-info request; since multiple responses are allowed,
 * OnCallback runs for each reply, fills Basic, More or Notes by the reply subtype, and completes
 * the sequence once a reply does not signal more following.
 */
namespace lanvaria.Objects.ICQ2
{
	public class IcqUserInformationSet
	{
		public IcqUserInformationSet(int uin)
		{
			this.Uin = uin;
		}

	    public int Uin;
		public IcqBasicUserInformation Basic;
		public IcqMoreUserInformation More;
		public string Notes;

		/// <summary>
		/// True until a basic or more reply has been stored; notes alone do not make the set
		/// non-empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return Basic == null && More == null; }
		}
	}

	/// <summary>
	/// Summary description for IcqGetDetailsSequence.
	/// </summary>
	public class IcqGetDetailsSequence : SnacSequence
	{
		public IcqGetDetailsSequence(ISnacConnection connection) : base(connection)
		{
			AllowMultipleResponses = true;
		}

		public void Start(int ownUin, int uin)
		{
			result = new IcqUserInformationSet(uin);
			IcqMetaInfoRequestSnac request = new IcqMetaInfoRequestSnac(ownUin, IcqMetaRequestSubType.SearchByUin, LEBitConverter.GetBytes(uin));
			SendSnac(request, new SnacEventHandler(OnCallback));
		}

		private IcqUserInformationSet result;
		public IcqUserInformationSet Result { get { return result; } }

		private void OnCallback(object sender, SnacEventArgs e)
		{
			IcqMetaInfoResponseSnac response = e.Snac as IcqMetaInfoResponseSnac;
			if(response == null)
			{
				OnError(e);
				return;
			}
			byte[] info = response.InfoData;
			// Only replies whose first data byte is 10 are parsed, with fields read from offset 1;
			// other replies are skipped but can still end the sequence.
			if (info[0] == 10)
			{
				switch (response.InfoSubType)
				{
					case IcqMetaResponseSubType.UserBasicInfoReply:
						result.Basic = new IcqBasicUserInformation(info, 1, info.Length - 1);
						break;
					case IcqMetaResponseSubType.UserMoreInfoReply:
						result.More = new IcqMoreUserInformation(info, 1, info.Length - 1);
						break;
					case IcqMetaResponseSubType.UserNotesInfoReply:
					{
						int index = 1;
						result.Notes = MirabilisTlv.ReadString(info, ref index);
						break;
					}
				}
			}
			if(!response.MoreFollowing)
			{
				OnCompleted(e);
			}
		}

		/// <summary>
		/// Unregistering the listener stops further replies from reaching OnCallback.
		/// </summary>
		public void Abort()
		{
			UnregisterListener();
		}
	}
}
