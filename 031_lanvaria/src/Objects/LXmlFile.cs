/*
 * Loads a licence file and turns it into a registration, a sorted licence collection and a merged
 * set of current limits. LoadFromArray (which LoadFromFile feeds) base64-decodes the bytes and
 * checks a three-integer header and a DSA signature. It then looks for a hardware-derived code
 * whose SHA-256 matches the hash stored in the file, trying the caller's code first, then codes
 * built from WMI sources 1 to 6, and then an optional configured fallback. It records which code
 * matched in the CurrentHW fields, unwraps the payload with DecryptInfo, parses it with
 * FillObjects (which calls FillLicenseParams for each licence) and merges active licences with
 * FillCurrent. The GetLicense*Description methods render what was loaded, so they need FillObjects
 * to have succeeded first; decrypterrormode is state shared between DecryptInfo and its callers.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
    /// <summary>
    /// Serializable, but m_DbDateLink is marked NonSerialized, so a deserialized instance has no
    /// date source until SetDB is called again; without one, demo mode falls back to a start date
    /// five years before now.
    /// </summary>
    [Serializable]
    public class LXmlFile
    {
        /// <summary>
        /// Built by FillObjects from the "reg." keys and replaced as a whole on every successful
        /// parse; InitStartupProductRegistration only creates a placeholder when this is still
        /// null.
        /// </summary>
        LRegistration m_Registration;
        /// <summary>
        /// Licences parsed from "lic.&lt;index&gt;." keys, sorted by LLicenseCollection.Sort before
        /// being stored.
        /// </summary>
        LLicenseCollection m_Licenses;
        /// <summary>
        /// Recreated on every FillCurrent call; it stays at its defaults when the registration is
        /// blocked or deleted.
        /// </summary>
        LLicensedParams m_CurrentParams;
        /// <summary>
        /// Decrypted licence XML, stored only at the end of a LoadFromArray call that got through
        /// decryption and parsing.
        /// </summary>
        string m_XmlText = "";
        /// <summary>
        /// First 24 characters of the hardware string whose derived code matched the file, or the
        /// whole fallback string in the configured fallback path.
        /// </summary>
        string m_CurrentHW = "";
        /// <summary>
        /// The 32-character MD5 code that matched, which is also the hwcode handed to DecryptInfo.
        /// </summary>
        string m_CurrentHWx = "";
        /// <summary>
        /// 0 when the caller's base code or the configured fallback matched, otherwise the WMI
        /// source number n (1 to 6) that produced the match.
        /// </summary>
        int m_CurrentHWBase = 0;
        /// <summary>
        /// Set true when the match came from comparing against the SHA-256 hash stored in the file,
        /// and false on paths where the code was found by trying DecryptInfo.
        /// </summary>
        bool m_UseCurrentHWForConfirms = false;
        /// <summary>
        /// Coder version given to the last DecryptInfo call that succeeded.
        /// </summary>
        int m_Version = 0;
        /// <summary>
        /// Optional source of the demo start date, read only by FillCurrent when usedemo is set.
        /// </summary>
        [NonSerialized]
        IDateObtainer m_DbDateLink = null;
        /// <summary>
        /// Set only by the configured fallback match; it makes FillCurrent overwrite the
        /// registration period and each periodical licence period with a 32-day window.
        /// </summary>
        bool usedemo = false;

        public LRegistration Registration
        {
            get { return this.m_Registration; }
        }
        public LLicenseCollection Licenses
        {
            get { return this.m_Licenses; }
        }
        public LLicensedParams CurrentParams
        {
            get { return this.m_CurrentParams; }
        }
        public string XmlText
        {
            get { return this.m_XmlText; }
        }
        
        public string CurrentHW
        {
            get { return this.m_CurrentHW; }
        }
        public int CurrentHWBase
        {
            get { return this.m_CurrentHWBase; }
        }
        public string CurrentHWx
        {
            get { return this.m_CurrentHWx; }
        }
        public bool UseCurrentHWForConfirms
        {
            get { return this.m_UseCurrentHWForConfirms; }
        }
        public int Version
        {
            get { return this.m_Version; }
        }

        /// <summary>
        /// Needed before LoadFromArray if demo mode should take its start date from this source,
        /// because FillCurrent reads the link during the load.
        /// </summary>
        public void SetDB(IDateObtainer db)
        {
            this.m_DbDateLink = db;
        }
        /// <summary>
        /// Does nothing once a registration exists, so it only seeds product code, type and name
        /// before any file is loaded; a later FillObjects replaces the object and these values
        /// along with it.
        /// </summary>
        public void InitStartupProductRegistration(int productid, int producttype, string productname)
        {
            if (this.m_Registration == null)
            {
                m_Registration = new LRegistration();
                m_Registration.GeneralProductCode = productid;
                m_Registration.GeneralProductType = producttype;
                m_Registration.GeneralProductName = productname;
            }
        }

        /// <summary>
        /// Builds HTML lines joined by "&lt;br&gt;\r\n", each text coming from Lang.Get with a key
        /// under "activation.licenseinfo." and a built-in default. It reads m_Registration and
        /// m_Licenses, so calling it before a successful parse throws; that exception, like any
        /// other, is logged and the method returns "EMPTY!!!".
        /// </summary>
        public string GetLicenseHtmlDescription(int mode)
        {
            DateTime nw = DateTime.Now;
            //mode
            //0-not actual license status for show info
            //1-actual license status for check available functionality
            //2-best license state for show info
            try
            {
                StringBuilder sb = new StringBuilder();
                string prefix = "activation.licenseinfo.";

                //Separrator
                string sp = "<br>\r\n";

                string str = "";
                LRegistration r = this.m_Registration;
                DateTime dt = DateTime.MinValue;
                bool needecv = false;
                // With an empty collection needecv stays false and dt stays DateTime.MinValue, so
                // the confirmation line below can only come from a non-periodical licence or a
                // licence ending after the registration stop.
                for (int i = 0; i < this.m_Licenses.Count; i++)
                {
                    LLicense l = this.m_Licenses[i];
                    // Any single licence without a period is enough to ask for the confirmation
                    // date.
                    if (!l.LicenseParams.Periodical)
                        needecv = true;
                    if (l.LicenseParams.PeriodStop > dt)//это сейчас PeriodStop
                        dt = l.LicenseParams.PeriodStop;
                }

                // Each block follows the same steps: default template, localized lookup, then
                // string.Format with {0} filled in, here with the registration serial.
                str = "Регистрационный номер: {0}";
                str = Lang.Get(prefix + "regnum", str);
                str = string.Format(str, r.Serial);
                sb.Append(str);
                sb.Append(sp);

                // Deleted is checked before blocked, and either state replaces both the binding
                // line and the confirmation line with a single notice.
                if (r.IsDeleted)
                {
                    str = "Регистрация удалена. Обратитесь к менеджеру.";
                    str = Lang.Get(prefix + "regdeleted", str);
                    sb.Append(str);
                    sb.Append(sp);
                }
                else if (r.IsBlocked)
                {
                    str = "Регистрация заблокирована. Обратитесь к менеджеру.";
                    str = Lang.Get(prefix + "regblocked", str);
                    sb.Append(str);
                    sb.Append(sp);
                }
                else
                {
                    // HWType 11 gets the dongle wording and every other value gets the computer
                    // wording; with an empty DongleId9 the default text has no {0}, so the Format
                    // argument only shows up if the localized text adds one.
                    switch (r.HWType)
                    {
                        case 11:
                            if (r.DongleId9 != "")
                            {
                                str = "Привязка к ключу защиты №{0}";
                                str = Lang.Get(prefix + "hwbase_dongle", str);
                                str = string.Format(str, r.DongleId9);
                            }
                            else
                            {
                                str = "Привязка к компьютеру, но фактически к текущему ключу защиты";
                                str = Lang.Get(prefix + "hwbase_dongleinstead", str);
                                str = string.Format(str, r.DongleId9);
                            }
                            sb.Append(str);
                            sb.Append(sp);
                            break;
                        default:
                            str = "Привязка к компьютеру";
                            str = Lang.Get(prefix + "hwbase_computer", str);
                            sb.Append(str);
                            sb.Append(sp);
                            break;
                    }

                    // Date format is itself localizable, with "dd.MM.yyyy" as the default.
                    string dcomp = Lang.Get(prefix + "dateformat", "dd.MM.yyyy");
                    if (r.StopPeriod.Year < 2090)//если дата окончания валидности регистрации больше 2090 года то такая дата говорит что бессрочная
                    {
                        // Example: if every licence is periodical but one has a PeriodStop later
                        // than the registration StopPeriod, dt > StopPeriod and the next
                        // confirmation date is printed; if all licences end on or before it,
                        // nothing is printed.
                        if (needecv || dt > r.StopPeriod)
                        {
                            // A StopPeriod that was never parsed stays at MinValue and is not
                            // printed.
                            if (r.StopPeriod != DateTime.MinValue)
                            {
                                str = "Дата следующего подтверждения: {0}";
                                str = Lang.Get(prefix + "stopperiod", str);
                                str = string.Format(str, r.StopPeriod.ToString(dcomp));
                                sb.Append(str);
                                sb.Append(sp);
                            }
                        }
                    }
                }

                // Empty line before the closing licence text, which again receives the serial as
                // {0}.
                sb.Append(sp);
                str = "Информация о владельце лицензии, разрешенных параметрах,\r\nправилах использования (лицензионный договор) и условиях поддержки\r\nсодержится на сайте разработчика http://user.vendor.example/{0}";
                str = Lang.Get(prefix + "licensetext", str);
                str = string.Format(str, r.Serial);
                sb.Append(str);
                sb.Append(sp);

                return sb.ToString();
            }
            catch (Exception exc)
            {
                Log.Write(exc.ToString());
            }
            // Reached only after an exception has been logged.
            return "EMPTY!!!";
        }
        /// <summary>
        /// true maps to mode 1 and false to mode 0.
        /// </summary>
        public string GetLicenseHtmlDescription(bool current)
        {
            return GetLicenseHtmlDescription(current ? 1 : 0);
        }
        /// <summary>
        /// Parses plain licence XML with no decryption or hardware check, replacing the
        /// registration, licences and current params of this instance; "ERROR!" is returned when
        /// parsing fails and nothing is replaced.
        /// </summary>
        public string GetLicenseHtmlDescription(string licensexml, bool current)
        {
            if (!FillObjects(licensexml))
                return "ERROR!";
            FillCurrent();
            return GetLicenseHtmlDescription(current);
        }

        /// <summary>
        /// Mode 2.
        /// </summary>
        public string GetLicenseHtmlDescription()
        {
            return GetLicenseHtmlDescription(2);
        }
        public string GetLicenseTextDescription(bool current)
        {
            string b = GetLicenseHtmlDescription(current);
            return FromXmlToText(b);
        }

        public string GetLicenseTextDescription(string licensexml, bool current)
        {
            string b = GetLicenseHtmlDescription(licensexml, current);
            return FromXmlToText(b);
        }

        public string GetLicenseTextDescription()
        {
            string b = GetLicenseHtmlDescription();
            return FromXmlToText(b);
        }

        /// <summary>
        /// Turns the HTML description into plain text: entities first, then the regex removes every
        /// run of '&lt;' followed by at least one non-'&gt;' character and a run of '&gt;'.
        /// Example: "Serial: 5&lt;br&gt;\r\n" becomes "Serial: 5\r\n", while "&lt;&gt;" is left
        /// alone because the middle group needs one character.
        /// </summary>
        private string FromXmlToText(string html)
        {
            html = html.Replace("&nbsp;", " ");
            html = html.Replace("  —", " -");
            
            string pattern = "(<+[^>]+)(>)+";
            html = Regex.Replace(html, pattern, "");
            
            return html;
        }

        /// <summary>
        /// Failure code of the last DecryptInfo call, reset to Success at its start and returned by
        /// LoadFromArray when decryption fails.
        /// </summary>
        ELRes decrypterrormode = ELRes.Success;

        /// <summary>
        /// Unwraps a payload in stages and returns the plain text through result. A format-specific
        /// check comes first (signature for non-zero versions), then an MD5 integrity check, a
        /// nibble-XOR layer with its own MD5 check, and finally a key-type-specific decryption
        /// keyed by hwcode. Each failed check sets decrypterrormode and returns false; any
        /// exception becomes ExceptionCrypt. m_Version and result change only on success. logsb is
        /// not written here.
        /// </summary>
        public bool DecryptInfo(byte[] bcrdata, string hwcode, int vrsn, ref string result, StringBuilder logsb)
        {
            this.decrypterrormode = ELRes.Success;

            try
            {
                string s = "";
                string data = "";
                if (vrsn == 0)
                {
                    s = Encoding.UTF8.GetString(bcrdata);
                    // The last three characters are moved to the front, e.g. "abcdefXYZ" becomes
                    // "XYZabcdef"; input shorter than three characters throws and ends in
                    // ExceptionCrypt.
                    data = s.Substring(s.Length - 3, 3) + s.Remove(s.Length - 3, 3);
                }
                else
                {
                    // Non-zero versions read the bytes as code page 1250 so each byte maps to one
                    // character.
                    s = Encoding.GetEncoding(1250).GetString(bcrdata);

                    // The first 40 characters are a signature over the rotated remainder, checked
                    // with DSAVerify2; a mismatch is WrongSign2.
                    string sign = s.Substring(0, 40);
                    s = s.Remove(0, 40);

                    data = s.Substring(s.Length - 3, 3) + s.Remove(s.Length - 3, 3);

                    if (!Crypt.DSAVerify2(data, sign))
                    {
                        decrypterrormode = ELRes.WrongSign2;
                        return false;
                    }

                }

                // The first 16 characters, converted with SToHex, must equal the MD5 text of the
                // rest; otherwise the data is treated as damaged (ErrorFile).
                string shash = Crypt.SToHex(data.Substring(0, 16));
                string code = data.Remove(0, 16);

                if (Crypt.GetMD5_ASCII(code) != shash)
                {
                    decrypterrormode = ELRes.ErrorFile;
                    return false;
                }

                // ahash, the MD5 of hwcode, is used as the key only for version 0; other versions
                // skip this layer and keep code as it is.
                string ahash = Crypt.GetMD5_ASCII(hwcode);
                string dcode = code;
                if (vrsn == 0)
                {
                    dcode = Crypt.DecryptBFcbcUTF8(code, ahash);
                }
                // In hex form the first 8 digits are a repeating XOR key for every later digit.
                string hcode = Crypt.SToHex(dcode);
                string hash = hcode.Substring(0, 8);
                string testhash = hcode.Remove(0, 8);
                StringBuilder sb = new StringBuilder();
                // Digit i is XORed with key digit i mod 8 and written back as one hex digit, so
                // the length stays the same. Example: data digit 'F' (15) with key digit '3' gives
                // 15^3 = 12, written as "C".
                for (int i = 0; i < testhash.Length; i++)
                {
                    int hvalue = 0;
                    Crypt.TryParseFromHex(testhash[i], out hvalue);
                    int kvalue = 0;
                    Crypt.TryParseFromHex(hash[i % hash.Length], out kvalue);
                    sb.Append((hvalue ^ kvalue).ToString("X"));
                }

                // After the XOR, the first 32 hex digits must be the MD5 of the decoded rest; a
                // shorter string throws and ends in ExceptionCrypt, and a mismatch is ErrorCode.
                string p = sb.ToString();
                string dhash = p.Substring(0, 32);
                string dcode1 = p.Remove(0, 32);

                string test = Crypt.HexToS(dcode1);
                string ahashtest = Crypt.GetMD5_ASCII(test);
                if (ahashtest != dhash)
                {
                    decrypterrormode = ELRes.ErrorCode;
                    return false;
                }


                // Final layer: version 0 always decrypts test with hwcode directly, while other
                // versions read a key type from the first character.
                string temp = "";
                if (vrsn == 0)
                {
                    temp = Crypt.DecryptBFcbcUTF8(test, hwcode);
                }
                else
                {
                    // The character code of the first character selects the branch; key type 0
                    // uses the same direct decryption as version 0.
                    int typekey = test[0];
                    test = test.Remove(0, 1);
                    switch (typekey)
                    {
                        case 0:
                            temp = Crypt.DecryptBFcbcUTF8(test, hwcode);
                            break;
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            {
                                // Two characters give a 16-bit length read by BitConverter.ToInt16
                                // in machine byte order, e.g. bytes 0x10,0x00 give 16 on a
                                // little-endian machine; that many following characters are the
                                // encrypted key and the rest is the payload.
                                string kl = test.Substring(0, 2);
                                byte[] klbytes = Encoding.GetEncoding(1250).GetBytes(kl);
                                int ikl = BitConverter.ToInt16(klbytes, 0);
                                test = test.Remove(0, 2);
                                string base64keyencrypted = test.Substring(0, ikl);
                                test = test.Remove(0, ikl);

                                string base64key = "";
                                // Two passes over the same input: pass 0 uses DecryptBFcbc and
                                // pass 1 uses DecryptBFcbcUTF8, both for unwrapping the key and
                                // for the payload; the loop stops at the first pass that yields
                                // non-empty text.
                                for (int b64i = 0; b64i < 2; b64i++)
                                {
                                    base64key = "";
                                    if (b64i == 0)
                                    {
                                        base64key = Crypt.DecryptBFcbc(base64keyencrypted, hwcode);
                                    }
                                    else
                                    {
                                        base64key = Crypt.DecryptBFcbcUTF8(base64keyencrypted, hwcode);
                                    }

                                    // The unwrapped key is taken back to bytes with code page 1250
                                    // before the type-specific transform.
                                    byte[] ikey = Encoding.GetEncoding(1250).GetBytes(base64key);

                                    byte[] dkey = null;
                                    switch (typekey)
                                    {
                                        case 1:
                                            {
                                                // Types 1 and 2 hand the key bytes to helper
                                                // routines; types 3 to 5 transform 32-bit words with
                                                // Arithmetic.PowerMod.
                                                dkey = Arithmetic.DecryptDbl12(ikey, 0);
                                                break;
                                            }
                                        case 2:
                                            {
                                                dkey = Crypt.RSADecrypt3(ikey);
                                                break;
                                            }
                                        case 3:
                                            {
                                                dkey = new byte[ikey.Length];
                                                // Each whole 4-byte word at i*4 is replaced; the
                                                // loop stops at the first word that doesn't fit, so
                                                // trailing bytes stay zero. Example: a 10-byte key
                                                // transforms bytes 0-3 and 4-7 and leaves bytes 8
                                                // and 9 as 0.
                                                for (int i = 0; i < ikey.Length; i++)
                                                {
                                                    if ((i * 4 + 4) > ikey.Length)
                                                        break;
                                                    uint t = BitConverter.ToUInt32(ikey, i * 4);
                                                    ulong u = Arithmetic.PowerMod(t, 579521UL, 4295390381UL);
                                                    Array.Copy(BitConverter.GetBytes((uint)u), 0, dkey, i * 4, 4);
                                                }
                                                break;
                                            }
                                        case 4:
                                            {
                                                // The key is copied first because this transform
                                                // works in place.
                                                dkey = new byte[ikey.Length];
                                                Array.Copy(ikey, 0, dkey, 0, ikey.Length);
                                                // The 4-byte window steps back one byte at a time
                                                // from the end, so windows overlap and each step
                                                // reads bytes that the previous step rewrote.
                                                // Example: 6 bytes give windows at offsets 2, 1 and
                                                // 0 in that order. Keys shorter than 4 bytes skip
                                                // the loop and are used unchanged.
                                                for (int i = dkey.Length - 4; i >= 0; i--)
                                                {
                                                    uint t = BitConverter.ToUInt32(dkey, i);
                                                    ulong u = Arithmetic.PowerMod(t, 1229827UL, 4295207663UL);
                                                    Array.Copy(BitConverter.GetBytes((uint)u), 0, dkey, i, 4); ;
                                                }
                                                break;
                                            }
                                        case 5:
                                            {
                                                // Only the first four key bytes are used, so the
                                                // derived key is always 4 bytes; a shorter key
                                                // throws and ends in ExceptionCrypt.
                                                dkey = new byte[4];
                                                uint t = BitConverter.ToUInt32(ikey, 0);
                                                ulong u = Arithmetic.PowerMod(t, 271619UL, 4295244731UL);
                                                Array.Copy(BitConverter.GetBytes((uint)u), 0, dkey, 0, 4);
                                                break;
                                            }
                                    }

                                    // The derived key becomes a code-page-1250 string, and the
                                    // remaining payload is re-encoded as base64 before decryption,
                                    // matching the input form the Crypt decrypt calls get
                                    // elsewhere in this method.
                                    string sdkey = Encoding.GetEncoding(1250).GetString(dkey);
                                    string autotestdecrypted = Convert.ToBase64String(Encoding.GetEncoding(1250).GetBytes(test));

                                    if (b64i == 0)
                                    {
                                        temp = Crypt.DecryptBFcbc(autotestdecrypted, sdkey);
                                    }
                                    else
                                    {
                                        temp = Crypt.DecryptBFcbcUTF8(autotestdecrypted, sdkey);
                                    }
                                    if (temp != "")
                                        break;

                                }

                                // An empty result from both passes is a key failure
                                // (ExceptionCrypt).
                                if (temp == "")
                                {//все равно плохой ключ
                                    decrypterrormode = ELRes.ExceptionCrypt;
                                    return false;

                                }

                                break;
                            }
                    }
                }
                // Version and result are written only here, after every check in the chosen path
                // has passed.
                this.m_Version = vrsn;
                result = temp;
                return true;
            }
            catch
            {
                decrypterrormode = ELRes.ExceptionCrypt;
                return false;
            }
        }
        /// <summary>
        /// Runs the same header, signature and hardware-code matching as LoadFromArray, but only
        /// reports whether the payload decrypts. It always decrypts as version 1 and doesn't touch
        /// the CurrentHW fields or parse the XML. logsb may be null; when given, it receives one
        /// line per step. Base64 or length errors before the header check are not caught here.
        /// </summary>
        public bool CheckData(byte[] bytes, string code, string basehwcode, ref string result, StringBuilder logsb)
        {
            string base64s = Encoding.UTF8.GetString(bytes);
            byte[] bytedata = Convert.FromBase64String(base64s);

            // File layout: bytes 0-15 hold h1, h2, h3 and the version; the 36-byte block that
            // contains them is skipped, then come a 32-byte SHA-256 hash and a 40-byte signature,
            // 88 more bytes are skipped, and the payload starts at 36+32+40+88 = 196.
            int ofs = 0;
            int h1 = BitConverter.ToInt32(bytedata, 0);
            int h2 = BitConverter.ToInt32(bytedata, 4);
            int h3 = BitConverter.ToInt32(bytedata, 8);
            int ver = BitConverter.ToInt32(bytedata, 12);//0

            if (logsb != null)
                logsb.AppendLine("start...");

            if (h1 == 0x2FA6F91F && h2 == 0x611584AD && h3 == 0x7166BCBA)
            {
                int len = 0;

                len = 36;
                byte[] editionofs = new byte[len];
                Array.Copy(bytedata, ofs, editionofs, 0, editionofs.Length);
                ofs += len;

                len = 32;
                byte[] test1hash = new byte[len];
                Array.Copy(bytedata, ofs, test1hash, 0, test1hash.Length);
                ofs += len;

                len = 40;
                byte[] sign = new byte[len];
                Array.Copy(bytedata, ofs, sign, 0, sign.Length);
                ofs += len+88;

                len = bytedata.Length - ofs;
                byte[] bytedata1 = new byte[len];
                Array.Copy(bytedata, ofs, bytedata1, 0, bytedata1.Length);

                // The signature covers only the payload from offset 196 onward.
                if (!Crypt.DSAVerify1(bytedata1, sign))
                {
                    return false;
                }

                // First candidate: SHA-256 of the caller's code in code page 1250 must match the
                // 32 stored hash bytes.
                string test1 = code;
                byte[] test1bytes = Encoding.GetEncoding(1250).GetBytes(test1);
                byte[] test1shabytes = Crypt.GetSHA256Bytes(test1bytes);
                bool hashtrue = true;
                for (int i = 0; i < test1shabytes.Length; i++)
                {
                    if (test1shabytes[i] != test1hash[i])
                    {
                        hashtrue = false;
                        break;
                    }
                }
                if (logsb != null)
                    logsb.AppendLine(string.Format("check basic code = {0}", hashtrue));
                if (!hashtrue)
                {

                    // Fallback candidates: for each source n from 1 to 6, index bp counts up until
                    // GetHWCodeSimple returns "". "skip" moves on to the next index, strings of 24
                    // or more characters give the MD5 of their first 24 characters, and "catch"
                    // uses the cached pair from WMI. Any other short string yields no candidate.
                    for (int n = 1; n <= 6; n++)
                    {
                        if (hashtrue)
                            break;
                        string hwdata = "startnonempty";
                        int bp = 0;
                        while (hwdata != "" && !hashtrue)
                        {

                            hwdata = WMI.GetHWCodeSimple(n, bp);


                            if (hwdata == "" || hwdata == "skip")
                            {
                                bp++;
                                continue;
                            }
                            string test2 = "";
                            if (hwdata.Length >= 24)
                            {
                                string xhwdata = hwdata.Substring(0, 24);
                                test2 = Crypt.GetMD5_ASCII(xhwdata);
                            }
                            else if (hwdata == "catch")
                            {
                                hwdata = WMI.GetLastCachedHW();
                                test2 = WMI.GetLastCachedMD5();
                            }

                            // Only a 32-character candidate is hashed and compared; the first full
                            // match stops both loops.
                            if (test2.Length == 32)
                            {

                                test1 = test2;
                                test1bytes = Encoding.GetEncoding(1250).GetBytes(test1);
                                test1shabytes = Crypt.GetSHA256Bytes(test1bytes);
                                hashtrue = true;
                                for (int i = 0; i < test1shabytes.Length; i++)
                                {
                                    if (test1shabytes[i] != test1hash[i])
                                    {
                                        hashtrue = false;
                                        break;
                                    }
                                }

                            }

                            if (logsb != null)
                                logsb.AppendLine(string.Format("check safe code ({0}, {1}) = {2}", n, bp, hashtrue));
                            bp++;
                        }
                    }
                }



                if (!hashtrue)
                {
                    return false;
                }

                // The code that matched is the key for decryption, and the version is fixed at 1
                // instead of the header's version field.
                bool b = DecryptInfo(bytedata1, test1, 1, ref result, null);
                if (logsb != null)
                    logsb.AppendLine(string.Format("decrypt {0} .result={1}", b ? "success" : "error", result));
                return b;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parses decrypted licence XML in two passes. The reader pass collects every &lt;pr key
        /// value&gt; as a prefixed key: "reg." inside &lt;registration&gt; and "lic.&lt;index&gt;."
        /// inside &lt;license&gt;. The second pass maps these keys onto a new LRegistration and
        /// LLicense objects. Any exception is logged and gives false, and the fields are left as
        /// they were because they are assigned only at the end.
        /// </summary>
        private bool FillObjects(string licensexml)
        {

            XmlTextReader reader = null;
            Hashtable ht = new Hashtable();
            ArrayList contents = new ArrayList();
            double version = 0;
            try
            {

                byte[] xmldata = null;
                System.IO.MemoryStream xmlstream = null;


                // Text before "<?xml" is cut off only when the declaration is found after position
                // 0; without a declaration the whole string is parsed.
                int xmlstier = licensexml.IndexOf("<?xml");
                string rawdata = xmlstier > 0 ?
                    licensexml.Remove(0, xmlstier) :
                    licensexml;

                xmldata = Encoding.UTF8.GetBytes(rawdata);
                xmlstream = new MemoryStream(xmldata);
                if (xmlstream == null)
                    return false;
                reader = new XmlTextReader(xmlstream);
                // A null XmlResolver keeps the reader from loading external resources named in the
                // document.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                int deep = 0;
                System.Collections.ArrayList pile = new System.Collections.ArrayList();
                string prefix = "";

                while (!reader.EOF)
                {
                    reader.Read();
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string name = reader.Name;
                            switch (name)
                            {
                                // The file-level version attribute is parsed but not used further
                                // in this method.
                                case "licensefile":
                                    string veakt = reader.GetAttribute("version");
                                    if (veakt != null)
                                        double.TryParse(veakt, NumberStyles.Any, null, out version);
                                    break;
                                case "registration":
                                    prefix = "reg.";
                                    break;
                                case "license":
                                    string indexakt = reader.GetAttribute("index");
                                    // A <license> without an index gets the prefix "lic.", and its
                                    // keys are skipped later because no second dot follows.
                                    if (indexakt == null)
                                        indexakt = "";
                                    else
                                        indexakt += ".";
                                    prefix = "lic." + indexakt;
                                    break;
                                case "pr":
                                    string key = reader.GetAttribute("key");
                                    string value = reader.GetAttribute("value");
                                    if (value != null)
                                    {
                                        // Values are base64-decoded with Crypt.FromB64 except for
                                        // keys starting with "code", which stay encoded for the
                                        // typed handling below. A pr that has a value but no key
                                        // throws here and fails the whole parse.
                                        if (!key.StartsWith("code")) value = Crypt.FromB64(value);
                                        // A repeated key overwrites ht, but contents keeps every
                                        // occurrence in document order, and the later one wins in
                                        // the second pass.
                                        ht[prefix + key] = value;
                                        contents.Add(new object[] { prefix + key, value });
                                    }
                                    else
                                        key = "";
                                    break;
                            }
                            // Only non-empty elements are pushed, because self-closing ones such
                            // as <pr/> produce no EndElement to pop them.
                            if (!reader.IsEmptyElement)
                            {
                                deep++;
                                pile.Add(name);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // The prefix is reset on leaving a registration or license element, so
                            // pr elements outside both get no header and are ignored.
                            string lastElementName = (string)pile[pile.Count - 1];
                            switch (lastElementName)
                            {
                                case "registration":
                                case "license":
                                    prefix = "";
                                    break;
                            }
                            pile.RemoveAt(pile.Count - 1);
                            deep--;
                            break;
                    }
                }
                LRegistration reg = new LRegistration();
                Hashtable licenses = new Hashtable();

                // Example: "lic.2.name" splits into header "lic" and "2.name", then into index 2
                // and field "name"; keys without a dot are skipped.
                for (int i = 0; i < contents.Count; i++)
                {
                    object[] vals = contents[i] as object[];
                    string akey = (string)vals[0];
                    string avalue = (string)vals[1];
                    int sindx = akey.IndexOf(".");
                    if (sindx >= 0)
                    {
                        string headerkey = akey.Substring(0, sindx);
                        string realkey = akey.Remove(0, sindx + 1);
                        int index = -1;
                        switch (headerkey)
                        {
                            case "reg":
                                switch (realkey)
                                {
                                    case "srvconfirmdate":
                                        // Date fields must match their exact format, and a
                                        // malformed value throws and fails the whole parse.
                                        reg.SrvLastConfirmDate = DateTime.ParseExact(avalue, "yyMMdd", null);
                                        break;
                                    case "startperiod":
                                        reg.StartPeriod = DateTime.ParseExact(avalue, "yyMMdd", null);
                                        break;
                                    case "stopperiod":
                                        reg.StopPeriod = DateTime.ParseExact(avalue, "yyMMdd", null);
                                        // Two-digit years can come out in the previous century;
                                        // any year before 2005 is pushed forward in steps of 100
                                        // years, e.g. year 1999 becomes 2099, which the
                                        // description treats as open-ended because it is at least
                                        // 2090.
                                        while (reg.StopPeriod.Year < 2005)
                                            reg.StopPeriod = reg.StopPeriod.AddYears(100);
                                        break;
                                    case "stopperiodfull":
                                        // Whichever of stopperiod and stopperiodfull comes later
                                        // in the document decides the stop date.
                                        reg.StopPeriod = DateTime.ParseExact(avalue, "yyyyMMdd", null);
                                        break;
                                    case "regcode":
                                        reg.Serial = Int32.Parse(avalue);
                                        break;
                                    case "activationcode":
                                        reg.ActivationCode = avalue;
                                        break;
                                    case "activationdate":
                                        reg.ActivationDate = DateTime.ParseExact(avalue, "dd.MM.yyyy HH:mm:ss", null);
                                        break;
                                    case "creationdate":
                                        reg.CreationDate = DateTime.ParseExact(avalue, "dd.MM.yyyy HH:mm:ss", null);
                                        break;
                                    case "hwtype":
                                        reg.HWType = Int32.Parse(avalue);
                                        break;
                                    case "regdongle":
                                        reg.DongleId9 = avalue;
                                        break;
                                    case "companyname":
                                        reg.CompanyName = avalue;
                                        break;
                                    case "companyemail":
                                        reg.CompanyEmail = avalue;
                                        break;
                                    case "companyphone":
                                        reg.CompanyPhone = avalue;
                                        break;
                                    case "companycity":
                                        reg.CompanyCity = avalue;
                                        break;
                                    case "istrial":
                                        reg.CompanyTrial = avalue == "1";
                                        break;
                                    case "isblocked":
                                        reg.IsBlocked = avalue == "1";
                                        break;
                                    case "isdeleted":
                                        reg.IsDeleted = avalue == "1";
                                        break;
                                    case "codes":
                                        // "codes" is ignored when CodeS already holds 10 or more
                                        // bytes, so a preceding "codew" (which also fills CodeS)
                                        // wins over it.
                                        if (reg.CodeS != null && reg.CodeS.Length >= 10) break;
                                        reg.CodeS = Encoding.GetEncoding(1250).GetBytes(Crypt.FromB64(avalue));
                                        break;
                                    case "codew":
                                        reg.CodeS = Convert.FromBase64String(avalue);
                                        reg.CodeW = Convert.FromBase64String(avalue);
                                        break;
                                    case "codeg":
                                        // These GUID fields must decode to valid GUID text, or the
                                        // parse fails.
                                        reg.CodeG = new Guid(Crypt.FromB64(avalue));
                                        break;
                                    case "codeu":
                                        reg.CodeU = new Guid(Crypt.FromB64(avalue));
                                        break;
                                    case "codef":
                                        reg.CodeF = Encoding.GetEncoding(1250).GetBytes(Crypt.FromB64(avalue));
                                        break;
                                    case "codem":
                                        reg.CodeM = Encoding.GetEncoding(1250).GetBytes(Crypt.FromB64(avalue));
                                        break;
                                    case "codep":
                                        reg.CodeP = Encoding.GetEncoding(1250).GetBytes(Crypt.FromB64(avalue));
                                        break;
                                    case "codeq":
                                        reg.CodeQ = Encoding.GetEncoding(1250).GetBytes(Crypt.FromB64(avalue));
                                        break;
                                }
                                break;
                            case "lic":
    
                                sindx = realkey.IndexOf(".");
                                if (sindx >= 0)
                                {
                                    headerkey = realkey.Substring(0, sindx);
                                    realkey = realkey.Remove(0, sindx + 1);
                                    index = Int32.Parse(headerkey);
                                    // Licences are created lazily on the first key with a new
                                    // index; a non-numeric index throws and fails the parse.
                                    LLicense lic = licenses[index] as LLicense;
                                    if (lic == null)
                                    {
                                        lic = new LLicense();
                                        lic.Index = index;
                                        licenses[index] = lic;
                                    }
                                    switch (realkey)
                                    {
                                        case "id":
                                            lic.Id = new Guid(avalue);
                                            break;
                                        case "name":
                                            lic.Name = avalue;
                                            break;
                                        case "publicstring":
                                            lic.PublicString = avalue;
                                            break;
                                        case "typeid":
                                            lic.TypeId = Int32.Parse(avalue);
                                            break;
                                        case "typeismain":
                                            lic.TypeIsMain = avalue == "1";
                                            break;
                                        case "creationdate":
                                            lic.CreationDate = DateTime.ParseExact(avalue, "dd.MM.yyyy HH:mm:ss", null);
                                            break;
                                        case "downloaddate":
                                            lic.DownloadDate = DateTime.ParseExact(avalue, "dd.MM.yyyy HH:mm:ss", null);
                                            break;
                                        case "productid":
                                            lic.ProductId = Int32.Parse(avalue);
                                            break;
                                        case "productname":
                                            lic.ProductName = avalue;
                                            break;
                                        case "isblocked":
                                            lic.IsBlocked = avalue == "1";
                                            break;
                                        case "isdeleted":
                                            lic.IsDeleted = avalue == "1";
                                            break;
                                        case "params":
                                            lic.XmlParamsValue = avalue;
                                            break;
                                    }
                                }
                                break;
                        }
                    }


                }

                LLicenseCollection licc = new LLicenseCollection();
                // Hashtable order is not defined, so the Sort call below decides the final order;
                // the index values themselves are not checked for gaps.
                foreach (DictionaryEntry kv in licenses)
                {
                    int index = (int)kv.Key;
                    LLicense license = (LLicense)kv.Value;
                    // Nested parameter XML is parsed here, and a failure inside it does not fail
                    // FillObjects.
                    FillLicenseParams(license);
                    licc.Add(license);
                }

                licc.Sort();
                m_Registration = reg;
                m_Licenses = licc;
                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc.ToString());
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();

            }

        }
        /// <summary>
        /// Parses a licence's nested params XML into LicenseParams. Each &lt;variable&gt; with an
        /// integer current value goes into HashedParams, and known keys also set typed fields.
        /// Parsing errors are swallowed, so fields already set are kept and _SuccessFilled stays
        /// false; empty or null XML returns early without setting the flag either.
        /// </summary>
        private void FillLicenseParams(LLicense license)
        {
            if (license.XmlParamsValue == null || license.XmlParamsValue == "")
                return;
            // Accepted formats for the "period" dates, tried by ParseExact as a set.
            string[] dateformats = new string[] { "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy", "ddMMyyyy", "ddMMyy", "yyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };
            XmlTextReader reader = null;
            try
            {

                System.IO.MemoryStream xmlstream = new MemoryStream(Encoding.UTF8.GetBytes(license.XmlParamsValue));
                if (xmlstream == null)
                    return;

                double version = 0;
                reader = new XmlTextReader(xmlstream);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string name = reader.Name;
                        switch (name)
                        {
                            case "licence":
                            case "license":
                                string veakt = reader.GetAttribute("version");
                                if (veakt != null)
                                    double.TryParse(veakt, NumberStyles.Any, null, out version);
                                break;
                            case "variable":
                                string key = reader.GetAttribute("key");
                                //type не требуется здесь
                                string type = reader.GetAttribute("type");
                                string current = reader.GetAttribute("current");
                                string current1 = reader.GetAttribute("current1");
                                string current2 = reader.GetAttribute("current2");

                                // int.MinValue is the fallback, so only values that IsNullInt
                                // turns into something else are stored in HashedParams.
                                int ivalue = Utils.IsNullInt(current, int.MinValue);

                                if (ivalue != int.MinValue)
                                    license.LicenseParams.HashedParams[key] = ivalue;
                                
                                switch (key)
                                {
                                    case "users":
                                        license.LicenseParams.UserCount = Utils.IsNullInt(current, 0);
                                        break;
                                    case "extlines":
                                        license.LicenseParams.LinesExtCount = Utils.IsNullInt(current, 0);
                                        break;
                                    case "intlines":
                                        license.LicenseParams.LinesIntCount = Utils.IsNullInt(current, 0);
                                        break;
                                    case "cc":
                                    case "callcenter":
                                        license.LicenseParams.CallCenter = Utils.IsNullBool(current, false);
                                        break;
                                    case "operators":
                                        license.LicenseParams.OperatorCount = Utils.IsNullInt(current, 0);
                                        break;
                                    case "com":
                                        license.LicenseParams.Integration = Utils.IsNullBool(current, false);
                                        break;
                                    case "period":
                                        license.LicenseParams.Periodical = true;
                                        // Both current1 and current2 must match one of the
                                        // formats; otherwise the exception stops all remaining
                                        // variables.
                                        license.LicenseParams.PeriodStart = DateTime.ParseExact(current1, dateformats, null, DateTimeStyles.AllowWhiteSpaces);
                                        license.LicenseParams.PeriodStop = DateTime.ParseExact(current2, dateformats, null, DateTimeStyles.AllowWhiteSpaces);
                                        break;
                                    case "periodlen":
                                        license.LicenseParams.Periodical = true;
                                        // Period runs from the download date for current days,
                                        // e.g. current "30" gives a stop 30 days after
                                        // DownloadDate; an unparsable value gives 0 days.
                                        DateTime ct = license.DownloadDate;
                                        license.LicenseParams.PeriodStart = ct;
                                        license.LicenseParams.PeriodStop = ct.AddDays(Utils.IsNullInt(current, 0));
                                        break;
                                    case "confirmyears":
                                        license.LicenseParams.ConfirmPeriodYears = Utils.IsNullInt(current, 0);
                                        // Limited to 100 years.
                                        if (license.LicenseParams.ConfirmPeriodYears > 100)
                                            license.LicenseParams.ConfirmPeriodYears = 100; //ограничим
                                        break;
                                    case "lang":
                                        // A "lang" variable without a current attribute throws and
                                        // ends parsing of this licence.
                                        license.LicenseParams.LangOwner = current.ToLower().Trim();
                                        break;
                                    case "servicelevel":
                                        license.LicenseParams.ServiceLevel = Utils.IsNullInt(current, 0);
                                        break;
                                    case "integrationid":
                                        license.LicenseParams.IntegrationId = current;
                                        break;
                                    case "integrationname":
                                        license.LicenseParams.IntegrationName = current;
                                        break;
                                    case "integrationcount":
                                        license.LicenseParams.IntegrationCount = Utils.IsNullInt(current, 0);
                                        break;
                                }
                                break;

                        }
                    }

                }
                // Reached only if the whole params document was read without an exception.
                license.LicenseParams._SuccessFilled = true;
            }
            catch
            { }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// Rebuilds m_CurrentParams from the loaded registration and licences as of now; a blocked
        /// or deleted registration leaves the params at their defaults. It needs m_Registration and
        /// m_Licenses from FillObjects and must run after it.
        /// </summary>
        private void FillCurrent()
        {
            DateTime nw = DateTime.Now;
            m_CurrentParams = new LLicensedParams();
            if (m_Registration.IsBlocked || m_Registration.IsDeleted)
                return;

            // The update limit is at least three months after the registration was created, and a
            // later default in LLicensedParams is kept.
            DateTime normalitymaindate = m_Registration.CreationDate.AddMonths(3);
            if (normalitymaindate > m_CurrentParams.UpdateLimit)
                m_CurrentParams.UpdateLimit = normalitymaindate;

            for (int i = 0; i < this.m_Licenses.Count; i++)
            {
                LLicense l = this.m_Licenses[i];
                if (l.IsBlocked || l.IsDeleted)
                    continue;
                
                // Blocked, deleted and expired periodical licences are skipped; the rest are
                // merged one at a time by ProductUtil in collection order.
                if (ProductUtil.CheckPeriodicalLicenseIsOutOfDate(l, nw))
                    continue;

                ProductUtil.PrepareCurrentParamsByLicense(l, this.m_CurrentParams, m_Registration, nw);
            }

            // One extra internal line when both internal lines and users are licensed, e.g. 4
            // lines and 10 users give 5.
            if (this.m_CurrentParams.LinesIntCount > 0
                && this.m_CurrentParams.UserCount>0) this.m_CurrentParams.LinesIntCount++;



            if (usedemo)
            {
                // Five years before now is the fallback when there is no date link or its value
                // fails the yyyyMMdd parse.
                DateTime cnextpersp = DateTime.Now.AddYears(-5);
                try
                {
                    if (this.m_DbDateLink != null)
                    {

                        string date = this.m_DbDateLink.GetStartDate();
                        cnextpersp = DateTime.ParseExact(date, "yyyyMMdd", null);
                    }
                }
                catch
                { }
                // Example: a start date D from the database gives StartPeriod D minus 1 day and
                // StopPeriod and UpdateLimit D plus 31 days; every periodical licence is set to
                // the same window.
                m_Registration.StartPeriod = cnextpersp.AddDays(-1);
                m_Registration.StopPeriod = cnextpersp.AddDays(31);
                m_CurrentParams.UpdateLimit = cnextpersp.AddDays(31);
                for (int i = 0; i < this.m_Licenses.Count; i++)
                {
                    if (this.m_Licenses[i].LicenseParams.Periodical)
                    {
                        this.m_Licenses[i].LicenseParams.PeriodStart = m_Registration.StartPeriod;
                        this.m_Licenses[i].LicenseParams.PeriodStop = m_Registration.StopPeriod;
                    }
                }
            }
        }
        /// <summary>
        /// A missing file gives FileNotExists; any exception from reading or from LoadFromArray
        /// becomes ExceptionLoad.
        /// </summary>
        public ELRes LoadFromFile(string path, string code, string basehwcode)
        {

            if (!File.Exists(path))
            {
                return ELRes.FileNotExists;
            }
            try
            {
                CFileData fd = FileOperator.GetFileFromPath(path);
                return LoadFromArray(fd.Bytes, code, basehwcode);
            }
            catch
            {
                return ELRes.ExceptionLoad;
            }
        }

        /// <summary>
        /// Full load from file bytes: header and signature check, hardware-code matching (which
        /// fills the CurrentHW fields and the WMI cache), decryption with the header's version,
        /// parsing and the current-params merge. Each failing stage returns its own ELRes. Bad
        /// base64 or data shorter than 16 bytes throws out of this method. The CurrentHW fields may
        /// already be updated when a later stage fails.
        /// </summary>
        public ELRes LoadFromArray(byte[] bytes, string code, string basehwcode)
        {
            bool firstver = true;
            bool decr = false;
            string decrresult = "";
            string test1 = "";
            int bcrver = 0;

            string base64s = Encoding.UTF8.GetString(bytes);
            byte[] bytedata = Convert.FromBase64String(base64s);

            byte[] bytedata1 = bytedata;
            int ofs = 0;
            int h1 = BitConverter.ToInt32(bytedata, 0);
            int h2 = BitConverter.ToInt32(bytedata, 4);
            int h3 = BitConverter.ToInt32(bytedata, 8);
            int ver = BitConverter.ToInt32(bytedata, 12);//0
            // Same layout as in CheckData: hash at offset 36, signature at 68, payload from 196.
            if (h1 == 0x2FA6F91F && h2 == 0x611584AD && h3 == 0x7166BCBA)
            {
                int len = 0;

                len = 36;
                byte[] editionofs = new byte[len];//not itereted now
                Array.Copy(bytedata, ofs, editionofs, 0, editionofs.Length);
                ofs += len;

                len = 32;

                byte[] test1hash = new byte[len];
                Array.Copy(bytedata, ofs, test1hash, 0, test1hash.Length);
                ofs += len;

                len = 40;
                byte[] sign = new byte[len];
                Array.Copy(bytedata, ofs, sign, 0, sign.Length);
                ofs += len+88;

                len = bytedata.Length - ofs;
                bytedata1 = new byte[len];
                Array.Copy(bytedata, ofs, bytedata1, 0, bytedata1.Length);

                if (!Crypt.DSAVerify1(bytedata1, sign))
                {
                    return ELRes.WrongSign1;
                }



                test1 = code;
                byte[] test1bytes = Encoding.GetEncoding(1250).GetBytes(test1);
                byte[] test1shabytes = Crypt.GetSHA256Bytes(test1bytes);
                bool hashtrue = true;
                for (int i = 0; i < test1shabytes.Length; i++)
                {
                    if (test1shabytes[i] != test1hash[i])
                    {
                        hashtrue = false;
                        break;
                    }
                    else
                    {
                        // The match is recorded only once the last hash byte has been compared
                        // equal; basehwcode must be at least 24 characters, or Substring throws.
                        if (i + 1 == test1shabytes.Length)
                        {
                            WMI.SetLastCached(test1, basehwcode, 0);
                            m_CurrentHW = basehwcode.Substring(0, 24);
                            m_CurrentHWx = test1;
                            m_CurrentHWBase = 0;
                            m_UseCurrentHWForConfirms = true;
                        }
                    }
                }
                if (!hashtrue)
                {

                    // Same candidate walk as in CheckData, but a match also caches the candidate
                    // with its source number n and records it in the CurrentHW fields.
                    for (int n = 1; n <= 6; n++)
                    {
                        if (hashtrue)
                            break;
                        string hwdata = "startnonempty";
                        int bp = 0;
                        while (hwdata != "" && !hashtrue)
                        {

                            hwdata = WMI.GetHWCodeSimple(n, bp);

                            if (hwdata == "" || hwdata == "skip")
                            {
                                bp++;
                                continue;
                            }
                            string test2 = "";
                            if (hwdata.Length >= 24)
                            {
                                string xhwdata = hwdata.Substring(0, 24);
                                test2 = Crypt.GetMD5_ASCII(xhwdata);
                            }
                            else if (hwdata == "catch")
                            {
                                hwdata = WMI.GetLastCachedHW();
                                test2 = WMI.GetLastCachedMD5();
                            }


                            if (test2.Length == 32)
                            {

                                test1 = test2;
                                test1bytes = Encoding.GetEncoding(1250).GetBytes(test1);
                                test1shabytes = Crypt.GetSHA256Bytes(test1bytes);
                                hashtrue = true;
                                for (int i = 0; i < test1shabytes.Length; i++)
                                {
                                    if (test1shabytes[i] != test1hash[i])
                                    {
                                        hashtrue = false;
                                        break;
                                    }
                                    else
                                    {
                                        if (i + 1 == test1shabytes.Length)
                                        {
                                            WMI.SetLastCached(test1, hwdata, n);
                                            m_CurrentHW = hwdata.Substring(0, 24);
                                            m_CurrentHWx = test1;
                                            m_CurrentHWBase = n;
                                            m_UseCurrentHWForConfirms = true;
                                        }
                                    }
                                }

                            }
                            bp++;
                        }
                    }
                }
                if (!hashtrue)
                {
                    // Used only when the app setting ZyXELPBX is "1" and no hardware code matched;
                    // a match here also switches on demo mode.
                    if (AppConfiguration.AppSettings["ZyXELPBX"] == "1")//ixtanix
                    {
                        Random r=new Random();
                        int koef = (r.Next(100)+1)*9;
                        // The loop replaces koef with the sum of its digits until it is 13 or
                        // less. Every start value is a multiple of 9 from 9 to 900, so it always
                        // ends at 9 (e.g. 99 gives 18, then 9), and the derived string does not
                        // depend on the random draw.
                        for (; koef > 13; koef = ((koef % 10) + ((koef / 10) % 10) + (koef / 10 / 10)))
                        {}
                        koef = (koef - 2) * 28829473;
                        string zyplatf="ZX"+koef.ToString();
                        string zyhw = Crypt.GetMD5_ASCII(zyplatf).Substring(0, 24);
                        string test2=Crypt.GetMD5_ASCII(zyhw);
                        
                        test1 = test2;
                        test1bytes = Encoding.GetEncoding(1250).GetBytes(test1);
                        test1shabytes = Crypt.GetSHA256Bytes(test1bytes);
                        hashtrue = true;
                        for (int i = 0; i < test1shabytes.Length; i++)
                        {
                            if (test1shabytes[i] != test1hash[i])
                            {
                                hashtrue = false;
                                break;
                            }
                            else
                            {
                                if (i + 1 == test1shabytes.Length)
                                {
                                    WMI.SetLastCached(test1, zyhw, 0);
                                    m_CurrentHW = zyhw;
                                    m_CurrentHWx = test1;
                                    m_CurrentHWBase = 0;
                                    m_UseCurrentHWForConfirms = true;
                                    usedemo = true;
                                }
                            }
                        }
                        
                        
                    }

                }
                if (!hashtrue)
                {

                    // No candidate matched the stored hash.
                    return ELRes.ErrorCode;
                }

                firstver = false;

                // The version read from offset 12 of the header selects the decryption format.
                bcrver = ver;

            }
            else
            {
                return ELRes.WrongHeader;
            }



            if (firstver)
            {
                if (!decr)
                {
                    decr = DecryptInfo(bytedata1,
                        code,
                        0, ref decrresult, null);
                    if (decr)
                    {
                        WMI.SetLastCached(code, basehwcode, 0);
                        m_CurrentHW = basehwcode.Substring(0, 24);
                        m_CurrentHWx = code;
                        m_CurrentHWBase = 0;
                        m_UseCurrentHWForConfirms = false;
                    }

                }
                if (!decr)
                {
                    decr = false;

                    for (int n = 1; n <= 6; n++)
                    {
                        if (decr)
                        {
                            break;
                        }

                        string hwdata = "startnonempty";
                        int bp = 0;
                        while (hwdata != "" && !decr)
                        {
                            hwdata = WMI.GetHWCodeSimple(n, bp);


                            if (hwdata == "" || hwdata == "skip")
                            {
                                bp++;
                                continue;
                            }

                            string test2 = "";
                            if (hwdata.Length >= 24)
                            {
                                string xhwdata = hwdata.Substring(0, 24);
                                test2 = Crypt.GetMD5_ASCII(xhwdata);
                            }
                            else if (hwdata == "catch")
                            {
                                hwdata = WMI.GetLastCachedHW();
                                test2 = WMI.GetLastCachedMD5();
                            }

                            if (test2.Length == 32)
                            {
                                decr = DecryptInfo(bytedata1,
                                test2, 0, ref decrresult, null);
                            }

                            if (decr)
                            {
                                WMI.SetLastCached(test2, hwdata, n);
                                m_CurrentHW = hwdata.Substring(0, 24);
                                m_CurrentHWx = test2;
                                m_CurrentHWBase = n;
                                m_UseCurrentHWForConfirms = false;
                            }
                            bp++;
                        }

                    }

                }
                if (!decr)
                {
                    if (AppConfiguration.AppSettings["ZyXELPBX"] == "1")//ixtanix
                    {
                        Random r = new Random();
                        int koef = (r.Next(100) + 1) * 9;
                        for (; koef > 13; koef = ((koef % 10) + ((koef / 10) % 10) + (koef / 10 / 10))) { }
                        koef = (koef - 2) * 28829473;
                        string zyplatf = "ZX" + koef.ToString();
                        string zyhw = Crypt.GetMD5_ASCII(zyplatf).Substring(0, 24);
                        string test2 = Crypt.GetMD5_ASCII(zyhw);

                        decr = DecryptInfo(bytedata1,
                        test2, 0, ref decrresult, null);

                        if (decr)
                        {
                            WMI.SetLastCached(test2, zyhw, 0);
                            m_CurrentHW = zyhw;
                            m_CurrentHWx = test2;
                            m_CurrentHWBase = 0;
                            m_UseCurrentHWForConfirms = false;
                            usedemo = true;
                        }

                    }
                    if (!decr)
                        return decrypterrormode;
                }



            }
            else
            {
                // Decrypts with the code that matched the stored hash and the header's version; a
                // failure returns the specific decrypterrormode.
                decr = DecryptInfo(bytedata1, test1, bcrver, ref decrresult, null);
                if (!decr)
                    return decrypterrormode;

            }
            // A decrypted text that isn't valid licence XML is WrongXmlFormat, and the previous
            // registration and licences are kept.
            decr = FillObjects(decrresult);
            if (!decr)
                return ELRes.WrongXmlFormat;

            FillCurrent();

            // Set after FillCurrent, on the registration object that FillObjects just created.
            this.m_Registration.CoderVersion = bcrver;

            // Stored last, so XmlText holds the text of the most recent load that reached Success.
            this.m_XmlText = decrresult;
            return ELRes.Success;


        }

    }
}
