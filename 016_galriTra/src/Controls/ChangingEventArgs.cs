using System;

namespace galriTra.Controls
{
    /// <summary>
    /// Аргументы события изменения значения с возможностью отмены
    /// </summary>
    public class ChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Признак необходимости отмены события от родительского контрола
        /// </summary>
        private bool m_Cancel;

        /// <summary>
        /// Новое значение SelectedValue
        /// </summary>
        private object m_NewValue;

        /// <summary>
        /// Старое значение SelectedValue
        /// </summary>
        private object m_OldValue;

        /// <summary>
        /// Признак необходимости отмены события от родительского контрола
        /// </summary>
        public bool Cancel
        {
            // Writable so that an event handler can set it; this class never reads it back.
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        /// <summary>
        /// Новое значение SelectedValue
        /// </summary>
        public object NewValue
        {
            // Both values are plain object references, so null is valid for either and no type
            // check is made.
            get { return m_NewValue; }
            set { m_NewValue = value; }
        }


        /// <summary>
        /// Старое значение SelectedValue
        /// </summary>
        public object OldValue
        {
            get { return m_OldValue; }
            set { m_OldValue = value; }
        }


        /// <summary>
        /// Конструктор
        /// </summary>
        public ChangingEventArgs()
        { }


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="oldv">Старое значение</param>
        /// <param name="newv">Новое значение</param>
        /// <param name="cancel">Признак необходимости отмены события от родительского контрола</param>
        public ChangingEventArgs(object oldv, object newv, bool cancel)
        {
            // The parameterless constructor leaves Cancel false and both values null; this one
            // sets all three at once.
            m_Cancel = cancel;
            m_OldValue = oldv;
            m_NewValue = newv;
        }
    }
}
