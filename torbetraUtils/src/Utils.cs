/*
 * Static helpers shared across the questionnaire UI. GetDivByCode turns a unit code into a unit
 * name: it normalises the code's leading letter and digits, then tries ever shorter prefixes
 * against the fixed prefix table. ConvertToDoubleGl parses numbers written with either a comma or
 * a dot as the decimal separator. The Tree helpers split names at the first '$' and compare the
 * parts to decide nesting. Process-wide state lives in static fields and the workbook dictionary,
 * so every caller reads and overwrites the same values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using DevExpress.XtraTreeList.Nodes;
using System.Windows;

namespace torbetra.Utils
{
    public static class Utils
    {
        // Словарь для первичных анкет
        public static Dictionary<string, Object> dctWorkbook = new Dictionary<string, object>();

        // Справочник подразделений по префиксу кода
        private static Dictionary<string, string> dictPrefixes = new Dictionary<string, string>()
        {
            { "06", "Первый заместитель Председателя Банка России" },
            { "12", "Департамент финансового мониторинга и валютного контроля" },
            { "14", "Департамент допуска и прекращения деятельности финансовых организаций" },
            { "015", "Заместитель Председателя Банка России" },
            { "28", "Департамент корпоративных отношений" },
            { "39", "Департамент противодействия недобросовестным практикам" },
            { "44", "Департамент микрофинансового рынка" },
            { "47", "Департамент обработки отчетности" },
            { "51", "Департамент развития финансовых рынков" },
            { "52", "Департамент допуска на финансовый рынок" },
            { "53", "Департамент страхового рынка" },
            { "54", "Департамент коллективных инвестиций и доверительного управления" },
            { "55", "Департамент рынка ценных бумаг и товарного рынка" },
            { "56", "Главное управление рынка микрофинансирования и методологии финансовой доступности" },
            { "57", "Департамент сбора и обработки отчётности некредитных финансовых организаций" },
            { "58", "Главное управление противодействия недобросовестным практикам поведения на открытом рынке" },
            { "59", "Служба по защите прав потребителей финансовых услуг и миноритарных акционеров" },
            { "C59", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров Центральном федеральном округе" },
            { "C59-10", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Дальневосточном федеральном округе" },
            { "C59-7", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Приволжском федеральном округе" },
            { "C59-5", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Северо-Западном федеральном округе" },
            { "C59-9", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Сибирском федеральном округе" },
            { "C59-8", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Уральском федеральном округе" },
            { "C59-6", "Управление Службы по защите прав потребителей финансовых услуг и миноритарных акционеров в Южном федеральном округе" },
            { "T1", "ГУ Банка России по ЦФО" },
            { "T114", "Отделение по Белгородской обл. ГУ Банка России по ЦФО" },
            { "T115", "Отделение по Брянской обл. ГУ Банка России по ЦФО" },
            { "T117", "Отделение по Владимирской обл. ГУ Банка России по ЦФО" },
            { "T120", "Отделение по Воронежской обл. ГУ Банка России по ЦФО" },
            { "T124", "Отделение по Ивановской обл. ГУ Банка России по ЦФО" },
            { "T129", "Отделение по Калужской обл. ГУ Банка России по ЦФО" },
            { "T134", "Отделение по Костромской обл. ГУ Банка России по ЦФО" },
            { "T138", "Отделение по Курской обл. ГУ Банка России по ЦФО" },
            { "T142", "Отделение по Липецкой обл. ГУ Банка России по ЦФО" },
            { "T154", "Отделение по Орловской обл. ГУ Банка России по ЦФО" },
            { "T161", "Отделение по Рязанской обл. ГУ Банка России по ЦФО" },
            { "T166", "Отделение по Смоленской обл. ГУ Банка России по ЦФО" },
            { "T168", "Отделение по Тамбовской обл. ГУ Банка России по ЦФО" },
            { "T128", "Отделение по Тверской обл. ГУ Банка России по ЦФО" },
            { "T170", "Отделение по Тульской обл. ГУ Банка России по ЦФО" },
            { "T178", "Отделение по Ярославской обл. ГУ Банка России по ЦФО" },
            { "T2", "Северо-Западное ГУ Банка России" },
            { "T211", "Отделение по Архангельской обл. Северо-Западного ГУ Банка России" },
            { "T219", "Отделение по Вологодской обл. Северо-Западного ГУ Банка России" },
            { "T227", "Отделение по Калининградской обл. Северо-Западного ГУ Банка России" },
            { "T241", "Отделение по Ленинградской обл. Северо-Западного ГУ Банка России" },
            { "T247", "Отделение по Мурманской обл. Северо-Западного ГУ Банка России" },
            { "T249", "Отделение по Новгородской обл. Северо-Западного ГУ Банка России" },
            { "T258", "Отделение по Псковской обл. Северо-Западного ГУ Банка России" },
            { "T286", "Отделение-НБ по Республике Карелия Северо-Западного ГУ Банка России" },
            { "T287", "Отделение-НБ по Республике Коми Северо-Западного ГУ Банка России" },
            { "T3", "Южное ГУ Банка России" },
            { "T312", "Отделение по Астраханской обл. Южного ГУ Банка России" },
            { "T318", "Отделение по Волгоградской обл. Южного ГУ Банка России" },
            { "T35", "Отделение по Республике Крым Банка России" },
            { "T360", "Отделение по Ростовской обл. Южного ГУ Банка России" },
            { "T307", "Отделение по Ставропольскому краю Южного ГУ Банка России" },
            { "T367", "Отделение по г. Севастополь Банка России" },
            { "T379", "Отделение-НБ по Республике Адыгея Южного ГУ Банка России" },
            { "T382", "Отделение-НБ по Республике Дагестан Южного ГУ Банка России" },
            { "T326", "Отделение-НБ по Республике Ингушетия Южного ГУ Банка России" },
            { "T383", "Отделение-НБ по Кабардино-Балкарской Республике Южного ГУ Банка России" },
            { "T385", "Отделение-НБ по Республике Калмыкия Южного ГУ Банка России" },
            { "T391", "Отделение-НБ по Карачаево-Черкесской Республике Южного ГУ Банка России" },
            { "T390", "Отделение-НБ по Республике Северная Осетия Южного ГУ Банка России" },
            { "T396", "Отделение-НБ по Чеченской Республике Южного ГУ Банка России" },
            { "T4", "Волго-Вятское ГУ Банка России" },
            { "T433", "Отделение по Кировской обл. Волго-Вятского ГУ Банка России" },
            { "T456", "Отделение по Пензенской обл. Волго-Вятского ГУ Банка России" },
            { "T436", "Отделение по Самарской обл. Волго-Вятского ГУ Банка России" },
            { "T463", "Отделение по Саратовской обл. Волго-Вятского ГУ Банка России" },
            { "T473", "Отделение по Ульяновской обл. Волго-Вятского ГУ Банка России" },
            { "T488", "Отделение-НБ по Республике Марий Эл Волго-Вятского ГУ Банка России" },
            { "T489", "Отделение-НБ по Республике Мордовия Волго-Вятского ГУ Банка России" },
            { "T492", "Отделение-НБ по Республике Татарстан Волго-Вятского ГУ Банка России" },
            { "T494", "Отделение-НБ по Удмуртской Республике Волго-Вятского ГУ Банка России" },
            { "T497", "Отделение-НБ по Чувашской Республике Волго-Вятского ГУ Банка России" },
            { "T5", "Уральское ГУ Банка России" },
            { "T537", "Отделение по Курганской обл. Уральского ГУ Банка России" },
            { "T553", "Отделение по Оренбургской обл. Уральского ГУ Банка России" },
            { "T557", "Отделение по Пермскому краю Уральского ГУ Банка России" },
            { "T571", "Отделение по Тюменской обл. Уральского ГУ Банка России" },
            { "T575", "Отделение по Челябинской обл. Уральского ГУ Банка России" },
            { "T580", "Отделение-НБ по Республике Башкортостан Уральского ГУ Банка России" },
            { "T6", "Сибирское ГУ Банка России" },
            { "T601", "Отделение по Алтайскому краю Сибирского ГУ Банка России" },
            { "T676", "Отделение по Забайкальскому краю Сибирского ГУ Банка России" },
            { "T625", "Отделение по Иркутской обл. Сибирского ГУ Банка России" },
            { "T632", "Отделение по Кемеровской обл. Сибирского ГУ Банка России" },
            { "T604", "Отделение по Красноярскому краю Сибирского ГУ Банка России" },
            { "T652", "Отделение по Омской обл. Сибирского ГУ Банка России" },
            { "T669", "Отделение по Томской обл. Сибирского ГУ Банка России" },
            { "T67", "Отделение по г. Севастополь Банка России" },
            { "T684", "Отделение-НБ по Республике Алтай Сибирского ГУ Банка России" },
            { "T681", "Отделение-НБ по Республике Бурятия Сибирского ГУ Банка России" },
            { "T693", "Отделение-НБ по Республике Тыва Сибирского ГУ Банка России" },
            { "T695", "Отделение-НБ по Республике Хакасия Сибирского ГУ Банка России" },
            { "T7", "Дальневосточное ГУ Банка России" },
            { "T710", "Отделение по Амурской обл. Дальневосточного ГУ Банка России" },
            { "T799", "Отделение по Еврейской автономной обл. Дальневосточного ГУ Банка России" },
            { "T730", "Отделение по Камчатскому краю Дальневосточного ГУ Банка России" },
            { "T744", "Отделение по Магаданской обл. Дальневосточного ГУ Банка России" },
            { "T764", "Отделение по Сахалинской обл. Дальневосточного ГУ Банка России" },
            { "T708", "Отделение по Хабаровскому краю Дальневосточного ГУ Банка России" },
            { "T777", "Отделение по Чукотскому автономному округу Дальневосточного ГУ Банка России" },
            { "T798", "Отделение-НБ по Республике Саха (Якутия) Дальневосточного ГУ Банка России" }
        };

        /// <summary>
        /// Backing values for the Cell_* properties; they start at 0 and live for the whole
        /// process, shared by every caller.
        /// </summary>
        private static double _cell_2531 = 0;
        private static double _cell_2631 = 0;
        private static double _cell_36 = 0;
        private static double _cell_37 = 0;
        /// <summary>
        /// Stays null until a caller assigns CurrentNode.
        /// </summary>
        private static TreeListNode _currentnode = null;

        /// <summary>
        /// Returns the trimmed unit name for a code, or an empty string when no table key matches.
        /// Each branch builds a candidate key from the start of the code, then shortens it one
        /// character at a time until a key is found, stopping at a minimum length; text after the
        /// captured part is ignored. A null code makes the first Regex.IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetDivByCode(string sCode)
        {
            string sCodeResult = "";
            // First branch: the code starts with two or three digits, and the greedy \d{2,3} takes
            // three when present. Example: "123" is not a key, so "12" is tried and found; "061"
            // falls back to "06"; "99" has no key at length 2 and yields "".
            if (Regex.IsMatch(sCode, "^(\\d{2,3}).*", RegexOptions.IgnoreCase))
            {
                sCodeResult = Regex.Match(sCode, @"^(?<index>\d{2,3}).*", RegexOptions.IgnoreCase).Groups["index"].ToString();
                int i = sCodeResult.Length;
                while (i >= 2)
                {
                    if (dictPrefixes.ContainsKey(sCodeResult.Substring(0, i)))
                    {
                        sCodeResult = sCodeResult.Substring(0, i);
                        break;
                    }
                    else
                    {
                        if (i > 2)
                            i--;
                        else
                            return "";
                    }
                }
            }
            else if (Regex.IsMatch(sCode, "^[СC](59\\-\\d{1,2}).*", RegexOptions.IgnoreCase))
            {
                // Second branch: a C followed by "59-" and one or two digits; the class accepts a
                // Latin or Cyrillic C, and IgnoreCase also admits lowercase. The key is rebuilt
                // with a Latin C so it matches the table.
                Match match = Regex.Match(sCode, @"^[СC](?<index>59\-\d{1,2}).*", RegexOptions.IgnoreCase);
                sCodeResult = @"C" + match.Groups["index"].ToString();
                // The loop stops at length 3, so an unknown district falls back to "C59". "C59-3"
                // tries "C59-3", then "C59-", then "C59" and returns that entry, while "C59-10"
                // matches at full length.
                int i = sCodeResult.Length;
                while (i >= 3)
                {
                    if (dictPrefixes.ContainsKey(sCodeResult.Substring(0, i)))
                    {
                        sCodeResult = sCodeResult.Substring(0, i);
                        break;
                    }
                    else
                    {
                        if (i > 3)
                            i--;
                        else
                            return "";
                    }
                }
            }
            else if (Regex.IsMatch(sCode, "^[TТСC](\\d{1,3}).*", RegexOptions.IgnoreCase))
            {
                // Third branch: a T or C (Latin or Cyrillic, any case) followed by one to three
                // digits. A C code without a dash, such as "C59", lands here because the second
                // branch needs "59-".
                Match match = Regex.Match(sCode, @"^[TТСC](?<index>\d{1,3}).*", RegexOptions.IgnoreCase);
                sCodeResult = "T" + match.Groups["index"].ToString();
                // Only the first letter chooses the key's prefix: T (Latin or Cyrillic) gives "T",
                // anything else gives "C", overwriting the value set just above.
                if (Regex.IsMatch(sCode, "^[TТ]", RegexOptions.IgnoreCase))
                    sCodeResult = "T" + match.Groups["index"].ToString();
                else
                    sCodeResult = "C" + match.Groups["index"].ToString();

                // Shortening stops at two characters. "T1234" captures "T123", tries "T12" and
                // then finds "T1"; "T114" matches at once; "C12" tries "C12" and "C1", finds
                // neither and returns "".
                int i = sCodeResult.Length;
                while (i >= 2)
                {
                    if (dictPrefixes.ContainsKey(sCodeResult.Substring(0, i)))
                    {
                        sCodeResult = sCodeResult.Substring(0, i);
                        break;
                    }
                    else
                    {
                        if (i > 2)
                            i--;
                        else
                            return "";
                    }
                }
            }
            else
            {
                // Codes matching none of the patterns, including ones opening with a single digit,
                // return "" without a lookup.
                return "";
            }

            // Every loop above exits either by returning "" or by breaking on a key that exists,
            // so this lookup is reached with a known key; any exception still maps to "".
            try
            {
                return dictPrefixes[sCodeResult].Trim();
            }
            catch (KeyNotFoundException)
            {
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// количество разделов в таблице 25 (либо 31)
        /// </summary>
        public static double Cell_2531
        {
            get { return Utils._cell_2531; }
            // Like the other Cell_* setters, this stores any double as given, including negatives
            // or NaN, with no validation.
            set { Utils._cell_2531 = value; }
        }
        /// <summary>
        /// количество разделов в таблице 26 (либо 31)
        /// </summary>
        public static double Cell_2631
        {
            get { return Utils._cell_2631; }
            set { Utils._cell_2631 = value; }
        }        
        /// <summary>
        /// количество строк, заполненных в таблице 51
        /// </summary>
        public static double Cell_36
        {
            get { return Utils._cell_36; }
            set { Utils._cell_36 = value; }
        }
        /// <summary>
        /// количество строк, заполненных в таблице 53
        /// </summary>
        public static double Cell_37
        {
            get { return Utils._cell_37; }
            set { Utils._cell_37 = value; }
        }
        /// <summary>
        /// при обнаружении ошибочной инфорамции в таблицах 51 и 53 (36&lt;37) - запрет на сохранение данных 
        /// </summary>
        public static bool CellComparison
        {
            get
            {
                // Saving is blocked (false) only when Cell_36 is strictly less than Cell_37: 3 and
                // 5 give false, 5 and 5 give true. Any comparison with NaN is false, so a NaN in
                // either value yields true.
                if (Utils._cell_36 < Utils._cell_37) return false;
                else return true;
            }
        }

        /// <summary>
        /// для работы контекстного меню в таблице 53
        /// </summary>
        public static TreeListNode CurrentNode
        {
            get
            {
                return Utils._currentnode;
            }
            set
            {
                // A single shared slot: assigning it replaces the node for every reader, and the
                // previous node stays until a caller assigns another one or null.
                Utils._currentnode = value;
            }
        }

        /// <summary>
        /// отображение чисел в виде double 
        /// </summary>
        /// <param name="sVal"></param>
        /// <returns></returns>
        public static double ConvertToDoubleGl(string sVal)
        {
            //передаваемое значение может быть в разных культурах 
            if (sVal != null)
                sVal = sVal.Replace(" ", string.Empty);
            // Spaces were removed above, so "1 234,5" reaches the parser as "1234,5".
            double dValue = 0;
            System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent;
            // CreateSpecificCulture returns a new, writable ru-RU instance on each call, which
            // lets the decimal separator be changed below without touching any shared culture.
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CreateSpecificCulture("ru-ru");
            // Null, blank, or any text containing "NaN" (case-sensitive) returns 0, the same value
            // an unparsable string gets.
            if (sVal == null || sVal.Trim().Length == 0 || sVal.Contains("NaN")) return 0;
            //Попытка первая - если в разделителе точка заменяем на запятую
            provider.NumberFormat.NumberDecimalSeparator = ",";
            // Comma first: "1,5" parses here to 1.5, and exponents such as "1,5E3" give 1500.
            if (double.TryParse(sVal, styles, provider, out dValue))
            {
                return dValue;
            }
            else
            {
                //Попытка вторая - если в разделителе запятая заменяем на точку
                provider.NumberFormat.NumberDecimalSeparator = ".";
                // Dot second: "1.5" fails the comma pass and parses here to 1.5; text failing both
                // passes, like "abc", falls through to 0.
                if (double.TryParse(sVal, styles, provider, out dValue))
                {
                    return dValue;
                }
                else
                {
                    //Все равно не получается, тогда гуд бай.
                    return 0;
                }
            }
        }

        #region Tree

        /// <summary>
        /// Получить имя столбца в анкете без постфикса
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetFieldName(string name)
        {
            // Cuts at the first '$': "a$b$c" gives "a", and a name without '$' comes back
            // unchanged; a null name throws when IndexOf is called.
            if (name.IndexOf('$') != -1)
            {
                return name.Substring(0, name.IndexOf('$'));
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Получить постфикс имени
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetNamePostfix(string name)
        {
            // The postfix keeps the '$': "a$b$c" gives "$b$c". InTree relies on the null return,
            // rather than an empty string, to detect a name with no postfix.
            int separatorIndex = name.IndexOf('$');
            if (separatorIndex != -1)
            {
                return name.Substring(separatorIndex);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Получить имя столбца в анкете (после '$')
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetColumnName(string name)
        {
            // Returns everything after the first '$': "a$b$c" gives "b$c". Without '$' the whole
            // name is returned, unlike GetNamePostfix, which returns null.
            int separatorIndex = name.IndexOf('$');
            if (separatorIndex != -1)
            {
                return name.Substring(separatorIndex + 1);
            }
            else
            {
                return name;
            }
        }

        //Признак того, что имя nameDown находится в области с именем nameTop
        public static bool InTree(string nameTop, string nameDown)
        {
            // Nesting is decided only by the postfixes; the text before '$' is ignored.
            string namePostfixTop = GetNamePostfix(nameTop);
            string namePostfixDown = GetNamePostfix(nameDown);

            // A top name with a postfix never contains a name without one.
            if (namePostfixDown == null && namePostfixTop != null)
                return false;

            // Two names without a postfix count as the same region.
            if (namePostfixDown == null && namePostfixTop == null)
                return true;

            // In the remaining cases, a top without a postfix contains every postfixed name, since
            // StartsWith("") is true. Otherwise this is a plain character prefix test, so "$1"
            // contains "$12" and also "$10".
            return namePostfixDown.StartsWith(namePostfixTop ?? "");
        }

        /// <summary>
        /// Walks the control tree depth-first, calling action on each child before descending into
        /// its children; ctrl itself is never passed to action.
        /// </summary>
        public static void ControlsDoAction(Control ctrl, Action<Control> action)
        {
            foreach (Control c in ctrl.Controls)
            {
                action(c);
                if (c.HasChildren)
                {
                    ControlsDoAction(c, action);
                }
            }
        }

        #endregion
        #region Correction

        /// <summary>
        /// Замена в файле AnketaReportNaming.xml элемента "ЭлементДень" на пустой "ЭлементКвартал"
        /// </summary>
        public static void AnketaReportNamingCorrection()
        {
            string SourcePath = @"C:\Users\devuser\Documents\Visual Studio 2015\Projects\anketa Validator\anketa только кнопки\Common\AnketaReportNaming.xml";
            string DestinationPath = @"c:\temp\AnketaReportNaming.xml";
            // Reads and writes with code page 1251 so the Cyrillic tags match and are written back
            // in the same encoding; false makes the writer overwrite any existing destination
            // file.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(SourcePath, System.Text.Encoding.GetEncoding(1251)))
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(DestinationPath, false, System.Text.Encoding.GetEncoding(1251)))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Each source line is echoed to the console before any replacement.
                    System.Console.WriteLine(line);
                    // The whole line is replaced, not just the tag, so anything else on it, such
                    // as a closing tag on the same line, is dropped; the lines after it are copied
                    // unchanged.
                    if (line.Contains("<ЭлементДень>"))
                    {
                        sw.WriteLine("                <ЭлементКвартал></ЭлементКвартал>");
                    }
                    else
                    {
                        sw.WriteLine(line);
                    }
                }
            }
        }
        #endregion
    }
}
