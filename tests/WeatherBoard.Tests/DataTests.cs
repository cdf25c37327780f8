/*
 * Checks the loaders the weather board depends on: the embedded place list read through
 * WebData.GeoList, Geolonia's parsing of an address CSV into vList and its vIndex lookup, and
 * Libs.CheckValue turning saved setting text back into typed values. xUnit builds a new test class
 * instance for every test, so each Geolonia test gets its own temp file. Csv overwrites that file
 * on each call, and Dispose deletes it.
 */
using System;
using System.IO;
using ControlLibrary;
using GeoSearch;
using WeatherBoard;
using Xunit;

namespace WeatherBoard.Tests
{
    /// <summary>
    /// The place coordinates that the rain-radar, risk-map and river jobs look up.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void EmbeddedListFindsPlacesBySevenDigitCode()
        {
            // LoadGeometry is called on a throwaway instance, but the places are then read through
            // the static WebData.GeoList.
            Assert.True(new WebData().LoadGeometry());

            // Code is the seven-digit text form. The ranges only loosely bound the city; they are
            // not exact values.
            GEOMETRY nagoya = WebData.GeoList.Find(n => n.Code == "2310000");
            Assert.NotNull(nagoya);
            Assert.InRange(nagoya.latitude, 35.0, 35.3);
            Assert.InRange(nagoya.longitude, 136.8, 137.0);
            // 札幌市 0110000 is stored as the number 110000.
            Assert.NotNull(WebData.GeoList.Find(n => n.code < 1000000 && n.Code == "0110000"));
        }
    }

    /// <summary>
    /// GeoSearch.Geolonia's address CSV and its area/city index.
    /// </summary>
    public class GeoloniaTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the empty file at once, so the test instance owns one file from
        /// construction until Dispose.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_path);
        }

        /// <summary>
        /// Replaces the whole temp file on every call, so a second call in the same test discards
        /// the first CSV.
        /// </summary>
        private string Csv(params string[] lines)
        {
            File.WriteAllLines(_path, lines);
            return _path;
        }

        /// <summary>
        /// The seven columns are in a shuffled order, so the loader must locate each column by its
        /// header name.
        /// </summary>
        private const string Header = "\"緯度\",\"都道府県名\",\"経度\",\"市区町村名\",\"小字・通称名\",\"大字町丁目名\",\"都道府県コード\"";

        [Fact]
        public void ReadsColumnsByHeaderNameInAnyOrder()
        {
            var geo = new Geolonia();

            // The second row has non-numeric latitude text. The asserts below show it is read as 0
            // and does not fail the load.
            Assert.True(geo.LoadGeolonia(Csv(Header,
                "\"35.68\",\"東京都\",\"139.76\",\"千代田区\",\"\",\"丸の内一丁目\",\"13\"",
                "\"北緯\",\"愛知県\",\"136.9\",\"名古屋市中区\",\"南\",\"栄\",\"23\""), out string msg));

            Assert.Equal("", msg);
            Assert.Equal(2, geo.vList.Count);
            // No is taken from the 都道府県コード column. local joins prefecture, city and 大字 with
            // hyphens and leaves out the empty 小字. Town puts 大字 before 小字, so 栄 and 南 become 栄南.
            Geolonia.Data first = geo.vList[0];
            Assert.Equal(13, first.No);
            Assert.Equal("東京都-千代田区-丸の内一丁目", first.local);
            Assert.Equal(35.68, first.latitude);
            Assert.Equal(139.76, first.longitude);
            Assert.Equal("栄南", geo.vList[1].Town);
            Assert.Equal(0, geo.vList[1].latitude);
        }

        [Fact]
        public void MissingColumnFailsEvenAfterAGoodLoad()
        {
            var geo = new Geolonia();
            // The first file is a header with no rows. The second load proves that a missing
            // column is still reported after an earlier success.
            Assert.True(geo.LoadGeolonia(Csv(Header), out _));

            Assert.False(geo.LoadGeolonia(Csv("\"緯度\",\"都道府県名\",\"経度\",\"市区町村名\",\"大字町丁目名\",\"都道府県コード\""), out string msg));

            Assert.Contains("小字・通称名", msg);
        }

        [Fact]
        public void ShortRowStopsReadingAndKeepsTheRowsBefore()
        {
            var geo = new Geolonia();

            // These rows are unquoted. The middle row has only three fields, so reading stops
            // there and the call still returns true. The first row stays in vList, and the third
            // row is never reached.
            Assert.True(geo.LoadGeolonia(Csv(Header,
                "35.68,東京都,139.76,千代田区,,丸の内一丁目,13",
                "35.1,愛知県,136.9",
                "35.2,愛知県,136.9,名古屋市,,栄,23"), out string msg));

            Assert.Single(geo.vList);
            Assert.StartsWith("項目数が不足しています", msg);
        }

        [Fact]
        public void FindIndexNeedsTheAreaAndCityPair()
        {
            // vIndex is filled by hand with one Local that holds an area and its city list.
            var geo = new Geolonia();
            var tokyo = new Geolonia.Local { area = "東京都" };
            tokyo.city.Add("千代田区");
            geo.vIndex.Add(tokyo);

            // Only a matching area and city in the same entry count as found.
            Assert.True(geo.FindIndex("東京都", "千代田区"));
            Assert.False(geo.FindIndex("東京都", "中区"));
            Assert.False(geo.FindIndex("愛知県", "千代田区"));
        }
    }

    /// <summary>
    /// What Settings.SaveSetting and WriteXmlWin write with string.Format reads back through
    /// Libs.CheckValue, as Settings.GetSettings and ReadXmlWin read it.
    /// </summary>
    public class SettingsValueTests
    {
        [Fact]
        public void WrittenValuesReadBack()
        {
            // Each value is written the way the settings code formats it. It is read back with a
            // fallback of the same type, and that fallback type picks the overload.
            Assert.Equal(10402, Libs.CheckValue(string.Format("{0}", 10402), 0));
            Assert.True(Libs.CheckValue(string.Format("{0}", true), false));
            // The f format rounds 1.234 to 1.23, which is the value that reads back.
            Assert.Equal(1.23, Libs.CheckValue(string.Format("{0:f}", 1.234), 1.0));
            Assert.Equal("2310000", Libs.CheckValue(string.Format("{0}", "2310000"), "230000"));
            // DPoint goes through its own string form and back. A failed parse would show the (-1,
            // -1) fallback.
            DPoint pos = Libs.CheckValue(string.Format("{0}", new DPoint(-8, 1200)), new DPoint(-1, -1));
            Assert.Equal(-8, pos.x);
            Assert.Equal(1200, pos.y);
        }

        [Fact]
        public void BadOrEmptyTextKeepsTheFallback()
        {
            // Text that does not parse, including the empty string, returns the fallback
            // unchanged.
            Assert.Equal(5, Libs.CheckValue("x5", 5));
            Assert.Equal(5, Libs.CheckValue("", 5));
            Assert.True(Libs.CheckValue("yes", true));
            Assert.Equal(1.5, Libs.CheckValue("", 1.5));
            Assert.Equal("230000", Libs.CheckValue("", "230000"));
            // A single number is not a point, so both fallback coordinates stay.
            DPoint pos = Libs.CheckValue("12", new DPoint(3, 4));
            Assert.Equal(3, pos.x);
            Assert.Equal(4, pos.y);
        }
    }
}
