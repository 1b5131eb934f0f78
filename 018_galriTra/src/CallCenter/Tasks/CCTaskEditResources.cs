using System;
using System.Windows.Forms;

namespace galriTra.CallCenter.Tasks
{
	public class CCTaskEditResources : UserControl
	{
	}
}
