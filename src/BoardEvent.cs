/*
 * Declares the board kinds, the animation choices and the handler delegate signatures that the
 * board windows use to pass events. Settings.WriteXmlWin stores each BoardType as its integer
 * value, so reordering or inserting members changes the meaning of saved files.
 */
using System.Windows;

namespace WeatherBoard
{
	/// <summary>
	/// 種別
	/// </summary>
	public enum BoardType
	{
		/// <summary>メイン</summary>
		_Main,
		/// <summary>環境設定</summary>
		_Setup,
		/// <summary>カラー設定</summary>
		_Color,
		/// <summary>地方指定</summary>
		_Local,
		/// <summary>地域指定</summary>
		_City,
		/// <summary>告示</summary>
		_1Days,
		/// <summary>概要</summary>
		_3Days,
		/// <summary>降雨</summary>
		_7Days,
		/// <summary>6時刻予報</summary>
		_6Hour,
		/// <summary>6時刻予報</summary>
		_6Hour1,
		/// <summary>案内</summary>
		_Guide,
		/// <summary>未知</summary>
		_Unknown
	}

	/// <summary>
	/// アニメーションの指定
	/// </summary>
	public enum AnimationType
	{
		None,
		Slide,
		Rotate,
		Auto
	}

	/// <summary>
	/// イベント用デリゲート
	/// </summary>
	public delegate void EventDispHandler( object sender, DispEventArgs e );
	public delegate void EventUpdateHandler( object sender, UpdateEventArgs e );
	public delegate void EventPointHandler( object sender, PointEventArgs e );
	/// <summary>
	/// The colour handler takes PointEventArgs, the same argument type as the point handler. The
	/// close and board handlers take DispEventArgs, like the display handler.
	/// </summary>
	public delegate void EventColorHandler( object sender, PointEventArgs e );
	public delegate void EventCloseHandler( object sender, DispEventArgs e );
	public delegate void EventOpacityHandler( object sender, OpacityArgs e );
	public delegate void EventBoardHandler( object sender, DispEventArgs e );
}
