namespace Lanvaria.WebServerLibrary.Tcp
{
	/// <summary>
	/// Holds a byte array built up from pieces of data received over the network.
	/// </summary>
	public class CPartialData
	{
		public byte[] data;

		/// <summary>
		/// Keeps the caller's array itself, not a copy.
		/// </summary>
		public CPartialData(byte[] initialdata)
		{
			this.data = initialdata;
		}
	}
}
