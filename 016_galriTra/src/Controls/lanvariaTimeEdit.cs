using System;
using System.Globalization;

namespace galriTra.Controls
{
	/// <summary>
	/// A text box for a time of day (hh:mm:ss): Time is the date of 1.1.1 with the time typed; a text
	/// that does not read as a time gives midnight.
	/// </summary>
	public class lanvariaTimeEdit : lanvariaTextEdit2
	{
		public lanvariaTimeEdit()
		{
			Time = new DateTime(1, 1, 1);
		}

		public DateTime Time
		{
			get
			{
				TimeSpan t;
				if (TimeSpan.TryParse(Text, CultureInfo.InvariantCulture, out t) && t >= TimeSpan.Zero && t.TotalDays < 1)
					return new DateTime(1, 1, 1).Add(t);
				return new DateTime(1, 1, 1);
			}
			set
			{
				EditValue = value;
				Text = value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
			}
		}
	}
}
