using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Tcp
{
    /// <summary>
    /// Класс WEB-запросов
    /// </summary>
    public class CWebRequestOk : CWebRequestBasic, IWebRequest
    {
        #region Классы и его структуры

        private TcpConnection m_Tcp;

        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public CWebRequestOk()
            : base()
        {

        }
        #endregion

        #region Методы реализации IIntegratable

        /// <summary>
        /// Only the string message "XMLRequest_RestartPrepare" is handled here; any other message,
        /// or a non-string one, falls through and returns false.
        /// </summary>
        protected override bool CheckInterrupt(object message)
        {
            if (message is string)
            {
                switch ((string)message)
                {
                    case "XMLRequest_RestartPrepare":
                        try
                        {
                            // Prepare is empty here, so the result on this path is whatever
                            // m_ShouldReturn already holds.
                            Prepare();
                            return m_ShouldReturn;
                        }
                        catch (Exception ex)
                        {
                            // A failure in Prepare is logged with the full exception text and then
                            // reported as true, the same result as a set m_ShouldReturn.
                            m_ExcLog.Add("--- Web Request. RePrepare. " + ex.ToString());
                            return true;
                        }
                }
            }

            return false;
        }

        #endregion

        #region Методы интерфейса IWebRequest

        /// <summary>
        /// Запуск
        /// </summary>
        public bool Start(Hashtable data)
        {
            // The table is stored before the restart is generated, so the restarted processing
            // sees this request's data.
            m_Data = data;

            //Подготовить подключение к обработке запроса
            Generate_Restart();

            return true;
        }

        /// <summary>
        /// Запуск
        /// </summary>
        public bool Start(Hashtable data, MethodInvokerHash invoker)
        {
            // The callback is set before delegating, so the single-argument Start does not replace
            // it.
            m_ResultInvoker = invoker;
            return Start(data);
        }

        /// <summary>
        /// Прерывание
        /// </summary>
        public void Abort()
        {

        }

        /// <summary>
        /// Реализованы ли методы Chunked
        /// </summary>
        public bool Chunked_IsReady()
        {
            // Always false: chunked output is unsupported, and the Chunked_ writers discard
            // whatever is passed to them.
            return false;
        }

        /// <summary>
        /// Запись порции данных
        /// </summary>
        public void Chunked_WritePortion(string str)
        {
        }

        /// <summary>
        /// Запись порции данных
        /// </summary>
        public void Chunked_WritePortion(byte[] bytes)
        {
        }

        /// <summary>
        /// Закончить запись, сбросить буфер
        /// </summary>
        public void Chunked_FinalizeStream()
        {
        }

        #endregion

        #region Функции

        /// <summary>
        /// Подготовка данных к подключению
        /// </summary>
        private void Prepare()
        {
        }

        #endregion

    }
}
