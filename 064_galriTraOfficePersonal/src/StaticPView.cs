/*
 * Holds shared layout sizes and offsets for the personnel views as public, writable static fields,
 * and wraps a view-mode enum value so a combobox can show its localized name through ToString.
 */
using System.Collections.Generic;
using lanvaria.Objects;
using lanvaria;

namespace galriTra.Office.Personal
{
	///<summary>
	///Статические поля класса CPersonal
	///</summary>
	public class StaticPView
	{
		/// <summary>
		/// Класс статический - конструктор приватный
		/// </summary>
		private StaticPView()
		{

		}

		public static int m_SizeLargeIconX = 32;
		public static int m_SizeLargeIconY = 32;

		// Размеры и размещение
		public static int m_CellX = 80 ;
		public static int m_CellY = 80 ;

		public static int m_OffsetX = 10 ;
		public static int m_OffsetY = 10 ;
		
		//Для списка
		public static int m_ListCellX = 180;
		public static int m_ListCellY = 20 ;

        //Размеры иконок
		public static int m_ListSizeIconX = 170;
		/// <summary>
		/// The icon width of 170 plus this padding of 10 equals the list cell width of 180.
		/// </summary>
		public static int m_ListPaddingX = 10;
		/// <summary>
		/// An icon height of 18 fits within the list cell height of 20.
		/// </summary>
		public static int m_ListSizeIconY = 18;

		//Отступы от границ
		public static int m_ListOffsetX = 10 ;
		public static int m_ListOffsetY = 6 ;

		public static int m_ListMaxNumberWidth = 10 ;
		public static int m_ListAdmissibleNumberWidth = 60 ;

	}

	/// <summary>
	/// Класс, описывающий режим отображения видов в combobox со списком режимов
	/// </summary>
	public class CViewModeDescription
	{
        /// <summary>
        /// Set only by the constructor, so the mode never changes afterwards.
        /// </summary>
        private EPersonalViewMode m_Mode;

        public EPersonalViewMode Mode
        {
            get { return m_Mode; }
        }

        public CViewModeDescription(EPersonalViewMode mode)
        {
            m_Mode = mode;
        }

        public override string ToString()
        {
            // Each of the five named modes passes its own key and Russian text to Lang.Get; any
            // other value gives an empty string, which the combobox shows as a blank entry.
            switch (m_Mode)
            {
				case EPersonalViewMode.Icons: return Lang.Get("cli.modules.office.personal.styles.icons", "Иконки");
				case EPersonalViewMode.Free: return Lang.Get("cli.modules.office.personal.styles.free", "Свободный стиль");
				case EPersonalViewMode.Departments: return Lang.Get("cli.modules.office.personal.styles.departments", "По отделам");
				case EPersonalViewMode.List: return Lang.Get("cli.modules.office.personal.styles.list", "Список");
				case EPersonalViewMode.Table: return Lang.Get("cli.modules.office.personal.styles.table", "Таблица");
                default: return "";
            }
        }
	}
}
