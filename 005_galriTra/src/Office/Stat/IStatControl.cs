using System.Collections;
using System.Data;

using lanvaria.Objects;

namespace galriTra.Office.Stat
{
	/// <summary>
	/// Интерфейс используется Фильтром и Формой детализации
	/// при обращении к отображаемому объекту (Форме статистики)
	/// для применения заданных фильтров по условию
	/// Wizard'а или фильтра 
	/// </summary>
	public interface IStatControl
	{
		/// <summary>
		/// Filtering is driven through this interface by the filter and detail forms.
		/// </summary>
		void ApplyFilter(StatFilter filter);
		void ApplyFilterIfEmpty(StatFilter filter);
		bool CancelRefresh();
	}
	/// <summary>
	/// One invoker passes results as a DataSet and the other as an ArrayList.
	/// </summary>
	public delegate void RefreshDataInvokerDS(DataSet ds);
	public delegate void RefreshDataInvokerAL(ArrayList al);
}
