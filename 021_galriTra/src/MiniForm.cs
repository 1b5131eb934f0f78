using System.Drawing;

namespace galriTra.Controls
{
	/// <summary>
	/// The compact main window of the users without the right "ExtWP": the places of their
	/// screens by their rights, without the administration.
	/// </summary>
	public class MiniForm : lanvariaMainForm
	{
		public MiniForm() : base(false, new Size(640, 480))
		{
		}
	}
}
