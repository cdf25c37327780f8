/*
 * Builds lists of address places with coordinates from two sources: a CSV file that LoadGeolonia
 * reads into vList, and a remote JSON API. GetIndexList stores the API's area-to-city index in
 * vIndex, and SearchData returns the town list for one area and city. FindIndex checks an area and
 * city pair against vIndex, so it can only return true after GetIndexList has filled that list.
 * Both network calls go through GetHtml, which turns any fetch failure into an empty string that
 * the parsers then treat as no data. The static vData table maps CSV header names to column
 * positions and is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace GeoSearch
{
    public class Geolonia
    {
        /// <summary>
        /// Column indexes are found by matching header names, so the CSV may list these columns in
        /// any order; idx stays -1 until the header holds the key. Each load resets the indexes
        /// first, so a header that lacks a column fails even after an earlier good load.
        /// </summary>
        private static DataItem[] vData =
        {
            new DataItem{ key = "都道府県コード", idx = -1 },
            new DataItem{ key = "都道府県名", idx = -1 },
            new DataItem{ key = "市区町村名", idx = -1 },
            new DataItem{ key = "大字町丁目名", idx = -1 },
            new DataItem{ key = "小字・通称名", idx = -1 },
            new DataItem{ key = "緯度", idx = -1 },
            new DataItem{ key = "経度", idx = -1 }
        };

        public List<Data> vList { get; private set; } = new List<Data>();
        public List<Local> vIndex { get; private set; } = new List<Local>();
        /// <summary>
        /// Returns false with msg set when the file can't be read or its header lacks a needed
        /// column; on an empty file no header is read, so the first key is reported missing. Rows
        /// are appended to vList, which is never cleared, so a second load adds to the rows of the
        /// first.
        /// </summary>
        public bool LoadGeolonia(string path, out string msg)
        {
            msg = string.Empty;
            foreach (DataItem di in vData)
            {
                di.idx = -1;
            }
            try
            {
                using System.IO.StreamReader sr = new System.IO.StreamReader(path, Encoding.UTF8);
                char[] ch = { '"' };
                int nParam = 0;
                // The first line is the header, and its field count becomes nParam, the smallest
                // field count a data row may have.
                if (0 <= sr.Peek())
                {
                    int idx = 0;
                    string[] item = sr.ReadLine().Split(',');
                    nParam = item.Length;
                    foreach (string it in item)
                    { 
                        foreach (DataItem di in vData)
                        {
                            // Trim(ch) strips surrounding double quotes, so quoted and bare header
                            // cells match the same key.
                            if (di.key == it.Trim(ch))
                            {
                                di.idx = idx;
                            }
                        }
                        idx++;
                    }
                }
                foreach (DataItem di in vData)
                {
                    if (di.idx < 0)
                    {
                        sr.Close();
                        msg = "項目：" + di.key + "が見つかりません";
                        return false;
                    }
                }
                while (0 <= sr.Peek())
                {
                    string[] st = sr.ReadLine().Split(',');
                    // A short row ends the load: msg describes the shortfall, the rows read so far
                    // stay in vList, and the method still returns true.
                    if (st.Length < nParam)
                    {
                        msg = string.Format("項目数が不足しています\n{0} < {1}", st.Length, nParam);
                        break;
                    }
                    int nId;
                    // Unparseable numbers fall back to 0, so a row with a blank code or coordinate
                    // still loads, with No, lat or lon set to 0.
                    if (!int.TryParse(st[vData[0].idx].Trim(ch), out nId))
                    {
                        nId = 0; 
                    }
                    // Town joins the fourth and fifth vData columns with no separator, so fields
                    // "A" and "B" give "AB", and an empty fifth field leaves only the fourth.
                    string town = st[vData[3].idx].Trim(ch) + st[vData[4].idx].Trim(ch);
                    double lat;
                    if (!double.TryParse(st[vData[5].idx].Trim(ch), out lat))
                    {
                        lat = 0;
                    }
                    double lon;
                    if (!double.TryParse(st[vData[6].idx].Trim(ch), out lon))
                    {
                        lon = 0;
                    }
                    vList.Add(new Data
                    {
                        No = nId,
                        Area = st[vData[1].idx].Trim(ch),
                        City = st[vData[2].idx].Trim(ch),
                        Town = town,
                        latitude = lat,
                        longitude = lon
                    });
                }
                sr.Close();
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any exception from the fetch yields an empty string, so callers see a failed request as
        /// empty text rather than as an error.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetHtml(string url)
        {
            string str;
            try
            {
                str = await ControlLibrary.Libs.GetHtmlData(url, null);
            }
            catch (Exception)
            {
                str = string.Empty;
            }
            return str;
        }
        /// <summary>
        /// Parses the index text by hand as area:[city,...] pairs. For {"A":["x","y"],"B":["z"]},
        /// the text before the first colon trims to A, the bracketed part splits on commas into x
        /// and y, and start then moves to the next key. A failed fetch gives empty text, so the
        /// loop never runs and the method returns true with nothing added. Entries are appended to
        /// vIndex without clearing it.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetIndexList()
        {
            string str = await GetHtml("https://geolonia.github.io/japanese-addresses/api/ja.json");
            try
            {
                char[] c = { ',' };
                char[] r = { '"', '{' };

                int start = 0;
                while (start < str.Length)
                {
                    Local local = new Local();

                    int nColon = str.IndexOf(':', start);
                    if (nColon < 0)
                    {
                        break;
                    }
                    local.area = str.Substring(start, nColon - start).Trim(r);

                    string city;
                    if (!ControlLibrary.Libs.GetText(out city, str.Substring(nColon), "[", "]"))
                    {
                        break;
                    }
                    foreach(string s in city.Split(c))
                    {
                        local.city.Add(s.Trim(r));
                    }
                    vIndex.Add(local);
                    // Adding 2 skips the closing bracket and the comma that follows it; after the
                    // last array this lands past the end of the text and ends the loop.
                    start = str.IndexOf(']', nColon) + 2;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Area and city are URL-encoded as UTF-8 path segments. Each element of the returned JSON
        /// array needs town, koaza, lat and lng; a missing or non-numeric field throws, and the
        /// results gathered up to that point are returned. No is never set here, so it stays 0.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Data>> SearchData(string area, string city)
        {
            string area2 = HttpUtility.UrlEncode(area, Encoding.UTF8);
            string city2 = HttpUtility.UrlEncode(city, Encoding.UTF8);
            string url = "https://geolonia.github.io/japanese-addresses/api/ja/" + area2 + "/" + city2 + ".json";
            string str = await GetHtml(url);

            List<Data> vResult = new List<Data>();
            try
            {
                dynamic json = Codeplex.Data.DynamicJson.Parse(str);

                foreach (var v in json)
                {
                    vResult.Add(
                        new Data
                        {
                            Area = area,
                            City = city,
                            Town = string.Format("{0}{1}", v.town, v.koaza),
                            latitude = (double)v.lat,
                            longitude = (double)v.lng
                        }
                       );
                }
            }
            catch (Exception) { return vResult; }

            return vResult;
        }
        /// <summary>
        /// Uses exact string matches on both values, so the result only reflects what GetIndexList
        /// has put in vIndex.
        /// </summary>
        public bool FindIndex(string area, string city)
        {
            Local local = vIndex.Find(n => n.area == area);
            if (local == null)
            {
                return false;
            }
            return 0 <= local.city.FindIndex(n => n == city);
        }

        /// <summary>
        /// Holds one place record. local joins Area, City and Town with hyphens, and ToString shows
        /// that value with No and the coordinates.
        /// </summary>
        public class Data
        {
            public int No { get; set; }
            public string Area { get; set; }
            public string City { get; set; }
            public string Town { get; set; }
            public string local { get { return Area + "-" + City + "-" + Town; } }
            public double latitude { get; set; }
            public double longitude { get; set; }

            public static int gridType { get { return 2; } }
            public override string ToString()
            {
                return string.Format("No:{0} Area:{1} Lat:{2} Lon:{3}", No, local, latitude, longitude);
            }
        }
        /// <summary>
        /// Holds one index entry, an area and its city names; the constructor creates the list
        /// empty so that Add works at once.
        /// </summary>
        public class Local
        {
            public string area { get; set; }
            public List<string> city { get; set; }
            public Local()
            {
                city = new List<string>();
            }
        }
        /// <summary>
        /// Pairs a CSV header name with the column position found for it; -1 means the column was
        /// not found.
        /// </summary>
        public class DataItem
        {
            public string key;
            public int idx;
        }
    }
}
