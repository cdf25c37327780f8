/*
 * Tells whether a date is a holiday by scraping a calendar web page for each year and caching the
 * parsed days in a static list. isHoliday looks in the cache for any entry of the date's year,
 * calls Request to fetch and parse that year only when none exists, then looks up the exact day.
 * Request cuts the page into month blocks, week rows and day cells, and reads each cell's month,
 * day, name and red colour. It keeps only cells that are red or have a name. A year is added to
 * the shared cache only when parsing found at least one day.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WeatherTrend
{
    /// <summary>
    /// Holds one scraped calendar day. bHoliday is true only for a red cell, so a named day that is
    /// not red is stored with false.
    /// </summary>
    class DayType
    {
        public int nYear;
        public int nMonth;
        public int nDay;
        public bool bHoliday;
    };
    class Anniversary
    {
        /// <summary>
        /// Holds the entries of every loaded year; a year missing here has either not been
        /// requested or failed to load.
        /// </summary>
        static List<DayType> s_vHolidays = new List<DayType>();

        /// <summary>
        /// Returns false when the year can't be loaded and also for any day not found in the loaded
        /// list, so callers can't tell an unknown day from an ordinary one. A failed year is not
        /// cached, so each later call for that year fetches the page again.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> isHoliday(DateTime date)
        {
            DayType holiday = s_vHolidays.Find(n => date.Year == n.nYear);
            if (holiday == null)
            {
                if (!await Request(date.Year))
                {
                    return false;
                }
            }
            holiday = s_vHolidays.Find(n => date.Year == n.nYear && date.Month == n.nMonth && date.Day == n.nDay);
            if (holiday == null)
            {
                return false;
            }
            return holiday.bHoliday;
        }
        private static async System.Threading.Tasks.Task<bool> Request(int year)
        {
            // Years before 1948 are refused without a request, so isHoliday returns false for
            // every date in them.
            if (year < 1948)
            {
                return false;
            }
            if (0 <= s_vHolidays.FindIndex(y => y.nYear == year))
            {
                return true;
            }

            string uri = string.Format("https://tokyoaccent.com/calendar/{0}.htm", year);
            List<DayType> vWork = new List<DayType>();

            bool result = false;
            try
            {
                // The page is decoded as Shift_JIS, and an empty result skips parsing, so result
                // stays false.
                string html = await ControlLibrary.Libs.GetHtmlData(uri, Encoding.GetEncoding("shift_jis"));
                string[] skip = { "</tr>" };
                string[] split = { "</td>" };
                if (!string.IsNullOrEmpty(html))
                {
                    List<string> blocks = new List<string>();
                    int start = 0;
                    while (true)
                    {
                        // Each calendar block starts with one of two cell openings; whichever
                        // comes first in the rest of the page is taken, so blocks go in page order.
                        int tde = html.IndexOf("<td valign=\"top\">", start); // 祝日以外
                        int hol = html.IndexOf("<td align=\"center\" ", start); // 祝日
                        if (tde < 0 || (0 <= hol && hol < tde))
                        {
                            tde = hol;
                        }
                        if (tde < 0)
                        {
                            break;
                        }
                        // A block runs up to the next closing sequence, and start moves there so
                        // that the next search begins after this block.
                        int end = html.IndexOf("</center></div></td>", tde);
                        if (end < 0)
                        {
                            break;
                        }
                        blocks.Add(html.Substring(tde, end - tde));
                        start = end;
                    }
                    // umi is shared across all blocks of the year, so only the first cell whose
                    // name contains 海の日 is kept and later ones are dropped.
                    bool umi = false;
                    foreach (string a in blocks)
                    {
                        int nMonth = 0;
                        // The month number comes from the text just before 月</strong>. Searching
                        // for '>' from four characters back finds the end of the opening tag for
                        // months of one or two characters: in <strong>１２月</strong> the '>' sits
                        // three places before 月, so the two characters between are taken and
                        // ConvertInt gives 12. A block without this marker keeps month 0.
                        int tde = a.IndexOf("月</strong>", 0);
                        if (0 < tde)
                        {
                            int end = a.IndexOf(">", tde - 4);
                            ++end;
                            nMonth = ConvertInt(a.Substring(end, tde - end));
                        }

                        bool first = true;
                        // The first piece after splitting on </tr> is the block's heading row, so
                        // it is skipped; each later piece is one week row.
                        foreach (string s1 in a.Split(skip, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (first)
                            {
                                first = false;
                                continue;
                            }
                            // start is reused here as the column counter within a row, with 0 for
                            // the first cell.
                            start = 0;
                            foreach (string s2 in s1.Split(split, StringSplitOptions.RemoveEmptyEntries))
                            {
                                int nDay = 0;
                                string strName = string.Empty;
                                bool holiday = false;
                                // The day number comes from the name attribute, which is read only
                                // when a title attribute is present; the title also gives the
                                // day's name.
                                tde = s2.IndexOf("title=\"");
                                if (0 < tde)
                                {
                                    tde += 7;
                                    int end = s2.IndexOf("\"", tde);
                                    if (0 < end)
                                    {
                                        strName = s2.Substring(tde, end - tde);
                                    }
                                    tde = s2.IndexOf("name=\"");
                                    if (0 < tde)
                                    {
                                        tde += 6;
                                        end = s2.IndexOf("\"", tde);
                                        if (0 < end)
                                        {
                                            nDay = ConvertInt(s2.Substring(tde, end - tde));
                                        }
                                    }
                                }
                                // A red cell marks a holiday. An untitled red cell in the first
                                // column is passed over, and any other untitled red cell gets the
                                // generic holiday name. If no name attribute gave the day, the
                                // number inside <strong> is used.
                                if (0 < s2.IndexOf("color=\"#FF0000"))
                                {
                                    holiday = true;
                                    if (strName.Length == 0)
                                    {
                                        if (start == 0) // 先頭は日曜
                                        {
                                            ++start;
                                            continue;
                                        }
                                        strName = "国民の休日";
                                    }
                                    if (nDay == 0)
                                    {
                                        tde = s2.IndexOf("<strong>");
                                        if (0 < tde)
                                        {
                                            tde += 8;
                                            int end = s2.IndexOf("</strong>", tde);
                                            if (0 < end)
                                            {
                                                nDay = ConvertInt(s2.Substring(tde, end - tde));
                                            }
                                        }
                                    }
                                }
                                // Cells that are neither red nor titled are ordinary days, and
                                // they are not stored.
                                if (holiday || 0 < strName.Length)
                                {
                                    if (0 <= strName.IndexOf("海の日"))
                                    {
                                        if (umi)
                                        {
                                            ++start;
                                            continue;
                                        }
                                        umi = true;
                                    }
                                    DayType ac = new DayType
                                    {
                                        nYear = year,
                                        nMonth = nMonth,
                                        nDay = nDay,
                                        bHoliday = holiday
                                    };
                                    vWork.Add(ac);
                                }
                                ++start;
                            }
                        }
                    }
                    // Success needs at least one stored day. A page with no matching cells, or an
                    // exception anywhere in parsing, leaves result false and nothing is cached.
                    result = 0 < vWork.Count;
                }
            }
            catch (Exception) { }
            if (result)
            {
                foreach (DayType h in vWork)
                {
                    s_vHolidays.Add(h);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Parses ASCII digits with int.TryParse first, then compares the string against the
        /// full-width forms of 1 to 12 one by one. Any other text, such as full-width 13 or an
        /// empty string, gives -1.
        /// </summary>
        private static int ConvertInt(string str)
        {
            int nRet;
            if (int.TryParse(str, out nRet))
            {
                return nRet;
            }
            if ("１" == str)
            {
                return 1;
            }
            if ("２" == str)
            {
                return 2;
            }
            if ("３" == str)
            {
                return 3;
            }
            if ("４" == str)
            {
                return 4;
            }
            if ("５" == str)
            {
                return 5;
            }
            if ("６" == str)
            {
                return 6;
            }
            if ("７" == str)
            {
                return 7;
            }
            if ("８" == str)
            {
                return 8;
            }
            if ("９" == str)
            {
                return 9;
            }
            if ("１０" == str)
            {
                return 10;
            }
            if ("１１" == str)
            {
                return 11;
            }
            if ("１２" == str)
            {
                return 12;
            }
            return -1;
        }
    }
}
