using System;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public partial class lanvariaResizableFormByFrame
	{
		/// <summary>Whether the form fills the working area of the screen when it is shown (the operators' cards).</summary>
		public bool AutoMaximizable { get; set; }

		protected override void OnShown(EventArgs e)
		{
			// Showing places the form by its start position: it fills the working area again.
			if (AutoMaximizable) ShouldMaximize();
			base.OnShown(e);
		}

		/// <summary>The mouse wheel turned over the form (the cards' forms pass it on to what they show).</summary>
		protected virtual void MouseWheelDetected(object sender, MouseEventArgs e)
		{
		}
	}
}
