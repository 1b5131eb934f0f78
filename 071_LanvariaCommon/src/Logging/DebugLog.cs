using System;

namespace Lanvaria.Common.Logging
{
	/// <summary>
	/// Log writing to console (does nothing under Win32).
	/// </summary>
	public class DebugLog : Log
	{
		/// <summary>
		/// Create DebugLog with empty tag
		/// </summary>
		public DebugLog()
			: this("")
		{
		}

		/// <summary>
		/// Create DebugLog with tag
		/// </summary>
		/// <param name="tag">Tag to set</param>
		public DebugLog(string tag)
		{
			m_Tag = tag;
			// The platform is checked once at construction, not on every write.
			m_IsWin32 = System.Environment.OSVersion.Platform == System.PlatformID.Win32NT;
		}

		public override void Close()
		{
		}
		
		/// <summary>
		/// Writes go straight to the console with no locking, and the tag is not added to the
		/// output.
		/// </summary>
		protected override void WriteOut(string text)
		{
			if (text == null)
			{
				return;
			}
			// Output goes to console on non-Win32 platforms only
			if (m_IsWin32)
			{
				return;
			}
			Console.Write(text);
		}

        private object m_Lock = new object();
        private string m_Tag = "";
		private bool m_IsWin32 = true;
	}
}
