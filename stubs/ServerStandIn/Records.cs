// Stand-in for the product's telephony server: the record files of the recorded calls. The real
// server's recorder writes a file for each line of a recorded call into its record folders; the
// stand-in keeps, for each recorded call of its data file (office calls, call-centre calls, mobile
// calls), a WAV of silence as long as the call for each of its lines, at
// RecordedFiles\<record folder>\<call id>_<line>.wav in its work folder, where a client fetches it
// by its relative path (GetFileFromRelativePath).
using System;
using System.IO;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>Writes the record files of the recorded calls (those not yet written) into the work folder, as it starts.</summary>
		private void WriteRecords()
		{
			foreach (OfficeCall c in m_OfficeCalls)
				if (c.Recorded)
					WriteRecord(c.RecDir, c.Id, new string[] { c.A, c.B }, c.Length);
			foreach (CallRecord c in m_Calls)
				if (c.RecordFile.Length > 0)
					WriteRecord(0, c.Id, new string[] { c.Number }, c.TalkSec);
			foreach (CMobileJournalRecord r in m_MobileCalls)
				if (r.IsRecorded)
					WriteRecord(r.IdRecDir, r.Id, new string[] { r.ALineNum, r.BLineNum }, (int)Math.Round(r.Length * 86400));
		}

		/// <summary>A line's file: 8 kHz 8-bit mono PCM silence of the call's seconds.</summary>
		private void WriteRecord(int recdir, Guid id, string[] lines, int seconds)
		{
			foreach (string line in lines)
			{
				string file = Path.Combine(WorkDirectory, "RecordedFiles", recdir.ToString(), id + "_" + line + ".wav");
				int size = seconds * 8000;
				if (File.Exists(file) && new FileInfo(file).Length == 44 + size) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (BinaryWriter w = new BinaryWriter(File.Create(file)))
				{
					w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVE".ToCharArray());
					w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
					w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
					w.Write("data".ToCharArray()); w.Write(size);
					byte[] silence = new byte[size];
					for (int i = 0; i < size; i++) silence[i] = 0x80;
					w.Write(silence);
				}
			}
		}
	}
}
