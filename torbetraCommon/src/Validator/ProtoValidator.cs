/*
 * Runs thirteen fixed consistency checks over a set of named form controls and renders their
 * verdicts as a text table drawn with box characters. ProcessReport looks each control up by name
 * into an array whose positions match the row numbers of section 1. It then calls P1 to P13 in
 * order; each reads that array, and some also read an extra control, and returns the success
 * message, its own error message or an exception text. The checks share no state, and P1 to P11
 * wrap their work in try blocks that turn an exception into an error line. IsOgrnValid, IsInnValid
 * and IsNullZeroOrEmpty supply the checksum and blank tests, and Format fills the table template
 * using the invariant culture.
 */
using System.Data;
using System.Linq;
using System.Globalization;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Validator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// All members are static, with no instance state; ProcessReport and Format are the only
    /// non-private members.
    /// </summary>
    internal class ProtoValidator
    {
        #region Ошибки

        /// <summary>
        /// Each message is laid out for the right-hand column of the report table: its text is
        /// padded with spaces and closed by the column border.
        /// </summary>
        private const string ErrNo = "Верно.                                            ║";

        private const string Err01 = "Не заполнены обязательные строки Раздела 1.       ║";

        /// <summary>
        /// Messages longer than one row break with CRLF followed by a border, twelve spaces and
        /// another border. This redraws an empty left cell of the same width as "Контроль 1. ", so
        /// the text continues in the right column.
        /// </summary>
        private const string Err02 =
            "Строка 6 раздела 1 не заполняется, если           ║\r\n║            ║отчитывающаяся организация не является страховой. ║";

        private const string Err03 = "В строке 7 неверно указан ОГРН.                   ║";

        private const string Err04 = "В строке 8 неверно указан ИНН.                    ║";

        private const string Err05 =
            "Строка 12 заполняется, если отчитывающаяся        ║\r\n║            ║организация является эмитентом (строка 5 = 5 или  ║\r\n║            ║6 или 7 или 8 или 9). Если организация не является║\r\n║            ║эмитентом (строка 5 = 1 или 2 или 3 или 4),       ║\r\n║            ║строка 12 не заполняется.                         ║";

        private const string Err06 =
            "Дата подписания отчетности должна быть ≥ отчетная ║\r\n║            ║дата.                                             ║";

        private const string Err07 =
            "Дата представления отчетности участникам          ║\r\n║            ║(акционерам, учредителям) должна быть ≥ дата      ║\r\n║            ║аудиторско заключения.                            ║";

        private const string Err08 = "В строке 22 неверно указан ОГРН.                  ║";

        private const string Err09 = "В строке 24 ОРНЗ должен состоять из 11 цифр.      ║";

        private const string Err10 =
            "Дата аудиторского заключения должна быть ≥ дата   ║\r\n║            ║подписания отчетности.                            ║";

        private const string Err11 =
            "Необходимо дать разъяснение о намерениях          ║\r\n║            ║отчитывающейся организации по исполнению          ║\r\n║            ║требования об опубликовании годовой               ║\r\n║            ║консолидированной финансовой отчетности,          ║\r\n║            ║установленного статьей 7 Федерального закона от   ║\r\n║            ║27.07.2010 № 208-ФЗ \"О консолидированной          ║\r\n║            ║финансовой отчетности\".                           ║";

        private const string Err12 = "Не заполнены обязательные графы Раздела 2.        ║";

        private const string Err13 = "В графе 8 раздела 2 указаны недопустимые значения.║";

        /// <summary>
        /// Placeholders {0} to {12} take the results of P1 to P13 in that order, one table row per
        /// check.
        /// </summary>
        private const string StrReportFormatString =
            "╔═══════════════════════════════════════════════════════════════╗\r\n║           Протокол проверки контрольных соотношений           ║\r\n║                                                               ║\r\n╠════════════╦══════════════════════════════════════════════════╣\r\n║Контроль 1. ║{0}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 2. ║{1}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 3. ║{2}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 4. ║{3}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 5. ║{4}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 6. ║{5}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 7. ║{6}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 8. ║{7}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 9. ║{8}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 10.║{9}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 11.║{10}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 12.║{11}\r\n╠════════════╬══════════════════════════════════════════════════╣\r\n║Контроль 13.║{12}\r\n╚════════════╩══════════════════════════════════════════════════╝";


        /// <summary>
        /// Used in every catch block, so a check that throws shows the exception message in its row
        /// instead of a verdict.
        /// </summary>
        private const string ErrFormatString = "Ошибка: {0}.";

        #endregion Ошибки

        /// <summary>
        /// Обработать прототип.
        /// </summary>
        /// <param name="baseControls">Список контроов.</param>
        /// <returns></returns>
        public static string ProcessReport(List<BaseControl> baseControls)
        {
            // Добавление согласно описанию контролей

            var all = new BaseControl[]
            {
                null,
                baseControls.FirstOrDefault(bc => "ДатаСопроводительногоПисьма" == bc.Name), // 1
                baseControls.FirstOrDefault(bc => "РегНомерСопроводПисьма" == bc.Name), // 2
                baseControls.FirstOrDefault(bc => "Таблица_СоставОтчетности" == bc.Name), // 3
                baseControls.FirstOrDefault(bc => "ПолноеНаименованиеОрганизации" == bc.Name), // 4
                baseControls.FirstOrDefault(bc => "ВидОтчитывающейсяОрганизации" == bc.Name), // 5
                baseControls.FirstOrDefault(bc => "РегНомерСтрахОрг2" == bc.Name), // 6
                baseControls.FirstOrDefault(bc => "ОГРН1" == bc.Name), // 7
                baseControls.FirstOrDefault(bc => "ИНН1" == bc.Name), // 8
                baseControls.FirstOrDefault(bc => "МестонахождениеОрганизации" == bc.Name), // 9
                baseControls.FirstOrDefault(bc => "АдресСайтаОрганизации" == bc.Name), // 10
                baseControls.FirstOrDefault(bc => "ОрганизацияМатеринскоеПредпр" == bc.Name), // 11
                baseControls.FirstOrDefault(bc => "НаименованиеОргТорг1" == bc.Name), // 12
                baseControls.FirstOrDefault(bc => "ДатаПодписанияОтчетности" == bc.Name), // 13
                baseControls.FirstOrDefault(bc => "ДатаПредставленияУчастникам" == bc.Name), // 14
                baseControls.FirstOrDefault(bc => "ФИОРуковод" == bc.Name), // 15
                baseControls.FirstOrDefault(bc => "ДолжностьРуковод" == bc.Name), // 16
                baseControls.FirstOrDefault(bc => "ФИООтветственногоЛица" == bc.Name), // 17
                baseControls.FirstOrDefault(bc => "ДолжностьОтветственногоЛица" == bc.Name), // 18
                baseControls.FirstOrDefault(bc => "КонтактТелОтветстЛица" == bc.Name), // 19
                baseControls.FirstOrDefault(bc => "АдресЭлПочты" == bc.Name), // 20
                baseControls.FirstOrDefault(bc => "НаименАудитОрг" == bc.Name), // 21
                baseControls.FirstOrDefault(bc => "ОГРН2" == bc.Name), // 22
                baseControls.FirstOrDefault(bc => "НаименованиеСРОАудит" == bc.Name), // 23
                baseControls.FirstOrDefault(bc => "РегистрНомерЗаписиАудитОрг" == bc.Name), // 24
                baseControls.FirstOrDefault(bc => "ФамилияИнициалыАудит" == bc.Name), // 25
                baseControls.FirstOrDefault(bc => "НомерКвалАтт" == bc.Name), // 26
                baseControls.FirstOrDefault(bc => "ДатаАудитЗакл" == bc.Name), // 27
                baseControls.FirstOrDefault(bc => "МнениеАудит" == bc.Name), // 28
                baseControls.FirstOrDefault(bc => "АдресСтраницыСайтаОрг" == bc.Name), // 29
                baseControls.FirstOrDefault(bc => "ПубликацияОтчетности" == bc.Name), // 30
            };

            // Формирование отчета
            var strs = new[]
            {
                P1(all),
                P2(all, baseControls.FirstOrDefault(bc => "РегНомерСтрахОрг1" == bc.Name),
                    baseControls.FirstOrDefault(bc => "РегНомерСтрахОрг2" == bc.Name)),
                P3(all),
                P4(all),
                P5(all),
                P6(all, baseControls.FirstOrDefault(bc => "ОтчетнаяДата" == bc.Name)),
                P7(all),
                P8(all),
                P9(all),
                P10(all),
                P11(all),
                P12(all, baseControls.FirstOrDefault(bc => "Таблица_ИнфОргГрупп" == bc.Name)),
                P13(all, baseControls.FirstOrDefault(bc => "Таблица_ИнфОргГрупп" == bc.Name))
            };

            // strs is a string[] and converts to object[], so Format receives it as the args array
            // and its 13 entries fill {0} to {12}. Adding or removing a check means changing this
            // array and the template together; fewer entries than placeholders makes string.Format
            // throw.
            return Format(StrReportFormatString, strs);
        }

        #region Реализация контролей

        /// <summary>
        /// Control 1 fails with Err01 when any required section 1 row is blank. It also fails when
        /// the composition table at position 3 is not a GridAddedRow, has no rows, or has a row
        /// whose first cell is empty. Blank means null or empty here, so a value of "0" counts as
        /// filled, unlike in IsNullZeroOrEmpty.
        /// </summary>
        private static string P1(BaseControl[] bcs)
        {
            string error = ErrNo;

            try
            {
                //заполнены поля 1, 2, 4, 5, 7, 8, 9, 10, 11, 13, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28
                int[] indx = { 1, 2, 4, 5, 7, 8, 9, 10, 11, 13, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 };

                // A position with no matching control holds null, so reading its Text throws, and
                // the catch reports the exception text instead of Err01.
                if (indx.Any(i => string.IsNullOrEmpty(bcs[i].Text)))
                {
                    error = Err01;
                }
                // The table test runs even after Err01 is set; it can only set Err01 again, so the
                // order of the two tests does not change the result.
                var gar = bcs[3] as GridAddedRow;
                if (gar != null)
                {
                    if (gar.Data != null && gar.Data.Rows != null && gar.Data.Rows.Count != 0)
                    {
                        for (int i = 0; i < gar.Data.Rows.Count; i++)
                        {
                            // Column 0 is the first column. A DBNull cell converts to an empty
                            // string, so it counts as blank.
                            if (string.IsNullOrEmpty(gar.Data.Rows[i][0].ToString()))
                            {
                                error = Err01;
                                break;
                            }
                        }
                    }
                    else
                    {
                        error = Err01;
                    }
                }
                else
                {
                    error = Err01;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }

            return error;
        }

        /// <summary>
        /// Control 2: unless the organisation kind in row 5 is exactly "1" or "6", the insurer
        /// registration number passed as bc2 must be null, empty or "0". Kinds "1" and "6" skip the
        /// test and pass. bc2 is looked up by the same name as position 6 of the array.
        /// </summary>
        private static string P2(BaseControl[] bcs, BaseControl bc1, BaseControl bc2)
        {
            string error = ErrNo;
            try
            {
                if (string.Compare("1", bcs[5].Text, StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare("6", bcs[5].Text, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // If no control named for bc2 was found, bc2 is null and reading Text throws,
                    // which the catch turns into an error line.
                    error = IsNullZeroOrEmpty(bc2.Text) ? ErrNo : Err02;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }

            return error;
        }

        private static string P3(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                // IsOgrnValid returns false for null or empty text, so a blank row 7 reports Err03
                // rather than passing.
                error = IsOgrnValid(bcs[7].Text) ? ErrNo : Err03;
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }

            return error;
        }

        private static string P4(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                // IsInnValid also rejects null or empty text, so a blank row 8 reports Err04.
                error = IsInnValid(bcs[8].Text) ? ErrNo : Err04;
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 5: row 12 must be blank (null, empty or "0") exactly when the kind in row 5 is 1
        /// to 4, and filled exactly when it is 5 to 9. The two ifs test opposite conditions, so
        /// exactly one of them runs. Example: kind "7" with row 12 blank takes the first branch,
        /// "7" is not among 1 to 4, so the result is Err05; kind "7" with row 12 filled passes. A
        /// kind outside 1 to 9, such as an empty one, fails either way.
        /// </summary>
        private static string P5(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                var nonIssuerKinds = new string[] { "1", "2", "3", "4" };
                var issuerKinds = new string[] { "5", "6", "7", "8", "9" };

                if (IsNullZeroOrEmpty(bcs[12].Text))
                {
                    error = nonIssuerKinds.Any(s => string.Compare(s, bcs[5].Text, StringComparison.OrdinalIgnoreCase) == 0)
                        ? ErrNo
                        : Err05;
                }
                if (!IsNullZeroOrEmpty(bcs[12].Text))
                {
                    error = issuerKinds.Any(s => string.Compare(s, bcs[5].Text, StringComparison.OrdinalIgnoreCase) == 0)
                        ? ErrNo
                        : Err05;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }

            return error;
        }

        /// <summary>
        /// Control 6: the signing date in row 13 must be on or after the reporting date passed as
        /// bc. The error is the starting value, so an empty date on either side fails with Err06,
        /// and only two parsed dates in this order give ErrNo; equal dates pass.
        /// </summary>
        private static string P6(BaseControl[] bcs, BaseControl bc)
        {
            string error = Err06;
            try
            {
                if (!string.IsNullOrEmpty(bcs[13].Text) && !string.IsNullOrEmpty(bc.Text))
                {
                    // DateTime.Parse uses the current culture, so the accepted date formats follow
                    // the machine's settings; unparsable text throws and is reported by the catch.
                    error = DateTime.Parse(bcs[13].Text) >= DateTime.Parse(bc.Text)
                        ? ErrNo
                        : Err06;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 7 starts from ErrNo, unlike P6 and P10. It passes when either the presentation
        /// date (row 14) or the audit opinion date (row 27) is empty, and compares them only when
        /// both are filled.
        /// </summary>
        private static string P7(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                if (!string.IsNullOrEmpty(bcs[14].Text) && !string.IsNullOrEmpty(bcs[27].Text))
                {
                    error = DateTime.Parse(bcs[14].Text) >= DateTime.Parse(bcs[27].Text)
                        ? ErrNo
                        : Err07;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        private static string P8(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                // Same rule as P3, applied to the auditor's OGRN in row 22; a blank row 22 also
                // fails.
                error = IsOgrnValid(bcs[22].Text) ? ErrNo : Err08;
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 9: row 24 must be exactly 11 characters, each a digit, and an empty value keeps
        /// the starting Err09. Example: "12345678901" passes, while the 10-character "1234567890"
        /// fails. char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
        /// </summary>
        private static string P9(BaseControl[] bcs)
        {
            string error = Err09;
            try
            {
                if (!string.IsNullOrEmpty(bcs[24].Text))
                {
                    error = 11 == bcs[24].Text.Length && bcs[24].Text.All(char.IsDigit) ? ErrNo : Err09;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 10: the audit opinion date (row 27) must be on or after the signing date (row
        /// 13), and the check fails with Err10 when either is empty. Together with P6 this requires
        /// reporting date ≤ signing date ≤ audit date.
        /// </summary>
        private static string P10(BaseControl[] bcs)
        {
            string error = Err10;
            try
            {
                if (!string.IsNullOrEmpty(bcs[27].Text) && !string.IsNullOrEmpty(bcs[13].Text))
                {
                    error = DateTime.Parse(bcs[27].Text) >= DateTime.Parse(bcs[13].Text)
                        ? ErrNo
                        : Err10;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 11 fails only when rows 29 and 30 are both blank (null, empty or "0"); either
        /// one filled is enough to pass.
        /// </summary>
        private static string P11(BaseControl[] bcs)
        {
            string error = ErrNo;
            try
            {
                if (IsNullZeroOrEmpty(bcs[29].Text) && IsNullZeroOrEmpty(bcs[30].Text))
                {
                    error = Err11;
                }
            }
            catch (Exception exc)
            {
                error = Format(ErrFormatString, exc.Message);
            }
            return error;
        }

        /// <summary>
        /// Control 12 runs only when row 11 is filled (not null, empty or "0"); otherwise it passes
        /// at once. It reads the second table (index 1) of the MetaGrid and requires every cell
        /// except column index 6 to be non-empty; a table with no rows gives Err12. If tbl is not a
        /// MetaGrid, including null, the result stays ErrNo.
        /// </summary>
        private static string P12(BaseControl[] bcs, BaseControl tbl)
        {
            if (IsNullZeroOrEmpty(bcs[11].Text))
            {
                return ErrNo;
            }
            else
            {
                string error = ErrNo;
                try
                {
                    var metaGrid = tbl as MetaGrid;
                    if (metaGrid != null)
                    {
                        DataTable dt = metaGrid.Tables[1].Data;
                        if (dt.Rows != null && dt.Rows.Count != 0)
                        {
                            for (int x = 0; x < dt.Rows.Count; x++)
                            {
                                for (int y = 0; y < dt.Columns.Count; y++)
                                {
                                    // Column index 6 is the seventh column, which may stay empty.
                                    if (6 == y)
                                    {
                                        continue;
                                    }
                                    // The loops do not stop at the first blank cell; later cells
                                    // can only set the same Err12.
                                    if (string.IsNullOrEmpty(dt.Rows[x][y].ToString()))
                                    {
                                        error = Err12;
                                    }
                                }
                            }
                        }
                        else
                        {
                            error = Err12;
                        }
                    }
                }
                catch (Exception exc)
                {
                    error = Format(ErrFormatString, exc.Message);
                }
                return error;
            }
        }

        // "В графе 8 раздела 2 указаны недопустимые значения."
        private static string P13(BaseControl[] bcs, BaseControl tbl)
        {
            // Like P12, this check passes at once with ErrNo when row 11 is blank.
            if (IsNullZeroOrEmpty(bcs[11].Text))
            {
                return ErrNo;
            }
            else
            {
                string result = ErrNo;

                try
                {
                    // Each piece is trimmed and compared ignoring case, so "Кредитная организация
                    // " matches an entry in this list.
                    string[] knownKinds =
                    {
                        "другая организация",
                        "субъект страхового дела",
                        "кредитная организация",
                        "негосударственный пенсионный фонд",
                        "управляющая компания",
                        "специализированный депозитарий",
                        "профессиональный участник рынка ценных бумаг",
                        "акционерный инвестиционный фонд",
                        "клиринговая организация",
                        "организатор торговли",
                        ","
                    };
                    var metaGrid = tbl as MetaGrid;
                    if (metaGrid != null)
                    {
                        DataTable dt = metaGrid.Tables[1].Data;
                        if (dt.Rows != null && dt.Rows.Count != 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Column index 7, the eighth column, may list several kinds
                                // separated by commas, and every piece must match a known kind.
                                // Example: "кредитная организация, управляющая компания" splits
                                // into two pieces that both match, so the row passes. An empty
                                // cell or a trailing comma yields an empty piece that matches
                                // nothing and gives Err13.
                                string[] kinds = dt.Rows[i][7].ToString().Split(',');
                                foreach (string split in kinds)
                                {
                                    if (knownKinds.All(s => string.Compare(s, split.Trim(), StringComparison.OrdinalIgnoreCase) != 0))
                                    {
                                        result = Err13;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A section 2 table with no rows also fails this check.
                            result = Err13;
                        }
                    }
                }
                catch (Exception exc)
                {
                    result = Format(ErrFormatString, exc.Message);
                }

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Проверка заполность статусного значение в поле ОГРН.
        /// </summary>
        /// <param name="ogrn">Значение ОГРН.</param>
        /// <returns>true - при удачной проверке.</returns>
        private static bool IsOgrnValid(string ogrn)
        {
            // Проверка на нуль и цифруза
            if (string.IsNullOrEmpty(ogrn) || (ogrn.Length != 13 && ogrn.Length != 15) || ogrn.ToCharArray().Any(item => !char.IsDigit(item)))
            {
                return false;
            }

            // The last digit is the check digit. The remaining 12 or 14 digits are read as one
            // long, which holds them without overflow.
            string withoutCheckDigit = ogrn.Substring(0, ogrn.Length - 1);
            var checkDigit = int.Parse(ogrn.ToCharArray()[ogrn.Length - 1].ToString(CultureInfo.InvariantCulture));
            // A 13-digit value uses modulus 11 and a 15-digit one modulus 13; remainders 10, 11
            // and 12 then keep only their last digit. Example: for "1000000000000" the prefix is
            // 10^11, whose remainder mod 11 is 10; that reduces to 0, which equals the check digit
            // 0, so the value is valid.
            var remainder = Convert.ToInt32(long.Parse(withoutCheckDigit) % (ogrn.Length == 15 ? 13 : 11));
            if (remainder >= 10)
            {
                remainder %= 10;
            }

            if (remainder == checkDigit)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Проверка заполнения статусного значение в поле ИНН.
        /// </summary>
        /// <param name="inn">Значение ИНН.</param>
        /// <returns>true - при удачной проверке.</returns>
        private static bool IsInnValid(string inn)
        {
            // Every character must be a digit, so spaces, signs or separators make the value
            // invalid before its length is checked.
            if (string.IsNullOrEmpty(inn) || inn.ToCharArray().Any(item => !char.IsDigit(item)))
            {
                return false;
            }

            if (10 != inn.Length && 12 != inn.Length)
            {
                return false;
            }

            var innMas = new int[inn.Length];
            for (int i = 0; i < inn.Length; i++)
            {
                // Each character becomes its digit value so the weighted sums below can use plain
                // arithmetic.
                innMas[i] = int.Parse(inn[i].ToString(CultureInfo.InvariantCulture));
            }

            switch (innMas.Length)
            {
                case 10:
                    // A ten-digit value has one check digit: a weighted sum of the first nine
                    // digits, reduced mod 11 and then mod 10. Example: for "1234567894" the sum is
                    // 2·1+4·2+10·3+3·4+5·5+9·6+4·7+6·8+8·9 = 279; 279 mod 11 = 4 and 4 mod 10 = 4,
                    // which equals the last digit, so it passes.
                    int cont1 = 2 * innMas[0] + 4 * innMas[1] + 10 * innMas[2] + 3 * innMas[3] + 5 * innMas[4]
                                + 9 * innMas[5] + 4 * innMas[6] + 6 * innMas[7] + 8 * innMas[8];
                    cont1 = cont1 % 11;
                    // The second modulo turns a remainder of 10 into 0, so a check digit of 0
                    // accepts that case too.
                    cont1 = cont1 % 10;
                    return cont1 == innMas[9];
                case 12:
                    // A twelve-digit value has two check digits. The weighted sum of the first ten
                    // digits must give the eleventh, and a second weighting of the first eleven
                    // must give the twelfth; both must match.
                    int cont2 = 7 * innMas[0] + 2 * innMas[1] + 4 * innMas[2] + 10 * innMas[3] + 3 * innMas[4]
                                + 5 * innMas[5] + 9 * innMas[6] + 4 * innMas[7] + 6 * innMas[8] + 8 * innMas[9];
                    cont2 = cont2 % 11;
                    cont2 = cont2 % 10;
                    int cont3 = 3 * innMas[0] + 7 * innMas[1] + 2 * innMas[2] + 4 * innMas[3] + 10 * innMas[4]
                                + 3 * innMas[5] + 5 * innMas[6] + 9 * innMas[7] + 4 * innMas[8] + 6 * innMas[9] + 8 * innMas[10];
                    cont3 = cont3 % 11;
                    cont3 = cont3 % 10;
                    return cont2 == innMas[10] && cont3 == innMas[11];
            }

            return false;
        }

        /// <summary>
        /// Проверка строки на нулевое или пустое значение.
        /// </summary>
        /// <param name="s">Значение для проверки.</param>
        /// <returns>true - при удачной проверке.</returns>
        private static bool IsNullZeroOrEmpty(string s)
        {
            // Only the exact string "0" counts as zero; values such as "00" or " 0" are treated as
            // filled.
            if (string.IsNullOrEmpty(s) ||
                string.Compare(s, "0", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats with the invariant culture, so the output does not depend on the machine's
        /// regional settings.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
