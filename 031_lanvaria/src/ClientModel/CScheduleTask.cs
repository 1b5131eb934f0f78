using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A task of the office scheduler: who set it (Director) and who does it (Executor), its
	/// term (Start..Stop) and the executor's own plan (MyStart..MyStop), its priority (1–9),
	/// progress and state.
	/// </summary>
	[Serializable]
	public class CScheduleTask
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public CGuidString Director { get; set; } = new CGuidString();
		public CGuidString Executor { get; set; } = new CGuidString();
		public DateTime Start { get; set; }
		public DateTime Stop { get; set; }
		public DateTime MyStart { get; set; }
		public DateTime MyStop { get; set; }
		public string Title { get; set; } = "";
		/// <summary>The script that carries the task out, by name.</summary>
		public string Script { get; set; } = "";
		public string Comment { get; set; } = "";
		public byte Priority { get; set; } = 5;
		/// <summary>How far it is done, in percent.</summary>
		public byte DoneProcess { get; set; }
		public bool Done { get; set; }
		public bool Canceled { get; set; }
		/// <summary>Shown on the timeline (the filter's choice).</summary>
		[NonSerialized]
		private bool m_Visible = true;
		public bool Visible { get { return m_Visible; } set { m_Visible = value; } }
		/// <summary>The timeline row the task is drawn on (CScheduleTaskCollection.Relocate).</summary>
		[NonSerialized]
		private int m_Line;
		public int Line { get { return m_Line; } set { m_Line = value; } }
	}
}
