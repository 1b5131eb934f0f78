/*
 * Holds an audio codec's name and description, set once in the constructor and read-only
 * afterwards. ToString returns the description, so list controls display it.
 */
namespace lanvaria.HAL.SipClient
{
	public class AudioCodecInformation
	{

		private string m_name;
		private string m_description;
		

		public AudioCodecInformation(string name, string description)
		{
			m_name = name;
			m_description = description;

		}
				
		public string Name
		{
			get { return m_name; }
		}

		public string Description
		{
			get { return m_description; }

		}

		//hack to show codec description on control
		public override string ToString()
		{
			return m_description;
		}
	}
}
