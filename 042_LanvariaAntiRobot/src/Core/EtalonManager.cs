/*
 * Keeps the in-memory etalons in three ID-keyed dictionaries behind one reader-writer lock. Ready
 * ones carry a computed analysis, new ones wait for their first analysis, and changed ones wait
 * for a name, type or file update. Start reloads everything from the database, imports any etalons
 * left in an InstallingEtalons folder, and signals a threaded queue whose callback, CheckChanges,
 * drains the changed and new sets. Add and Change save to the database first, then queue the
 * etalon and signal the worker; Remove refuses an ID that is still pending. Analysis runs outside
 * the lock on copies, and the results are swapped in under the write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanvaria.Common;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Serialization.JSON;
using Lanvaria.Common.Threading;
using GlobalStorage = Lanvaria.AntiRobot.Core.GlobalStorage;
using System.IO;

namespace Lanvaria.AntiRobot.Core
{
	public class EtalonManager
	{
		#region --External types--

		/// <summary>
		/// Busy means the ID is still in the new or changed set, so the worker has not finished
		/// with it yet.
		/// </summary>
		public enum EChangeResult
		{
			Ok,
			NotFound,
			Busy,
			Error
		}

		#endregion

		#region --Members--

		/// <summary>
		/// Guards all three dictionaries. It is never held while AnalyzeFile runs, so readers are
		/// not blocked during analysis.
		/// </summary>
		private ReaderWriterLockSlim m_RWLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Etalons whose Analysis has been computed; GetAnalyzedEtalons returns only these.
		/// </summary>
		private Dictionary<string, Etalon> m_ReadyEtalons = new Dictionary<string, Etalon>();
		/// <summary>
		/// Etalons awaiting their first analysis, loaded from the database, imported or added;
		/// CheckNewEtalons moves each one into m_ReadyEtalons.
		/// </summary>
		private Dictionary<string, Etalon> m_NewEtalons = new Dictionary<string, Etalon>();
		/// <summary>
		/// Pending edits of ready etalons. An empty FilePath means only the name and type change;
		/// otherwise the new file is analyzed.
		/// </summary>
		private Dictionary<string, Etalon> m_ChangedEtalons = new Dictionary<string, Etalon>();
		private MethodInvokerObject m_ThreadedQueueCallback;
		private ThreadedQueue m_ThreadedQueue;
		#endregion

		// PUBLIC

		#region Construct/Dispose

		public EtalonManager()
		{
			// The callback is created once. Start wraps it in a new ThreadedQueue whenever the
			// queue is missing, for example after Stop.
			m_ThreadedQueueCallback = new MethodInvokerObject(CheckChanges);
		}

		#endregion

		#region Start/Stop

		/// <summary>
		/// Rebuilds state from the database, so calling Start again discards any pending in-memory
		/// items. Every loaded etalon goes into the new set and is analyzed again from its file,
		/// because CheckNewEtalons copies no stored Analysis; the ready set fills only as the
		/// worker finishes.
		/// </summary>
		public void Start()
		{
			if (m_ThreadedQueue == null)
			{
				m_ThreadedQueue = new ThreadedQueue(m_ThreadedQueueCallback);
			}

			try
			{
				// CheckInstalledEtalons runs while this write lock is held, because it reads and
				// adds to m_NewEtalons.
				m_RWLock.EnterWriteLock();

				// Empty etalon lists

				m_ReadyEtalons.Clear();
				m_NewEtalons.Clear();
				m_ChangedEtalons.Clear();

				// Read saved etalons from database

				List<Etalon> dbEtalons = GlobalStorage.DBStorage.DBProvider.GetEtalons();
				foreach (Etalon etalon in dbEtalons)
				{
					m_NewEtalons.Add(etalon.ID, etalon);
				}

				// Check installed etalons

				CheckInstalledEtalons();

				// Begin threaded processing of changes

				if (m_NewEtalons.Count > 0)
				{
					// The worker is signalled only when there is work; with empty sets every pass
					// would return false at once.
					BeginCheckChanges();
				}
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// After Stop, m_ThreadedQueue is null, so BeginCheckChanges does nothing until Start
		/// creates a new queue.
		/// </summary>
		public void Stop()
		{
			// Stop threaded processing

			if (m_ThreadedQueue != null)
			{
				m_ThreadedQueue.Dispose();
				m_ThreadedQueue = null;
			}

			try
			{
				m_RWLock.EnterWriteLock();

				// Empty etalon lists

				m_ReadyEtalons.Clear();
				m_NewEtalons.Clear();
				m_ChangedEtalons.Clear();
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}
		}

		#endregion

		#region GetEtalons/FindEtalonById

		/// <summary>
		/// Returns a new list holding the ready etalons, then the new ones. Changed entries are not
		/// listed separately, because their IDs stay in the ready set until the worker swaps them.
		/// The items are the stored instances, not copies.
		/// </summary>
		public List<Etalon> GetAllEtalons()
		{
			List<Etalon> etalons = new List<Etalon>();

			try
			{
				m_RWLock.EnterReadLock();

				etalons.AddRange(m_ReadyEtalons.Values);
				etalons.AddRange(m_NewEtalons.Values);
			}
			finally
			{
				m_RWLock.ExitReadLock();
			}

			return etalons;
		}

		public List<Etalon> GetAnalyzedEtalons()
		{
			List<Etalon> etalons = new List<Etalon>();

			try
			{
				m_RWLock.EnterReadLock();

				etalons.AddRange(m_ReadyEtalons.Values);
			}
			finally
			{
				m_RWLock.ExitReadLock();
			}

			return etalons;
		}

		/// <summary>
		/// The ready set is checked before the new set; the result is null when neither holds the
		/// ID.
		/// </summary>
		public Etalon FindEtalonByID(string id)
		{
			try
			{
				m_RWLock.EnterReadLock();

				Etalon etalon = null;

				if (m_ReadyEtalons.TryGetValue(id, out etalon))
				{
					return etalon;
				}
				else if (m_NewEtalons.TryGetValue(id, out etalon))
				{
					return etalon;
				}
			}
			finally
			{
				m_RWLock.ExitReadLock();
			}

			return null;
		}

		#endregion

		#region AddEtalon/RemoveEtalon/ChangeEtalon

		/// <summary>
		/// Returns false on null, an empty file path, an ID already ready or a failed database save. The etalon is
		/// assigned an ID when it has none.
		/// </summary>
		public bool AddEtalon(Etalon etalon)
		{
			if (etalon == null)
			{
				return false;
			}

			if (etalon.FilePath == "")
			{
				return false;
			}

			// A missing ID is replaced by a random one that is written back into the caller's
			// object, so the caller can read it after the call.
			if (etalon.ID == "")
			{
				etalon.ID = RandomString.Generate();
			}

			try
			{
				m_RWLock.EnterWriteLock();

				if (m_ReadyEtalons.ContainsKey(etalon.ID))
				{
					return false;
				}

				// The save happens under the write lock and before queuing, so a failed save
				// leaves the in-memory sets unchanged.
				if (!GlobalStorage.DBStorage.DBProvider.SaveEtalon(etalon))
				{
					return false;
				}

				m_NewEtalons.Add(etalon.ID, etalon);
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}

			BeginCheckChanges();

			return true;
		}

		/// <summary>
		/// An empty FilePath on the passed etalon keeps the current file and changes only the name
		/// and type. A non-empty path makes the worker analyze that file and then delete the old
		/// file if the path differs.
		/// </summary>
		public EChangeResult ChangeEtalon(Etalon etalon)
		{
			if (etalon == null)
			{
				return EChangeResult.NotFound;
			}

			if (etalon.ID == "")
			{
				return EChangeResult.NotFound;
			}

			try
			{
				m_RWLock.EnterWriteLock();

				// Find etalon

				if (m_NewEtalons.ContainsKey(etalon.ID))
				{
					return EChangeResult.Busy;
				}

				if (m_ChangedEtalons.ContainsKey(etalon.ID))
				{
					return EChangeResult.Busy;
				}

				if (!m_ReadyEtalons.ContainsKey(etalon.ID))
				{
					return EChangeResult.NotFound;
				}

				// Save to DB

				bool noFile = etalon.FilePath == "";
				// The database record needs a path, so the ready etalon's path is borrowed for the
				// save and cleared again afterwards. The empty path is what later routes this
				// entry to CheckChangedEtalonsWithoutFile.
				if (noFile)
				{
					etalon.FilePath = m_ReadyEtalons[etalon.ID].FilePath;
				}

				bool dbSaveRes = GlobalStorage.DBStorage.DBProvider.SaveEtalon(etalon);            

				if (noFile)
				{
					etalon.FilePath = "";
				}

				if (!dbSaveRes)
				{
					return EChangeResult.Error;
				}

				// Save to changed etalons

				m_ChangedEtalons.Add(etalon.ID, etalon);
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}

			BeginCheckChanges();

			return EChangeResult.Ok;
		}

		/// <summary>
		/// The database row is removed before the in-memory lookup, so an ID known only to the
		/// database is still deleted there and the call returns NotFound. The sound file is deleted
		/// after the lock is released.
		/// </summary>
		public EChangeResult RemoveEtalon(string id)
		{
			if (id == null || id == "")
			{
				return EChangeResult.NotFound;
			}

			Etalon etalonToRemove = null;

			try
			{
				m_RWLock.EnterWriteLock();

				// Check whether etalon ready for deletion

				if (m_NewEtalons.ContainsKey(id))
				{
					return EChangeResult.Busy;
				}

				if (m_ChangedEtalons.ContainsKey(id))
				{
					return EChangeResult.Busy;
				}

				// Delete etalon from DB

				GlobalStorage.DBStorage.DBProvider.RemoveEtalon(id);

				// Remove etalon from collection

				if (m_ReadyEtalons.TryGetValue(id, out etalonToRemove))
				{
					m_ReadyEtalons.Remove(id);
				}
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}

			// Delete file

			if (etalonToRemove != null)
			{
				FileSystem.File_Delete(etalonToRemove.FilePath);

				return EChangeResult.Ok;
			}
			else
			{
				return EChangeResult.NotFound;
			}
		}

		#endregion

		#region CheckChanges()

		/// <summary>
		/// Posts a placeholder message. CheckChanges ignores its context, so each message only
		/// triggers another run.
		/// </summary>
		private void BeginCheckChanges()
		{
			if (m_ThreadedQueue != null)
			{
				m_ThreadedQueue.RegisterMessage(new object());
			}
		}

		/// <summary>
		/// Called from Start with the write lock already held. It drops config entries whose ID is
		/// already loaded or is listed as removed in the database. Each remaining file is moved
		/// into the etalon directory under a random name, saved and queued as new, and then the
		/// folder is deleted. An exception is logged and stops the import at that point, leaving
		/// the folder in place.
		/// </summary>
		private void CheckInstalledEtalons()
		{
			try
			{
				// Check directory with installing etalons

				string installedEtalonsDirectoryPath = Path.Combine(FileSystem.StartupPath, "InstallingEtalons");
				if (!FileSystem.Directory_Exists(installedEtalonsDirectoryPath))
				{
					return;
				}

				// Read installed etalons and removed etalons

				List<Etalon> installingEtalons = GetInstallingEtalons(installedEtalonsDirectoryPath);
				List<string> removedEtalons = GlobalStorage.DBStorage.DBProvider.GetRemovedEtalons();

				// Remove exists and removed etalons form installing list

				for (int i = 0; i < installingEtalons.Count; i++)
				{
					string id = installingEtalons[i].ID;

					if (m_NewEtalons.ContainsKey(id) || removedEtalons.Contains(id))
					{
						// Decrementing i keeps the index on the element that slid into the freed
						// slot; removing index 2 of 5 makes the next check look at index 2 again.
						installingEtalons.RemoveAt(i--);
					}
				}

				// Save new etalons to database and move files to new directory

				foreach (Etalon etalon in installingEtalons)
				{
					// The name is a GUID without dashes plus the source extension, so 'a.wav'
					// becomes a 32-hex-digit name ending in '.wav'.
					string fileName = Guid.NewGuid().ToString().Replace("-", "") + Path.GetExtension(etalon.FilePath);
					string newFilePath = Path.Combine(GlobalStorage.SoundStorage.EtalonDirectory, fileName);

					// The move comes before the database save. If the save fails, the etalon is
					// only logged and is not queued.
					FileSystem.File_Move(etalon.FilePath, newFilePath);

					etalon.FilePath = newFilePath;

					if (GlobalStorage.DBStorage.DBProvider.SaveEtalon(etalon))
					{
						m_NewEtalons.Add(etalon.ID, etalon);
					}
					else
					{
						GlobalStorage.Log.Error("EtalonManager.CheckInstalledEtalons -- DBProvider.SaveEtalon() failed");
					}
				}

				// Delete installed directory

				FileSystem.Directory_Delete(installedEtalonsDirectoryPath);
			}
			catch (Exception ex)
			{
				GlobalStorage.Log.Error("EtalonManager.CheckInstalledEtalons -- {0}", ex);
			}
		}

		/// <summary>
		/// Parses etalons.cfg as an object with an 'etalons' array whose entries may hold id, name,
		/// type and path strings. Entries whose file is not found are skipped, and any exception
		/// yields an empty list.
		/// </summary>
		private List<Etalon> GetInstallingEtalons(string directoryPath)
		{
			try
			{
				List<Etalon> installingEtalons = new List<Etalon>();

				// Read directory config file

				JsonObject json = JsonValue.FromFile(Path.Combine(directoryPath, "etalons.cfg")) as JsonObject;
				if (json != null)
				{
					JsonArray etalons = json.GetValue("etalons") as JsonArray;
					if (etalons != null)
					{
						foreach (JsonObject jsonEtalon in etalons.Value)
						{
							Etalon etalon = new Etalon();

							// Id

							JsonString id = jsonEtalon.GetValue("id") as JsonString;
							if (id != null && id.Value != "")
							{
								etalon.ID = id.Value;
							}

							// FriendlyName

							JsonString name = jsonEtalon.GetValue("name") as JsonString;
							if (name != null && name.Value != "")
							{
								etalon.FriendlyName = name.Value;
							}

							// Type

							etalon.Type = Etalon.EType.Busy;
							JsonString type = jsonEtalon.GetValue("type") as JsonString;
							if (type != null && type.Value != "")
							{
								if (type.Value == "busy")
								{
									etalon.Type = Etalon.EType.Busy;
								}
								else if (type.Value == "unavailable")
								{
									etalon.Type = Etalon.EType.NotAvailable;
								}
							}

							// File

							JsonString relativePath = jsonEtalon.GetValue("path") as JsonString;
							if (relativePath != null && relativePath.Value != "")
							{
								// The path is relative to the installing folder; without it,
								// FilePath stays empty.
								etalon.FilePath = Path.Combine(directoryPath, relativePath.Value);
							}

							// Check file

							if (FileSystem.File_Exists(etalon.FilePath))
							{
								installingEtalons.Add(etalon);
							}
						}
					}
				}

				return installingEtalons;
			}
			catch (Exception ex)
			{
				GlobalStorage.Log.Error("EtalonManager.ReadInstallingCfg -- {0}", ex);
			}

			return new List<Etalon>();
		}

		/// <summary>
		/// Worker callback. It repeats the three passes until none reports work, so edits or
		/// additions that arrive while an analysis runs are picked up in the same run. Name-only
		/// changes are handled first, and an exception in any pass is logged and ends this run.
		/// </summary>
		private void CheckChanges(object context)
		{
			try
			{
				bool checkChanges = true;

				while (checkChanges)
				{
					checkChanges = false;

					checkChanges |= CheckChangedEtalonsWithoutFile();
					checkChanges |= CheckChangedEtalonsWithFile();
					checkChanges |= CheckNewEtalons();
				}
			}
			catch (Exception ex)
			{
				GlobalStorage.Log.Error("EtalonManager.CheckChanges -- {0}", ex);
			}
		}

		/// <summary>
		/// Applies name and type edits without touching the file: it builds a new ready etalon that
		/// keeps the old analysis and path. If the ID is no longer ready, the edit is dropped.
		/// Returns true when any edit was taken.
		/// </summary>
		private bool CheckChangedEtalonsWithoutFile()
		{
			try
			{
				m_RWLock.EnterWriteLock();

				List<Etalon> etalonToRemove = new List<Etalon>();

				// Find changed etalons without file

				foreach (Etalon etalon in m_ChangedEtalons.Values)
				{
					if (etalon.FilePath == "")
					{
						etalonToRemove.Add(etalon);
					}
				}

				// Refresh etalons

				foreach (Etalon etChanged in etalonToRemove)
				{
					m_ChangedEtalons.Remove(etChanged.ID);

					Etalon etReady = null;
					if (m_ReadyEtalons.TryGetValue(etChanged.ID, out etReady))
					{
						// A new object is swapped in rather than editing etReady, so callers
						// holding the old instance see it unchanged.
						Etalon etNew = new Etalon();
						etNew.Analysis = etReady.Analysis;
						etNew.FilePath = etReady.FilePath;
						etNew.ID = etReady.ID;
						etNew.FriendlyName = etChanged.FriendlyName;
						etNew.Type = etChanged.Type;

						m_ReadyEtalons[etNew.ID] = etNew;
					}
				}

				return etalonToRemove.Count > 0;
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Copies pending file changes under the read lock, analyzes the copies without any lock,
		/// then swaps them into the ready set under the write lock.
		/// </summary>
		private bool CheckChangedEtalonsWithFile()
		{
			List<Etalon> etalonToAnalyze = new List<Etalon>();

			try
			{
				m_RWLock.EnterReadLock();

				// Find changed etalons with file

				foreach (Etalon etalon in m_ChangedEtalons.Values)
				{
					if (etalon.FilePath != "")
					{
						Etalon etalonNew = new Etalon();
						etalonNew.FilePath = etalon.FilePath;
						etalonNew.FriendlyName = etalon.FriendlyName;
						etalonNew.ID = etalon.ID;
						etalonNew.Type = etalon.Type;

						etalonToAnalyze.Add(etalonNew);
					}
				}
			}
			finally
			{
				m_RWLock.ExitReadLock();
			}

			if (etalonToAnalyze.Count == 0)
			{
				return false;
			}

			// Analyze

			foreach (Etalon etalon in etalonToAnalyze)
			{
				etalon.Analysis = AnalyzeFile(etalon.FilePath);
				GlobalStorage.Log.Write("EtalonManager.CheckChangedEtalonsWithFile -- result width: {0}, height: {1}",
											etalon.Analysis.GetLength(0), etalon.Analysis.GetLength(1));
			}

			// Refresh etalons

			{ // block for clean etalonToRemove variable

				List<Etalon> etalonToRemove = new List<Etalon>();

				try
				{
					m_RWLock.EnterWriteLock();

					foreach (Etalon etalon in etalonToAnalyze)
					{
						Etalon oldEtalon = null;

						if (m_ReadyEtalons.TryGetValue(etalon.ID, out oldEtalon))
						{
							// The path comparison ignores case; when the new path equals the old
							// one, the old file is not deleted.
							if (!string.Equals(oldEtalon.FilePath, etalon.FilePath, StringComparison.OrdinalIgnoreCase))
							{
								etalonToRemove.Add(oldEtalon);
							}

							// Only IDs that are still ready get replaced. If the etalon was
							// removed during analysis, the result is discarded, but the change
							// entry is still cleared.
							m_ReadyEtalons[etalon.ID] = etalon;
						}

						m_ChangedEtalons.Remove(etalon.ID);
					}
				}
				finally
				{
					m_RWLock.ExitWriteLock();
				}

				// Remove old files

				foreach (Etalon oldEtalon in etalonToRemove)
				{
					// The old file is deleted after the swap. A change that kept the same path
					// is not listed here, so the file the new etalon uses stays.
					FileSystem.File_Delete(oldEtalon.FilePath);
				}

				return true;
			}
		}

		/// <summary>
		/// Same copy, analyze and swap steps for the new set. Each copied etalon moves to the ready
		/// set, even when its analysis came back 0×0.
		/// </summary>
		private bool CheckNewEtalons()
		{
			List<Etalon> etalonToAnalyze = new List<Etalon>();

			try
			{
				m_RWLock.EnterReadLock();

				// Copy new etalons

				foreach (Etalon etalon in m_NewEtalons.Values)
				{
					Etalon newEtalon = new Etalon();
					newEtalon.FilePath = etalon.FilePath;
					newEtalon.FriendlyName = etalon.FriendlyName;
					newEtalon.ID = etalon.ID;
					newEtalon.Type = etalon.Type;

					etalonToAnalyze.Add(newEtalon);
				}
			}
			finally
			{
				m_RWLock.ExitReadLock();
			}

			if (etalonToAnalyze.Count == 0)
			{
				return false;
			}

			// Analyze

			foreach (Etalon etalon in etalonToAnalyze)
			{
				etalon.Analysis = AnalyzeFile(etalon.FilePath);
				GlobalStorage.Log.Write("EtalonManager.CheckNewEtalons -- result width: {0}, height: {1}",
											etalon.Analysis.GetLength(0), etalon.Analysis.GetLength(1));
			}

			// Refresh etalons

			try
			{
				m_RWLock.EnterWriteLock();

				// Only the IDs copied earlier are moved. Etalons added to the new set during
				// analysis stay there for the next loop pass.
				foreach (Etalon etalon in etalonToAnalyze)
				{
					m_ReadyEtalons.Add(etalon.ID, etalon);
					m_NewEtalons.Remove(etalon.ID);
				}
			}
			finally
			{
				m_RWLock.ExitWriteLock();
			}

			return true;
		}

		/// <summary>
		/// Runs the native analysis with the configured frame length and band count; the first
		/// dimension counts frames. Returns a 0×0 array on native failure, on an exception, or when
		/// the recording is shorter than MinimumAllowedDuration.
		/// </summary>
		private double[,] AnalyzeFile(string path)
		{
			string tempFilePath = "";

			try
			{
				GlobalStorage.Log.Write("EtalonManager.AnalyzeFile --> wav file path: '{0}'", path);

				// Analyze file

				double[,] analysis = AntiRobotNativeLib.AnalyzeFile(path,
											GlobalStorage.SoundStorage.FrameLength,
											GlobalStorage.SoundStorage.BandsCount);

				if (analysis.Length > 0)
				{
					// Duration is frames times frame length, taken before silence is cut; for
					// example, 150 frames at 20 gives 3000, the value the warning below logs in
					// ms.
					int duration = analysis.GetLength(0) * GlobalStorage.SoundStorage.FrameLength;

					GlobalStorage.Log.Write("EtalonManager.AnalyzeFile -- success, duration: {0}, width: {1}, height: {2}",
												duration, analysis.GetLength(0), analysis.GetLength(1));

					// Save temp file

					if (GlobalStorage.SoundStorage.SaveTempFiles)
					{
						// The temp name is the source name without extension, a dash and a
						// dashless GUID, so repeated analyses of one file do not collide.
						string fileName = Path.GetFileNameWithoutExtension(path) + "-" + Guid.NewGuid().ToString().Replace("-", "") + GlobalStorage.SoundStorage.TempFileExtension;

						tempFilePath = Path.Combine(GlobalStorage.SoundStorage.TempDirectory, fileName);

						GlobalStorage.Log.Write("EtalonManager.AnalyzeFile -- temp file path: '{0}'", tempFilePath);

						if (!AntiRobotNativeLib.SaveAnalysisToFile(analysis, GlobalStorage.SoundStorage.FrameLength, tempFilePath))
						{
							GlobalStorage.Log.Error("EtalonManager.AnalyzeFile -- AntiRobotNativeLib.SaveAnalysisToFile() failed");
						}
					}

					// Cut silence parts

					VoiceCropper.CutSilence(ref analysis);

					// The minimum-length check below uses the duration taken before cropping, so
					// silence counts toward it.
					GlobalStorage.Log.Write("EtalonManager.AnalyzeFile -- after cropping; width: {0}, height: {1}",
												analysis.GetLength(0), analysis.GetLength(1));

					// Check whether it is normal size

					if (duration < GlobalStorage.SoundStorage.MinimumAllowedDuration)
					{
						GlobalStorage.Log.Warning("EtalonManager.AnalyzeFile -- too short ({0} ms) etalon.", duration);

						analysis = new double[0, 0];
					}
				}
				else
				{
					GlobalStorage.Log.Error("EtalonManager.AnalyzeFile -- AntiRobotNativeLib.AnalyzeFile() failed");
				}

				GlobalStorage.Log.Write("EtalonManager.AnalyzeFile <--");

				// Return

				return analysis;
			}
			catch (Exception ex)
			{
				GlobalStorage.Log.Error("EtalonManager.AnalyzeFile -- {0}", ex);
			}

			return new double[0, 0];
		}

		#endregion
	}
}
