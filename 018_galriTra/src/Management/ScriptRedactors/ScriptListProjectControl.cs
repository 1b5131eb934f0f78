using System;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
	public class ScriptListProjectControl : ScriptListControl
	{
		public ScriptListProjectControl(EColorGroup cg) : base(cg)
		{
		}
	}
}
