using System;
using System.Windows.Forms;

namespace galriTra.CallCenter.Lists
{
	public class CCListParamsExtended : UserControl
	{
	}
}
