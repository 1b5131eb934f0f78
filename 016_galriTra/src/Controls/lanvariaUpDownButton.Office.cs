using System.ComponentModel;

namespace galriTra.Controls
{
	/// <summary>The designer brackets the screens' set-up of the button with BeginInit/EndInit; it needs nothing done then.</summary>
	public partial class lanvariaUpDownButton : ISupportInitialize
	{
		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
