/*
 * Holds one CClientForm reference, set once in the constructor, and shows it as text through
 * ToString, which returns that form's Name.
 */
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Office.Contragents
{
    public class CClientFormItem
    {
        private CClientForm m_ClientForm;
        public CClientForm ClientForm
        {
            get { return m_ClientForm; }
        }

        public CClientFormItem(CClientForm ClientForm)
        {
            m_ClientForm = ClientForm;
        }

        public override string ToString()
        {
            return m_ClientForm.Name;
        }
    }
}
