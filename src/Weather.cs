using System;
using System.Collections.Generic;

namespace WeatherBoard
{
	public class GEOMETRY
	{
		public int code;
		public double latitude;
		public double longitude;
		/// <summary>
		/// Code is always zero-padded to seven digits; for example 1234 gives "0001234". Negative
		/// values are not padded this way.
		/// </summary>
		public string Code { get { return string.Format("{0:D7}", code); } }
	}

	/// <summary>
	/// 地点
	/// </summary>
	public class PLACECODE
	{
		public string place;
		public string code;
	}

	/// <summary>
	/// 地区
	/// </summary>
	public class REGIONDATA
	{
		public string region;
		public string code;
		/// <summary>
		/// Places within this region.
		/// </summary>
		public List<PLACECODE> v;
	}

	/// <summary>
	/// 地域のデータ
	/// </summary>
	public class LOCATION
	{
		public string area;
		public string prefecture;
		public string city;
	}

	/// <summary>
	/// 気温
	/// </summary>
	public class TEMPERATURE
	{
		public string min; // 最低気温
		public string max; // 最高気温
	}

	/// <summary>
	/// 3日天気データ
	/// </summary>
	public class DAY3DATA
	{
		public string date; // 日時 ISO8601
		public string weCode; // 天気コード
		public string weathers; // 天気文 晴れ のち 曇り
		public string winds; // 風
		public string waves; // 波
		/// <summary>
		/// Always four entries, created empty; readers may index 0–3 without null checks.
		/// </summary>
		public string[] vPops; // 降水確率
		public TEMPERATURE temps; // 気温
		/// <summary>
		/// Temperatures start as an empty object, so min and max can be read without a null check
		/// even when no data was filled in.
		/// </summary>
		public DAY3DATA()
		{
			vPops = new string[] { "", "", "", "" };
			temps = new TEMPERATURE();
		}
	}

	/// <summary>
	/// 3日天気
	/// </summary>
	public class DAY3WEATHER
	{
		/// <summary>
		/// Fixed at three days; today is when the object was made, not when the data was issued.
		/// </summary>
		public DAY3DATA[] vDay3;
		public DateTime today;
		public DAY3WEATHER()
		{
			vDay3 = new DAY3DATA[] { new DAY3DATA(), new DAY3DATA(), new DAY3DATA() };
			today = DateTime.Today;
		}
	}

	/// <summary>
	/// 1週間天気データ
	/// </summary>
	public class WEEKDATA
	{
		public string date; // ISO8601
		public string weCode; // 天気コード
		public string weathers; // 天気文
		public string pops; // 降水確率
		public string reliability; // 天気の信頼度
		public TEMPERATURE temperatur; // 気温
		public WEEKDATA()
		{
			temperatur = new TEMPERATURE();
		}
	}

	/// <summary>
	/// 1週間天気
	/// </summary>
	public class WEEKWEATHER
	{
		/// <summary>
		/// Always eight entries, each created in advance with its temperature object.
		/// </summary>
		public WEEKDATA[] vDay8;
		public WEEKWEATHER()
		{
			vDay8 = new WEEKDATA[8];
			for (int i = 0; i < vDay8.Length; ++i) {
				vDay8[i] = new WEEKDATA();
			}
		}
	}

	/// <summary>
	/// 天気総合データ
	/// </summary>
	public class WEATHERJSON
	{
		public string Title; // データのグループを識別する名称 	「府県天気概況」
		public string Description; // データを人が読んで分かる文章で表現したもの 	「近畿地方は冬型の気圧配置で、晴れ。奈良県は晴れて、空気の乾燥注意報を発表」
		public string Jurisdiction; // 管掌する気象台名 	(大阪管区気象台)
		public string RAverage; // 地域の平均最大降水確率
		public DateTime PublicTime; // 発表日時(ISO8601)
		public LOCATION Location; // 地域のデータ (②m48パラメータからの逆引き）
		public REGIONDATA Region; // 地方
		public PLACECODE Place; // 市町村
		public DAY3WEATHER Day3Data; // 根幹天気データ (偶数番目)
		public WEEKWEATHER WeekData; // 週間天気データ (奇数番目）
		public TEMPERATURE TAverage; // 地域の平均気温
		/// <summary>
		/// Every nested object is created up front, so a partly filled forecast never holds null
		/// sections.
		/// </summary>
		public WEATHERJSON()
		{
			Location = new LOCATION();
			Region = new REGIONDATA();
			Place = new PLACECODE();
			Day3Data = new DAY3WEATHER();
			WeekData = new WEEKWEATHER();
			TAverage = new TEMPERATURE();
		}
	}
}
