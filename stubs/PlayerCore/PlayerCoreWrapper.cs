// Stand-in for the record player's native core behind PlayerCoreWrapper (a sound device driver: no
// file names its library), as 016's lanvariaMediaPlayer calls it. It opens the WAV files of a
// record's lines and reads their length, plays them on a clock (the position moves with the time,
// the progress is told, the end is told), pauses, stops, seeks, and keeps the device's volume and each
// file's: it sends no sound.
using System;
using System.IO;
using System.Threading;

namespace galriTra.Controls
{
	internal static class PlayerCoreWrapper
	{
		private static readonly object s_Lock = new object();
		private static uint s_Duration;				// ms, the longest file's
		private static uint s_Position;				// ms, where the play stands (or started from)
		private static int s_PlayedFrom = -1;		// Environment.TickCount at s_Position while playing, -1 stopped or paused
		private static Timer s_Clock;
		private static Player_OnFilesDoneHandler s_Done;
		private static Player_ProgressHandler s_Progress;
		private static ushort s_DeviceVolume = 32768;
		private static float[] s_FileVolumes = new float[0];

		/// <summary>Opens the files (WAV) played together; the longest gives the duration.</summary>
		public static void Player_OpenFiles(string[] files)
		{
			Player_Stop();
			uint duration = 0;
			foreach (string file in files)
				duration = Math.Max(duration, WaveLength(file));
			lock (s_Lock)
			{
				s_Duration = duration;
				s_FileVolumes = new float[files.Length];
				for (int i = 0; i < files.Length; i++) s_FileVolumes[i] = 1.0f;
			}
		}

		public static uint Player_Duration()
		{
			lock (s_Lock) return s_Duration;
		}

		/// <summary>Plays (or goes on after a pause) from the position; progress every 100 ms, done at the end.</summary>
		public static void Player_Play(string file, bool loop, Player_OnFilesDoneHandler done, Player_ProgressHandler progress)
		{
			lock (s_Lock)
			{
				s_Done = done;
				s_Progress = progress;
				if (s_PlayedFrom != -1) return;
				s_PlayedFrom = Environment.TickCount;
				if (s_Clock == null) s_Clock = new Timer(Tick, null, 100, 100);
			}
		}

		public static void Player_Pause()
		{
			lock (s_Lock)
			{
				s_Position = Position();
				s_PlayedFrom = -1;
			}
		}

		public static void Player_Stop()
		{
			lock (s_Lock)
			{
				s_PlayedFrom = -1;
				s_Position = 0;
				if (s_Clock != null) s_Clock.Dispose();
				s_Clock = null;
			}
		}

		public static void Player_SetPosition(uint position)
		{
			lock (s_Lock)
			{
				s_Position = Math.Min(position, s_Duration);
				if (s_PlayedFrom != -1) s_PlayedFrom = Environment.TickCount;
			}
		}

		public static void Player_GetDeviceVolume(ref ushort volume)
		{
			lock (s_Lock) volume = s_DeviceVolume;
		}

		public static void Player_SetDeviceVolume(ushort volume)
		{
			lock (s_Lock) s_DeviceVolume = volume;
		}

		/// <summary>The volume of the file of this number (from 1, in the order opened).</summary>
		public static void Player_SetVolumeOfFile(int file, float volume)
		{
			lock (s_Lock) s_FileVolumes[file - 1] = volume;
		}

		/// <summary>The position now (under the lock).</summary>
		private static uint Position()
		{
			if (s_PlayedFrom == -1) return s_Position;
			return (uint)Math.Min(s_Duration, s_Position + unchecked(Environment.TickCount - s_PlayedFrom));
		}

		private static void Tick(object state)
		{
			Player_ProgressHandler progress;
			Player_OnFilesDoneHandler done = null;
			uint position, duration;
			lock (s_Lock)
			{
				if (s_PlayedFrom == -1) return;
				position = Position();
				duration = s_Duration;
				progress = s_Progress;
				if (position >= duration)
				{
					done = s_Done;
					s_PlayedFrom = -1;
					s_Position = 0;
				}
			}
			if (progress != null) progress(position, duration);
			if (done != null) done();
		}

		/// <summary>The length of a WAV file in ms: its data chunk's bytes by the format's bytes a second.</summary>
		private static uint WaveLength(string file)
		{
			using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
			{
				if (new string(r.ReadChars(4)) != "RIFF") throw new InvalidDataException(file + ": not a WAV file");
				r.ReadUInt32();
				if (new string(r.ReadChars(4)) != "WAVE") throw new InvalidDataException(file + ": not a WAV file");
				uint bytesPerSecond = 0;
				while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
				{
					string chunk = new string(r.ReadChars(4));
					uint size = r.ReadUInt32();
					if (chunk == "data")
						return bytesPerSecond == 0 ? 0 : (uint)(size * 1000L / bytesPerSecond);
					long next = r.BaseStream.Position + size + (size & 1);
					if (chunk == "fmt ")
					{
						r.ReadBytes(8);
						bytesPerSecond = r.ReadUInt32();
					}
					r.BaseStream.Position = next;
				}
				throw new InvalidDataException(file + ": no sound data");
			}
		}
	}
}
