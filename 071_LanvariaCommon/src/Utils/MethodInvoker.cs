/*
 * Declares delegate types named after their parameter lists: mostly void signatures over ints,
 * strings, bools, objects, byte arrays and a Guid, plus one returning object.
 */
using System;

namespace Lanvaria.Common.Utils
{
	public delegate void MethodInvokerInt(int iparam);

	public delegate void MethodInvokerString(string sparam);

	public delegate void MethodInvokerObject(object obj);

	public delegate object MethodInvokerObjectEx(object obj);

	public delegate void MethodInvokerSimple();

	public delegate void MethodInvokerIntString(int iparam, string sparam);

	public delegate void MethodInvokerIntInt(int iparam1, int iparam2);

	public delegate void MethodInvokerByteArray(Byte[] param);

	public delegate void MethodInvokerBoolBool(bool bparam1, bool bparam2);

	public delegate void MethodInvokerBool(bool bparam);

	public delegate void MethodInvokerGuidString(Guid id, string s);

	public delegate void MethodInvokerIntBool(int iparam, bool bparam);

	/// <summary>
	/// With params, callers can pass any number of arguments directly or as a single array.
	/// </summary>
	public delegate void CommonHandler(params object[] param);
}
