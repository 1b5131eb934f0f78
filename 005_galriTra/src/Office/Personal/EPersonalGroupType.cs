namespace galriTra.Office.Personal
{
	/// <summary>The kind of a group number on the staff board (CObjectPersonal.GroupType).</summary>
	public enum EPersonalGroupType
	{
		Person,
		FastConnect,
		IVR,
		Robot,
		Queue,
		Route,
	}
}
