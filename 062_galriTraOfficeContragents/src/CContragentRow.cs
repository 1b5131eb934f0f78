/*
 * Wraps one CContragent as a grid row and exposes its code, name, keyword tags and default contact
 * number as display strings. Every getter reads the wrapped contragent on each call, so a row
 * always shows that object's current data.
 */
using lanvaria.Objects;

namespace galriTra.Office.Contragents
{
    public class CContragentRow
	{
        private CContragent m_Contragent;
        public CContragent Contragent 
        {
            get { return m_Contragent; }
            set { m_Contragent = value; }
        }
        
		const string m_csNumberDefaultValue = "не задан";
		
		public string Code { get { return m_Contragent.Code; } }
		public string Name { get { return Contragent.Name; } }
		public string Tags
		{
			get
			{
				string str = string.Empty;
				foreach (string Tag in m_Contragent.KeyWords.Values)
				{
					str += ", " + Tag;
				}
				// The loop puts ", " before every tag, so the first two characters are cut off:
				// tags "a" and "b" give ", a, b", which becomes "a, b". With no tags the empty
				// string is returned.
				return str.Length > 2 ? str.Substring(2) : str;
			}
		}
        public string Number
        {
            get
            {
                // The first contact marked IsDefault wins. If none is marked, the fallback text is
                // shown.
                foreach (CContragentContact objContact in m_Contragent.Contacts)
                {
                    if (objContact.IsDefault)
                    {
                        return objContact.Number;
                    }
                }

                return m_csNumberDefaultValue;
            }
        }
		public CContragentRow(CContragent Contragent)
		{
			m_Contragent = Contragent;
		}
	}
}
