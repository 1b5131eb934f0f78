namespace lanvaria.Objects
{
	/// <summary>A method taking a string (a command a web form's page sends to the client).</summary>
	public delegate void MethodInvokerString(string s);
}
