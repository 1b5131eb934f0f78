/*
 * Declares a delegate that takes one object argument and returns an object.
 */
namespace galriTra
{
	public delegate object RequestInvoker(object param);
}
