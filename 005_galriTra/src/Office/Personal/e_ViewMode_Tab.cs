namespace galriTra.Office.Personal
{
    /// <summary>
    /// Values after None count up from zero, so Icons is 0 and Table is 4; inserting a member in
    /// the middle renumbers every later one and changes any value stored as an integer.
    /// </summary>
    public enum EPersonalViewMode
	{
        None = -1,
        /// <summary>
        /// Иконки
        /// </summary>
        Icons,
        /// <summary>
        /// Свободные иконки
        /// </summary>
        Free,
        /// <summary>
        /// Офисное дерево
        /// </summary>
        Departments
		,
        /// <summary>
        /// таблица линейная
        /// </summary>
        List,
        /// <summary>
        /// таблица тоже (но не та)
        /// </summary>
        Table
	};
    public enum EPersonalTab
	{
        /// <summary>
        /// None is -1 so that no real tab shares its value; the other tabs have fixed numbers,
        /// which keeps stored values stable if members are reordered.
        /// </summary>
        None = -1,
    /// <summary>
    /// Дерево Организации
    /// </summary>
    Organization = 0,
    /// <summary>
    /// "Мой список"
    /// </summary>
    MyList=1,
    /// <summary>
    /// Дерево по департаментам(ветвящийся список по описанию)
    /// </summary>
    Departments = 2
	}
}
