/*
 * Encodes the family 0x0003, type 11 SNAC, which lists UserInfo records back to back after the
 * base header. The byte length is the header plus every record's length, in the same order
 * WriteBytes emits them.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class UserMovedOnlineSnac : Snac
	{
		public static ushort SnacFamily = 0x0003;
		public static ushort SnacType = 11;

		private UserInfo[] userInfo;

		public UserMovedOnlineSnac(UserInfo[] userInfo) : base(SnacFamily, SnacType)
		{
			UserInfo = userInfo;
		}

		public UserMovedOnlineSnac(byte[] data) : this(data, 0, data.Length) { }

		public UserMovedOnlineSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// Records are read one by one from the remaining bytes, with the cursor advanced by
			// each record's own length until it reaches index + count. An empty payload gives an
			// empty array.
			while(start < index + count)
			{
				list.Add(new UserInfo(data, start, count + index - start));
				start += ((UserInfo)(list[list.Count - 1])).GetByteLength();
			}
			userInfo = (UserInfo[])list.ToArray(typeof(UserInfo));
		}

		public override int GetByteLength()
		{
			int result = base.GetByteLength();
			
			foreach(UserInfo item in userInfo)
				result += item.GetByteLength();

			return result;
		}

		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);
			foreach(UserInfo item in userInfo)
				item.WriteBytes(stream);
		}

		public UserInfo[] UserInfo
		{
			get
			{
				return userInfo;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("userInfo");
				userInfo = value;
			}
		}
	}
}
