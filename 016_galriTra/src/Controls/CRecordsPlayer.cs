namespace galriTra.Controls
{
	/// <summary>The record player's window parts (ClientPlayer shows one of them).</summary>
	public class CRecordsPlayer
	{
		/// <summary>The tabs of the player: the record played, the comment of the call.</summary>
		public enum ETabType
		{
			Play,
			Comment
		}
	}
}
