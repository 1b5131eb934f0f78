namespace lanvaria.Tcp
{
	/// <summary>
	/// How a web request started by CWebRequestNet waits (the "waittype" value of its data): not
	/// at all, until the answer's headers, until the whole answer arrives asynchronously, or until
	/// the answer and then ending the request.
	/// </summary>
	public enum XRequestWaitType
	{
		exit = 0,
		endheaders = 1,
		endasync = 2,
		terminate = 3,
	}
}
