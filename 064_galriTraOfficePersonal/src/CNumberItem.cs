/*
 * Holds a serializable record pairing a Guid identifier with a CGuidString group and an integer
 * ReactType; the constructor sets all three, and each can be changed later through its property.
 */
using System;

namespace galriTra.Office.Personal
{
    /// <summary>
    /// Standard .NET serialization of an instance also requires the Group value's type to be
    /// serializable.
    /// </summary>
    [System.Serializable]
    public class CNumberItem
    {
        private Guid m_Id;
        private lanvaria.Objects.CGuidString m_Group;
        private int m_ReactType;

        public System.Guid Id
        {
            get { return m_Id; }
            set { m_Id = value;}
        }
        public lanvaria.Objects.CGuidString Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
        public int ReactType
        {
            get { return m_ReactType; }
            set { m_ReactType = value;}
        }

        public CNumberItem(System.Guid id, lanvaria.Objects.CGuidString group, int type)
        {
            m_Id = id;
            m_Group = group;
            m_ReactType = type;
        }
    }
}
