using System;
using Lanvaria.Common.Objects;

namespace Lanvaria.WebServerLibrary.Objects
{
	/// <summary>
	/// Класс для хранения информации о процессе
	/// </summary>
	[Serializable]
	public class CStartProcessInfo
	{
		public Guid m_Id = Guid.Empty;

		/// <summary>
		/// Имя исполняемого файла
		/// </summary>
		public string FilePath = "";

		/// <summary>
		/// Аргументы командной строки
		/// </summary>
		public string Arguments = "";

		/// <summary>
		/// "Глагол" (действие), "Edit"
		/// </summary>
		public string Verb = "";

		/// <summary>
		/// Режим запуска
		/// </summary>
		public enum EMode
		{
			/// <summary>
			/// ShellExecute is 0, so an unassigned Mode means ShellExecute.
			/// </summary>
			ShellExecute = 0,
			HideWindow,
			NormalWindow
		}

		public EMode Mode;

		/// <summary>
		/// Флаг, указывающий, является ли FilePath относительным путём или полным
		/// </summary>
		public bool IsRelativePath = true;

		/// <summary>
		/// Флаг, указывающий, нужно ли проверять файл на исполняемость
		/// (формат и наличие)
		/// </summary>
		public bool CheckExec = true;

		/// <summary>
		/// Флаг, указывающий, нужно ли ждать окончания процесса
		/// </summary>
		public bool WaitExec = true;


		/// <summary>
		/// Режим передачи данных STDIN/STDOUT нового процесса
		/// </summary>
		public enum EConsoleIO
		{
			None,
			Input,
			Output,
			InputOutput
		}
		/// <summary>
		/// ConsoleIO is not initialised, so it defaults to None.
		/// </summary>
		public EConsoleIO ConsoleIO;


		/// <summary>
		/// Данные для STDIN нового процесса
		/// </summary>
		public string ConsoleInput;

		/// <summary>
		/// Описание файлов для сохранения и выдачи через специальные URL.
		/// </summary>
		public CFileDataStore[] FilesData;

		/// <summary>
		/// Данные из STDOUT нового процесса
		/// (использовать с умом...)
		/// </summary>
		public string ConsoleOutput;

		/// <summary>
		/// Дополнительная информация, передаваемая пользователем
		/// </summary>
		public Object Tag;
	}
}
