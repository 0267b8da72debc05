/*
 * Code-behind for the popup menu window. A stack of MenuItemList levels drives nested menus:
 * PushMenu saves the current level, while PopMenu and ToTop restore saved ones, and ShowMenuItems
 * binds a level to the list box with a back button when the stack is not empty. Mouse handling is
 * a small state machine. Press starts vertical drag-scrolling over the scroll view, or a resize
 * from one of six edge or corner handles. Move applies whichever is active, and release ends it.
 * Mouse capture is coordinated through the shared
 * ApplicationControler.Instance.MouseCaptureControl, so a drag or resize only takes capture when
 * nothing else holds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using lorvoFen.gui;
using StartMenuDotWPF.Gui;
using StartMenuDotWPF.Gui.MenuButton;

namespace StartMenuDotWPF
{
    /// <remarks>
    /// メニュー ウィンドウ制御。
    /// </remarks>
    public partial class MenuWindow : Window
	{
		#region 定数 (private)
		/// <summary>ドラッグ状態。</summary>
		private enum DragMode { None, Scrolling, Resizing };
        /// <summary>リサイズ方向。</summary>
        private enum ResizeDirection { None, Up, Down, LeftUp, RightUp, LeftDown, RightDown };
		#endregion
        #region 定数 (private 構造体)
        /// <summary>リサイズコントロールとリサイズ方向のペア。</summary>
        private struct ResizePairStructs
        {
            /// <summary>
            /// target is the handle element under the mouse and mode is the edge or corner that the
            /// handle drags.
            /// </summary>
            public UIElement target;
            public ResizeDirection mode;
        }
        #endregion

        #region 変数(private)
		/// <summary>表示するメニューのスタック。</summary>
	    private System.Collections.Generic.Stack<MenuItemList> _menuStack;
	    /// <summary>現在表示しているメニューの要素。</summary>
	    private MenuItemList _currentItemList;
        /// <summary>リサイズ可能な要素リスト。</summary>
        private System.Collections.Generic.List<ResizePairStructs> _resizeControlList;
        /// <summary>ドラッグ開始位置。</summary>
        private Point scrollStartPoint;
        /// <summary>ドラッグした開始時の、ウインドウ位置。</summary>
        private Point scrollStartLocation;
        /// <summary>ドラッグした開始時の、スクロール オフセット位置。</summary>
        private Point scrollStartOffset;
		/// <summary>ドラッグ状態。</summary>
		private DragMode _dragMode;
        /// <summary>リサイズ方向。</summary>
        private ResizeDirection _resizeMode;
	    #endregion

        #region プロパティ
        /// <summary>背景色。</summary>
        public System.Windows.Media.Color BackgroundColor
        {
            set { this.mainPanelBorder.Background = new SolidColorBrush(value); }
        }
        #endregion

        #region [public] 構築/廃棄
        /// <summary>構築します。</summary>
        public MenuWindow()
		{
            InitializeComponent();
			_menuStack = new System.Collections.Generic.Stack<MenuItemList>();

            // リサイズ可能なコントロールリストの作成。
            ResizePairStructs[] pairs = new ResizePairStructs[]
                {
                    new ResizePairStructs() { target = this.resizeLU , mode = ResizeDirection.LeftUp },
                    new ResizePairStructs() { target = this.resizeRU, mode = ResizeDirection.RightUp },
                    new ResizePairStructs() { target = this.resizeU, mode = ResizeDirection.Up },
                    new ResizePairStructs() { target = this.resizeLD , mode = ResizeDirection.LeftDown },
                    new ResizePairStructs() { target = this.resizeRD , mode = ResizeDirection.RightDown },
                    new ResizePairStructs() { target = this.resizeD , mode = ResizeDirection.Down } ,
                };
            // Order matters only for lookup: OnPreviewMouseDown takes the first handle that
            // reports IsMouseOver.
            this._resizeControlList = new System.Collections.Generic.List<ResizePairStructs>(pairs);
		}
        #endregion

        #region [EventHandler] UIイベントハンドラ
        /// <summary>マウスボタン ダウン時処理。</summary>
        /// <param name="e"></param>
        /// <remarks>ドラッグ操作開始に使用。</remarks>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);

			// The scroll view is tested first and returns early, so a press over it never starts a
			// resize. Scrolling does not take capture here; that waits until the first vertical
			// movement in OnPreviewMouseMove.
			if (this.scrollView.IsMouseOver)
			{
				this.scrollStartPoint = e.GetPosition( this );

				this.scrollStartOffset.X = this.scrollView.HorizontalOffset;
				this.scrollStartOffset.Y = this.scrollView.VerticalOffset;
				this._dragMode = DragMode.Scrolling;

                return;
			}

            // リサイズ可能なコントロール。
            if(ApplicationControler.Instance.MouseCaptureControl == null)
            {
                // スタートポジションはスクリーン座標で指定する。
                Point pos = e.GetPosition( this );

                foreach(var pair in _resizeControlList)
                {
                    if(pair.target.IsMouseOver)
                    {
                        StartResize( pos, pair.mode );
                        return;
                    }
                }
            }
		}

        /// <summary>リサイズ開始時処理。</summary>
        /// <param name="startPoint">ドラッグ開始位置。</param>
        /// <param name="mode">リサイズ方向。</param>
        private void StartResize( Point startPoint, ResizeDirection mode )
        {
			// The press point is converted to screen coordinates and then scaled. Resizing scales
			// later points the same way, so the deltas are taken between points in one coordinate
			// space.
			Point pos = PointToScreen( startPoint );
			System.Drawing.Point pt = lorvoFen.gui.Scaling.GetScaledPoint( this, new System.Drawing.Point( (int)pos.X, (int)pos.Y ), false );

            this.scrollStartPoint = new Point( pt.X, pt.Y );
            this.scrollStartLocation.X = this.Left;
            this.scrollStartLocation.Y = this.Top;
            // The starting size is kept so each move sets the size from that fixed base, not by
            // adding to the previous size.
            this.scrollStartOffset.X = this.Width;
            this.scrollStartOffset.Y = this.Height;
            // Recording this window in the shared slot before CaptureMouse stops other controls
            // from starting their own drag while the resize is active.
            ApplicationControler.Instance.MouseCaptureControl = this;
            this.CaptureMouse();
            this._dragMode = DragMode.Resizing;
            this._resizeMode = mode;
        }
        /// <summary>リサイズ実施。</summary>
        /// <param name="pos"></param>
        private void Resizing( System.Windows.Point pos )
        {
			System.Drawing.Point pt = lorvoFen.gui.Scaling.GetScaledPoint( this, new System.Drawing.Point( (int)pos.X, (int)pos.Y ), false );

            // Example: a left-edge drag starts at width 300 and Left 100. Moving the cursor 20
            // right gives posDelta.X 20, so Width becomes 280 and Left 120, and the right edge
            // stays put.
            Point posDelta = new Point( pt.X - this.scrollStartPoint.X, pt.Y - this.scrollStartPoint.Y );

            // 左移動。
            if (_resizeMode == ResizeDirection.LeftUp || _resizeMode == ResizeDirection.LeftDown)
            {
                // 幅が48以上になるように。
                if (this.scrollStartOffset.X - posDelta.X > 48)
                {
                    this.Width = this.scrollStartOffset.X - posDelta.X;
                    this.Left = this.scrollStartLocation.X + posDelta.X;
                }
            }

            // 右移動。
            if (_resizeMode == ResizeDirection.RightUp || _resizeMode == ResizeDirection.RightDown)
            {
                // 幅が32以上になるように。
                if (this.scrollStartOffset.X + posDelta.X > 32)
                {
                    this.Width = this.scrollStartOffset.X + posDelta.X;
                }
            }

            // 上移動。
            if (_resizeMode == ResizeDirection.Up || _resizeMode == ResizeDirection.LeftUp || _resizeMode == ResizeDirection.RightUp)
            {
                // 高さが48以上になるように。
                if (this.scrollStartOffset.Y - posDelta.Y > 48)
                {
                    // Top moves by the same delta that Height loses, so the bottom edge stays
                    // fixed while the top edge follows the cursor.
                    this.Height = this.scrollStartOffset.Y - posDelta.Y;
                    this.Top = this.scrollStartLocation.Y + posDelta.Y;
                }
            }

            // 下移動。
            if (_resizeMode == ResizeDirection.Down || _resizeMode == ResizeDirection.LeftDown || _resizeMode == ResizeDirection.RightDown)
            {
                // 高さが48以上になるように。
                if (this.scrollStartOffset.Y + posDelta.Y > 48)
                {
                    this.Height = this.scrollStartOffset.Y + posDelta.Y;
                }
            }
        }

        /// <summary>マウス移動時処理。</summary>
        /// <param name="e"></param>
        /// <remarks>ドラッグ操作中の移動に使用。</remarks>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			switch (this._dragMode)
			{
				case DragMode.None:
					break;

				case DragMode.Scrolling:
					Point posScroll = e.GetPosition( this );
					
					// delta is the start point minus the current point. Example: pressing at Y 200
					// and moving to Y 150 gives delta.Y 50, so the view scrolls 50 further down
					// and the content follows the cursor.
					Point delta = new Point( this.scrollStartPoint.X - posScroll.X, this.scrollStartPoint.Y - posScroll.Y );
					// Only vertical movement counts, so a purely horizontal drag neither takes
					// capture nor scrolls.
					if (delta.Y != 0.0) // 移動していないときは、カーソルを変えない。
					{
						// Capture is taken lazily on the first real movement. A simple click
						// therefore reaches the menu items without this window grabbing the mouse.
						if( ApplicationControler.Instance.MouseCaptureControl == null )
						{
							ApplicationControler.Instance.MouseCaptureControl = this;
							this.CaptureMouse();
						}
						if( ApplicationControler.Instance.MouseCaptureControl == this )
						{
							// The scroll cursor is shown only when the content is larger than the
							// viewport in either direction; otherwise the arrow is kept.
							if( (this.scrollView.ExtentWidth > this.scrollView.ViewportWidth) || (this.scrollView.ExtentHeight > this.scrollView.ViewportHeight) )
							{
							  this.Cursor = Cursors.ScrollAll;
							}
							else
							{
							  this.Cursor = Cursors.Arrow;
							}
							this.scrollView.ScrollToVerticalOffset( this.scrollStartOffset.Y + delta.Y );
						}
					}

					break;
                    
                case DragMode.Resizing:
                    Point posResizing = e.GetPosition( this );
                    // Resizing expects screen coordinates, to match the screen-based start point
                    // stored by StartResize.
                    posResizing = PointToScreen( posResizing );

                    Resizing( posResizing );
                    break;
			}
		}

        /// <summary>ボタンUP時処理。</summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);

			// Any release ends both scrolling and resizing. Capture and the shared slot are
			// released only if this window actually took capture.
			this._dragMode = DragMode.None;

			if( this.IsMouseCaptured)
			{
				this.Cursor = Cursors.Arrow;
				ApplicationControler.Instance.MouseCaptureControl = null;
	            this.ReleaseMouseCapture();
			}
		}

        /// <summary>表示一覧。</summary>
        /// <param name="menuItems"></param>
        /// <remarks>
        /// 表示要素を引数から取り出して、メニュー部分に表示させます。
        /// 戻るも追加されます。
        /// ListBox.ItemsSource を使って表示。
        /// </remarks>
		private void ShowMenuItems(MenuItemList menuItems)
		{
            var lists = menuList.Items;

            // Clearing the grouping first stops group descriptions from piling up across repeated
            // ShowMenuItems calls.
            lists.GroupDescriptions.Clear();
			// 戻るメニュー。
			if( 0 < this._menuStack.Count )
			{
                var back = new GryphLabelButton() { Caption = "back", LabelFont = new System.Windows.Media.FontFamily( "wingdings" ), LabelString = "\u00D5" };
                back.Click += (sender, e) => 
                { 
                    PopMenu(); 
                };
                menuItems.BackMenuItem = back;
			}
            // The MenuItemList itself is the grouping converter, so it must implement
            // IValueConverter. It decides how the list box groups the controls.
            lists.GroupDescriptions.Add( new PropertyGroupDescription() { Converter = menuItems } );
    	    this.menuList.ItemsSource = menuItems.Controls;

			this.menuList.Focus();
		}

        /// <summary>表示項目をスタックに積んで表示。</summary>
        /// <param name="items">表示するメニュー。</param>
        /// <remarks>現在表示中の項目はスタックへ保存、引数項目を表示へ。</remarks>
		public void PushMenu(MenuItemList items)
        {
            // The first push finds no current list, so nothing is stacked and the first menu gets
            // no back button.
            if (null != this._currentItemList)
            {
                this._menuStack.Push(this._currentItemList);
            }

            this._currentItemList = items;

            ShowMenuItems( items );
        }

        /// <summary>メニューの表示を一段階戻る。</summary>
        /// <returns>始めのメニューが表示されていればfalse、それ以外はtrue。</returns>
		public bool PopMenu()
		{
            // With the stack empty the first menu stays on screen, and false tells the caller
            // there was nothing to go back to.
            if (0 == this._menuStack.Count)
            {
                // 最後のmenuは閉じるようにしない。
				return false;
            }

            this._currentItemList = this._menuStack.Pop();

            ShowMenuItems( this._currentItemList );
			
            return true;
        }

        /// <summary>トップのメニューまで戻る。</summary>
        /// <returns>始めのメニューが表示されていればfalse、それ以外はtrue。</returns>
        public bool ToTop()
        {
            if (0 == this._menuStack.Count)
            {
				// 最後のmenuは閉じるようにしない。
				return false;
            }

			// Pops until the stack is empty, so the last item popped is the bottom entry, the
			// first menu pushed. That menu is then shown without a back button.
			while (0 < this._menuStack.Count)
			{
                this._currentItemList = this._menuStack.Pop();
			}
            ShowMenuItems( this._currentItemList );

			return true;
        }
		#endregion

        #region UI イベントハンドラ
        private void Window_Deactivated( object sender, EventArgs e )
        {
            // Unbinding the list before CloseMenu detaches the menu controls from this list box
            // whenever the window loses activation.
            this.menuList.ItemsSource = null;
            ApplicationControler.Instance.CloseMenu();
        }

        private void menuList_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Enter )
            {
                ListBox listBox = (ListBox)sender;
                if( listBox.SelectedIndex < 0 )
                    return;
                // Enter acts only on MenuItemButton entries; any other selected element, such as a
                // back button, is ignored here.
                MenuItemButton menuItem = listBox.Items[listBox.SelectedIndex] as MenuItemButton;
                if( menuItem != null )
                    menuItem.Select();
            }
        }
        #endregion
    }
}
