/*
 * Maps integer product codes to a group code, display name, edition type, icon, logo image and
 * status-bar text. It also turns license data into HTML description lines, built from localized
 * templates that fall back to Russian defaults. PrepareCurrentParamsByLicense folds one license at
 * a time into a shared LLicensedParams total and an LRegistration. Those totals are complete only
 * after it has run for each license, and only then do GetLicenseHtmlDescription_Currents and
 * GetLicenseHtmlDescription_Lang render complete data. Single licenses are rendered by
 * GetLicenseName and GetLicenseHtmlDescription_Lic, which use three private Append helpers. The
 * first main license processed fixes the general product, so the order of licenses matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace lanvaria.Objects
{

    /// <summary>
    /// Holds only static members and no fields, so each method works on its arguments, Lang, Utils,
    /// the file system and LanvariaApp.StartupDirectory. The code tables are repeated in many
    /// methods and have to be kept in step by hand. For example, IsDeclaredProduct and
    /// CheckProductIsLanvariaType accept the same thirteen codes.
    /// </summary>
    public class ProductUtil
    {
        /// <summary>
        /// Code 0 counts as Lanvaria here, while IsDeclaredProduct does not accept it.
        /// </summary>
        public static bool IsLanvaria(int productcode)
        {
            // Nine codes pass. They are exactly the codes that GetMainGroupProductCode folds into
            // 101, while 103 and 503 have their own checks below.
            return (productcode == 0 || productcode == 101 || productcode == 102  ||
                    productcode == 107 || productcode == 501 || productcode == 502 || 
                    productcode == 504 || productcode == 505 || productcode == 602);
        }


        public static bool IsIxtanix(int productcode)
        {
            // Only code 103 passes, and GetProductType rates it 3, the only code that gets that
            // type.
            return (productcode == 103);
        }

        public static bool IsRaduga(int productcode)
        {
            // Only 503 passes. Unlike the nine codes of IsLanvaria, it keeps its own code as its
            // group in GetMainGroupProductCode.
            return (productcode == 503);
        }


        /// <summary>
        /// Only codes that are listed are changed. Every Lanvaria code becomes 101, the Yeastar demo
        /// 112 becomes 110, and any other code, 0 and 103 included, leaves all three values as they
        /// were.
        /// </summary>
        public static void UpdateProductData(ref int productcode, ref string productname, ref string productdescr)
        {
            string appname = "";

            switch (productcode)
            {
                #region lanvaria
                //lanvaria App
                case 101:
                case 102:
                case 107:

                //lanvaria mode
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:

                    // The eight codes listed here, demo 102 included, all collapse to 101 with the
                    // shared default texts. Afterwards the caller can no longer tell which of them
                    // it started with.
                    GetDefaultProduct(ref productcode, ref productname, ref productdescr, ref appname);
                    return;
                #endregion

                #region raduga
                //Raduga KPI mode
                case 503:

                    // The code stays 503 while the name is replaced, and any description the
                    // caller passed is cleared to an empty string rather than to null.
                    productcode = 503;
                    productname = "Raduga KPI";
                    productdescr = "";
                    return;
                #endregion

                #region yeastar
                //yeastar app
                case 110:

                //yeastar mode
                case 112:

                    // The full code 110 and the demo 112 both end up as 110, so GetProductType
                    // rates the result 1 even when the input was 112, which it rates 2.
                    productcode = 110;
                    productname = "Yeastar CRM Gateway";
                    productdescr = "";
                    return;
                #endregion

                #region taximaster
                //taximaster app
                case 601:

                    // Same pattern for 601: the code is unchanged, the name is fixed and the
                    // description is cleared.
                    productcode = 601;
                    productname = "Такси-Мастер CallCenter";
                    productdescr = "";
                    return;
                #endregion
            }
        }


        public static int GetMainGroupProductCode(int productcode)
        {
            // Starts from the input, so a code outside every case is returned unchanged as its own
            // group. Traced: 505 gives 101, 112 gives 110, and 999 or a negative code comes back
            // as itself.
            int allowofferprodcode = productcode;

            switch (productcode)
            {
                #region Lanvaria
                // Code 0 is grouped with the 101 set here, as in IsLanvaria, even though
                // IsDeclaredProduct rejects it.
                case 0:
                case 101:
                case 102:
                case 107:
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:
                    return 101;
                #endregion

                #region Raduga
                case 503:
                    return 503;
                #endregion

                #region Taximaster
                case 601:
                    return 601;
                #endregion

                #region logicctiserver
                case 103:
                    return 103;
                #endregion

                #region yeastar
                case 110:
                case 112:
                    // The 110/112 case sets the variable and breaks instead of returning, so it
                    // reaches the same final return as the default branch, with 110 as the value.
                    allowofferprodcode = 110;
                    break;
                #endregion

                default:
                    break;
            }

            return allowofferprodcode;
        }



        public static void GetDefaultProduct(ref int productcode, ref string productname, ref string productdescr, ref string productappname)
        {
            // Writes all four outputs whatever they held on entry, null strings included. The
            // description comes back as an empty string, not null.
            productcode = 101;
            productname = "Lanvaria";
            productdescr = "";
            productappname = "Lanvaria";
        }


        /// <summary>
        /// Список сборок ПО, доступных для лицензирования в этой инсталляции.
        /// </summary>
        /// <param name="productcode">Тип текущего изделия</param>
        /// <param name="productname">Отображаемое имя</param>
        /// <param name="productdescr">Описание изделия</param>
        /// <param name="list">Результирующий список</param>
        /// <param name="hashsame">Хэш дублирующих кодов изделия, которые не должны использоваться в запросах серверу активации.</param>
        public static void GetProductInfo(int productcode, string productname, string productdescr, List<CProductInfo> list, Hashtable hashsame)
        {
            // Only appends to list and never clears it, so calling twice with the same list yields
            // duplicate entries. list must be non-null, while hashsame may be null.
            string sprefkey = "activation.";

            //для Lanvaria и Yeastar возвращаются сборки своей группы,
            //во всех остальных случаях в списке только текущий тип
            switch (productcode)
            {
                #region Lanvaria
                //lanvaria App
                case 0:
                case 101:
                case 102:
                case 107:

                //lanvaria mode
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:
                #endregion

                #region Yeastar
                //Yeastar App
                case 110:
                case 112:
                #endregion

                    //main version demo|lanvaria
                    {
                        // The ProductType values set below use the scale listed in GetProductType:
                        // 1 full, 2 trial, 3 partner.
                        CProductInfo prod;

                        // The Yeastar entries use the given name and description. The Lanvaria
                        // entry takes its texts from localization and ignores them.
                        if (productcode == 110 || productcode == 112)
                        {
                            //выпуск с поддержкой только системы Yeastar
                            prod = new CProductInfo();
                            // Whichever of 110 or 112 is current, both entries are added, the full
                            // one first. The demo entry's name is the given name plus " DEMO", so
                            // a given name X becomes "X DEMO", and its description is a fixed text
                            // instead of the given one.
                            prod.ProductCode = 110;
                            prod.ProductType = 1;
                            prod.ProductName = productname;
                            prod.ProductHint = "";
                            prod.ProductDescr = productdescr;
                            list.Add(prod);

                            //тестовая версия
                            prod = new CProductInfo();
                            prod.ProductCode = 112;
                            prod.ProductType = 2;
                            prod.ProductName = productname + " DEMO";
                            prod.ProductHint = "";
                            prod.ProductDescr = "3 trunks for 30 days";
                            list.Add(prod);

                            // hashsame is optional. When it is given, codes that belong to the
                            // same group are marked, and 602 is not among the Lanvaria codes marked
                            // here.
                            if (hashsame != null)
                            {
                                // Keys are boxed ints with the value true. Setting an existing key
                                // again only overwrites it, so repeated calls leave the same
                                // contents.
                                hashsame[110] = true;
                                hashsame[112] = true;
                            }
                        }
                        else
                        {
                            //выпуск с поддержкой только системы Lanvaria
                            prod = new CProductInfo();
                            // Every code in this group, 0 and demo 102 included, yields one full
                            // entry coded 101. This group gets no trial entry, unlike 110/112.
                            prod.ProductCode = 101;
                            prod.ProductType = 1;
                            prod.ProductName = Lang.Get(sprefkey + "mode.oktellfull", "Полная версия Lanvaria");
                            prod.ProductHint = Lang.Get(sprefkey + "mode.oktellfull_hint", "с регистрационным кодом");
                            prod.ProductDescr = Lang.Get(sprefkey + "mode.oktellfull_descr",
                                "Полная версия поставляется с регистрационным сертификатом пользователя " +
                                "системы и опционально с аппаратным ключом защиты для порта USB. " +
                                "Состав лицензии определяется сертификатом и подгружается с интернет-сервера в момент проведения " +
                                "активации. Осуществляется привязка к ключу защиты или к компьютеру, на котором располагается " +
                                "серверная часть платформы.");
                            list.Add(prod);

                            if (hashsame != null)
                            {
                                // Uses the same overwrite-by-key rule as the 110/112 marks above.
                                // The table is keyed by int, so a lookup with a long or string key
                                // finds nothing.
                                hashsame[0] = true;
                                hashsame[101] = true;
                                hashsame[102] = true;
                                hashsame[107] = true;

                                //lanvaria mode
                                hashsame[501] = true;
                                hashsame[502] = true;
                                hashsame[504] = true;
                                hashsame[505] = true;
                            }
                        }
                    }
                    break;

                #region Raduga
                //Raduga KPI mode
                case 503:

                    //full's mode
                    {
                        CProductInfo prod = new CProductInfo();
                        // No hashsame keys are written for 503 or 601, so for those codes the
                        // Hashtable is left exactly as the caller passed it.
                        prod.ProductCode = 503;
                        prod.ProductType = 1;
                        // The localization keys are the same ones the Lanvaria entry uses, so a
                        // translated Lanvaria text replaces this edition's default name and
                        // description.
                        prod.ProductName = Lang.Get(sprefkey + "mode.oktellfull", "Полная версия Raduga KPI");
                        prod.ProductHint = Lang.Get(sprefkey + "mode.oktellfull_hint", "с регистрационным кодом");
                        prod.ProductDescr = Lang.Get(sprefkey + "mode.oktellfull_descr",
                            "Полная версия поставляется с регистрационным сертификатом пользователя " +
                            "системы и опционально с аппаратным ключом защиты для порта USB. " +
                            "Состав лицензии определяется сертификатом и подгружается с интернет-сервера в момент проведения " +
                            "активации. Осуществляется привязка к ключу защиты или к компьютеру, на котором располагается " +
                            "серверная часть платформы.");
                        list.Add(prod);
                    }
                    break;
                #endregion

                #region Taximaster
                //taximaster mode
                case 601:

                    //full's mode
                    {
                        CProductInfo prod = new CProductInfo();
                        prod.ProductCode = 601;
                        prod.ProductType = 1;
                        prod.ProductName = Lang.Get(sprefkey + "mode.oktellfull", "Полная версия Такси-Мастер CallCenter");
                        prod.ProductHint = Lang.Get(sprefkey + "mode.oktellfull_hint", "с регистрационным кодом");
                        prod.ProductDescr = Lang.Get(sprefkey + "mode.oktellfull_descr",
                            "Полная версия поставляется с регистрационным сертификатом пользователя " +
                            "системы и опционально с аппаратным ключом защиты для порта USB. " +
                            "Состав лицензии определяется сертификатом и подгружается с интернет-сервера в момент проведения " +
                            "активации. Осуществляется привязка к ключу защиты или к компьютеру, на котором располагается " +
                            "серверная часть платформы.");
                        list.Add(prod);
                    }
                    break;
                #endregion

                    //any other's, i.e. only current
                default:
                    {
                        // Any code not handled above gets a single type 3 entry carrying the
                        // caller's code, name and description unchanged. That covers a declared
                        // code such as 103 as well as an undeclared one such as 999, although
                        // GetProductType rates an undeclared code 0.
                        CProductInfo prod = new CProductInfo();
                        prod.ProductCode = productcode;
                        prod.ProductType = 3;
                        prod.ProductName = productname;
                        prod.ProductHint = "";
                        prod.ProductDescr = productdescr;
                        list.Add(prod);
                    }
                    break;
            }
        }

        public static bool IsDeclaredProduct(int productcode)
        {
            // Thirteen codes return true, exactly the set CheckProductIsLanvariaType accepts. Code
            // 0 is left out, unlike in IsLanvaria and GetMainGroupProductCode.
            switch (productcode)
            {
                // Lanvaria application object/os
                case 101:
                case 102:
                case 107:

                // Lanvaria mode
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:

                //Raduga KPI
                case 503:

                //IxtaNix X8004
                case 103:

                // yeastar Mode
                case 110:
                case 112:

                //Taximaster CallCenter Mode
                case 601:


                    return true;
            }

            return false;
        }


        /// <summary>
        /// The result depends on IsDeclaredProduct, so code 0 gives 0 even though IsLanvaria accepts
        /// it.
        /// </summary>
        public static int GetProductType(int productcode)
        {
            //0 - undeclared product
            //1 - full product
            //2 - trial product (limited functions)
            //3 - partner product

            if (!IsDeclaredProduct(productcode))
                return 0;


            // Worked cases: 107 gives 1, 102 gives 2, 112 gives 2, 103 gives 3, and 0 gives 0
            // through the IsDeclaredProduct guard above.
            switch (productcode)
            {
                // Lanvaria application object/os
                case 101:
                case 107:

                // Lanvaria mode
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:

                //Raduga KPI
                case 503:

                //Taximaster CallCenter
                case 601:

                 // yeastar Mode
                case 110:

                    return 1;

                //demo
                case 102:

                    //yeastar demo mode product
                case 112:
                    return 2;

                 //IxtaNix X8004
                case 103:
                    return 3;

                default:
                    return 0;
            }
        }




        /// <summary>
        /// Возвращает имя сборки ПО по её типу. Проводятся необходимые замены, которые могут понадобиться в том или ином мастере.
        /// </summary>
        /// <param name="productcode">Тип сборки ПО</param>
        /// <param name="productname">Отображаемое имя сборки ПО</param>
        /// <param name="appname">Технологическое имя системы</param>
        public static void GetProductName(ref int productcode, ref string productname, ref string appname)
        {
            // Unlike GetProductClientDefault, every branch replaces the name even when one was
            // passed, and the incoming appname is always replaced. Only the 110/112 and default
            // branches change the code. The default sends every other code to 101, declared ones
            // such as 102, 501 or 602 included.
            switch (productcode)
            {
                case 103:
                    productname = "IxtaNix X8004";
                    appname = "Z_CTI X8004";
                    break;

                case 110:
                case 112:
                    productcode = 110;
                    productname = "Yeastar CRM Gateway";
                    appname = "Yeastar CRM Gateway";
                    break;

                case 503:
                    productname = "Raduga KPI";
                    appname = "Raduga KPI";
                    break;

                case 601:
                    productname = "Такси-Мастер CallCenter";
                    appname = "TaxiMaster-CC";
                    break;

                default:
                    productcode = 101;
                    productname = "Lanvaria";
                    appname = "Lanvaria";
                    break;
            }

        }

        /// <summary>
        /// Возвращает имя сборки ПО и её тип по умолчанию, если они не были заданы.
        /// </summary>
        /// <param name="productcode"></param>
        /// <param name="producttype"></param>
        /// <param name="productname"></param>
        public static void GetProductClientDefault(ref int productcode, ref int producttype, ref string productname)
        {
            // The name is kept when one was given, except in the default branch, which always
            // replaces the code, the type and the name with the Lanvaria defaults.
            switch (productcode)
            {
                // 103 is the only branch that sets type 3, matching GetProductType. Code 102 falls
                // to the default and comes back as code 101 with type 1, although GetProductType
                // rates 102 as 2.
                case 103:
                    producttype = 3;
                    if (string.IsNullOrEmpty(productname))
                        productname = "IxtaNix X8004";
                    break;

                case 110:
                case 112:
                    // The demo code 112 is folded into 110 and typed 1, so it comes out as the
                    // full code.
                    producttype = 1;
                    productcode = 110;
                    if (string.IsNullOrEmpty(productname))
                        productname = "Yeastar CRM Gateway";
                    break;

                case 503:
                    producttype = 1;
                    if (string.IsNullOrEmpty(productname))
                        productname = "Raduga KPI";
                    break;

                case 601:
                    producttype = 1;
                    if (string.IsNullOrEmpty(productname))
                        productname = "TaxiMaster CallCenter";
                    break;

                default:
                    producttype = 1;
                    productcode = 101;
                    productname = "Lanvaria";
                    break;
            }

        }


        /// <summary>
        /// Возвращает иконку для указанного типа сборки ПО
        /// </summary>
        /// <param name="productcode">Тип продукта</param>
        /// <param name="asm">Сборка с ресурсами программы для форм</param>
        /// <returns></returns>
        public static Icon GetProductIcon(int productcode, Assembly asm)
        {
            // Lookup order for 103, 110, 112, 503 and 601 is the embedded resource for that code,
            // then logo_<code>.ico, then logo.ico in LanvariaApp.StartupDirectory. Every other
            // code goes straight to the embedded default icon at the end. For example, 503 with no
            // matching embedded resource checks logo_503.ico and then logo.ico.
            Stream strIco = null;
            Icon iconres = null;

            switch (productcode)
            {
                case 103:
                case 110:
                case 112:
                case 503:
                case 601:
                    {
                        // GetManifestResourceStream returns null for a missing resource name, and
                        // any exception here is swallowed. Both cases leave strIco null and lead
                        // to the file fallback below.
                        try
                        {
                            switch (productcode)
                            {
                                case 103:
                                    strIco = asm.GetManifestResourceStream("galriTra.Controls._Resources.Logo_ixtanix.ico");
                                    break;

                                case 110:
                                case 112:
                                    strIco = asm.GetManifestResourceStream("galriTra.Controls._Resources.Logo_yeastar.ico");
                                    break;

                                case 503:
                                    strIco = asm.GetManifestResourceStream("galriTra.Controls._Resources.Logo_raduga.ico");
                                    break;

                                case 601:
                                    strIco = asm.GetManifestResourceStream("galriTra.Controls._Resources.Logo_taximaster.ico");
                                    break;
                            }


                        }
                        catch
                        {
                        }

                        if (strIco != null)
                        {
                            // The Icon is built outside the try, so an exception from the Icon
                            // constructor reaches the caller.
                            iconres = new Icon(strIco);
                        }
                        else
                        //пытаемся загрузить лого, заданное параметрами
                        {
                            try
                            {
                                // The file name uses the decimal code, so 110 and 112 look for
                                // logo_110.ico and logo_112.ico respectively, even though they
                                // share one embedded resource.
                                string sz = String.Format("logo_{0}.ico", productcode);
                                string szfile = Path.Combine(LanvariaApp.StartupDirectory, sz);
                                if (File.Exists(szfile))
                                {
                                    iconres = new Icon(szfile);
                                }
                                else
                                {
                                    szfile = Path.Combine(LanvariaApp.StartupDirectory, "logo.ico");
                                    if (File.Exists(szfile))
                                    {
                                        iconres = new Icon(szfile);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    break;
            }

            // Reached for every code whose earlier steps produced no icon. asm must be non-null
            // because this call is not inside a try. The method returns null if the default
            // resource is missing as well.
            if (iconres == null)
            {
                strIco = asm.GetManifestResourceStream("galriTra.Controls._Resources.Logo_lanvaria.ico");
                if (strIco != null)
                    iconres = new Icon(strIco);
            }

            return iconres;
        }



        /// <summary>
        /// Возвращает надпись, которая выводится в статусной строке.
        /// </summary>
        /// <param name="productcode"></param>
        /// <returns></returns>
        public static string GetProductStatusCopyrightText(int productcode)
        {
            switch (productcode)
            {
                #region ixtanix
                case 103:
                #endregion

                #region Raduga
                case 503:
                #endregion

                #region yeastar
                case 110:
                case 112:
                #endregion

                #region Taximaster
                case 601:
                #endregion

                    return Lang.Get("cli.mainform.status.about", "О программе");


                default:
                    if (Lang.CurrentLanguage == Lang.ELanguage.Rus)
                    {
                        return "© Нортвинд";
                    }
                    else
                    {
                        return "© Northwind";
                    }
            }

        }



        /// <summary>
        /// Uses the same five codes as GetProductStatusCopyrightText and returns false exactly
        /// where that method returns the "about" label, so the two switches must change together.
        /// </summary>
        public static bool IsProductStatusCopyrightTextLinked(int productcode)
        {
            switch (productcode)
            {
                #region ixtanix
                case 103:
                #endregion

                #region Raduga
                case 503:
                #endregion

                #region yeastar
                case 110:
                case 112:
                #endregion

                #region Taximaster
                case 601:
                #endregion

                    return false;


                default:
                    return true;
            }
        }



        public static string GetProductBackLogoImgName(int productcode, ref string defaultimgname)
        {
            // Written before any branch, so the caller always receives the default image name,
            // even when a code-specific name is returned.
            defaultimgname = "LOGO_largewhite_oktellreflect";

            int pcode = productcode;

            switch (productcode)
            {
                #region ixtanix
                case 103:
                #endregion

                #region Raduga
                case 503:
                #endregion

                #region Taximaster
                case 601:
                #endregion

                    break;

                #region yeastar
                case 110:
                case 112:
                #endregion

                    // 112 shares 110's image and gives LOGO_large_p110, 103 gives LOGO_large_p103,
                    // and any unlisted code returns the default name itself.
                    pcode = 110;
                    break;

                default:
                    return defaultimgname;
            }

            return String.Format("LOGO_large_p{0}", pcode);
        }



        /// <summary>
        /// Формирует строку со списком поддерживаемых языков.
        /// </summary>
        /// <param name="productcode">Тип текущего изделия</param>
        /// <param name="currentparams">Текущие параметры лицензирования</param>
        /// <param name="htmltext">Сюда в конце будет помещено описание</param>
        public static void GetLicenseHtmlDescription_Lang(int productcode, LLicensedParams currentparams, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s = "";

            // The five listed codes add nothing to htmltext.
            switch (productcode)
            {
                case 103:
                case 110:
                case 112:
                case 503:
                case 601:
                    return;
            }

            if (currentparams.LangOwners.Count >= 0)
            {
                // The list always starts with rus, followed by ", " and each key of LangOwners.
                // With keys eng and deu it reads "rus, eng, deu", in whatever order the dictionary
                // enumerates them. Keys are cast to string, so a non-string key throws
                // InvalidCastException.
                StringBuilder langs = new StringBuilder();
                langs.Append("rus");

                // The array is sized from Count before copying, so an empty dictionary leaves only
                // rus in the list.
                DictionaryEntry[] entries = new DictionaryEntry[currentparams.LangOwners.Count];
                currentparams.LangOwners.CopyTo(entries, 0);
                for (int i = 0; i < entries.Length; i++)
                {
                    string lang = (string)entries[i].Key;
                    langs.Append(", ");
                    langs.Append(lang);
                }

                s = "Поддерживаемые языки: {0}";
                s = Lang.Get(prefkey + "allowedlang", s);
                // A localized template must keep a {0} placeholder. Malformed braces make
                // String.Format throw FormatException, and a template without {0} drops the value
                // silently. The same holds for every Lang.Get template formatted in this class.
                s = String.Format(s, langs.ToString());

                htmltext.Append(s);
                htmltext.Append(br);
            }
        }


        /// <summary>
        /// Формирует описание текущих суммарных параметров лицензирования.
        /// </summary>
        /// <param name="productcode">Тип текущего изделия</param>
        /// <param name="currentparams">Текущие параметры лицензирования</param>
        /// <param name="shift"></param>
        /// <param name="htmltext">Сюда в конце будет помещено описание</param>
        public static void GetLicenseHtmlDescription_Currents(int productcode, LLicensedParams currentparams, string shift, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s = "";
            string syes, sno;

            // Each line is shift, then the formatted text, then the HTML break, so shift works as
            // an indent prefix. Values come straight from the accumulated totals, so zero counts
            // are printed too.
            switch (productcode)
            {
                // 110 and 112 show only external lines and 503 only users. Every other code,
                // undeclared ones included, gets the full six-line block.
                case 110:
                case 112:
                    s = "Внешних линий: {0}";
                    s = Lang.Get(prefkey + "license_extlines", s);
                    s = String.Format(s, currentparams.LinesExtCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);
                    break;

                case 503:
                    s = "Пользователей: {0}";
                    s = Lang.Get(prefkey + "license_users", s);
                    s = String.Format(s, currentparams.UserCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);
                    break;

                default:
                    s = "Пользователей: {0}";
                    s = Lang.Get(prefkey + "license_users", s);
                    s = String.Format(s, currentparams.UserCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);

                    s = "Внешних линий: {0}";
                    s = Lang.Get(prefkey + "license_extlines", s);
                    s = String.Format(s, currentparams.LinesExtCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);

                    s = "Внутренних линий: {0}";
                    s = Lang.Get(prefkey + "license_intlines", s);
                    s = String.Format(s, currentparams.LinesIntCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);

                    // Boolean totals are shown as localized yes/no words, with separate keys for
                    // the call-centre line and the integration line.
                    syes = Lang.Get(prefkey + "license_cc_1", "есть");
                    sno = Lang.Get(prefkey + "license_cc_0", "нет");
                    s = "Модуль «Call-центр»: {0}";
                    s = Lang.Get(prefkey + "license_cc", s);
                    s = String.Format(s, currentparams.CallCenter ? syes : sno);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);

                    s = "Пользователей с правом работы в режиме «Call-центр»: {0}";
                    s = Lang.Get(prefkey + "license_operators", s);
                    s = String.Format(s, currentparams.OperatorCount);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);

                    syes = Lang.Get(prefkey + "license_com_1", "есть");
                    sno = Lang.Get(prefkey + "license_com_0", "нет");
                    s = "Ядро интеграции: {0}";
                    s = Lang.Get(prefkey + "license_com", s);
                    s = String.Format(s, currentparams.Integration ? syes : sno);

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);
                    break;
            }
        }


        /// <summary>
        /// Формирует строку описания для лицензии. Вызывается из лицензирования.
        /// </summary>
        /// <param name="productcode">Тип текущего изделия</param>
        /// <param name="license">Описание лицензии, не может содержать null</param>
        /// <param name="shift"></param>
        /// <param name="htmltext">Сюда в конце будет помещено описание</param>
        public static void GetLicenseHtmlDescription_Lic(int productcode, LLicense license, string shift, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s = "";

            // Products outside CheckProductIsLanvariaType print every raw parameter instead of the
            // typed fields used below, and return without reaching the switch.
            if (!CheckProductIsLanvariaType(license.ProductId))
            {
                //для прочих продуктов выводятся все параметры лицензии
                foreach (DictionaryEntry entry in license.LicenseParams.HashedParams)
                {
                    // Keys are trimmed and blank keys are skipped. Values go through
                    // Utils.IsNullInt with 0 as the fallback argument.
                    string paramname = Utils.IsNullStringStrict(entry.Key, "").Trim();
                    int paramvalue = Utils.IsNullInt(entry.Value, 0);

                    if (String.IsNullOrWhiteSpace(paramname))
                        continue;

                    // The comparison goes through ToLower, so Count or QUANTITY also get the
                    // localized quantity label.
                    string lowername = paramname.ToLower();
                    if (lowername.Equals("count") || lowername.Equals("quantity"))
                    {
                        s = "Количество: {0}";
                        s = Lang.Get(prefkey + "license_quantity", s);
                        s = String.Format(s, paramvalue);
                    }
                    else
                    {
                        // Other keys are shown with the first letter upper-cased and the rest as
                        // is: key channels with value 4 gives "Channels: 4". The blank check above
                        // means the key has at least one character for Substring(0, 1).
                        s = paramname.Substring(0, 1).ToUpper() + paramname.Remove(0, 1) + ": " + paramvalue.ToString();
                    }

                    htmltext.Append(shift);
                    htmltext.Append(s);
                    htmltext.Append(br);
                }
                return;
            }

            // Only the product id chooses the branch. Inside a branch, an unlisted type id prints
            // nothing: product 503 with type 503001 adds no lines.
            switch (license.ProductId)
            {
                // 107 and 502 share one block. The first four types listed print four fixed lines,
                // and types 1702, 1703, 50212 and 50213 print only the module lines.
                case 107:
                case 502:
                    switch (license.TypeId)
                    {
                        case 172:
                        case 173:
                        case 50202:
                        case 50203:
                            {
                                s = "Количество пользовательских рабочих мест: {0}";
                                s = Lang.Get(prefkey + "license_users_y", s);
                                s = String.Format(s, license.LicenseParams.UserCount);

                                htmltext.Append(shift);
                                htmltext.Append(s);
                                htmltext.Append(br);

                                s = "Количество операторских рабочих мест (Call-центр): {0}";
                                s = Lang.Get(prefkey + "license_operators_y", s);
                                s = String.Format(s, license.LicenseParams.OperatorCount);

                                htmltext.Append(shift);
                                htmltext.Append(s);
                                htmltext.Append(br);

                                s = "Дополнительных внешних линий: {0}";
                                s = Lang.Get(prefkey + "license_extlines_y", s);
                                s = String.Format(s, license.LicenseParams.LinesExtCount);

                                htmltext.Append(shift);
                                htmltext.Append(s);
                                htmltext.Append(br);

                                string syes = Lang.Get(prefkey + "license_com_1", "есть");
                                string sno = Lang.Get(prefkey + "license_com_0", "нет");
                                s = "Ядро интеграции: {0}";
                                s = Lang.Get(prefkey + "license_com", s);
                                s = String.Format(s, license.LicenseParams.Integration ? syes : sno);

                                htmltext.Append(shift);
                                htmltext.Append(s);
                                htmltext.Append(br);
                            }
                            break;

                        case 1702:
                        case 1703:
                        case 50212:
                        case 50213:
                            AppendLicenseModule(license, shift, htmltext);
                            break;
                    }
                    break;

                case 110:
                case 112:
                    // The external-line count is shown for a main license even when it is zero,
                    // and otherwise only when positive. The module lines follow in both cases.
                    if (license.TypeIsMain || license.LicenseParams.LinesExtCount > 0)
                    {
                        s = "Внешних линий: {0}";
                        s = Lang.Get(prefkey + "license_extlines", s);
                        s = String.Format(s, license.LicenseParams.LinesExtCount);

                        htmltext.Append(shift);
                        htmltext.Append(s);
                        htmltext.Append(br);
                    }

                    AppendLicenseModule(license, shift, htmltext);
                    break;

                case 503:
                    switch (license.TypeId)
                    {
                        case 503002:
                        case 503003:
                        case 503004:
                            s = "Количество пользовательских рабочих мест: {0}";
                            s = Lang.Get(prefkey + "license_users_y", s);
                            s = String.Format(s, license.LicenseParams.UserCount);

                            htmltext.Append(shift);
                            htmltext.Append(s);
                            htmltext.Append(br);
                            break;
                    }
                    break;

                case 504:
                    switch (license.TypeId)
                    {
                        case 504001:
                        case 504002:
                        case 504003:
                        case 504004:
                        case 504005:
                        case 504011:
                        case 504012:
                        case 504013:
                        case 504014:
                        case 504015:
                        case 504021:
                        case 504022:
                        case 504023:
                        case 504031:
                        case 504032:
                        case 504033:
                        case 504041:
                        case 504042:
                        case 504043:
                            // For 504, and below for 601 and 602, the listed types print only
                            // their non-zero quantities through AppendLicenseQuantities. Type
                            // 504051 prints only the module lines.
                            AppendLicenseQuantities(license, shift, htmltext);
                            break;

                        case 504051:
                            AppendLicenseModule(license, shift, htmltext);
                            break;
                    }
                    break;

                case 601:
                case 602:
                    switch (license.TypeId)
                    {
                        case 601001:
                        case 601011:
                        case 601021:
                        case 601031:
                        case 601041:
                        case 602001:
                        case 602011:
                        case 602021:
                        case 602031:
                        case 602041:
                            AppendLicenseQuantities(license, shift, htmltext);
                            break;
                    }
                    break;

                default:
                    // The product ids that reach this default are 101, 102, 501, 505 and 103, the
                    // remaining codes that pass CheckProductIsLanvariaType. They get the full
                    // detail block.
                    AppendLicenseDetails(license, shift, htmltext);
                    break;
            }
        }


        /// <summary>
        /// All three counts share one localized quantity label. A license with UserCount 5 and
        /// LinesExtCount 2 therefore gets two lines reading 5 and 2 with no label telling them
        /// apart, and zero counts are skipped.
        /// </summary>
        private static void AppendLicenseQuantities(LLicense license, string shift, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s;

            if (license.LicenseParams.UserCount > 0)
            {
                s = "Количество: {0}";
                s = Lang.Get(prefkey + "license_quantity", s);
                s = String.Format(s, license.LicenseParams.UserCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.LicenseParams.OperatorCount > 0)
            {
                s = "Количество: {0}";
                s = Lang.Get(prefkey + "license_quantity", s);
                s = String.Format(s, license.LicenseParams.OperatorCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.LicenseParams.LinesExtCount > 0)
            {
                s = "Количество: {0}";
                s = Lang.Get(prefkey + "license_quantity", s);
                s = String.Format(s, license.LicenseParams.LinesExtCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            // A main license always adds an integration line reading the localized yes word,
            // without consulting the license's Integration flag.
            if (license.TypeIsMain)
            {
                string syes = Lang.Get(prefkey + "license_com_1", "есть");
                s = "Ядро интеграции: {0}";
                s = Lang.Get(prefkey + "license_com", s);
                s = String.Format(s, syes);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }
        }


        private static void AppendLicenseDetails(LLicense license, string shift, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s;
            string syes, sno;

            // Each of the six lines is printed for a main license even when its value is zero or
            // false, and otherwise only when the value is positive or true. A non-main license
            // whose only non-zero value is OperatorCount 3 prints just the operators line and then
            // any module lines.
            if (license.TypeIsMain || license.LicenseParams.UserCount > 0)
            {
                s = "Количество пользователей: {0}";
                s = Lang.Get(prefkey + "license_users", s);
                s = String.Format(s, license.LicenseParams.UserCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.TypeIsMain || license.LicenseParams.LinesExtCount > 0)
            {
                s = "Внешних линий: {0}";
                s = Lang.Get(prefkey + "license_extlines", s);
                s = String.Format(s, license.LicenseParams.LinesExtCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.TypeIsMain || license.LicenseParams.LinesIntCount > 0)
            {
                s = "Внутренних линий: {0}";
                s = Lang.Get(prefkey + "license_intlines", s);
                s = String.Format(s, license.LicenseParams.LinesIntCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.TypeIsMain || license.LicenseParams.CallCenter)
            {
                syes = Lang.Get(prefkey + "license_cc_1", "есть");
                sno = Lang.Get(prefkey + "license_cc_0", "нет");
                s = "Модуль «Call-центр»: {0}";
                s = Lang.Get(prefkey + "license_cc", s);
                s = String.Format(s, license.LicenseParams.CallCenter ? syes : sno);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.TypeIsMain || license.LicenseParams.OperatorCount > 0)
            {
                s = "Пользователей с правом работы в режиме «Call-центр»: {0}";
                s = Lang.Get(prefkey + "license_operators", s);
                s = String.Format(s, license.LicenseParams.OperatorCount);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            if (license.TypeIsMain || license.LicenseParams.Integration)
            {
                syes = Lang.Get(prefkey + "license_com_1", "есть");
                sno = Lang.Get(prefkey + "license_com_0", "нет");
                s = "Ядро интеграции: {0}";
                s = Lang.Get(prefkey + "license_com", s);
                s = String.Format(s, license.LicenseParams.Integration ? syes : sno);

                htmltext.Append(shift);
                htmltext.Append(s);
                htmltext.Append(br);
            }

            // The module lines always come last and appear only when an integration id is set.
            AppendLicenseModule(license, shift, htmltext);
        }


        private static void AppendLicenseModule(LLicense license, string shift, StringBuilder htmltext)
        {
            string prefkey = "activation.licenseinfo.";
            string br = "<br>\r\n";
            string s;

            // A null or empty IntegrationId ends the method, so IntegrationName and
            // IntegrationCount are never shown for such licenses.
            if (String.IsNullOrEmpty(license.LicenseParams.IntegrationId))
                return;

            s = "Модуль: {0}";
            s = Lang.Get(prefkey + "license_module", s);
            s = String.Format(s, license.LicenseParams.IntegrationName);

            htmltext.Append(shift);
            htmltext.Append(s);
            htmltext.Append(br);

            // Counts below 10000 print as numbers, and 10000 or more print the localized unlimited
            // word: 9999 gives "9999" and 10000 gives the word.
            string scount = license.LicenseParams.IntegrationCount < 10000 ? license.LicenseParams.IntegrationCount.ToString() : Lang.Get(prefkey + "license_unlim", "неограничено");
            s = "Количество подключений: {0}";
            s = Lang.Get(prefkey + "license_modulecount", s);
            s = String.Format(s, scount);

            htmltext.Append(shift);
            htmltext.Append(s);
            htmltext.Append(br);
        }


        public static bool IsUpdateLicType(int lictype, string licname)
        {
            // The seven listed type ids return true without looking at licname. Any other id falls
            // back to the "UL" name prefix, so licname must be non-null there: type 204 named
            // "UL1" gives true and any other name gives false.
            switch (lictype)
            {
                case 114:
                case 134:
                case 174:
                case 503301:
                case 504101:
                case 601101:
                case 602101:
                    return true;

                default:
                    return licname.StartsWith("UL");
            }
        }


        /// <summary>
        /// Формирует строку описания для определённой лицензии.
        /// </summary>
        /// <param name="license">Описание лицензии, не может содержать null</param>
        /// <returns></returns>
        public static string GetLicenseName(LLicense license)
        {
            string prefkey = "activation.licenseinfo.";
            string sLicenseName = "";
            string prodcode;

            // Products outside CheckProductIsLanvariaType always get the empty string, whatever
            // their type id.
            if (!CheckProductIsLanvariaType(license.ProductId))
                return sLicenseName;

            //формируем строку с именем определённого типа лицензии
            switch (license.TypeId)
            {
                // Several type ids share one key and default text: 111, 131, 201 and 50101 all use
                // licname.general, so one translation changes all of them together.
                case 111: sLicenseName = Lang.Get(prefkey + "licname.general", "Основная"); break;
                case 112: sLicenseName = Lang.Get(prefkey + "licname.extended", "Дополнительная"); break;
                case 113: sLicenseName = Lang.Get(prefkey + "licname.temporarily", "Временная"); break;
                case 114: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 116: sLicenseName = Lang.Get(prefkey + "licname.language", "Поддержка языка"); break;
                case 117: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;
                case 118: sLicenseName = Lang.Get(prefkey + "licname.demo", "Демонстрационная"); break;
                case 121: sLicenseName = Lang.Get(prefkey + "licname.test", "Тестовая"); break;

                case 131: sLicenseName = Lang.Get(prefkey + "licname.general", "Основная"); break;
                case 132: sLicenseName = Lang.Get(prefkey + "licname.extended", "Дополнительная"); break;
                case 133: sLicenseName = Lang.Get(prefkey + "licname.temporarily", "Временная"); break;
                case 134: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 136: sLicenseName = Lang.Get(prefkey + "licname.language", "Поддержка языка"); break;
                case 137: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;
                case 138: sLicenseName = Lang.Get(prefkey + "licname.demo", "Демонстрационная"); break;

                case 171: sLicenseName = Lang.Get(prefkey + "licname.basic", "Базовая"); break;
                case 172: sLicenseName = Lang.Get(prefkey + "licname.annual", "Годовая"); break;
                case 173: sLicenseName = Lang.Get(prefkey + "licname.monthly", "Месячная"); break;
                case 174: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 176: sLicenseName = Lang.Get(prefkey + "licname.language", "Поддержка языка"); break;
                case 177: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;

                case 201: sLicenseName = Lang.Get(prefkey + "licname.general", "Основная"); break;
                case 202: sLicenseName = Lang.Get(prefkey + "licname.extended", "Дополнительная"); break;
                case 203: sLicenseName = Lang.Get(prefkey + "licname.temporarily", "Временная"); break;
                case 204: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 207: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;
                case 208: sLicenseName = Lang.Get(prefkey + "licname.demo", "Демонстрационная"); break;
                case 221: sLicenseName = Lang.Get(prefkey + "licname.test", "Тестовая"); break;

                case 1102:
                case 1302:
                case 2002:
                    sLicenseName = Lang.Get(prefkey + "licname.integrperm", "Интеграционная постоянная"); break;
                case 1103:
                case 1303:
                case 2003:
                    sLicenseName = Lang.Get(prefkey + "licname.intergtemp", "Интеграционная временная"); break;
                case 1702: sLicenseName = Lang.Get(prefkey + "licname.intergannual", "Интеграционная годовая"); break;
                case 1703: sLicenseName = Lang.Get(prefkey + "licname.intergmonth", "Интеграционная месячная"); break;

                case 50101: sLicenseName = Lang.Get(prefkey + "licname.general", "Основная"); break;
                case 50102: sLicenseName = Lang.Get(prefkey + "licname.extended", "Дополнительная"); break;
                case 50103: sLicenseName = Lang.Get(prefkey + "licname.temporarily", "Временная"); break;
                case 50104: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 50106: sLicenseName = Lang.Get(prefkey + "licname.language", "Поддержка языка"); break;
                case 50107: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;
                case 50108: sLicenseName = Lang.Get(prefkey + "licname.demo", "Демонстрационная"); break;
                case 50112: sLicenseName = Lang.Get(prefkey + "licname.integrperm", "Интеграционная постоянная"); break;
                case 50113: sLicenseName = Lang.Get(prefkey + "licname.intergtemp", "Интеграционная временная"); break;

                case 50201: sLicenseName = Lang.Get(prefkey + "licname.basic", "Базовая"); break;
                case 50202: sLicenseName = Lang.Get(prefkey + "licname.annual", "Годовая"); break;
                case 50203: sLicenseName = Lang.Get(prefkey + "licname.monthly", "Месячная"); break;
                case 50204: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 50206: sLicenseName = Lang.Get(prefkey + "licname.language", "Поддержка языка"); break;
                case 50207: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;
                case 50212: sLicenseName = Lang.Get(prefkey + "licname.intergannual", "Интеграционная годовая"); break;
                case 50213: sLicenseName = Lang.Get(prefkey + "licname.intergmonth", "Интеграционная месячная"); break;

                case 503001: sLicenseName = Lang.Get(prefkey + "licname.basic", "Базовая"); break;
                case 503002: sLicenseName = Lang.Get(prefkey + "licname.annual", "Годовая"); break;
                case 503003: sLicenseName = Lang.Get(prefkey + "licname.monthly", "Месячная"); break;
                case 503004: sLicenseName = Lang.Get(prefkey + "licname.permanent", "Постоянная"); break;
                case 503301: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;

                case 504001: sLicenseName = Lang.Get(prefkey + "licname.oktellx_glstart", "Программный коммутатор (Start)"); break;
                case 504002: sLicenseName = Lang.Get(prefkey + "licname.oktellx_glstandard", "Программный коммутатор (Standard)"); break;
                case 504003: sLicenseName = Lang.Get(prefkey + "licname.oktellx_glenterprise", "Программный коммутатор (Progress)"); break;
                case 504004: sLicenseName = Lang.Get(prefkey + "licname.oktellx_gdlstandard", "Программный коммутатор (расширение до Standard)"); break;
                case 504005: sLicenseName = Lang.Get(prefkey + "licname.oktellx_gdlenterprise", "Программный коммутатор (расширение до Progress)"); break;

                case 504011: sLicenseName = Lang.Get(prefkey + "licname.oktellx_cclstart", "Call-центр (Start)"); break;
                case 504012: sLicenseName = Lang.Get(prefkey + "licname.oktellx_cclstandard", "Call-центр (Standard)"); break;
                case 504013: sLicenseName = Lang.Get(prefkey + "licname.oktellx_cclenterprise", "Call-центр (Progress)"); break;
                case 504014: sLicenseName = Lang.Get(prefkey + "licname.oktellx_ccdlstandard", "Call-центр (расширение до Standard)"); break;
                case 504015: sLicenseName = Lang.Get(prefkey + "licname.oktellx_ccdlenterprise", "Call-центр (расширение до Progress)"); break;

                // The three ids in each of these groups, 504021 to 504023, 504031 to 504033 and
                // 504041 to 504043, use different keys but the same default text. Without
                // translations each group shows identical names.
                case 504021: sLicenseName = Lang.Get(prefkey + "licname.oktellx_extlstart", "Внешний канал"); break;
                case 504022: sLicenseName = Lang.Get(prefkey + "licname.oktellx_extlstandard", "Внешний канал"); break;
                case 504023: sLicenseName = Lang.Get(prefkey + "licname.oktellx_extlentrprise", "Внешний канал"); break;

                case 504031: sLicenseName = Lang.Get(prefkey + "licname.oktellx_usrlstart", "Пользователь системы + внутренний канал"); break;
                case 504032: sLicenseName = Lang.Get(prefkey + "licname.oktellx_usrlstandard", "Пользователь системы + внутренний канал"); break;
                case 504033: sLicenseName = Lang.Get(prefkey + "licname.oktellx_usrlenterprise", "Пользователь системы + внутренний канал"); break;

                case 504041: sLicenseName = Lang.Get(prefkey + "licname.oktellx_oprlstart", "Оператор call-центра"); break;
                case 504042: sLicenseName = Lang.Get(prefkey + "licname.oktellx_oprlstandard", "Оператор call-центра"); break;
                case 504043: sLicenseName = Lang.Get(prefkey + "licname.oktellx_oprlenterprise", "Оператор call-центра"); break;

                case 504051: sLicenseName = Lang.Get(prefkey + "licname.integrperm", "Интеграционная постоянная"); break;
                case 504101: sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;
                case 504102: sLicenseName = Lang.Get(prefkey + "licname.service", "Сервисная"); break;

                case 505001: sLicenseName = Lang.Get(prefkey + "licname.demo", "Демонстрационная"); break;


                case 601001:
                case 602001:
                    sLicenseName = Lang.Get(prefkey + "licname.oktellx_gl", "Программный коммутатор"); break;

                case 601011:
                case 602011:
                    sLicenseName = Lang.Get(prefkey + "licname.oktellx_cclstart", "Call-центр (Start)"); break;

                case 601021:
                case 602021:
                    sLicenseName = Lang.Get(prefkey + "licname.oktellx_extlextra", "Дополнительный внешний канал"); break;

                case 601031:
                case 602031:
                    sLicenseName = Lang.Get(prefkey + "licname.oktellx_usrl", "Пользователь системы + внутренний канал + внешний канал"); break;

                case 601041:
                case 602041:
                    sLicenseName = Lang.Get(prefkey + "licname.oktellx_oprl", "Оператор call-центра"); break;

                case 601101:
                case 602101:
                    sLicenseName = Lang.Get(prefkey + "licname.update", "Абонемент обновлений"); break;


                default:
                    // An unlisted type looks up licname.<type id> with an empty default. Type 999
                    // reads activation.licenseinfo.licname.999 and gives "" unless the
                    // localization has that key.
                    prodcode = license.TypeId.ToString();
                    sLicenseName = Lang.Get(prefkey + "licname." + prodcode, "");
                    break;
            }

            return sLicenseName;
        }



        public static bool CheckPeriodicalLicenseIsOutOfDate(LLicense license, DateTime dtnow)
        {
            // The listed types are reported as in date whatever their period. Most of them are
            // types that GetLicenseName names as update subscriptions or service licenses.
            switch (license.TypeId)
            {
                //updates
                case 114: 
                case 117:
                case 134:
                case 137:
                case 174: 
                case 177:
                case 204: //general IXTANIX 
                case 207: //service IXTANIX 
                case 50104:
                case 50107:
                case 50204:
                case 50207:
                case 503301:
                case 503302:
                case 504101:
                case 504102:
                case 601101:
                case 602101:

                    return false;
            }


            //проверяем не вышел ли срок действия обычной периодической лицензии
            if (license.LicenseParams.Periodical)
            {
                // The valid range runs from PeriodStart up to midnight ending the PeriodStop day.
                // A stop at 14:00 gives a bound at 00:00 the next day, so a check at 23:59 on the
                // stop day is still in date and one at that midnight is out. A non-periodical
                // license never counts as out of date here.
                if (dtnow < license.LicenseParams.PeriodStart || dtnow >= license.LicenseParams.PeriodStop.AddDays(1).Date)
                {
                    return true;
                }
            }


            return false;
        }



        /// <summary>
        /// Проверяет, является ли указанный ProductID одним из Lanvaria
        /// </summary>
        /// <param name="productid"></param>
        /// <returns></returns>
        public static bool CheckProductIsLanvariaType(int productid)
        {
            // Accepts the same thirteen codes as IsDeclaredProduct and, unlike IsLanvaria, leaves
            // 0 out. GetLicenseName, GetLicenseHtmlDescription_Lic and
            // CheckLicenseTypeIsFilteredInDescription all branch on this result.
            switch (productid)
            {
                // Lanvaria application object/os
                case 101:
                case 102:
                case 107:

                // Lanvaria mode
                case 501:
                case 502:
                case 504:
                case 505:
                case 602:

                //IxtaNix X8004
                case 103:

                //Raduga KPI
                case 503:

                //Такси-Мастер
                case 601:

                //Switched by web Mode
                case 110:
                case 112:

                

                return true;
            }

            return false;
        }


        /// <summary>
        /// True for license types whose own lines are left out of the description lists, for
        /// products that pass CheckProductIsLanvariaType.
        /// </summary>
        public static bool CheckLicenseTypeIsFilteredInDescription(LLicense license)
        {
            // Products outside the check get false whatever their type id. Of the types returning
            // true, 171 and 50201 are the ones GetLicenseName names basic, and the second group
            // are those it names language support.
            if (CheckProductIsLanvariaType(license.ProductId))
            {
                switch (license.TypeId)
                {
                    case 115:
                    case 135:
                    case 175:
                    case 50105:
                    case 50205:
                    case 171:
                    case 50201:
                        return true;

                    case 116:
                    case 136:
                    case 176:
                    case 50106:
                    case 50206:
                        return true;

                }
            }

            return false;
        }



        /// <summary>
        /// Устанавливает соответствующие параметры при анализе информации по указанной лицензии.
        /// </summary>
        /// <param name="license"></param>
        /// <param name="currentparams"></param>
        /// <param name="registration"></param>
        public static void PrepareCurrentParamsByLicense(LLicense license, LLicensedParams currentparams, LRegistration registration, DateTime dtnow)
        {
            // Changes currentparams and registration in place. The first switch applies one rule
            // per TypeId, and the second switch then overrides UserCount for two demo types.
            // Several rules assign instead of adding, so the totals depend on the order in which
            // licenses are passed.
            int n;
            string szintid;

            switch (license.TypeId)
            {
                #region Абонементы обновлений
                case 114:
                case 134:
                case 204:
                case 50104:
                case 503301:
                case 504101:
                case 601101: //Обновление комплекса ПО
                case 602101: //Обновление комплекса ПО
                    {
                        // In this branch UpdateLimit only grows, keeping the latest PeriodStop
                        // seen among update licenses.
                        if (license.LicenseParams.PeriodStop > currentparams.UpdateLimit)
                        {
                            currentparams.UpdateLimit = license.LicenseParams.PeriodStop;
                        }
                    }
                    break;
                #endregion

                #region Сервисные с периодом подтверждения
                case 115:
                case 135:
                case 50105: //срок действия системы сравнивается с максимальным
                    {
                        // The start date falls back from the last confirmation to StartPeriod and
                        // then to the current clock. A year below the fixed threshold is shifted
                        // up to it, keeping month and day. StopPeriod is assigned, not maximised,
                        // so the last such license processed wins.
                        DateTime dt = registration.SrvLastConfirmDate;
                        if (dt == DateTime.MinValue)
                            dt = registration.StartPeriod;
                        if (dt == DateTime.MinValue)
                            dt = DateTime.Now;
                        if (dt.Year < 2010)
                            dt = dt.AddYears(2010 - dt.Year);

                        registration.StopPeriod = dt.AddYears(license.LicenseParams.ConfirmPeriodYears);
                    }
                    break;
                #endregion

                #region Поддержка языка
                case 116:
                case 136:
                case 176:
                case 50106:
                case 50206:
                case 504106:
                case 601106:
                case 602106:
                    {
                        // LangOwners works as a set, with the language as key and true as value,
                        // so a language seen in two licenses is stored once.
                        string lang = license.LicenseParams.LangOwner;
                        if (!currentparams.LangOwners.Contains(lang))
                        {
                            currentparams.LangOwners[lang] = true;
                        }
                    }
                    break;
                #endregion

                #region Сервисные
                case 117:
                case 137:
                case 177:
                case 207:
                case 50107:
                case 50207:
                case 503302:
                case 504102:
                    {
                        // ServiceLevel rises to this license's level only while dtnow is inside
                        // its period, using the same inclusive stop-day rule as
                        // CheckPeriodicalLicenseIsOutOfDate. ServiceLimit takes the latest
                        // PeriodStop whether or not the period is current.
                        if (dtnow >= license.LicenseParams.PeriodStart && dtnow < license.LicenseParams.PeriodStop.AddDays(1).Date)
                        {
                            currentparams.ServiceLevel = Math.Max(license.LicenseParams.ServiceLevel, currentparams.ServiceLevel);
                        }

                        if (license.LicenseParams.PeriodStop > currentparams.ServiceLimit)
                        {
                            currentparams.ServiceLimit = license.LicenseParams.PeriodStop;
                        }
                    }
                    break;
                #endregion

                #region Базовые, годовые и месячные
                case 171: //Базовая
                case 172: //Годовая
                case 173: //Месячная
                case 178:
                case 50201: //Базовая
                case 50202: //Годовая
                case 50203: //Месячная
                case 50208:
                    {
                        // Each user and operator also brings an internal and an external line.
                        // With UserCount 10, OperatorCount 3 and LinesExtCount 2, the totals grow
                        // by 13 users, 15 external lines, 13 internal lines and 3 operators, and
                        // CallCenter turns on because operators are present.
                        currentparams.UserCount += license.LicenseParams.UserCount + license.LicenseParams.OperatorCount;
                        currentparams.LinesExtCount += license.LicenseParams.LinesExtCount + license.LicenseParams.UserCount + license.LicenseParams.OperatorCount;
                        currentparams.LinesIntCount += license.LicenseParams.UserCount + license.LicenseParams.OperatorCount;
                        currentparams.OperatorCount += license.LicenseParams.OperatorCount;
                        currentparams.CallCenter |= license.LicenseParams.OperatorCount > 0;
                        currentparams.Integration |= license.LicenseParams.Integration;

                        if (license.LicenseParams.Periodical && license.LicenseParams.PeriodStop > currentparams.UpdateLimit)
                        {
                            currentparams.UpdateLimit = license.LicenseParams.PeriodStop;
                        }

                        // A main license sets the update limit to at least three months after its
                        // creation. The first main license seen while GeneralProductCode is 0
                        // becomes the general product.
                        if (license.TypeIsMain)
                        {
                            DateTime dt = license.CreationDate.AddMonths(3);
                            if (dt > currentparams.UpdateLimit)
                            {
                                currentparams.UpdateLimit = dt;
                            }

                            if (registration.GeneralProductCode == 0)
                            {
                                SetGeneralProduct(license, registration);
                            }
                        }
                    }
                    break;
                #endregion

                #region Интеграционные
                case 1102:
                case 1103:
                case 1302:
                case 1303:
                case 1702:
                case 1703:
                case 2002:
                case 2003:
                case 50112:
                case 50113:
                case 50212:
                case 50213:
                case 504051:
                    {
                        szintid = license.LicenseParams.IntegrationId;
                        if (!String.IsNullOrEmpty(szintid))
                        {
                            // Counts add up per integration id: two licenses for one id with
                            // counts 5 and 3 leave 8. The stored name is that of the last license
                            // processed. The previous count passes through Utils.IsNullInt with
                            // fallback 0.
                            n = Utils.IsNullInt(currentparams.IntegrationCountById[szintid], 0);
                            n += license.LicenseParams.IntegrationCount;
                            currentparams.IntegrationCountById[szintid] = n;
                            currentparams.IntegrationNameById[szintid] = license.LicenseParams.IntegrationName;
                        }
                    }
                    break;
                #endregion

                #region Система Raduga
                case 503001:
                case 503002:
                case 503003:
                case 503004:
                {
                    // Each user of these types is also counted as an operator and switches
                    // CallCenter on. A license with zero users changes none of the counts.
                    if (license.LicenseParams.UserCount > 0)
                    {
                        currentparams.UserCount += license.LicenseParams.UserCount;
                        currentparams.OperatorCount += license.LicenseParams.UserCount;
                        currentparams.CallCenter = true;
                    }

                    if (license.LicenseParams.Periodical && license.LicenseParams.PeriodStop > currentparams.UpdateLimit)
                    {
                        currentparams.UpdateLimit = license.LicenseParams.PeriodStop;
                    }


                    // Main licenses here follow the same three-month update rule and
                    // first-main-wins general product rule as the branch above.
                    if (license.TypeIsMain)
                    {
                        DateTime dt = license.CreationDate.AddMonths(3);
                        if (dt > currentparams.UpdateLimit)
                        {
                            currentparams.UpdateLimit = dt;
                        }

                        if (registration.GeneralProductCode == 0)
                        {
                            SetGeneralProduct(license, registration);
                        }
                    }
                }
                break;
                #endregion

                #region Программный коммутатор и Т-Мастер
                case 504001:
                case 504002:
                case 504003:
                case 504004:
                case 504005:
                case 601001: //Программный коммутатор
                case 602001: //Программный коммутатор MAX
                    // These types set Integration and can claim the general product without being
                    // main, unlike the branches above, where only a main license claims it.
                    currentparams.Integration = true;
                    if (registration.GeneralProductCode == 0)
                    {
                        SetGeneralProduct(license, registration);
                    }
                    break;

                case 504011:
                case 504012:
                case 504013:
                case 504014:
                case 504015:
                case 601011: //Call-центр (Start)
                case 602011: //Call-центр MAX (Base)
                    currentparams.CallCenter = true;
                    break;

                case 504021:
                case 504022:
                case 504023:
                case 601021: //Дополнительный внешний канал
                case 602021: //Дополнительный внешний канал MAX
                    // The extra-channel types add only external lines.
                    currentparams.LinesExtCount += license.LicenseParams.LinesExtCount;
                    break;

                case 504031:
                case 504032:
                case 504033:
                    // These types add users plus the same number of internal lines, but no
                    // external lines.
                    currentparams.UserCount += license.LicenseParams.UserCount;
                    currentparams.LinesIntCount += license.LicenseParams.UserCount;
                    break;

                case 601031: //Пользователь системы + внутренний канал + внешний канал
                case 602031: //Пользователь системы + внутренний канал + внешний канал MAX
                    // Here each user also adds one internal and one external line: UserCount 4
                    // raises users, internal lines and external lines by 4 each.
                    currentparams.UserCount += license.LicenseParams.UserCount;
                    currentparams.LinesIntCount += license.LicenseParams.UserCount;
                    currentparams.LinesExtCount += license.LicenseParams.UserCount;
                    break;

                case 504041:
                case 504042:
                case 504043:
                case 601041: //Оператор call-центра
                case 602041: //Оператор call-центра MAX
                    currentparams.OperatorCount += license.LicenseParams.OperatorCount;
                    break;

                // 505001 replaces the general product even when one is already set. It also sets
                // UpdateLimit to a fixed value instead of raising it, so an update limit from an
                // earlier license is lost while a later license can still raise it.
                case 505001:
                    currentparams.UserCount += license.LicenseParams.UserCount;
                    currentparams.LinesExtCount += license.LicenseParams.LinesExtCount;
                    currentparams.LinesIntCount += license.LicenseParams.LinesIntCount;
                    currentparams.OperatorCount += license.LicenseParams.OperatorCount;
                    currentparams.CallCenter |= license.LicenseParams.CallCenter;
                    currentparams.Integration |= license.LicenseParams.Integration;
                    currentparams.UpdateLimit = new DateTime(2020, 1, 1);
                    SetGeneralProduct(license, registration);
                    break;
                #endregion

                //не заданные лицензии
                default:
                {
                    // Unknown types add every count as given and OR in both flags, with no derived
                    // lines.
                    currentparams.UserCount += license.LicenseParams.UserCount;
                    currentparams.LinesIntCount += license.LicenseParams.LinesIntCount;
                    currentparams.LinesExtCount += license.LicenseParams.LinesExtCount;
                    currentparams.OperatorCount += license.LicenseParams.OperatorCount;
                    currentparams.CallCenter |= license.LicenseParams.CallCenter;
                    currentparams.Integration |= license.LicenseParams.Integration;

                    if (license.TypeIsMain)
                    {
                        DateTime dt = license.CreationDate.AddMonths(3);
                        if (dt > currentparams.UpdateLimit)
                        {
                            currentparams.UpdateLimit = dt;
                        }

                        if (registration.GeneralProductCode == 0)
                        {
                            SetGeneralProduct(license, registration);
                        }
                    }
                }
                break;
            }

            //демо-лицензии
            switch (license.TypeId)
            {
                // Runs after the first switch. Types 201 and 221 reach its default branch, add
                // their counts there, and then have the user total overwritten here: after a 201
                // license, UserCount is 5 whatever earlier licenses added.
                case 201:
                    currentparams.UserCount = 5;
                    break;

                case 221:
                    currentparams.UserCount = 2;
                    break;
            }
        }


        private static void SetGeneralProduct(LLicense license, LRegistration registration)
        {
            // Copies id and name from the license and rates the type with GetProductType. An
            // undeclared id such as 0 or 999 gets type 0 and an empty name. Because id 0 leaves
            // GeneralProductCode at 0, a later main license can still claim the general product.
            registration.GeneralProductCode = license.ProductId;
            registration.GeneralProductName = license.ProductName;
            registration.GeneralProductType = GetProductType(license.ProductId);
            if (registration.GeneralProductType == 0)
                registration.GeneralProductName = "";
        }
    }
}
