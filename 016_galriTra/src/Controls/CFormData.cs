/*
 * Holds the state of one form: a Guid Id, a Name, the identifier of the current control, an
 * untyped list collection and a hashtable of ids. The constructor sets Name to empty and creates
 * both collections, so Lists and Ids start non-null. Nothing else here has behavior beyond storing
 * values.
 */
using System;
using System.Collections;

namespace galriTra.Controls
{
    public class CFormData
    {
        private Guid m_gId;
        private string m_sName;
        private lanvaria.Service.ScriptLogicSpace.Talk.Common.IFormIdentificator m_CurrentControlId;
        

        private ArrayList m_Lists;
        private Hashtable m_htIds;

        public Guid Id
        {
            set
            {
                m_gId = value;
            }
            get
            {
                return m_gId;
            }
        }
        public string Name
        {
            set
            {
                m_sName = value;
            }
            get
            {
                return m_sName;
            }
        }
        /// <summary>
        /// No setter, so the list created in the constructor stays for the object's life and
        /// callers change its contents in place.
        /// </summary>
        public ArrayList Lists
        {
            get
            {
                return m_Lists;
            }
        }
        public lanvaria.Service.ScriptLogicSpace.Talk.Common.IFormIdentificator CurrentControlId
        {
            set
            {
                m_CurrentControlId = value;
            }
            get
            {
                return m_CurrentControlId;
            }
        }
        /// <summary>
        /// Unlike Lists, this can be replaced, including with null, so readers cannot assume it is
        /// non-null.
        /// </summary>
        public Hashtable Ids
        {
            set
            {
                m_htIds = value;
            }
            get
            {
                return m_htIds;
            }
        }

        /// <summary>
        /// Id stays Guid.Empty and CurrentControlId stays null until a caller sets them.
        /// </summary>
        public CFormData()
        {
            m_sName = string.Empty;
            m_Lists = new ArrayList();
            m_htIds = new Hashtable();
        }
    }
}
