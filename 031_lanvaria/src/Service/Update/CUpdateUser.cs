/*
 * Serializable data class holding one string value, exposed as Key9.
 */
using System;
namespace lanvaria.Service.Update
{
[Serializable]
public class CUpdateUser
{
	private string m_Key9;
	public string Key9
	{
		get { return m_Key9; }
		set { m_Key9 = value; }
	}
	
	public CUpdateUser()
	{
	}
}
}
