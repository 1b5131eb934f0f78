using System;
using System.Collections;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>This Snac is sent when User[s] have logged off since a buddylist entry was requested.</summary>
	public sealed class UserMovedOfflineSnac : Snac
	{
		/// <summary>
		/// SNAC 0x03/0x0C. The body is a run of UserInfo blocks with no count prefix.
		/// </summary>
		public static ushort SnacFamily = 0x03;
		public static ushort SnacType = 0x0C;

		private UserInfo[] userInfo;


		/// <summary>Creates a new instance of UserMovedOfflineSnac</summary>
		public UserMovedOfflineSnac(UserInfo[] userInfo) : base(SnacFamily, SnacType)
		{
			this.UserInfo = userInfo;
		}


		/// <summary>Creates a new instance of UserMovedOfflineSnac</summary>
		public UserMovedOfflineSnac(byte[] data) : this(data, 0, data.Length)
		{}


		/// <summary>Creates a new instance of UserMovedOfflineSnac</summary>
		public UserMovedOfflineSnac(byte[] data, int index, int count) : base(data, index, count)

		{
			int pos = index + base.GetByteLength();
			ArrayList userInfo = new ArrayList();
			// Blocks are read until the bytes given by count are used up. An empty body yields an
			// empty array.
			while(pos < (index + count))
			{
				// Each block gets only the bytes that remain. pos then moves by that block's
				// GetByteLength, which must equal the bytes it parsed.
				userInfo.Add(new UserInfo(data, pos, count + index - pos));
				pos += ((UserInfo)userInfo[userInfo.Count - 1]).GetByteLength();
			}
			this.userInfo = (UserInfo[])userInfo.ToArray( typeof(UserInfo) );
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			// The length is the header plus the sum of the block lengths, with no count field.
			int length = base.GetByteLength();
			foreach(UserInfo user in userInfo)
				length += user.GetByteLength();

			return length;
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			foreach(UserInfo user in this.userInfo)
				user.WriteBytes(stream);
		}

		
		/// <summary>Gets or sets the value of the 'UserInfo' field</summary>
		public UserInfo[] UserInfo
		{
			get { return this.userInfo; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("userInfo");				
				this.userInfo = value; 
			}
		}
	}


}
