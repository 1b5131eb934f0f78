namespace galriTra.Controls
{
	/// <summary>The horizontal scroll bar of the kit: lanvariaScrollV_up lying on its side.</summary>
	public class lanvariaScrollH_up : lanvariaScrollV_up
	{
		public lanvariaScrollH_up()
		{
			Horizontal = true;
		}
	}
}
