/*
 * Holds one contact entry (caption, number, contact type and default flag) in mutable fields,
 * filled either from separate values or by copying a CContragentContact. The sType property turns
 * the stored contact type into a display label.
 */
namespace galriTra.Office.Contragents
{
    using System;
    using lanvaria.Objects;

    public class CContragentContactRow
    {
        // Fields
        private string m_sCaption;
        private EContactType m_eType;
        private bool m_bIsDefault;
        private string m_sNumber;

        // Methods
        public CContragentContactRow(string sCaption, string sNumber, EContactType eType, bool bIsDefault)
        {
            this.m_sCaption = sCaption;
            this.m_sNumber = sNumber;
            this.m_eType = eType;
            this.m_bIsDefault = bIsDefault;
        }

        /// <summary>
        /// Reads the contact's four properties once into this row's own fields, so later changes to
        /// the contact are not seen here; a null contact throws on the first read.
        /// </summary>
        public CContragentContactRow(CContragentContact Contact)
        {
            this.m_sCaption = Contact.Caption;
            this.m_sNumber = Contact.Number;
            this.m_eType = Contact.ContactType;
            this.m_bIsDefault = Contact.IsDefault;
        }

        // Properties
        public string Caption
        {
            get { return this.m_sCaption; }
            set { this.m_sCaption = value; }
        }

        public bool IsDefalut
        {
            get { return this.m_bIsDefault; }
            set { this.m_bIsDefault = value; }
        }

        public string Number
        {
            get { return this.m_sNumber; }
            set { this.m_sNumber = value; }
        }

        public EContactType Type
        {
            get { return this.m_eType; }
            set { this.m_eType = value; }
        }

        /// <summary>
        /// Read-only and recomputed on each get from the current Type, so changing Type changes
        /// this label.
        /// </summary>
        public string sType
        {
            get
            {
                switch (this.m_eType)
                {
                    case EContactType.ContactTypeEMail:
                        return "E-mail";

                    case EContactType.ContactTypeICQ:
                        return "ICQ";

                    case EContactType.ContactTypePhone:
                        return "Телефон";
                }
                // Any type not matched above, including undefined enum values, gets the same label
                // as e-mail.
                return "E-mail";
            }
        }
    }
}
