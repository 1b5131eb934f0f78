/*
 * Holds one session's identifier, its last activity time and a string-keyed set of
 * EtalonChangingTransaction objects; callers change entries on the single dictionary, which has no
 * setter.
 */
using System;
using System.Collections.Generic;

namespace Lanvaria.AntiRobot.Web
{
    public class WebSession
    {
        private string m_ID = "";
        /// <summary>
        /// Stays MinValue until RefreshActivityDate or the setter runs, so an untouched session
        /// reads as the oldest possible.
        /// </summary>
        private DateTime m_LastActivityDate = DateTime.MinValue;
        private Dictionary<string, EtalonChangingTransaction> m_EtalonChangingTransactions =
            new Dictionary<string, EtalonChangingTransaction>();


        public void RefreshActivityDate()
        {
            // Stores local time, not UTC.
            m_LastActivityDate = DateTime.Now;
        }


        #region Public Properties

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public DateTime LastActivityDate
        {
            get { return m_LastActivityDate; }
            set { m_LastActivityDate = value; }
        }

        public Dictionary<string, EtalonChangingTransaction> EtalonChangingTransactions
        {
            get { return m_EtalonChangingTransactions; }
        }

        #endregion

    }
}
