using System.ComponentModel;

namespace galriTra.Controls
{
	/// <summary>The designer code of the screens brackets the button's set-up with BeginInit/EndInit; it needs nothing done there.</summary>
	public partial class lanvariaUpDownButton : ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}
}
