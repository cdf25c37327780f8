/*
 * Keeps the application's settings in one shared Settings instance and persists them to an XML
 * file under App.WorkPath, named after the area and local codes. SaveSetting writes a root element
 * holding one child per scalar setting, then a WinParam block of WindowParam records, then
 * sections written by App.VListen and VoiceSetDlg. LoadSetting scans for that root element and
 * hands the reader to GetSettings, which dispatches on element names and passes nested blocks to
 * ReadXmlWin or to the voice classes. WindowParam records are keyed by board type and index, and
 * GetParam finds or creates them. A load that throws sets Recovery.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace WeatherBoard.Properties
{
	using ControlLibrary;

	/// <summary>
	/// One saved window state, identified by board type plus index, with position, scale rate,
	/// shown flag, transparency flag and opacity.
	/// </summary>
	public class WindowParam
	{
		public BoardType _type;
		public int _index;
		public DPoint _pos;
		public double _rate;
		public bool _disp;
		public bool _trans;
		public int _opaci;

		/// <summary>
		/// Defaults give an _Unknown type, index 0, position (-1,-1), rate 1, hidden, opaque flag
		/// off and opacity 0; ReadXmlWin relies on these values for any field missing from a Param
		/// element.
		/// </summary>
		public WindowParam( BoardType type = BoardType._Unknown, int index = 0, int x = -1, int y = -1, double rate = 1, bool disp = false, bool trans = false, int opaci = 0 )
		{
			_type = type;
			_index = index;
			_pos.x = x;
			_pos.y = y;
			_rate = rate;
			_disp = disp;
			_trans = trans;
			_opaci = opaci;
		}

		/// <summary>
		/// The rate is passed by reference so BoardControl.VerifyScale can adjust it in place. The
		/// method returns the same object so it can be used inline when adding to WinList.
		/// </summary>
		public WindowParam Verify()
		{
			BoardControl.VerifyScale( ref _rate );
			return this;
		}
	}

	/// <summary>
	/// ダイヤログ間のやりとりで利用
	/// </summary>
	internal sealed class Settings : ControlLibrary.ViewModelBase
    {
		/// <summary>
		/// 設定情報をXMLに保存するときのキー値
		/// </summary>
		const string SETTINGKEY = "Settings3";
		/// <summary>
		/// XML情報のバージョン
		/// </summary>
		int Version = 0;

		/// <summary>
		/// ディフォルトのインスタンス
		/// </summary>
		private static Settings defaultInstance = new Settings();

			/// <summary>
			/// ディフォルトの値
			/// </summary>
			public static Settings Default
		{
			// Every caller gets the single instance created when the type is initialised, so
			// changes made through Default are seen everywhere.
			get
			{
				return defaultInstance;
			}
		}

		/// <summary>
		/// 現在指定している地域コード
		/// </summary>
		public string LocalCode { get; set; }    = "2310000";
		/// <summary>
		/// 現在指定している地方コード
		/// </summary>
		public string AreaCode { get; set; } = "230000";

		/// <summary>
		/// 文字色
		/// </summary>
		public Color TextColor { get; set; } = BoardControl.xTextColor;
		/// <summary>
		/// 背景色
		/// </summary>
		public Color BackColor { get; set; } = BoardControl.xBackColor;
		/// <summary>
		/// 縞模様の背景色
		/// </summary>
		public Color RowBColor { get; set; } = BoardControl.xRowBColor;
		/// <summary>
		/// 日にちの背景色
		/// </summary>
		public Color ComBColor { get; set; } = BoardControl.xComBColor;
		/// <summary>
		/// 最高気温の文字色
		/// </summary>
		public Color MaxTColor { get; set; } = BoardControl.xMaxTColor;
		/// <summary>
		/// 最低気温の文字色
		/// </summary>
		public Color MinTColor { get; set; } = BoardControl.xMinTColor;
		/// <summary>
		/// 線の色
		/// </summary>
		public Color LineColor { get; set; } = BoardControl.xLineColor;
		/// <summary>
		/// 枠線の色
		/// </summary>
		public Color WakuColor { get; set; } = BoardControl.xWakuColor;
		/// <summary>
		/// ハイライト時の文字色
		/// </summary>
		public Color ActvColor { get; set; } = BoardControl.xActvColor;

		/// <summary>
		/// ボイス呼び出し
		/// </summary>
		public bool Voice { get; set; } = true;
		/// <summary>
		/// 予報の描画
		/// </summary>
		public int Type6Hour { get; set; } = 0;
		/// <summary>
		/// ダークモード
		/// </summary>
		public bool DarkMode { get; set; } = false;
		/// <summary>
		/// メインを消す
		/// </summary>
		public bool MainHide { get; set; } = false;
		/// <summary>
		/// 音声出力
		/// </summary>
		public int Talker { get; set; } = 0;
		/// <summary>
		/// 音声認識を有効にする
		/// </summary>
		public bool Listen { get; set; } = false;
		/// <summary>
		/// 直近一週間スイッチ
		/// </summary>
		public int OneDays { get; set; } = 0;
		/// <summary>
		/// 回復機能
		/// </summary>
		public bool Recovery { get; set; } = false;
		/// <summary>
		/// タスクバーアイコンフラグ
		/// </summary>
		public bool TaskBarIcon { get; set; } = true;

		/// <summary>
		/// ウィンドウのパラメータ
		/// </summary>
		public List<WindowParam> WinList
		{
			// The list itself cannot be replaced from outside; ReadXmlWin clears and refills it,
			// and GetParam appends to it.
			get;
			private set;
		} = new List<WindowParam>();

		public Settings()
        {
        }

		/// <summary>
		/// 保存用ファイル名を生成する
		/// </summary>
		/// <param name="area">地方コード</param>
		/// <param name="code">地域コード</param>
		/// <returns>ファイル名</returns>
		public string GetFileName( string area, string code )
		{
			// Only the lengths are checked. Area "230000" with code "2310000" gives
			// "Board230000_2310000.xml", while any other lengths share the single
			// "WeatherBoard.xml".
			if ( 6 == area.Length && 7 == code.Length )
			{
				return "Board" + area + "_" + code + ".xml";
			}
			return "WeatherBoard.xml";
		}

		/// <summary>
		/// 指定したパラメータを検索する
		/// </summary>
		/// <param name="type">種別</param>
		/// <param name="index">通し番号</param>
		/// <returns></returns>
		public WindowParam GetParam( BoardType type, int index )
		{
			// Find returns the first match, so repeated calls with the same type and index return
			// the same object, which callers change in place. A missing pair is created with
			// defaults and appended, which means a lookup always grows the list when nothing
			// matches.
			WindowParam param = WinList.Find( n => n._type == type && n._index == index );
			if ( param == null )
			{
				param = new WindowParam( type, index );
				WinList.Add( param );
			}
			return param;
		}

		/// <summary>
		/// 設定情報をファイルに保存する
		/// </summary>
		/// <param name="area">地方コード</param>
		/// <param name="code">地域コード</param>
		public void SaveSetting( string area, string code )
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "    ";

			// Save and load build the same name from the same codes, so settings written for one
			// region are read back only when the same codes are passed to LoadSetting.
			string fname = GetFileName( area, code );
			string path = Path.Combine( App.WorkPath, fname );
			// Any exception, from creating the file or from the voice save calls, is swallowed and
			// the caller is not told.
			try
			{
				using ( XmlWriter writer = XmlWriter.Create( path, settings ) )
				{
					writer.WriteStartElement( SETTINGKEY );
					// The number written here is the application's version, and GetSettings reads
					// it back into the Version field.
					writer.WriteElementString( "Version", string.Format( "{0}", App.VerInfo.VersionNum ) );
					writer.WriteElementString( "AreaCode", AreaCode );
					writer.WriteElementString( "LocalCode", LocalCode );
					// Colors are written with Color's default text form, for example "#FFFF0000".
					// Reading them back depends on Libs.CheckValue accepting that same text.
					writer.WriteElementString( "TextColor", string.Format( "{0}", TextColor ) );
					writer.WriteElementString( "BackColor", string.Format( "{0}", BackColor ) );
					writer.WriteElementString( "LineColor", string.Format( "{0}", LineColor ) );
					writer.WriteElementString( "RowBColor", string.Format( "{0}", RowBColor ) );
					writer.WriteElementString( "ComBColor", string.Format( "{0}", ComBColor ) );
					writer.WriteElementString( "MaxTColor", string.Format( "{0}", MaxTColor ) );
					writer.WriteElementString( "MinTColor", string.Format( "{0}", MinTColor ) );
					writer.WriteElementString( "WakuColor", string.Format( "{0}", WakuColor ) );
					writer.WriteElementString( "ActvColor", string.Format( "{0}", ActvColor ) );
					writer.WriteElementString( "Type6Hour", string.Format( "{0}", Type6Hour ) );
					// Booleans are written as "True" or "False".
					writer.WriteElementString( "Voice", string.Format( "{0}", Voice ) );
					writer.WriteElementString( "DarkMode", string.Format( "{0}", DarkMode ) );
					writer.WriteElementString( "MainHide", string.Format( "{0}", MainHide ) );
					writer.WriteElementString( "Talker", string.Format( "{0}", Talker ) );
					writer.WriteElementString( "Listen", string.Format( "{0}", Listen ) );
					writer.WriteElementString( "OneDays", string.Format( "{0}", OneDays ) );
					writer.WriteElementString( "Recovery", string.Format( "{0}", Recovery ) );
					writer.WriteElementString( "TaskBarIcon", string.Format( "{0}", TaskBarIcon ) );

					// The window block and the voice sections are nested inside the root element,
					// so GetSettings sees them before the root's end tag.
					WriteXmlWin( writer );
					App.VListen.SaveData( writer );
					VoiceSetDlg.SaveDlgInfo( writer );

					writer.WriteEndElement();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// 初期状態にする
		/// </summary>
		public void InitialState()
		{
			// A fresh instance supplies the property-initialiser defaults without touching this
			// one.
			Settings d = new Settings();

			// Hours 18 to 23 and 0 to 4 count as night, so 04:30 is night and 05:00 is day.
			bool xNight = (18 <= System.DateTime.Now.Hour || 4 >= System.DateTime.Now.Hour);

			// At night each colour comes from a fixed dark palette; in the daytime it comes from
			// BoardControl's defaults.
			TextColor = xNight ? Color.FromRgb( 255, 255, 255 ) : d.TextColor;
			BackColor = xNight ? Color.FromRgb( 0, 0, 0 ) : d.BackColor;
			LineColor = xNight ? Color.FromRgb( 255, 255, 0 ) : d.LineColor;
			RowBColor = xNight ? Color.FromRgb( 47, 79, 79 ) : d.RowBColor;
			ComBColor = xNight ? Color.FromRgb( 0, 128, 128 ) : d.ComBColor;
			MaxTColor = xNight ? Color.FromRgb( 255, 0, 0 ) : d.MaxTColor;
			MinTColor = xNight ? Color.FromRgb( 0, 0, 255 ) : d.MinTColor;
			WakuColor = xNight ? Color.FromRgb( 176, 196, 222 ) : d.WakuColor;
			ActvColor = xNight ? Color.FromRgb( 255, 0, 0 ) : d.ActvColor;
			Type6Hour = d.Type6Hour;
			Voice = d.Voice;
			DarkMode = d.DarkMode;
			MainHide = d.MainHide;
			Talker = d.Talker;
			Listen = d.Listen;
			OneDays = d.OneDays;
			// AreaCode, LocalCode, TaskBarIcon and WinList are left unchanged by this reset.
			Recovery = false;
		}

		/// <summary>
		/// 設定情報をファイルから読み込む
		/// </summary>
		/// <param name="area">地方コード</param>
		/// <param name="code">地域コード</param>
		public void LoadSetting( string area, string code )
		{
			string fname = GetFileName( area, code );
			string path = Path.Combine( App.WorkPath, fname );
			try
			{
				// A missing or malformed file throws, and the catch below handles it.
				using ( XmlReader reader = XmlReader.Create( path ) )
				{
					while ( reader.Read() )
					{
						// GetSettings consumes nodes up to the root's end tag, so this outer loop
						// continues after that block.
						if ( XmlNodeType.Element == reader.NodeType && SETTINGKEY == reader.Name )
						{
							GetSettings( reader );
						}
					}
				}
			}
			catch
			{
				// Values read before the failure are kept; the flag only records that the load did
				// not complete.
				Recovery = true;
			}
		}

		/// <summary>
		/// 指定したXMLファイルから情報を取得
		/// </summary>
		/// <param name="reader">リーダー</param>
		private void GetSettings(XmlReader reader)
		{
			// Stops at the end of the root element; nested WinParam, VoiceData and VoiceDlg blocks
			// are consumed by their own readers before this loop sees the next sibling.
			while ( reader.Read() )
			{
				// エンドエレメントの場合は終了
				if ( XmlNodeType.EndElement == reader.NodeType && SETTINGKEY == reader.Name )
				{
					break;
				}

				// エレメントの場合
				if ( XmlNodeType.Element == reader.NodeType )
				{
					switch ( reader.Name )
					{
						case "Version":
							// Each case passes the property's current value to Libs.CheckValue
							// together with the element text, and the value passed sets the result
							// type, for example int, Color or bool.
							Version = Libs.CheckValue( reader.ReadString(), Version );
							break;
						case "AreaCode":
							AreaCode = Libs.CheckValue( reader.ReadString(), AreaCode );
							break;
						case "LocalCode":
							LocalCode = Libs.CheckValue( reader.ReadString(), LocalCode );
							break;
						case "TextColor":
							TextColor = Libs.CheckValue( reader.ReadString(), TextColor );
							break;
						case "BackColor":
							BackColor = Libs.CheckValue( reader.ReadString(), BackColor );
							break;
						case "LineColor":
							LineColor = Libs.CheckValue( reader.ReadString(), LineColor );
							break;
						case "RowBColor":
							RowBColor = Libs.CheckValue( reader.ReadString(), RowBColor );
							break;
						case "ComBColor":
							ComBColor = Libs.CheckValue( reader.ReadString(), ComBColor );
							break;
						case "MaxTColor":
							MaxTColor = Libs.CheckValue( reader.ReadString(), MaxTColor );
							break;
						case "MinTColor":
							MinTColor = Libs.CheckValue( reader.ReadString(), MinTColor );
							break;
						case "WakuColor":
							WakuColor = Libs.CheckValue( reader.ReadString(), WakuColor );
							break;
						case "ActvColor":
							ActvColor = Libs.CheckValue( reader.ReadString(), ActvColor );
							break;
						case "Type6Hour":
							Type6Hour = Libs.CheckValue( reader.ReadString(), Type6Hour );
							break;
						case "Voice":
							Voice = Libs.CheckValue( reader.ReadString(), Voice );
							break;
						case "DarkMode":
							DarkMode = Libs.CheckValue( reader.ReadString(), DarkMode );
							break;
						case "MainHide":
							MainHide = Libs.CheckValue( reader.ReadString(), MainHide );
							break;
						case "Talker":
							Talker = Libs.CheckValue( reader.ReadString(), Talker );
							break;
						case "Listen":
							Listen = Libs.CheckValue( reader.ReadString(), Listen );
							break;
						case "OneDays":
							OneDays = Libs.CheckValue( reader.ReadString(), OneDays );
							break;
						case "Recovery":
							Recovery = Libs.CheckValue( reader.ReadString(), Recovery );
							break;
						case "TaskBarIcon":
							TaskBarIcon = Libs.CheckValue( reader.ReadString(), TaskBarIcon );
							break;
						case "WinParam":
							// An empty self-closing element has no end element for ReadXmlWin's
							// loop to stop at, so it is skipped.
							if ( !reader.IsEmptyElement )
							{
								ReadXmlWin( reader );
							}
							break;
						case "VoiceData":
							if ( XmlNodeType.EndElement != reader.NodeType )
							{
								// The same reader is handed over, so where LoadData leaves it
								// decides which node this loop reads next.
								App.VListen.LoadData( reader );
							}
							break;
						case "VoiceDlg":
							if ( XmlNodeType.EndElement != reader.NodeType )
							{
								VoiceSetDlg.LoadDlgInfo( reader );
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// ウィンドウポジションをXMLファイルに保存する
		/// </summary>
		/// <param name="writer">ライター</param>
		private void WriteXmlWin(XmlWriter writer)
		{
			// The WinParam element is written even when no window qualifies, which leaves it
			// empty.
			writer.WriteStartElement( "WinParam" );
			foreach ( WindowParam win in WinList )
			{
				// Colour, area-selection, city-selection and unknown windows are never saved, so
				// after a reload GetParam recreates them with default values.
				if ( BoardType._Color != win._type &&
					 BoardType._Local != win._type &&
					 BoardType._City != win._type &&
					 BoardType._Unknown != win._type )
				{
					writer.WriteStartElement( "Param" );
					// The type is saved as its integer value, for example _6Hour as 8, counting
					// from _Main as 0.
					writer.WriteElementString( "Type", string.Format( "{0}", (int)win._type ) );
					writer.WriteElementString( "Index", string.Format( "{0}", win._index ) );
					// Position uses DPoint's text form, and ReadXmlWin parses it with a DPoint
					// value passed to Libs.CheckValue, so both forms must agree.
					writer.WriteElementString( "Pos", string.Format( "{0}", win._pos ) );
					// "{0:f}" keeps two decimals in the current culture's format, so a rate of
					// 0.333 is saved as "0.33".
					writer.WriteElementString( "Scale", string.Format( "{0:f}", win._rate ) );
					writer.WriteElementString( "Disp", string.Format( "{0}", win._disp ) );
					writer.WriteElementString( "Trans", string.Format( "{0}", win._trans ) );
					writer.WriteElementString( "Opaci", string.Format( "{0}", win._opaci ) );
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// ウィンドウポジションをXMLファイルから読み込む
		/// </summary>
		/// <param name="reader">リーダー</param>
		private void ReadXmlWin(XmlReader reader)
		{
			// Clearing first means only windows listed in the file remain; entries that GetParam
			// added earlier are dropped.
			WinList.Clear();
			// build holds the constructor defaults, which are passed to CheckValue as the value
			// for each field.
			WindowParam build = new WindowParam();
			while ( reader.Read() )
			{
				// エンドエレメントの場合は終了
				if ( XmlNodeType.EndElement == reader.NodeType && "WinParam" == reader.Name )
				{
					break;
				}

				// エレメントの場合
				if ( XmlNodeType.Element == reader.NodeType )
				{
					// Any element directly under WinParam starts a new record, but a record is
					// only stored when an end tag named Param is reached.
					WindowParam param = new WindowParam();
					while ( reader.Read() )
					{
						// エンドエレメントの場合は終了
						if ( XmlNodeType.EndElement == reader.NodeType && "Param" == reader.Name )
						{
							// Verify normalises the scale before the record is stored; fields
							// absent from the file keep the constructor defaults, such as _Unknown
							// and index 0.
							WinList.Add( param.Verify() );
							break;
						}

						// エレメントの場合
						if ( XmlNodeType.Element == reader.NodeType )
						{
							switch ( reader.Name )
							{
								case "Type":
									// The number is cast without a range check, so a value outside
									// the enum is kept as an undefined BoardType.
									param._type = (BoardType)Libs.CheckValue( reader.ReadString(), (int)build._type );
									break;
								case "Index":
									param._index = Libs.CheckValue( reader.ReadString(), build._index );
									break;
								case "Pos":
									param._pos = Libs.CheckValue( reader.ReadString(), build._pos );
									break;
								case "Scale":
									param._rate = Libs.CheckValue( reader.ReadString(), build._rate );
									break;
								case "Disp":
									param._disp = Libs.CheckValue( reader.ReadString(), build._disp );
									break;
								case "Trans":
									param._trans = Libs.CheckValue( reader.ReadString(), build._trans );
									break;
								case "Opaci":
									param._opaci = Libs.CheckValue( reader.ReadString(), build._opaci );
									break;
							}
						}
					}
				}
			}
		}
	}
}
