/*
 * Wraps a CGuidString as a tree item and records a parent Guid alongside it.
 */
using System;

namespace galriTra.Office.Personal
{
    public class CTreeItem
    {
        private lanvaria.Objects.CGuidString m_GS;
        private Guid m_ParentId;
        public lanvaria.Objects.CGuidString GS
        {
            get { return m_GS; }
            set { m_GS = value; }
        }
        /// <summary>
        /// Id and Name read through to the current GS value on each call, so assigning a new GS
        /// changes both, while ParentId stays as it was.
        /// </summary>
        public Guid Id
        {
            get { return m_GS.Id; }
        }
        public String Name
        {
            get { return m_GS.Name; }
        }
        public Guid ParentId
        {
            get { return m_ParentId; }
            set { m_ParentId = value;}
        }

        public CTreeItem(lanvaria.Objects.CGuidString gs, System.Guid parentid)
        {
            m_GS = gs;
            m_ParentId = parentid;
        }
    }
}
