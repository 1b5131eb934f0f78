using System.Drawing;

namespace galriTra.Controls
{
	/// <summary>
	/// Value type: a copy taken from a list or array does not change the stored entry.
	/// </summary>
	public struct LineDescription
	{
		public string FileName;
		public string Number;

		internal float Volume;
		
		internal Rectangle Place;			//прямоугольник, где надо воспроизводить/писать
		internal Rectangle DownloadPlace;	//прямоугольник, слева от основного -- кнопка загрузки

		public LineDescription( string fileName, string number )
		{
			Number = number;
			FileName = fileName;
			// Full volume by default; the rectangles stay empty until layout assigns them.
			Volume = 1F;
			Place = new Rectangle();
			DownloadPlace = new Rectangle();
		}
	}
}
