namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// Where the objects copied to the buffer were, so a paste puts them at the same distance from
	/// the point it is made at (kept by the editor's parent, shared by its redactors).
	/// </summary>
	public class CBufferOffset
	{
		public int X;
		public int Y;
	}
}
