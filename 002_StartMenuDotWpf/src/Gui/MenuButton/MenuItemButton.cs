using StartMenuDotWPF.Gui;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace StartMenuDotWPF.Gui.MenuButton
{
	/// <summary>
	/// Button whose hover colour swaps between two brushes shared by all instances, and whose click
	/// first runs an optional callback.
	/// </summary>
	public class MenuItemButton : Button
	{
		#region Members of Focus brush
		/// <summary>
		/// このコントロールにマウスが乗ったときのブラシです。
		/// </summary>
		protected static readonly Brush _focusedBrush;

		/// <summary>
		/// このコントロールからマウスが離れたときのブラシです。
		/// </summary>
		protected static readonly Brush _unfocusedBrush;
		#endregion

		/// <summary>
		/// マウスを押した位置
		/// </summary>
		private Point scrollStartPoint;

		/// <summary>
		/// 起動するパス
		/// </summary>
		string _targetPath;
		/// <summary>
		/// Plain CLR property rather than a dependency property, so it cannot be a binding target
		/// and raises no change notice.
		/// </summary>
		public string TargetPath { get { return _targetPath; } set { _targetPath = value; } }

		/// <summary>
		/// 表示するアイコンイメージの依存関係プロパティです。
		/// </summary>
		public static readonly DependencyProperty IconImageProperty;
		/// <summary>
		/// ボタン上に表示するアイコン画像を取得または設定します。
		/// </summary>
		public ImageSource IconImage
		{
			get { return (ImageSource)GetValue(IconImageProperty); }
			set { SetValue(IconImageProperty, value); }
		}

		/// <summary>
		/// 表示するキャプションの依存関係プロパティです。
		/// <seealso cref="Caption"/>
		/// </summary>
		public static readonly DependencyProperty CaptionProperty;
		/// <summary>
		/// ボタン上に表示するキャプションを取得または設定します。
		/// </summary>
		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		/// <summary>
		/// このボタンが押されたときに呼び出される処理を設定します
		/// </summary>
		public System.Action OnClickEvent { set { _onClickEvent = value; } }

		/// <summary>
		/// <see cref="MenuItemButton"/> クラスの静的情報を初期化します。
		/// </summary>
		static MenuItemButton()
		{
			// Set focused brush
			_focusedBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0, 0xFF, 0xFF));
			// Set unfocused brush
			_unfocusedBrush = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

			// プロパティの作成
			IconImageProperty = DependencyProperty.Register("IconImage", typeof(ImageSource), typeof(MenuItemButton));
			// With an empty-string default, an unset Caption reads as "" rather than null.
			CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(MenuItemButton), new UIPropertyMetadata(""));

			// デフォルトのスタイルを指定
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemButton), new FrameworkPropertyMetadata(typeof(MenuItemButton)));
		}

		///<summary>
		/// メニュー アイテムの左クリック時に呼び出される処理ラッパです。
		/// </summary>
		private System.Action _onClickEvent = null;

		public MenuItemButton()
		{
		}

		/// <summary>
		/// このボタンのクリック処理を実行します。
		/// </summary>
		public void Select()
		{
			// Routed through OnClick so that a programmatic select runs the callback and raises
			// Click like a real click.
			OnClick();
		}

		protected override void OnClick()
		{
			// The callback is optional. It runs before base.OnClick, so it finishes before Click
			// handlers and any Command.
			if (_onClickEvent != null)
			{
				_onClickEvent();
			}
			base.OnClick();
		}

		/// <summary>
		/// このコントロールにマウスが乗ったときに、<see cref="MenuItemButton"/> コントロールの外観を変更します。
		/// </summary>
		/// <param name="e">
		/// イベントデータを格納している <see cref="T:System.Windows.Input.MouseEventArgs"/>。
		/// </param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			this.Background = _focusedBrush;

			base.OnMouseEnter(e);
		}

		/// <summary>
		/// このコントロールからマウスが離れたときに <see cref="MenuItemButton"/> コントロールの外観を変更します。
		/// </summary>
		/// <param name="e">
		/// イベントデータを格納している <see cref="T:System.Windows.Input.MouseEventArgs"/>。
		/// </param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// The unfocused brush is nearly transparent but not null, so the button stays
			// hit-testable after the mouse leaves.
			this.Background = _unfocusedBrush;

			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			scrollStartPoint = e.GetPosition(this);
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
		}


	}
}
