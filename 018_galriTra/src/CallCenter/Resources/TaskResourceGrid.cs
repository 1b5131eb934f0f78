using System;
using System.Windows.Forms;

namespace galriTra.CallCenter.Resources
{
	public class TaskResourceGrid : UserControl
	{
	}
}
