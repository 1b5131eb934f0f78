namespace galriTra.FormDesigner.Classes {
    /// <summary>
    /// Типы ячеек коллекции TableLayoutPanel'а
    /// </summary>
    public enum ECellCollectionType {
        /// <summary>
        /// Коллекция заголовков фолдер-раскрывашек
        /// </summary>
        FolderCells,

        /// <summary>
        /// Коллекция объектов
        /// </summary>
        ControlCells
    }

}
