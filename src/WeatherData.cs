/*
 * Holds one location's forecast. Scraping cuts a forecast HTML page into tables at "<table" and
 * rows at "<tr", then copies the three-day and weekly values, the publish time, the area and place
 * names and the summary text into PublicTime, Day3Data, WeekData and related members. LoadPlace
 * switches PlaceList to one region taken from RegionCode, saves the chosen place code in settings
 * and then runs the caller's loader. The remaining helpers format the stored strings: GetTemper
 * splits multi-line temperature cells, MaxTemper and MinTemper add labels, and TalkingData builds
 * a spoken sentence for one weekly day.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace WeatherBoard {
    public class WeatherData : WEATHERJSON {
        // 天気情報のページヘダに記載してる地域名と場所名
        public string AreaName { get; private set; }
        public string LocalName { get; private set; }

        // 指定地域を与えられたら、周辺地域と場所の情報を全て置き換える
        public List<REGIONDATA> RegionCode { get; private set; } = new List<REGIONDATA>();
        /// <summary>
        /// Refilled by LoadPlace from the matching region; it stays empty until then.
        /// </summary>
        public List<PLACECODE> PlaceList { get; private set; } = new List<PLACECODE>();
        
        // エラー送信判断用
        public bool IsError { set; get; } = false;

        // 天気情報の抽出も行う
        // 指定地域を与えられたら、周辺地域と場所の情報を全て置き換える
        public bool LoadPlace(string area,string code,Func<bool> func) {
            // The region is matched by exact code; an unknown area returns false before PlaceList
            // is touched, so the previous list survives.
            REGIONDATA region=RegionCode.Find(n => n.code == area);
            if(region == null) {
                return false;
            }

            // The list is cleared even when the region has no places, which leaves PlaceList empty
            // and returns false without calling func.
            PlaceList.Clear();
            bool flg = false;
            foreach( PLACECODE place in region.v ) {
                // flg only records whether the requested place exists in this region; the loop
                // still copies every place.
                if(place.code == code) {
                    flg= true;
                }
                PlaceList.Add(place);
            }
            if(0 < PlaceList.Count) {
                // A place code not found in the region falls back to the region's first place, so
                // the saved setting names a place from this list; asking for a code from another
                // region saves PlaceList[0].code.
                Properties.Settings.Default.LocalCode = flg ? code : PlaceList[0].code;
                // The result is whatever func returns, so loading success is decided by the
                // caller's callback, after the setting is already saved.
                return func();
            }

            return false;
        }

        //
        // Webデータからの切り出し処理
        //

        // 公表時刻の漢字を除いて DateTime へ変換する
        private DateTime ToDateTime(string dtime) {
            // Null or empty text yields today's date at midnight instead of a parse attempt.
            if(string.IsNullOrEmpty(dtime)) {
                return DateTime.Today;
            }
            int stt=0;
            int year, month, day;
            int hour;

            // Each part is the number between the previous marker and the next one of 年, 月, 日, 時,
            // read in that order. A missing marker makes IndexOf return -1 and Substring throw;
            // that, a non-number or an impossible date all land in the catch.
            try {
                // year
                int ed = dtime.IndexOf("年", stt);
                year = int.Parse(dtime.Substring(stt, ed-stt));
                stt = ed + 1;

                // month
                ed = dtime.IndexOf("月", stt);
                month = int.Parse(dtime.Substring(stt, ed - stt));
                stt = ed + 1;

                // day
                ed = dtime.IndexOf("日", stt);
                day = int.Parse(dtime.Substring(stt, ed - stt));
                stt = ed + 1;

                // hour
                ed = dtime.IndexOf("時", stt);
                hour = int.Parse(dtime.Substring(stt, ed - stt));
                stt = ed + 1;

                return new DateTime(year,month,day,hour,0,0);
            }
            catch {
            }

            // Every parse failure returns this fixed date rather than an exception; on success
            // minutes and seconds are always zero.
            return new DateTime(1958, 4, 26);
        }

        // 
        // この関数から呼び出す
        // 天気情報抽出 Json 結果を応答する
        //
        public bool Scraping(string html) {
            // <td/<th の代わりに<帯で区切る
            string[] delimit = new string[] { "<table" };
            // Cutting at "<table" puts the breadcrumb in Arys[0], the publish header in Arys[1],
            // the three-day table in Arys[2], its summary in Arys[5], the weekly table in Arys[7]
            // and its summary in Arys[8]; fewer than nine pieces fails the whole parse.
            string[] Arys =html.Split(delimit, StringSplitOptions.RemoveEmptyEntries);

            if( Arys.Length < 9) {
                return false;
            }

            string str;
            // From the breadcrumb list, the last link item gives the area name and the last item
            // of any kind gives the place name.
            if (!ControlLibrary.Libs.GetText(out str, Arys[0], "contents-area-breadcrumb\">", "</ul")) {
                return false;
            }

            string tmp = "";
            int indx=str.LastIndexOf("<li><a>");
            // If no link item is found, AreaName keeps its previous value; if one is found but its
            // text cannot be cut out, AreaName becomes empty.
            if( 0 < indx) {
                if( !ControlLibrary.Libs.GetText(out tmp , str.Substring(indx), "<a>","</a")) {
                    tmp = "";
                }
                AreaName = tmp;
            }
            indx = str.LastIndexOf("<li>");
            if (0 < indx) {
                if (!ControlLibrary.Libs.GetText(out tmp, str.Substring(indx), ">", "<")) {
                    tmp = "";
                }
                // The page-title suffix is removed so only the place name remains.
                LocalName = tmp.Replace("の天気予報", "");
            }

            //
            // 本日と天気概況
            if (!ControlLibrary.Libs.GetText(out str, Arys[1], "contents-header\">", "/th")) {
                return false;
            }
            // Text up to the first full-width space is the publish time; the text between the
            // first two full-width spaces goes into Jurisdiction.
            ControlLibrary.Libs.GetText(out tmp, str, ">", "　");
            PublicTime = ToDateTime(tmp);

            ControlLibrary.Libs.GetText(out Jurisdiction, str, "　", "　");

            // そらマーク
            // 0行目:日付、次の行から行番号を+１して活用
            delimit=new string[] {"<tr"};
            // Three-day rows: week[2] dates, week[3] icons, week[4] weather text, week[5] wind,
            // week[6] waves when present, then precipitation and, three rows further,
            // temperatures.
            string[] week = Arys[2].Split(delimit, StringSplitOptions.RemoveEmptyEntries);
            if (week.Length < 11) {
                return false;
            }

            // 日付
            string[] thDelimit = new string[] { "<th" };
            string[] s =week[2].Split(thDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length < 4) {
                return false;
            }
            string[] date = new string[] { "","","" };
            indx = 0;
            // s[0] and s[1] come before the day headers, so days 0 to 2 start at s[2]; a <br>
            // inside a header becomes a space.
            for (int i = 2; i < s.Length; i += 1, indx++) {
                if( ControlLibrary.Libs.GetText(out tmp, s[i],">", "</th") ) {
                    date[indx] = tmp.Replace("<br>", " ");
                }
            }

            // 次週の日判断用
            ControlLibrary.Libs.GetText(out tmp, date[0], " ", "日");
            // Day3Data.today starts as the machine's date and moves back one day when the first
            // header's day number, read between its first space and 日, differs; a header day of 13
            // on the 14th makes it the 13th.
            DateTime today = DateTime.Today;
            Day3Data.today = today;
            if (int.TryParse(tmp,out int day) ) {
                if( day != today.Day ) {
                    // この日付と一致しないなら、昨日として補正する
                    Day3Data.today = today.AddDays(-1);
                }
            }

            // 天気マーク
            string[] tdDelimit = new[] { "<td" };
            string[] col_weather = week[3].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather.Length < 3) {
                return false;
            }
            string[] weCode = new string[] { "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                // The icon code is the file name between src="img/ and .svg; a cell without an
                // icon leaves an empty code.
                if( !ControlLibrary.Libs.GetText(out weCode[indx], col_weather[i], "src=\"img/", ".svg\"") ) {
                    weCode[indx] = "";
                }
            }

            // 天気概要
            col_weather = week[4].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather.Length < 3) {
                return false;
            }
            string[] tenki = new string[] { "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out tenki[indx], col_weather[i], ">", "<")) {
                    tenki[indx] = "";
                }
            }

            // 風
            col_weather = week[5].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather.Length < 3) {
                return false;
            }
            string[] kaze = new string[] { "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out kaze[indx], col_weather[i], ">", "<")) {
                    kaze[indx] = "";
                }
            }

            // 波
            int fst = 7;
            string[] nami = new string[] { "", "", "" };
            // Only some places have a wave row. When week[6] mentions 波 it is parsed and later
            // rows shift down by one, so precipitation moves from row 7 to 8 and temperatures from
            // 10 to 11; otherwise waves stay empty strings.
            if( 0 < week[6].IndexOf("波")) {
                col_weather = week[6].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
                if (col_weather.Length < 3) {
                    return false;
                }
                indx = 0;
                for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                    if (!ControlLibrary.Libs.GetText(out nami[indx], col_weather[i], ">", "<")) {
                        nami[indx] = "";
                    }
                }
                fst = 8;
            }

            // 降水確率
            col_weather = week[fst].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather.Length < 8) {
                return false;
            }
            // Twelve slots hold four precipitation cells per day for three days in page order; day
            // i later reads slots i*4 to i*4+3, so day 1 uses 4 to 7.
            string[] joinrai = new[] { "", "", "", "", "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out joinrai[indx], col_weather[i], ">", "<")) {
                    joinrai[indx] = "";
                }
            }

            // 気温
            col_weather = week[fst+3].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather.Length < 5) {
                return false;
            }
            // Six slots hold a minimum then a maximum per day; day i reads kion[i*2] as min and
            // kion[i*2+1] as max.
            string[] kion = new string[] { "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out kion[indx], col_weather[i], ">", "<")) {
                    kion[indx] = "";
                }
            }

            // 気象概況
            if (!ControlLibrary.Libs.GetText(out str, Arys[5], "forecast-sentence\">", "</td")) {
                str = "";
            }
            // Text after the eight-character header"> marker is kept, dropping a leading heading;
            // paragraph tags are removed and <br> becomes a newline.
            indx = str.IndexOf("header\">");
            if ( 0 < indx) {
                str = str.Substring(indx + 8);
            }
            // The trailing newline separates this three-day text from the weekly text appended at
            // the end of the method.
            Description = str.Replace("<p>", "").Replace("<br>", "\n").Replace("</p>", "").Trim() + "\n";

            // 天気用データへ代入する
            for (int i = 0; i < 3; i++) {
                // Day entries are written only after every three-day row parsed, so a failure
                // above leaves them as before, although the names, PublicTime, Jurisdiction and
                // Day3Data.today may already be updated.
                Day3Data.vDay3[i].date=date[i];
                Day3Data.vDay3[i].weCode=weCode[i];
                Day3Data.vDay3[i].weathers=tenki[i];

                Day3Data.vDay3[i].winds=kaze[i];
                Day3Data.vDay3[i].waves=nami[i];
                for(int j=0;j<4;++j) {
                    Day3Data.vDay3[i].vPops[j]=joinrai[i*4+j];
                }
                Day3Data.vDay3[i].temps.min=kion[i*2];
                Day3Data.vDay3[i].temps.max=kion[i*2+1];
            }

            //
            // 週間予報
            //
            week = Arys[7].Split(delimit, StringSplitOptions.RemoveEmptyEntries);
            // Weekly rows: week[2] dates, week[3] weather, week[4] precipitation, week[5]
            // reliability, week[6] and week[7] two temperature rows, and week[11] the averages.
            if (week.Length < 12) {
                return false;
            }
            s = week[2].Split(thDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length < 9) {
                return false;
            }
            indx = 0;
            string[] Day8 = new[] {"","","","","","","",""};
            // As in the three-day table, the eight day headers start at s[2].
            for (int i = 2; i < s.Length; i +=1, indx++) {
                if (ControlLibrary.Libs.GetText(out str, s[i], ">", "</th") ) {
                    Day8[indx] = str.Replace("<br>", " ");
                }
            }

            string[] divDelimit = new[] { "<div" };
            // Weather cells are split on "<td", one slot a day; the icon and the text may sit in
            // separate divs inside one cell, so the text is the first non-empty one of its divs.
            string[] col_weather8 = week[3].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather8.Length < 8) {
                return false;
            }
            string[] weCode8 = new[] { "", "", "", "", "", "", "", "" };
            string[] weat8 = new[] { "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather8.Length; i += 1, indx++) {
                foreach (string s1 in col_weather8[i].Split(divDelimit, StringSplitOptions.RemoveEmptyEntries)) {
                    // The search stops at the first div with non-empty text, so an icon-only div
                    // before the text is skipped.
                    if (ControlLibrary.Libs.GetText(out weat8[indx], s1, ">", "<") && 0 < weat8[indx].Length) {
                        break;
                    }
                }
                // Weekly icons use the prefix ./img/, unlike the img/ prefix of the three-day
                // table.
                if( !ControlLibrary.Libs.GetText(out weCode8[indx], col_weather8[i], "src=\"./img/",".svg\"")) {
                    weCode8[indx] = "";
                }
            }
            col_weather8 = week[4].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather8.Length < 8) {
                return false;
            }
            string[] pops8 = new[] { "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather8.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out pops8[indx], col_weather8[i], ">", "<")) {
                    pops8[indx] = "";
                }
            }
            col_weather8 = week[5].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather8.Length < 8) {
                return false;
            }
            string[] reliability8 = new[] { "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather8.Length; i += 1, indx++) {
                if (!ControlLibrary.Libs.GetText(out reliability8[indx], col_weather8[i], ">", "<")) {
                    reliability8[indx] = "";
                }
            }
            col_weather8 = week[6].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather8.Length < 8) {
                return false;
            }
            string[] temp8 = new[] { "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather8.Length; i += 1, indx++) {
                // Each div's text in a temperature cell becomes one line, so a cell can hold
                // several values separated by newlines; GetTemper later picks the first line or
                // the rest.
                string[] col = col_weather8[i].Split(divDelimit, StringSplitOptions.RemoveEmptyEntries);
                str = "";
                foreach( string s1 in col ) {
                    string s2;
                    if( ControlLibrary.Libs.GetText(out s2, s1, ">", "<") ) {
                        str += s2 + "\n";
                    }
                }
                temp8[indx] = str.TrimEnd();
            }
            col_weather8 = week[7].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if (col_weather8.Length < 8) {
                return false;
            }
            string[] temp9 = new[] { "", "", "", "", "", "", "", "" };
            indx = 0;
            for (int i = 1; i < col_weather8.Length; i += 1, indx++) {
                string[] col = col_weather8[i].Split(divDelimit, StringSplitOptions.RemoveEmptyEntries);
                str = "";
                foreach (string s1 in col) {
                    string s2;
                    if (ControlLibrary.Libs.GetText(out s2, s1, ">", "<")) {
                        str += s2 + "\n";
                    }
                }
                temp9[indx] = str.TrimEnd();
            }
            // The two rows are interleaved so temp10[2i] comes from row 6 and temp10[2i+1] from
            // row 7; day 3 then takes its max from temp10[6] and its min from temp10[7].
            string[] temp10 = new string[16];
            indx = 0;
            for (int i = 0; i < temp9.Length; i += 1, indx += 2) {
                temp10[indx] = temp8[i];
                temp10[indx + 1] = temp9[i];
            }

            // 天気用データへ代入する
            for (int i = 0; i < 8; i++) {
                WeekData.vDay8[i].date = Day8[i];
                WeekData.vDay8[i].weCode = weCode8[i];
                WeekData.vDay8[i].weathers = weat8[i];
                WeekData.vDay8[i].pops = pops8[i];
                WeekData.vDay8[i].reliability = reliability8[i];
                WeekData.vDay8[i].temperatur.max = temp10[i*2];
                WeekData.vDay8[i].temperatur.min = temp10[i*2+1];
            }

            // 降水・気温の平均、取得日付リストの切り出し
            col_weather8 = week[11].Split(tdDelimit, StringSplitOptions.RemoveEmptyEntries);
            if ( col_weather8.Length < 5) {
                return false;
            }
            // Column 2 is the precipitation average, columns 3 and 4 the minimum and maximum
            // temperature averages; a missing temperature becomes "-", which MaxTemper and
            // MinTemper return without labels, while a missing precipitation average becomes
            // empty.
            if( !ControlLibrary.Libs.GetText(out string rave, col_weather8[2], ">", "<")) {
                rave = "";
            }
            RAverage = rave;
            if( !ControlLibrary.Libs.GetText(out string tmin, col_weather8[3], ">", "<") ) {
                tmin = "-";
            }
            TAverage.min = tmin;
            if( !ControlLibrary.Libs.GetText(out string tmax, col_weather8[4], ">", "<") ) {
                tmax = "-";
            }
            TAverage.max = tmax;

            if (!ControlLibrary.Libs.GetText(out str, Arys[8], "forecast-sentence\">", "</td")) {
                str = "";
            }
            indx = str.IndexOf("header\">");
            if (0 < indx) {
                str = str.Substring(indx + 8);
            }
            // The weekly summary is appended after the three-day one, with the same tag cleanup.
            Description += str.Replace("<p>", "").Replace("<br>", "\n").Replace("</p>", "").Trim();

            // 処理終了
            return true;
        }

        //
        // データ取得後の処理
        //

        // 天気マークの取得
        public string GetImageURL(string code) {
            // The code is placed between a fixed base address and .svg; an empty code still yields
            // an address.
            return "https://www.jma.go.jp/bosai/forecast/img/"+code+".svg";
        }

        // データ抽出 
        //   no=0:改行より前 , それ以外:改行より後
        public string GetTemper(string str , int no=0) {
            // Only the first newline splits; text without one is returned whole for any no, and
            // with no other than 0 everything after the first newline is kept, including further
            // newlines.
            int x = str.IndexOf("\n");
            if( x < 0 ) {
                return str;
            }
            if( 0==no ) {
                return str.Substring(0,x);
            }
            return str.Substring(x+1);
        }

        // MAX最高気温
        public string MaxTemper(string max) {
            // Only the first line is kept; "-" marks a missing value and comes back unlabelled,
            // otherwise it is wrapped in App.MAXTEMP and App.TEMPERA.
            max = GetTemper(max, 0);
            if( "-" == max) {
                return max;
            }
            return App.MAXTEMP + max + App.TEMPERA;
        }

        // MIN最低気温
        public string MinTemper(string min) {
            // Same rule as MaxTemper, with the minimum label.
            min = GetTemper(min, 0);
            if ( "-" == min ) {
                return min;
            }
            return App.MINTEMP + min + App.TEMPERA;
        }

        // 追加機能
        //   読み上げ言葉用
        //   天気 降水確率 気温 信頼度
        public string TalkingData(WEEKDATA day , DateTime date) {
            // 指定日が取得日を超えていたら無効
            if (day.date == "") {
                // An empty date marks a day with no data, and then no speech text is produced at
                // all.
                return "";
            }

            // 気温
            string temper = "";
            string max = GetTemper(day.temperatur.max);
            if ("-" != max) {
                // Each temperature goes on its own line, and a space in the labelled text becomes
                // " は " so it reads as a sentence; a "-" value adds nothing.
                temper += "\n" + MaxTemper(max).Replace(" "," は ");
            }
            string min = GetTemper(day.temperatur.min);
            if ("-" != min) {
                temper += "\n" + MinTemper(min).Replace(" ", " は ");
            }

            // 降水確率
            string pops = day.pops;
            // Only text with a slash after its first character counts as several values: "10/20/-"
            // gives 10 and 20 and reads as a range from 10 to 20, one distinct number reads alone,
            // and only "-" or non-numbers give "-", which drops the precipitation line.
            int x = day.pops.LastIndexOf("/");
            if(0 < x ) {
                // 最大と最小の間にする
                string[] s = day.pops.Split('/');
                var rai = new List<int>();
                foreach( string s1 in s) {
                    if( "-" != s1 && int.TryParse(s1, out int val)) {
                        rai.Add(val);
                    }
                }
                pops = "-";
                if( 0 < rai.Count) {
                    int max1 = rai.Max();
                    int min1 = rai.Min();
                    if ( max1 != min1 ) {
                        pops = $"{min1}{App.PERCENT} から {max1}";
                    } else {
                        pops = $"{min1}";
                    }
                }
            }
            // App.PERCENT is added after the last number here, so a range carries it after both
            // ends.
            string strJoin= "-" != pops  ? $"\n{App.RAINPAR}は {pops}{App.PERCENT}" : "";

            // 信頼度
            string strTyrai = "-" != day.reliability ? $"\n信頼度は {day.reliability} " : "";

            // The date uses the current culture's short weekday name, and the sentence ends with
            // でしょう。 after the last item present.
            return $"{this.AreaName}の天気\n{date:M月d日(ddd)}は、{day.weathers}{temper}" + strJoin + strTyrai + "でしょう。";
        }
    }
}
