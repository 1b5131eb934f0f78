/*
 * Stores product activation settings in a product.inf text file in the application's work
 * directory. Settings_LoadHWA returns a Hashtable that always holds the nine HWA keys, each filled
 * from the file where a line carries that key and a known type tag. Settings_SaveHWA writes a
 * Hashtable back in the same key=(tag)value line format and then marks the file read-only and
 * hidden. The save clears those attributes first, so repeated saves can overwrite the same file.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using lanvaria.LogServer;

using lanvaria.Objects;
using Microsoft.Win32;

namespace ActivationLib.Internal
{
	internal class DBProvider
	{
		#region Public Methods

		public bool CheckRunning()
		{
            return true;
        }

        #endregion

        #region Settings

        public Hashtable Settings_LoadHWA()
        {
            // Keys preset to null mark which names the loader accepts; a key absent from the file,
            // or one with an unknown tag, stays null in the result.
            Hashtable hash = new Hashtable();
            hash["HWALinkMode"] = null;
            hash["HWADongle"] = null;
            hash["HWAProductCode"] = null;
            hash["HWAProductType"] = null;
            hash["HWARegistration"] = null;
            hash["HWACompanyName"] = null;
            hash["HWACompanyCity"] = null;
            hash["HWACompanyPhone"] = null;
            hash["HWACompanyEmail"] = null;

            String fname = Path.Combine(LanvariaApp.WorkDirectory, "product.inf");

            if (File.Exists(fname))
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(fname, Encoding.UTF8);
                    string rd = "";
                    while ((rd = sr.ReadLine()) != null)
                    {
                        string s = rd;
                        // A line must split into exactly two parts, so blank lines, the empty
                        // first line the saver writes and any value containing '=' are skipped.
                        // Keys are compared untrimmed, so a space before '=' also prevents a
                        // match.
                        string[] ss = s.Split('=');
                        if (ss.Length == 2)
                        {
                            string key = ss[0];
                            if (hash.Contains(key))
                            {
                                string val = ss[1];
                                // The type tag is everything before the first ')'. For
                                // "HWAProductType=(i)3", val is "(i)3" and i is 2. The tag "(i"
                                // trims to "i", Remove leaves "3", and the stored value is the
                                // integer 3.
                                int i = val.IndexOf(")");
                                if (i >= 0)
                                {
                                    String vt = val.Substring(0, i).Trim(new char[] { ' ', '(', ')' });
                                    val = val.Remove(0, i + 1);

                                    switch (vt)
                                    {
                                        case "i":
                                            // A non-numeric value makes Int32.Parse throw; the
                                            // catch logs it and reading stops there, so later
                                            // lines are not loaded while keys already set keep
                                            // their values.
                                            hash[key] = Int32.Parse(val);
                                            break;
                                        case "s":
                                            hash[key] = val;
                                            break;
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception err)
                {
                    Log.Write("Couldnot read hwa file: " + err.ToString());
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
            return hash;
        }

        public void Settings_SaveHWA(Hashtable hash)
        {
            String fname = Path.Combine(LanvariaApp.WorkDirectory, "product.inf");
            StreamWriter sw = null;

            try
            {
                if (File.Exists(fname))
                {
                    // Clearing attributes lets StreamWriter overwrite a file that an earlier save
                    // left read-only.
                    File.SetAttributes(fname, FileAttributes.Normal);
                }
                sw = new StreamWriter(fname, false, Encoding.UTF8);

                sw.WriteLine();

                foreach (System.Collections.DictionaryEntry entry in hash)
                {
                    // A non-string key throws InvalidCastException here; it is caught and logged,
                    // and only the lines written so far remain in the file.
                    String key = (String)entry.Key;
                    Object val = entry.Value;
                    String vt = "";

                    // Values other than String or Int32, including null, get an empty tag and are
                    // written as "key=()value". The loader ignores such lines, so those keys come
                    // back null.
                    if (val is String)
                    {
                        vt = "s";
                    }
                    else if (val is Int32)
                    {
                        vt = "i";
                    }

                    sw.WriteLine(String.Format("{0}=({1}){2}", key, vt, val));
                }
            }
            catch (Exception err)
            {
                Log.Write("Couldnot write hwa file: " + err.ToString());
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
            // This runs even when writing failed, so any existing file ends up read-only and
            // hidden.
            if (File.Exists(fname))
            {
                File.SetAttributes(fname, FileAttributes.ReadOnly | FileAttributes.Hidden);
            }

        }

        public void Settings_SaveSeveralDirect(Hashtable hash)
        {
        }

        #endregion
    }
}
