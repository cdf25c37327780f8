/*
 * Runs WeatherData.Scraping over a forecast page built in code. It then checks the header fields,
 * the three-day rows, the eight-day week table, the averages and the joined description. Page is
 * the only builder. Its flags set the first column's day, drop the wave row or the breadcrumb, or
 * trim tables from the end. The full page holds eight tables: header, three-day, two fillers,
 * overview, explain filler, week and week sentence. The rejection test trims from that count.
 */
using System;
using System.Text;
using WeatherBoard;
using Xunit;

namespace WeatherBoard.Tests
{
    /// <summary>
    /// WeatherData.Scraping on a small hand-made page, shaped the way MainWindow's getHtml script
    /// joins the forecast page's sections and Regex.Unescape leaves them (still in quotes).
    /// </summary>
    public class ScrapingTests
    {
        /// <summary>
        /// An empty table that only adds to the table count in sections the asserts never read.
        /// </summary>
        private const string Filler = "<table><tr><td></td></tr></table>";

        /// <summary>
        /// firstDay goes into the today column's date. tables below 8 removes that many tables from
        /// the end.
        /// </summary>
        private static string Page(int firstDay, bool wave = true, bool breadcrumb = true, int tables = 8)
        {
            // This leading quote and the one in the last append wrap the whole page in double
            // quotes.
            var p = new StringBuilder("\"<div id=\"forecast-area-buttons\">");
            if (breadcrumb)
            {
                // The second item becomes AreaName. The last item's text before の天気予報 becomes
                // LocalName, 西部.
                p.Append("<div class=\"contents-area-breadcrumb\"><ul><li><a>東海地方</a></li><li><a>愛知県</a></li><li>西部の天気予報</li></ul></div>");
            }
            p.Append("</div><div id=\"short-table-container\">");
            // PublicTime is parsed from the span. The text between the span and 発表 becomes
            // Jurisdiction.
            p.Append("<table><tr><th class=\"contents-header\"><span>2026年12月14日11時00分</span>　名古屋地方気象台　発表</th></tr></table>");
            p.Append("<table class=\"forecast-table\"><tr><th colspan=\"4\">3日間</th></tr>");
            // The today cell carries firstDay. The asserts show each <br> read as a space, as in
            // 明日 15日(火).
            p.Append($"<tr><th>日付</th><th>今日<br>{firstDay}日(月)</th><th>明日<br>15日(火)</th><th>明後日<br>16日(水)</th></tr>");
            // The icon file names give each day's weCode, for example 201 for the second day.
            p.Append("<tr><th>天気</th><td><img src=\"img/100.svg\"></td><td><img src=\"img/201.svg\"></td><td><img src=\"img/313.svg\"></td></tr>");
            p.Append("<tr><th>天気</th><td>晴れ</td><td>曇り時々晴れ</td><td>雨後曇り</td></tr>");
            p.Append("<tr><th>風</th><td>北の風</td><td>西の風</td><td>北西の風</td></tr>");
            if (wave)
            {
                // Optional row. The test without it checks that rain and temperature still land on
                // the right days once the rows below move up.
                p.Append("<tr><th>波</th><td>0.5メートル</td><td>1メートル</td><td>1.5メートル</td></tr>");
            }
            p.Append("<tr><th>時間</th><th>00-06</th><th>06-12</th><th>12-18</th><th>18-24</th></tr>");
            // Twelve cells, four per day: day 0 gets -, -, 10, 20; day 1 gets 30 to 60; day 2 gets
            // 0, 10, 20, 30.
            p.Append("<tr><th>降水確率</th><td>-</td><td>-</td><td>10</td><td>20</td><td>30</td><td>40</td><td>50</td><td>60</td><td>0</td><td>10</td><td>20</td><td>30</td></tr>");
            p.Append("<tr><th>気温</th></tr><tr><th>朝/日中</th></tr>");
            // The six cells pair as min then max per day: (-, 12), (3, 11) and (2, 10).
            p.Append("<tr><th>気温</th><td>-</td><td>12</td><td>3</td><td>11</td><td>2</td><td>10</td></tr></table></div>");
            // The two fillers only make up tables three and four.
            p.Append("<div id=\"warning-comment-container\">" + Filler + Filler + "</div>");
            // This paragraph, with its <br> read as a newline, opens Description.
            p.Append("<div id=\"short-overview-container\"><table><tr><td class=\"forecast-sentence\"><p class=\"header\"></p><p>東海地方は晴れ。<br>明日も晴れ。</p></td></tr></table></div>");
            p.Append("<div id=\"short-explain-container\">" + Filler + "</div><div id=\"week-table-container\">");
            p.Append("<table class=\"forecast-table-week\"><tr><th colspan=\"9\">週間</th></tr><tr><th>日付</th>");
            for (int i = 0; i < 8; i++)
            {
                // Dates run from 14 to 21, so index 3 reads back as 17 (月).
                p.Append($"<th>{i + 14}<br>(月)</th>");
            }
            p.Append("</tr><tr><th>天気</th>");
            string[] codes = { "100", "101", "200", "300", "201", "100", "400", "500" };
            string[] names = { "晴", "晴時々曇", "曇", "雨", "曇時々晴", "晴", "雪", "晴(夜)" };
            // Even days hold the text and the icon in one div, odd days in a div each.
            for (int i = 0; i < 8; i++)
            {
                // Index 3 is odd and uses the split layout, yet still yields 300 and 雨.
                p.Append(0 == i % 2
                    ? $"<td><div class=\"weather\">{names[i]}<img src=\"./img/{codes[i]}.svg\"></div></td>"
                    : $"<td><div><img src=\"./img/{codes[i]}.svg\"></div><div>{names[i]}</div></td>");
            }
            // The first cell keeps its slashes and is stored whole as pops. The other cells hold
            // one value per day.
            p.Append("</tr><tr><th>降水確率</th><td>-/-/10/20</td><td>30</td><td>40</td><td>50</td><td>60</td><td>70</td><td>80</td><td>90</td></tr>");
            // The first cell is /. Index 3 reads as C.
            p.Append("<tr><th>信頼度</th><td>/</td><td>A</td><td>B</td><td>C</td><td>A</td><td>B</td><td>C</td><td>A</td></tr>");
            // Max row from 10, min row from 0: each cell holds the value and its range.
            foreach (int low in new[] { 10, 0 })
            {
                // low 10 writes the max row and low 0 writes the min row.
                p.Append(0 < low ? "<tr><th>最高</th>" : "<tr><th>最低</th>");
                for (int i = low; i < low + 8; i++)
                {
                    // For index 3 the max row gives 13 and (11～15). Scraping joins them with a
                    // newline, and GetTemper splits them apart again.
                    p.Append($"<td><div>{i}</div><div>({i - 2}～{i + 2})</div></td>");
                }
                p.Append("</tr>");
            }
            // Three empty rows separate the min row from the average row.
            p.Append("<tr><th></th></tr><tr><th></th></tr><tr><th></th></tr>");
            // After the label cell, 10～30 becomes RAverage, and 1.2 and 10.5 become TAverage min
            // and max.
            p.Append("<tr><th>平年値</th><td>降水量</td><td>10～30</td><td>1.2</td><td>10.5</td></tr></table>");
            // The week sentence is the eighth and last table, and its paragraph ends Description.
            p.Append("<table><tr><td class=\"forecast-sentence\"><p class=\"header\"></p><p>週の前半は晴れ。</p></td></tr></table></div>\"");

            // Each missing table is taken from the end of the page.
            string html = p.ToString();
            // With tables: 7 the loop runs once. It cuts at the last <table, which also drops the
            // closing div and quote.
            for (int n = 8; tables < n; n--)
            {
                html = html.Substring(0, html.LastIndexOf("<table", StringComparison.Ordinal));
            }
            return html;
        }

        [Fact]
        public void ReadsHeaderThreeDaysAndWeek()
        {
            var data = new WeatherData();

            // Today's day number puts the first column on today.
            Assert.True(data.Scraping(Page(DateTime.Today.Day)));

            Assert.Equal("愛知県", data.AreaName);
            Assert.Equal("西部", data.LocalName);
            Assert.Equal(new DateTime(2026, 12, 14, 11, 0, 0), data.PublicTime);
            Assert.Equal("名古屋地方気象台", data.Jurisdiction);
            Assert.Equal(DateTime.Today, data.Day3Data.today);

            DAY3DATA day1 = data.Day3Data.vDay3[1];
            Assert.Equal("明日 15日(火)", day1.date);
            Assert.Equal("201", day1.weCode);
            Assert.Equal("曇り時々晴れ", day1.weathers);
            Assert.Equal("西の風", day1.winds);
            Assert.Equal("1メートル", day1.waves);
            Assert.Equal(new[] { "30", "40", "50", "60" }, day1.vPops);
            Assert.Equal("3", day1.temps.min);
            Assert.Equal("11", day1.temps.max);
            Assert.Equal(new[] { "-", "-", "10", "20" }, data.Day3Data.vDay3[0].vPops);
            Assert.Equal("-", data.Day3Data.vDay3[0].temps.min);
            Assert.Equal("313", data.Day3Data.vDay3[2].weCode);

            WEEKDATA week = data.WeekData.vDay8[3];
            Assert.Equal("17 (月)", week.date);
            Assert.Equal("300", week.weCode);
            Assert.Equal("雨", week.weathers);
            Assert.Equal("50", week.pops);
            Assert.Equal("C", week.reliability);
            Assert.Equal("13\n(11～15)", week.temperatur.max);
            Assert.Equal("3\n(1～5)", week.temperatur.min);
            // GetTemper picks one line of a two-line cell: 0 gives the value and 1 gives the
            // range.
            Assert.Equal("13", data.GetTemper(week.temperatur.max, 0));
            Assert.Equal("(1～5)", data.GetTemper(week.temperatur.min, 1));
            Assert.Equal("500", data.WeekData.vDay8[7].weCode);
            Assert.Equal("雪", data.WeekData.vDay8[6].weathers);
            Assert.Equal("-/-/10/20", data.WeekData.vDay8[0].pops);

            Assert.Equal("10～30", data.RAverage);
            Assert.Equal("1.2", data.TAverage.min);
            Assert.Equal("10.5", data.TAverage.max);
            // The overview and week paragraphs are joined with newlines, and each <br> also
            // becomes a newline.
            Assert.Equal("東海地方は晴れ。\n明日も晴れ。\n週の前半は晴れ。", data.Description);
        }

        [Fact]
        public void WithoutWaveRowReadsRainAndTemperatureFromTheRowsAbove()
        {
            var data = new WeatherData();

            Assert.True(data.Scraping(Page(DateTime.Today.Day, wave: false)));

            // A missing wave row leaves waves empty instead of failing the page.
            Assert.Equal("", data.Day3Data.vDay3[0].waves);
            Assert.Equal(new[] { "0", "10", "20", "30" }, data.Day3Data.vDay3[2].vPops);
            Assert.Equal("2", data.Day3Data.vDay3[2].temps.min);
            Assert.Equal("10", data.Day3Data.vDay3[2].temps.max);
        }

        [Fact]
        public void FirstDateNotTodayMovesTodayBackOneDay()
        {
            var data = new WeatherData();

            // Putting yesterday's day number in the first column makes Scraping move today back
            // one day.
            Assert.True(data.Scraping(Page(DateTime.Today.AddDays(-1).Day)));

            Assert.Equal(DateTime.Today.AddDays(-1), data.Day3Data.today);
        }

        [Fact]
        public void RejectsPageWithoutAllTablesOrBreadcrumb()
        {
            // Losing the last table, or losing the breadcrumb, each makes Scraping return false.
            Assert.False(new WeatherData().Scraping(Page(DateTime.Today.Day, tables: 7)));
            Assert.False(new WeatherData().Scraping(Page(DateTime.Today.Day, breadcrumb: false)));
        }
    }
}
