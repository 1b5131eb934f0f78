using lanvaria.Objects;

namespace galriTra.Controls
{
	public partial class PhoneActionBase
	{
		/// <summary>The abonent the phone is talking with now, or null (the phone panel sets it).</summary>
		public static CAbonentInfo CallerConnected;
		/// <summary>The abonent put on hold by a flash, or null (the phone panel sets it).</summary>
		public static CAbonentInfo CallerFlashed;
	}
}
