/*
 * Carries a category for an invalid property value along with the message. The one-argument
 * constructor passes ipCommon to the two-argument one, so Type is set whichever constructor is
 * used.
 */
using System;

namespace galriTra.Controls.FormObjectInspector
{
    public class InvalidPropertyValueException : Exception
    {
        private EInvalidPropertyType m_Type;
        /// <summary>
        /// Read-only and fixed at construction.
        /// </summary>
        public EInvalidPropertyType Type
        {
            get { return m_Type; }
        }
        public InvalidPropertyValueException(string sText) : this(sText,
            EInvalidPropertyType.ipCommon)
        {
        }
        public InvalidPropertyValueException(string sText, 
            EInvalidPropertyType eType) : base(sText) 
        {
            m_Type = eType;
        }
    }
}
