namespace lanvaria.Objects
{
    /// <summary>
    /// Тип события
    /// </summary>
    public enum ETaskLogicEventType
    {
        /// <summary>
        /// Разъединение и занятый ответ на входящем звонке
        /// </summary>
        tletDisconnectAndBusy,
        /// <summary>
        /// Проанализировать очередь и взять первую линию
        /// </summary>
        tletAnalyseQueue,
        /// <summary>
        /// Начать проигрывание файла из списка
        /// </summary>
        tletStartPlayRandom,
        /// <summary>
        /// Вошли в логику
        /// </summary>
        tletLogicEntered,
        /// <summary>
        /// Закончили исполнение логики
        /// </summary>
        tletLogicFinished,
    }
}
