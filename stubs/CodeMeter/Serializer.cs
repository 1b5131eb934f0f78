// Stand-in for the WIBU CodeMeter .NET API (WibuCmNET.dll): turns a control block into the bytes
// CmProgram takes.
using System;

namespace CodeMeter.Managing
{
	public static class Serializer
	{
		public static byte[] ToByteArray(CmProgramBoxControl control)
		{
			byte[] res = new byte[8];
			BitConverter.GetBytes((uint)control.Ctrl).CopyTo(res, 0);
			BitConverter.GetBytes(control.IndicatorFlags).CopyTo(res, 4);
			BitConverter.GetBytes(control.Reserve).CopyTo(res, 6);
			return res;
		}
	}
}
