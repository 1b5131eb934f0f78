using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Lists
{
	/// <summary>
	/// Тип данных в столбце задается при сопоставлении столбцов.
	/// </summary>
	public enum EColumnDataType
	{
		/// <summary>
		/// Целое число
		/// </summary>
		Int = 0, 
		/// <summary>
		/// Число с плавающей точкой
		/// </summary>
		Float = 1,
		/// <summary>
		/// Строка
		/// </summary>
		NVarchar = 2,
		/// <summary>
		/// Текст
		/// </summary>
		NText = 3,		
		/// <summary>
		/// Дата и время
		/// </summary>
		Datetime = 4,
		/// <summary>
		/// ID таблицы
		/// </summary>
		Uniqueidentifier = 5,
		/// <summary>
		/// Значение Да или Нет
		/// </summary>
		Bit = 6
	}
	/// <summary>
	/// Role assigned to a column when columns are mapped.
	/// </summary>
	public enum EColumnType
	{
		None = 0,
		Id = 1,
		Name = 2,
		Phone = 3,
		Information = 4
	}
	/// <summary>
	/// Delegate for events that carry a task list's information.
	/// </summary>
	public delegate void TaskListEventHandler(CTaskListInfo listInfo);
}
