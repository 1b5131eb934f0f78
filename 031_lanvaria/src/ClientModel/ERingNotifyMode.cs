namespace lanvaria.Service
{
	/// <summary>What the ring notice of an incoming call shows (e_RingNotify).</summary>
	public enum ERingNotifyMode
	{
		SHOW = 0,
		NO_SHOW = 1,
		NO_SHOW_SCRIPT = 2,
		NO_SHOW_TASK = 3,
		NO_SHOW_TASK_SCRIPT = 4,
		T_CHANGE_AST = 5,
		T_HIDE_ABONENT = 6,
		T_CHANGE_ID = 7,
	}
}
