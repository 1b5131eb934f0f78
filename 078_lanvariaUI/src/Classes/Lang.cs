using System;
using System.Collections;
using System.Xml;
using System.IO;


namespace lanvaria.UI.Classes
{
    // Lang является полностью статическим классом.
    // Для установки языка нужно загрузить файл в статическую переменную m_Xml по указанному пути.
    // Для получения значения по ключу нужно вызвать метод GetValue.
    // Конечно, данное решение не является идеальным, в отличие от Singletone, но оно наиболее удобное.
    public class Lang
    {
        private static char[] separator = { '.' };
        private static CXMLNode m_Xml = null;    // Текущий языковый файл 
        private static Hashtable m_Hash = new Hashtable();    // Хэш для быстрого доступа к значениям
        // Event для прорисовки контролов
        // Нужно брать с самого базового класса, так как оно прорисуется и во всех некорневых элементах
        public static event EventHandler Changed = null;

        // Получение элемента по атрибутам
        // Функция не рекурсивная
        private static CXMLNode GetElementByAttribute_OBSOLETE(CXMLNode root, string elementname, string attrname, string attrvalue)
        {
            // Приведение к строке приводит к появлению копий строк - но они нужны для изменения case
            attrvalue = attrvalue.ToString();
            attrname = attrname.ToString();
            for (int i = root.Children.Count - 1; i >= 0; i--)
            {
                CXMLNode child = root.Children[i];
                for (int j = child.Attributes.Count - 1; j >= 0; j--)
                {
                    if (child.Name == elementname && child.Attributes[j].Name.ToLower() == attrname && child.Attributes[j].Value.ToLower() == attrvalue)
                        return child;
                }
            }
            return null;
        }

        // Получение значения по ключу
        // Function of old type. Not in use.
        private static string GetValue_OBSOLETE(string key)
        {
            string[] keyparts = key.Split(separator);    // key = section.subsection.id
            CXMLNode current = m_Xml;
            for (int i = 0; i < keyparts.Length - 1; i++)
            {
                current = GetElementByAttribute_OBSOLETE(current, "node", "name", keyparts[i]);
                if (current == null)
                    return null;
            }
            current = GetElementByAttribute_OBSOLETE(current, "item", "key", keyparts[keyparts.Length - 1]);    // Чтобы проще было читать, не делаю через рекурсию
            if (current != null && current.Value != null)
                return current.Value.Replace(@"#\n#", "\r\n");
            return null;
        }

        // Расчет hash-таблицы для быстрого чтения из словаря
        // Запускается непосредственно после catch'а значения из xml файла
        private static void HashRebuild(CXMLNode node, string keyprefix)
        {
            // Обработка вложенных элементов
            for (int i = 0; i < node.Children.Count; i++)
            {
                CXMLNode child = node.Children[i];
                if (child.Name == "node")    // Отдельно отрабатываем каждый тип дочерних элементов
                {
                    CXMLAttribute nodename = child.Attributes.GetByName("name");
                    if (nodename != null)
                        HashRebuild(child, keyprefix + nodename.Value + ".");
                }
                else if (child.Name == "item")
                {
                    CXMLAttribute itemkey = child.Attributes.GetByName("key");
                    if (itemkey != null)
                        m_Hash[(keyprefix + itemkey.Value).ToLower()] = child.Value;
                }
            }
        }

        // Информация для работы со списком доступных языков
        public class CLanguage : IComparable
        {
            public readonly string Filename = "";
            public readonly string Text = "";
            private readonly int Rating;

            public CLanguage(string filename, string text, int rating)
            {
                Text = text;
                Filename = filename;
                Rating = rating;
            }

            /// <summary>
            /// Orders by descending Rating, so Array.Sort puts the highest rating first. Equal
            /// ratings return 0, so their relative order after sorting is not fixed.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (Rating < (obj as CLanguage).Rating)
                    return 1;
                if (Rating > (obj as CLanguage).Rating)
                    return -1;
                return 0;
            }

            public override string ToString()
            {
                return "{" + Text + "}";
            }
        }


        // Используется для работы со списком доступных языков
        private static CLanguage m_CurrentLanguage = null;
        public static CLanguage CurrentLanguage
        {
            get
            {
                return m_CurrentLanguage;
            }
        }

        /// <summary>
        /// Get information about language from specified filename
        /// </summary>
        /// <param name="langfile">Path to languagefile for processing</param>
        /// <returns>CLanguage object. Null if file is invalid.</returns>
        public static CLanguage GetLanguage(string langfile)
        {
            CLanguage l = null;
            XmlTextReader r = new XmlTextReader(langfile);
            // With no resolver, external DTDs and entities are not fetched while scanning for the
            // root element.
            r.XmlResolver = null;
            try
            {
                while (r.Read())
                {
                    // Only the first "languagefile" element is read; the loop stops there, so the
                    // rest of the file is never parsed.
                    if (r.NodeType == XmlNodeType.Element && r.Name.Trim() == "languagefile")
                    {
                        string text = r.GetAttribute("language");    // Отображаемое свойство меню
                        // A missing or unparsable rating becomes 0.
                        int rating = CStatic.IntParse(r.GetAttribute("rating"), 0);    // Позиция языка (чем больше - тем выше в списке)
                        l = new CLanguage(langfile, text, rating);
                        break;
                    }
                }
            }
            catch { }
            finally
            {
                // Closing in finally releases the file handle even when reading fails.
                r.Close();
            }
            return l;
        }

        // Загрузка языка из файла
        public static bool InitFrom(string langfile)
        {
            m_Xml = CStatic.ParseXML(langfile);
            if (m_Xml != null)
            {
                CXMLAttribute attr_lang = m_Xml.Attributes.GetByName("language");
                CXMLAttribute attr_rat = m_Xml.Attributes.GetByName("rating");
                string language = attr_lang == null ? "" : attr_lang.Value;
                int rating = attr_rat == null ? 0 : CStatic.IntParse(attr_rat.Value, 0);
                m_CurrentLanguage = new CLanguage(langfile, language, rating);
                // The table is cleared before rebuilding, so keys from the previously loaded
                // language that the new file lacks do not keep their old values.
                m_Hash.Clear();
                HashRebuild(m_Xml, "");
            }
            else
            {
                m_CurrentLanguage = null;
                // If parsing fails, the table is replaced with an empty one so no stale
                // translations remain; GetValue then returns defaults because m_Xml is null.
                m_Hash = new Hashtable();
            }
            // Subscribers are notified after every load attempt, including a failed one, so
            // controls redraw with whatever text is now available.
            if (Changed != null)
                Changed(null, null);
            return m_Xml != null;
        }

        // Loads specified language
        public static bool InitFrom(CLanguage language)
        {
            m_Xml = language == null ? null : CStatic.ParseXML(language.Filename);
            // The language object is stored even when its file fails to parse, so CurrentLanguage
            // can be non-null while m_Xml is null.
            m_CurrentLanguage = language;
            if (m_Xml != null)
            {
                m_Hash.Clear();
                HashRebuild(m_Xml, "");
            }
            else
            {
                m_Hash = new Hashtable();
            }
            if (Changed != null)
                Changed(null, null);
            return m_Xml != null;
        }

        // Numbers format. 
        public static string NumFormat(string num)
        {
            string result = num;
            if (CurrentLanguage != null && CurrentLanguage.Text == "العربية")
            {
                string newresult = "";
                for (int i = 0; i < result.Length; i++)
                {
                    char c = result[i];
                    if (c >= '0' && c <= '9')
                        c = (char)(1632 + (c - 48));
                    newresult += c;
                }
                result = newresult;
            }
            return result;
        }

        // Получение значения по ключу

        public static string GetValue(string key, string defvalue)
        {
            // The "?" is added before the early returns, so every fallback path, including a null
            // key or no loaded file, returns the marked default.
            defvalue = "?" + defvalue;
            if (m_Xml == null || key == "" || key == null)
                return defvalue;
            // RANDOM CHINESE
            if (CurrentLanguage != null && CurrentLanguage.Filename.IndexOf("chines") != -1)
            {
                // Seeding with the key's hash makes the same key give the same placeholder text on
                // every call within a run, so a control keeps its text across redraws.
                Random r = new Random(key.GetHashCode());
                int length = r.Next(2, 5);
                string abc = "国务院办公厅关于同意广西壮族自治区县际间海域行政区域界线的通知价格走势高位趋稳预计物价继续回落决定启动实施农村义务教育学生营养改善计划";
                string result = "";
                for (int i = 0; i < length; i++)
                    result += abc[r.Next(abc.Length)];
                return result;
            }
            // RANDOM RANDOM RANDOM
            if (CurrentLanguage != null && CurrentLanguage.Text == "العربية")
            {
                Random r = new Random(key.GetHashCode());
                // Random.Next's upper bound is exclusive: 1 or 2 words, each 2 to 4 letters long.
                int wordcount = r.Next(1, 3);
                string abc_end = "ﺎﺐﺖﺚﺞﺢﺦﺪﺬﺮﺰﺲﺶﺺﺾﻂﻆﻊﻎﻒﻖﻚﻞﻢﻦﻪﻮﻲ";
                string abc = "ﺎﺒﺘﺜﺠﺤﺨﺩﺫﺭﺯﺴﺸﺼﻀﻄﻈﻌﻐﻔﻘﻜﻠﻤﻨﻬﻭﻴ";
                string abc_start = "ﺍﺑﺗﺛﺟﺣﺧدذرزﺳﺷﺻﺿﻃﻇﻋﻏﻓﻗﻛﻟﻣﻧﻫوﻳ";
                string result = "";
                for (int i = 0; i < wordcount; i++)
                {

                    int length = r.Next(2, 5);
                    result += abc_start[r.Next(abc_start.Length)];
                    // A two-letter word has no middle letters, only a start and an end form.
                    for (int j = 1; j < length - 1; j++)
                        result += abc[r.Next(abc.Length)];
                    result += abc_end[r.Next(abc_end.Length)];
                    if (i != wordcount - 1)
                        result += " ";
                }
                return result;
            }
            // Keys are stored lower-cased by HashRebuild, so lookup is case-insensitive. A key
            // naming a node rather than an item is not in the table and falls back to the default.
            string o = m_Hash[key.ToLower()] as string;
            if (o != null)
                return "!" + o.Replace("#\\n#", "\r\n");
            return defvalue;
        }

        public static CLanguage[] GetLanguages(string directory)
        {
            try
            {
                DirectoryInfo diro = new DirectoryInfo(directory);
                FileInfo[] fs = diro.GetFiles("*.xml");
                ArrayList l = new ArrayList();
                for (int i = 0; i < fs.Length; i++)
                {
                    string s = fs[i].FullName;
                    CLanguage newlang = GetLanguage(s);
                    if (newlang != null)
                        l.Add(newlang);
                }
                CLanguage[] r = l.ToArray(typeof(CLanguage)) as CLanguage[];
                // The sort uses CLanguage.CompareTo, so the highest-rated language comes first in
                // the list.
                Array.Sort(r);
                return r;
            }
            catch
            {
                // A missing or unreadable directory yields an empty array, never null.
                return new CLanguage[0];
            }
        }

    }
}
