using Lanvaria.AntiRobot.Web;
using Lanvaria.AntiRobot.Core;

namespace Lanvaria.AntiRobot.Web
{
    /// <summary>
    /// Представляет транзакцию изменения эталона
    /// </summary>
    public class EtalonChangingTransaction
    {
        #region Public
        /// <summary>
        /// ID текущей транзакции
        /// </summary>
        public string TransactionID
        {
            get { return m_TransactionID; }
            set { m_TransactionID = value; }
        }
        /// <summary>
        /// Эталон, участвующий в транзакции изменения
        /// </summary>
        public Etalon Etalon
        {
            // Read-only with no setter; this object always holds the same Etalon instance created
            // at construction, so callers change that instance's contents rather than replacing
            // it.
            get { return m_Etalon; }
        }

        /// <summary>
        /// В транзакции участвует новый эталон(его не было в таблице Etalon)
        /// </summary>
        public bool IsNewEtalon
        {
            get { return m_IsNewEtalon; }
            set { m_IsNewEtalon = value; }
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Starts as an empty string, not null, until a transaction id is assigned.
        /// </summary>
        private string m_TransactionID = "";
        /// <summary>
        /// Starts non-null, so Etalon never returns null.
        /// </summary>
        private Etalon m_Etalon = new Etalon();
        /// <summary>
        /// Defaults to false, so the sample counts as existing until a caller marks it new.
        /// </summary>
        bool m_IsNewEtalon = false;
        #endregion Private
    }
}
