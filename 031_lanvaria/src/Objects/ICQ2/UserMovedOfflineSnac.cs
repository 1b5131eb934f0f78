/*
 * Encodes the family 0x0003, type 12 SNAC, whose payload after the base header is a run of
 * UserInfo records. Parsing, GetByteLength and WriteBytes all walk the same array in order, so the
 * written size equals the header plus each record's own length.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class UserMovedOfflineSnac : Snac
	{
		public static ushort SnacFamily = 0x0003;
		public static ushort SnacType = 12;

		private UserInfo[] userInfo;

		public UserMovedOfflineSnac(UserInfo[] userInfo) : base(SnacFamily, SnacType)
		{
			UserInfo = userInfo;
		}

		public UserMovedOfflineSnac(byte[] data) : this(data, 0, data.Length) { }

		public UserMovedOfflineSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// Each UserInfo is built from the bytes still left and the cursor moves by its
			// GetByteLength. Reading stops once index + count is reached, and no payload gives an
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
