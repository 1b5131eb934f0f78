using System;
using System.Reflection;

namespace lanvaria.Objects
{
	/// <summary>What the rights screens and the office network map keep of an internal line.</summary>
	public partial class CIntLine
	{
		/// <summary>The department the line belongs to, or null.</summary>
		public CGuidString Department;
		/// <summary>The line's number on its server, and the server's id on the map.</summary>
		public int SystemNum;
		public Guid ServerID;
		/// <summary>The SIP phone's address and account, as the map sets them.</summary>
		public string Address = "";
		public string SipUser = "";
		public string SipLogin = "";
		public string SipPass = "";
		/// <summary>1: a busy tone ends the call, 0: a BYE.</summary>
		public int SipBusyMode;
		/// <summary>How the phone's display names are transliterated (-1: the server's default).</summary>
		public int SipMakeTranslit = -1;
		/// <summary>The line's HAL channel for the test ring (a lanvaria.HAL.HALChannelId, which this library does not know).</summary>
		public object AdminTest_ChFA;

		/// <summary>Copies every field of this line onto the other.</summary>
		public void CopyTo(CIntLine other)
		{
			LineCopy.Fields(this, other);
		}
	}

	public partial class CExtLine
	{
		public int SystemNum;
		public Guid ServerID;

		/// <summary>Copies every field of this line onto the other.</summary>
		public void CopyTo(CExtLine other)
		{
			LineCopy.Fields(this, other);
		}
	}

	public partial class CLineStream
	{
		public void SetName(string name)
		{
			Name = name;
		}

		public void SetIdName(Guid id, string name)
		{
			Id = id;
			Name = name;
		}
	}

	internal static class LineCopy
	{
		public static void Fields<T>(T from, T to)
		{
			if (to == null) return;
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				f.SetValue(to, f.GetValue(from));
		}
	}
}
