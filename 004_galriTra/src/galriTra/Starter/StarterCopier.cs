/*
 * Replaces the running client starter with updated files and restarts it. Main reads a per-install
 * terminal name from the current user's registry and uses it to name two machine-wide mutexes. If
 * the status mutex is not obtained within 10 seconds, Main tries to close or kill the
 * lanvaria.ClientStarter processes and remembers their executable path. It then takes the mover
 * mutex, moves files from the LiveUpdate folder under the work directory into the startup
 * directory, relaunches the starter and releases the mutex. All progress and errors go to
 * LogCopier, which is closed at the end.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using lanvaria.Objects;

namespace galriTra.Starter
{
	/// <summary>
	/// Starter functionality
	/// </summary>
	public class StarterCopier
	{
		private StarterCopier()
		{}

		/// <summary>
		/// Main calls this only after Process.GetProcessesByName has thrown
		/// InvalidOperationException. If the HKLM PerfProc value Disable Performance Counters is a
		/// positive integer, it is set back to 0; a missing value reads as the default 0 and is
		/// left alone. CreateSubKey creates the key when it is absent and needs write access to
		/// HKLM, and any failure is logged and swallowed.
		/// </summary>
		protected static void RegistryCheck_DisablePerformanceCounters()
		{
			object val    = null;
			RegistryKey key = null;

			try
			{
				string val_name = "Disable Performance Counters";

				key = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\PerfProc\\Performance");
				if (key != null)
				{
					val = key.GetValue(val_name, 0);
					if (val is int && (int)val > 0)
					{
						key.SetValue(val_name, 0);
					}
					key.Close();
				}
			}
			catch(Exception ex)
			{
				LogCopier.Write("RegistryCheck_DisablePerformanceCounters. " + ex.ToString());
				if (key != null) key.Close();
			}
		}

		/// <summary>
		/// Lanvaria starter main function
		/// </summary>
		[STAThread]
		static void Main()
		{
			// ClientExt makes LanvariaApp.AppSettings read lanvaria.ClientStarter.exe.config, and
			// the Client subdirectory is used when the work directory type is 2 or 3.
			LanvariaApp.SetApplicationName("ClientExt", "Client");

			string cexename  = "lanvaria.ClientStarter";
            string cexefile  = cexename + ".exe";
			string clientfile = "";
			string StartupDir = LanvariaApp.StartupDirectory;

			RegistryKey RegKey = null;
			string term = "__Main";

			try
			{
				// The terminal address is stored per startup directory, so two installations on
				// one machine get different mutex names. When no value is stored, or the registry
				// read fails, term stays __Main.
				RegKey = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__root");
				if (RegKey != null)
				{
					term = (string)RegKey.GetValue("TerminalAddress_" + LanvariaApp.StartupDirectory, "__Main");
					RegKey.Close();
				}
			}
			catch(Exception ex)
			{
				LogCopier.Write("Registry\n" + ex.ToString());
				if (RegKey != null) RegKey.Close();
			}

			LogCopier.Write("Starting ClientCopier FW40...");
            LogCopier.Write("Performing via CLR version " + Environment.Version.ToString());
			LogCopier.Write("Mutex obtain...");
            
            // The Global prefix makes the mutex visible across sessions. With initiallyOwned set
            // to true, this thread owns the mutex only if the call creates it; otherwise the
            // WaitOne below waits up to 10 seconds for the process that holds it.
            Mutex _StatusMutex = new Mutex(true, "Global\\galriTra_" + term);
            // Stays true if WaitOne throws, so the code then goes on as if the mutex had been
            // obtained.
            bool statusResult  = true;

            try // Попробовать захватить мьютекс (для десктопной)
            {
                statusResult = _StatusMutex.WaitOne(10000, true); 
            }
            catch
            {}

			try
			{
                // Включена десктопная - закрыть её
                if (!statusResult)
                {
	                LogCopier.Write("10 sec waiting - mutex still busy. Should kill process.");
	                //closing starter

	                Process[] processes = null;
					try
					{
						processes = Process.GetProcessesByName(cexename);
					}
					catch(InvalidOperationException ex)
					{
						LogCopier.Write("Error getting process list. (" + ex.Message + "). Should attempt correcting registry key in HKLM section, preventing normal function performing.");
						RegistryCheck_DisablePerformanceCounters();
						processes = Process.GetProcessesByName(cexename);
					}
                    
                    LogCopier.Write("processes.Length = " + processes.Length);
	                foreach (Process p in processes)
	                {
		                try
		                {
			                if (p.ProcessName.ToLower() == cexename.ToLower())
			                {
				                ProcessModule m;
				                // Reading MainModule gives the full executable path, which is kept
				                // in clientfile so the same file is relaunched after the update.
				                // If several processes match, the last one read successfully wins.
				                m = p.MainModule;
				                clientfile = m.FileName;
				
				                LogCopier.Write("process id = " + p.Id.ToString() + ", exited = " + p.HasExited );

			                    // Shutdown escalates in steps: ask the main window to close, kill
			                    // at once if the close message cannot be sent, then give the
			                    // process 5 seconds and kill it if it is still running.
			                    if (!p.HasExited)
			                    {
				                    if (!p.CloseMainWindow())
				                    {
					                    if (!p.HasExited)
					                    { 
						                    p.Kill();
						                    LogCopier.Write("Killing starter process ( 1 )");
					                    }
				                    }
				                    if (!p.HasExited && !p.WaitForExit(5000))
				                    { 
					                    p.Kill();
					                    LogCopier.Write("Killing starter process ( 2 )");
				                    }
			                    }
			                }

		                }
		                catch(Exception ex)
		                {
			                LogCopier.Write("Error closing starter process, Handle = " + p.Handle.ToString() + "\n" + ex.ToString());
		                }                        
	                }

	                // This is a second wait of up to 10 seconds for the status mutex, now that the
	                // starter has been asked to exit.
	                LogCopier.Write("Mutex obtain (again)...");
                    try
                    {
                        statusResult = _StatusMutex.WaitOne(10000, true);
                    }
                    catch
                    {}
                }
                else
                {
                    LogCopier.Write("Success");
                }
			}
			finally
			{
				// The 3-second pause runs whether or not a starter was closed, so an exiting
				// process has time to unload before its files are replaced.
				LogCopier.Write("Wait for unloading...");
				Thread.Sleep( 3000 );

				LogCopier.Write("Free Mutex...");
                try
                {
                    // ReleaseMutex throws ApplicationException when this thread does not own the
                    // mutex, for example when both waits timed out. That case is logged, and the
                    // handle is still closed.
                    _StatusMutex.ReleaseMutex();
                }
                catch (ApplicationException ex)
                {
                    LogCopier.Write("Mutex not owned. " + ex.Message);
                }
                _StatusMutex.Close();
				LogCopier.Write("Success");
			}

			Mutex _mutexMove = null;

            { // Поиск запущенных процессов десктопной
				#region Looking for started starter processes (desktop)

                // Not started
                {
					LogCopier.Write( "lanvaria.Client not loaded" );
					LogCopier.Write("MutexMove obtain...");
					// The mover mutex is named with the same terminal value, so only one holder
					// per installation moves files at a time.
					_mutexMove = new Mutex(true, "Global\\galriTraMovier_" + term);
                    try
                    {
                        // If this WaitOne throws, statusResult keeps the value left by the status
                        // mutex waits.
                        statusResult = _mutexMove.WaitOne(10000, true); 
                    }
                    catch
                    {}
				}
				#endregion
			}

            { // Перемещение файлов
                if (statusResult) // ![false].WaitOne() -> mutex succeed
				{
					LogCopier.Write("Success");
                    // successmove counts the files moved in the current pass. mustmove counts the
                    // two expected files minus those absent from LiveUpdate. The loop stops once
                    // every present file has moved, or after 10 one-second passes.
                    int successmove = 0;
					int mustmove    = 2;
					int temp_count  = 10; // 10 sec

					try
					{
						while(successmove<mustmove && temp_count>0)
						{
							Thread.Sleep(1000);
							// Both counters restart on each pass, so a file moved in an earlier
							// pass now counts as absent. Example: pass one moves the exe but the
							// config move fails, giving 1 of 2. In pass two the exe is missing, so
							// mustmove drops to 1, and a successful config move ends the loop at 1
							// of 1.
							successmove = 0;
							mustmove    = 2;

                            string newfilesdir = System.IO.Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate");
							string oldfilesdir = LanvariaApp.StartupDirectory;

                            try
                            {
                                string newexefile = System.IO.Path.Combine(newfilesdir, cexefile);
                                string oldexefile = System.IO.Path.Combine(oldfilesdir, cexefile);

                                LogCopier.Write("Attempting to move starter executable file (.exe) ...");
                                if (File.Exists(newexefile))
                                {
                                    // The target is deleted first because File.Move does not
                                    // overwrite an existing file.
                                    if (File.Exists(oldexefile)) File.Delete(oldexefile);
                                    File.Move(newexefile, oldexefile);
                                    LogCopier.Write("Success");
                                    successmove++;
                                }
                                else
                                {
                                    mustmove--;
                                    LogCopier.Write("File not found.");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogCopier.Write("Error moving starter executable file,\n" + ex.ToString());
                            }
                            try
                            {
                                string newexefile = System.IO.Path.Combine(newfilesdir, cexefile + ".config");
                                string oldexefile = System.IO.Path.Combine(oldfilesdir, cexefile + ".config");

                                LogCopier.Write("Attempting to move configuration file (.config) ...");
                                if (File.Exists(newexefile))
                                {
                                    if (File.Exists(oldexefile)) File.Delete(oldexefile);
                                    File.Move(newexefile, oldexefile);
                                    LogCopier.Write("Success");
                                    successmove++;
                                }
                                else
                                {
                                    mustmove--;
                                    LogCopier.Write("File not found.");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogCopier.Write("Error moving configuration file,\n" + ex.ToString());
                            }

							LogCopier.Write("Move result: succeed " + successmove.ToString() + ", totally have to move " + mustmove.ToString() );
							temp_count--;
							if (successmove<mustmove && temp_count>0)
							{
								LogCopier.Write("Attempting again...");
							}

							// Every other top-level file in LiveUpdate is moved on each pass,
							// including an exe or config that failed above. Subdirectories are not
							// visited, and lanvaria.clientcopier.exe is left in place.
							if (Directory.Exists(newfilesdir))
							{
								string[] files   = Directory.GetFiles(newfilesdir);

								for (int fi=0; fi<files.Length; fi++)
								{
									string fname = System.IO.Path.GetFileName(files[fi]);
									if (fname.ToLower() == "lanvaria.clientcopier.exe")
									{
										LogCopier.Write("Skipped moving '" + fname + "'");
									}
									else
									{
										string sourcefile = files[fi];
										string targetfile = System.IO.Path.Combine(oldfilesdir, fname);
										try
										{
											if (File.Exists(targetfile)) File.Delete(targetfile);
											File.Move(sourcefile, targetfile);
											LogCopier.Write("Successfully moved '" + fname + "'");
										}
										catch(Exception ex)
										{
											LogCopier.Write("Error moving '" + fname + "'\n" + ex.ToString());
										}
									}
								}
							}
						}
						Thread.Sleep(2000);
                        
                        try
                        {
                            LogCopier.Write("Launching lanvaria.Client...");
                            // The launch prefers the path read from the closed process, then the
                            // starter in the startup directory. When neither file exists, the user
                            // is asked to restart by hand.
                            if (File.Exists(clientfile))
                            {
                                Process.Start(clientfile);
                                LogCopier.Write("Success");
                            }
                            else 
                            {
                                string filepath = System.IO.Path.Combine(StartupDir, cexefile);
                                if (File.Exists(filepath))
                                {
                                    Process.Start(filepath);
                                    LogCopier.Write("Success");
                                }
                                else
                                {
                                    LogCopier.Write("File not found '" + cexefile + "'");

                                    string msg = 
                                        "Не могу найти файл «" + cexefile + "».\n" +
                                        "Пожалуйста перезапустите приложение вручную.";
                                    
                                    MessageBox.Show(msg);
                                }
                            }
                        }
                        catch(Exception ex)
						{
							LogCopier.Write("Error launching starter process,\n" + ex.ToString());
						}
					}
					catch( Exception ex )
					{
						LogCopier.Write( ex.ToString() );
					}
					finally 
					{
						LogCopier.Write("Free mutexmove...");
                        _mutexMove.ReleaseMutex();
                        _mutexMove.Close();
						LogCopier.Write("Success");
					}
				}
				else
				{ 
					// When the mover mutex is not obtained within 10 seconds, nothing is moved or
					// launched.
					LogCopier.Write("Cannot obtain mutex");
				}
				// Runs on both branches and writes the closing banner before Main returns.
				LogCopier.CloseLog();
			}
		}
	}
}
