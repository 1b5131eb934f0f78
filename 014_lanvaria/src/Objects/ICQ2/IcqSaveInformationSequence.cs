/*
 * Saves a user's profile through meta-info requests. The low-level Start overloads send one
 * request of a given subtype and remember which response subtype counts as success; OnCallback
 * completes only when the reply has that subtype and its first data byte is 10, and raises an
 * error otherwise. Start with an IcqUserInformationSet fans out into one child sequence per
 * non-null part (basic, more, notes), counts them in activeChildren, completes when every child
 * has completed and errors on a child error.
 */
using System;

namespace lanvaria.Objects.ICQ2
{

	/// <summary>
	/// Summary description for IcqSaveInformationSequence.
	/// </summary>
	public class IcqSaveInformationSequence : SnacSequence
	{
		public IcqSaveInformationSequence(ISnacConnection connection) : base(connection)
		{
		}

		public void Start(int ownUin, IByteConvertible data, IcqMetaRequestSubType subType, IcqMetaResponseSubType expectResponse)
		{
			this.expectResponse = expectResponse;
			IcqMetaInfoRequestSnac reqActiveStatus = new IcqMetaInfoRequestSnac(ownUin, subType, data);
			SendSnac(reqActiveStatus, new SnacEventHandler(OnCallback));
		}

		public void Start(int ownUin, byte[] data, IcqMetaRequestSubType subType, IcqMetaResponseSubType expectResponse)
		{
			this.expectResponse = expectResponse;
			IcqMetaInfoRequestSnac reqActiveStatus = new IcqMetaInfoRequestSnac(ownUin, subType, data);
			SendSnac(reqActiveStatus, new SnacEventHandler(OnCallback));
		}
		private IcqMetaResponseSubType expectResponse;

		private void OnCallback(object sender, SnacEventArgs e)
		{
			IcqMetaInfoResponseSnac response = e.Snac as IcqMetaInfoResponseSnac;
			// A reply that is not a meta-info response, or has any other subtype, fails the
			// sequence.
			if (response == null || response.InfoSubType != expectResponse)
			{
				OnError(e);
			}
			else
			{
				byte[] info = response.InfoData;
				if (info[0] == 10)
				{
					OnCompleted(e);
				}
				else
				{
					OnError(e);
				}
			}
		}

		public void Start(IcqUserInformationSet info)
		{
			if (info==null)
			{
				throw new ArgumentNullException("info");
			}
			// Example: Basic and Notes set, More null gives activeChildren 2, so two children are
			// made and the parent completes on the second ChildCompleted. If all three are null,
			// no child starts and this call raises neither Completed nor Error.
			activeChildren = 0;
			if (info.Basic != null)
			{
				activeChildren++;
			}
			if (info.More != null)
			{
				activeChildren++;
			}
			if (info.Notes != null)
			{
				activeChildren++;
			}

			IcqSaveInformationSequence[] seq = new IcqSaveInformationSequence[activeChildren];
			for(int i = 0; i < seq.Length; i++)
			{
				seq[i] = new IcqSaveInformationSequence(Connection);
				// Handlers are attached to every child before any child starts, so a reply that
				// comes during a Start is still counted.
				seq[i].Completed += new SnacEventHandler(this.ChildCompleted);
				seq[i].Error += new EventHandler(this.ChildError);
			}
			int j = 0;
			if (info.Basic != null)
			{
				// The set's Uin is passed as the own UIN of each child request.
				seq[j++].Start(info.Uin, info.Basic);
			}
			if (info.More != null)
			{
				seq[j++].Start(info.Uin, info.More);
			}
			if (info.Notes != null)
			{
				seq[j++].Start(info.Uin, MirabilisTlv.EncodeString(info.Notes), IcqMetaRequestSubType.FormattedStringRequest, IcqMetaResponseSubType.StringResponseUTF);
			}
		}

		private int activeChildren;
		private void ChildCompleted(object sender, SnacEventArgs e)
		{
			activeChildren--;
			if (activeChildren == 0)
			{
				OnCompleted(e);
			}
		}

		private void ChildError(object sender, EventArgs e)
		{
			// After zeroing, completions from the remaining children drive the count to -1 and
			// below, never back to 0, so Completed is not raised after an error.
			activeChildren = 0;
			OnError(e);
		}

		

		/// <summary>
		/// Copies the fields of a fetched basic record into the save form, then sends it with the
		/// basic-save request and success subtypes.
		/// </summary>
		public void Start(int ownUin, IcqBasicUserInformation information)
		{
			IcqSaveBasicUserInformation saveInformation = new IcqSaveBasicUserInformation(
				information.Nickname,
				information.FirstName,
				information.LastName);
			saveInformation.EMail = information.EMail;
			saveInformation.HomeCity = information.HomeCity;
			saveInformation.HomeState = information.HomeState;
			saveInformation.HomePhone = information.HomePhone;
			saveInformation.HomeFax = information.HomeFax;
			saveInformation.HomeAddress = information.HomeAddress;
			saveInformation.CellPhone = information.CellPhone;
			saveInformation.HomeZipCode = information.HomeZipCode;
			saveInformation.HomeCountryCode = information.HomeCountryCode;
			saveInformation.GmtOffset = information.GmtOffset;
			saveInformation.PublishPrimaryEMail = information.PublishPrimaryEMail;
			Start(ownUin, saveInformation);
		}

		public void Start(int ownUin, IcqSaveBasicUserInformation information)
		{
			Start(ownUin, information, IcqMetaRequestSubType.SaveBasicUserInfo, IcqMetaResponseSubType.UserBasicInfoSaveSuccess);
		}

		public void Start(int ownUin, IcqMoreUserInformation information)
		{
			Start(ownUin, information, IcqMetaRequestSubType.SaveMoreUserInfo, IcqMetaResponseSubType.UserMoreInfoSaveSuccess);
		}

	}
}
