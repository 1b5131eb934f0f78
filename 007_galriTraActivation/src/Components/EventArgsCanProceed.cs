using System;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Сообщает окну активации, может ли мастер перейти к следующей странице
	/// </summary>
	public class EventArgsCanProceed : EventArgs
	{
		public bool CanProceed;
	}
}
