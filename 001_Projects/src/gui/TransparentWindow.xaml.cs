/*
 * Implements a WPF window that draws its own caption label, caption buttons and resize handles,
 * and lets hosted content change its state, position and size or close it through IParentWindow.
 * Content placed in WindowContent is given the window when it implements IChild. A resize runs in
 * three steps driven by preview mouse events: a left press on a handle listed in
 * RESIZE_HANDLE_CONTROLS starts it and captures the mouse, each move recomputes size and position
 * from the values saved at the press, and releasing the button ends it. The handle map is built in
 * Window_Loaded, so handle cursors and resizing only take effect once the window has loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lorvoFen.gui
{
    /// <summary>
    /// TransparentWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TransparentWindow : Window, IParentWindow
    {
        /// <summary>
        /// Shows or collapses the caption label; the close, maximize and minimize buttons read this
        /// flag only when their own setters run, so set it before VisibleCloseButton and Resizable.
        /// </summary>
        public bool VisibleTitleBar {
            get { return this._visibleTitleBar; }
            set {
                this._visibleTitleBar = value;
                this.labelWindowCaption.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The close button is visible only when this value and the title bar flag are both true at
        /// the moment this setter runs.
        /// </summary>
        public bool VisibleCloseButton { 
            get { return this._visibleCloseButton; }
            set
            {
                this._visibleCloseButton = value;
                this.btnWindowCloseButton.Visibility = this._visibleTitleBar ? 
                    value ? Visibility.Visible : Visibility.Collapsed:
                    Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Drives the maximize and minimize buttons (also hidden while the title bar is off), the
        /// corner handle together with ShowResizeHandle, and the handle cursors;
        /// Window_PreviewMouseLeftButtonDown refuses to start a resize while this is false.
        /// </summary>
        public bool Resizable {
            get { return _resizable; }
            set {
                this._resizable = value;
                Visibility enableResize = this._visibleTitleBar ? 
                    value ? Visibility.Visible : Visibility.Collapsed:
                    Visibility.Collapsed;
                this.btnWindowMaximizeButton.Visibility = enableResize;
                this.btnWindowMinimizeButton.Visibility = enableResize;

                // The corner handle needs both Resizable and ShowResizeHandle; the
                // ShowResizeHandle setter applies the same rule from its side.
                this.bResizeHandle.Visibility = value && this.ShowResizeHandle ? Visibility.Visible : Visibility.Collapsed;
                // Before Window_Loaded the handle map is still null, so this call does nothing and
                // Loaded applies the cursors instead.
                this.setResizableCursor(value);
            }
        }

        /// <summary>
        /// Only toggles the corner handle's visibility; the edge handles keep resizing while
        /// Resizable is true.
        /// </summary>
        public bool ShowResizeHandle
        {
            get { return _showResizeHandle; }
            set { this._showResizeHandle = value;
            this.bResizeHandle.Visibility = value && this.Resizable ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Keeps the caption label in step with the title; because this hides Window.Title rather
        /// than overriding it, setting Title through a Window-typed reference changes only the base
        /// title and not the label.
        /// </summary>
        public new string Title {
            get { return base.Title; }
            set {
                this.labelWindowCaption.Content = value;
                base.Title = value;
            }
        }

        /// <summary>
        /// Puts the content in the content container and, when it implements IChild, hands it this
        /// window so the content can move, resize or close its host.
        /// </summary>
        public UIElement WindowContent { 
            get { return this.windowContent.Child; }
            set {
                this.windowContent.Child = value;
                IChild child = value as IChild;
                if (null != child)
                {
                    child.ParentWindow = this;
                }
            }
        }


        /// <summary>
        /// Cursor for each resize direction; opposite corners share a diagonal cursor, e.g. LeftUp
        /// and RightDown both use SizeNWSE, and None maps to the arrow restored when a resize ends.
        /// </summary>
        private readonly Dictionary<ResizeDirection, Cursor> RESIZE_CURSOR_TYPE = new Dictionary<ResizeDirection, Cursor>() {
            { ResizeDirection.LeftUp,    Cursors.SizeNWSE },
            { ResizeDirection.Up,        Cursors.SizeNS },
            { ResizeDirection.RightUp,   Cursors.SizeNESW },
            { ResizeDirection.LeftDown,  Cursors.SizeNESW },
            { ResizeDirection.Down,      Cursors.SizeNS },
            { ResizeDirection.RightDown, Cursors.SizeNWSE },
            { ResizeDirection.None,      Cursors.Arrow }
        };

        /// <summary>
        /// Maps each handle element to the direction it resizes; null until Window_Loaded, and
        /// looked up by the event Source when the left button goes down.
        /// </summary>
        private Dictionary<object, ResizeDirection> RESIZE_HANDLE_CONTROLS;

        /// <summary>
        /// Gives every mapped handle its direction cursor while resizing is enabled and the arrow
        /// otherwise; keys that are not FrameworkElements are skipped.
        /// </summary>
        private void setResizableCursor(bool enableResize)
        {
            if(null == this.RESIZE_HANDLE_CONTROLS) { return; }

            foreach (object control in RESIZE_HANDLE_CONTROLS.Keys) {
                FrameworkElement element = control as FrameworkElement;
                if (null != element)
                {
                    element.Cursor = enableResize ? RESIZE_CURSOR_TYPE[RESIZE_HANDLE_CONTROLS[control]] : Cursors.Arrow;
                }
            }
        }
        /// <summary>
        /// Smallest width (X) and height (Y); Resizing applies a new width or height only when it
        /// is strictly greater than these values.
        /// </summary>
        private readonly Point MINIMUM_WINDOW_SIZE = new Point(320, 240);
        // ドラッグ開始時のマウスの座標
        private Point _dragStartPoint;
        // ドラッグ開始時の画面の座標・サイズ
        private Point _dragStartWindowLocation;
        /// <summary>
        /// Width is kept in X and height in Y.
        /// </summary>
        private Point _dragStartWindowSize;
        private bool _visibleTitleBar = true;
        private bool _visibleCloseButton = true;
        private bool _resizable = true;
        private bool _showResizeHandle = true;

        // 現在リサイズ中かどうか
        private enum ResizeDirection { None, Up, Down, LeftUp, RightUp, LeftDown, RightDown }
        /// <summary>
        /// Direction of the resize in progress; None means no resize is running, and StartResize,
        /// Resizing and EndResize all test it before acting.
        /// </summary>
        private ResizeDirection _resizeDirection;

        public TransparentWindow()
        {
            InitializeComponent();
        }

        public void Maximize()
        {
            this.WindowState = System.Windows.WindowState.Maximized;
        }

        public void Minimize()
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        public void ResumeSize()
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }
    
        /// <summary>
        /// ウィンドウを移動する
        /// </summary>
        /// <param name="x">横軸</param>
        /// <param name="y">縦軸</param>
        public void Move(int x,int y){
            this.Left = x;
            this.Top = y;
        }

        /// <summary>
        /// ウィンドウのサイズを変更する
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void Resize(int width, int height)
        {
            this.Width  = width;
            this.Height = height;
        }

        // ----- IParentWindow

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        /// <param name="dialogResult">DialogResult値</param>
        public void Close(bool dialogResult)
        {
            // DialogResult can be set only on a window opened with ShowDialog; WPF throws
            // InvalidOperationException otherwise.
            this.DialogResult = dialogResult;
            base.Close();
        }
        /// <summary>
        /// Explicit implementation, so it is reached only through an IParentWindow reference; the
        /// close button calls the public Window.Close instead.
        /// </summary>
        void IParentWindow.Close()
        {
            base.Close();
        }


        private void StartResize(Point startPoint, ResizeDirection mode)
        {
            // 何もリサイズモードでなければ、処理しない
            if (ResizeDirection.None != this._resizeDirection) { return; }

            // 各情報を保存、更新カーソルの種類を変更、マウスキャプチャー開始
            this._dragStartPoint = this.PointToScreen(startPoint);
            // The press point is kept in screen coordinates so later moves still compare correctly
            // after a left or top drag has moved the window itself.
            this._dragStartWindowLocation = new Point(this.Left, this.Top);
            this._dragStartWindowSize = new Point(this.Width, this.Height);
            this._resizeDirection = mode;
            this.Cursor = RESIZE_CURSOR_TYPE[mode];
            // Capturing the mouse keeps move and button-up events coming to this window when the
            // pointer leaves it during a fast drag, so Resizing and EndResize still run.
            this.CaptureMouse();
        }

        private void Resizing(Point pos)
        {
            // リサイズモードでなければ、処理しない
            if (ResizeDirection.None == this._resizeDirection) { return; }

            // Delta is measured from the press point, not the previous move, so each move
            // recomputes the size from the saved start values and no error builds up.
            Point windowPoint = this.PointToScreen(pos);
            Point delta = new Point(windowPoint.X - this._dragStartPoint.X, windowPoint.Y - this._dragStartPoint.Y);

            // Left edges change the width and move Left by the same delta so the right edge stays
            // put. Example: start Left 100, width 800; pointer moved 50 left gives delta.X -50,
            // width 850, Left 50; moved 500 right gives 300, not above 320, so nothing changes.
            if (this._resizeDirection == ResizeDirection.LeftUp || this._resizeDirection == ResizeDirection.LeftDown)
            {
                if (this._dragStartWindowSize.X - delta.X > MINIMUM_WINDOW_SIZE.X)
                {
                    this.Width = this._dragStartWindowSize.X - delta.X;
                    this.Left = this._dragStartWindowLocation.X + delta.X;
                }
            }
            // Right edges change only the width.
            if (this._resizeDirection == ResizeDirection.RightUp || this._resizeDirection == ResizeDirection.RightDown)
            {
                if (this._dragStartWindowSize.X + delta.X > MINIMUM_WINDOW_SIZE.X)
                {
                    this.Width = this._dragStartWindowSize.X + delta.X;
                }
            }
            // Top edges follow the left-edge rule vertically: height shrinks by exactly as much as
            // Top moves down.
            if (this._resizeDirection == ResizeDirection.Up || this._resizeDirection == ResizeDirection.LeftUp || this._resizeDirection == ResizeDirection.RightUp)
            {
                if (this._dragStartWindowSize.Y - delta.Y > MINIMUM_WINDOW_SIZE.Y)
                {
                    this.Height = this._dragStartWindowSize.Y - delta.Y;
                    this.Top = this._dragStartWindowLocation.Y + delta.Y;
                }
            }
            // Bottom edges change only the height.
            if (this._resizeDirection == ResizeDirection.Down || this._resizeDirection == ResizeDirection.LeftDown || this._resizeDirection == ResizeDirection.RightDown)
            {
                if (this._dragStartWindowSize.Y + delta.Y > MINIMUM_WINDOW_SIZE.Y)
                {
                    this.Height = this._dragStartWindowSize.Y + delta.Y;
                }
            }
        }

        private void EndResize()
        {
            // A button-up with no resize running returns here, so ordinary clicks leave mouse
            // capture and the cursor alone.
            if (this._resizeDirection == ResizeDirection.None) { return; }

            this._resizeDirection = ResizeDirection.None;
            this.Cursor = RESIZE_CURSOR_TYPE[ResizeDirection.None];
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Builds the handle map once the named elements exist; the corner handle and its label
        /// share RightDown with the lower-right corner, so pressing any of the three starts the
        /// same resize.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ハンドルと方向のマッピング
            this.RESIZE_HANDLE_CONTROLS = new Dictionary<object, ResizeDirection>(){
                { this.resizeLU, ResizeDirection.LeftUp },
                { this.resizeU,  ResizeDirection.Up },
                { this.resizeRU, ResizeDirection.RightUp },
                { this.resizeLD, ResizeDirection.LeftDown },
                { this.resizeD,  ResizeDirection.Down },
                { this.resizeRD, ResizeDirection.RightDown },
                { this.bResizeHandle, ResizeDirection.RightDown },
                { this.lblResizeHandle,  ResizeDirection.RightDown }
            };

            // Applies handle cursors now that the map exists, covering a Resizable value set
            // before loading.
            this.setResizableCursor(this.Resizable);



            // タイトルバードラッグで移動
            this.labelWindowCaption.MouseLeftButtonDown += (l, r) =>
            {
                // DragMove moves the window for as long as the left button is held on the caption
                // label.
                this.DragMove();
            };
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The caption background follows the system active and inactive caption colours.
            this.borderWindowCaption.Background = SystemColors.ActiveCaptionBrush;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.borderWindowCaption.Background = SystemColors.InactiveCaptionBrush;
        }

        /// <summary>
        /// リサイズ開始
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // リサイズ可能かつ、マウスDownを検知したのが外枠エリア
            if (this.Resizable && this.RESIZE_HANDLE_CONTROLS.ContainsKey(e.Source))
            {
                // Preview events tunnel from the window down, so the press is seen before the
                // handle handles it; e.Source identifies the handle, and GetPosition(this) gives
                // window coordinates that StartResize converts to screen.
                this.StartResize(e.GetPosition(this), this.RESIZE_HANDLE_CONTROLS[e.Source]);
            }
        }

        /// <summary>
        /// リサイズ中
        /// </summary>
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Runs on every pointer move; Resizing returns at once unless a resize is in progress.
            this.Resizing(e.GetPosition(this));
        }

        /// <summary>
        /// リサイズ終了
        /// </summary>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EndResize();
        }

        /// <summary>
        /// Sets the maximize button content and caption alignment for the new state; Minimized has
        /// no case and leaves both unchanged.
        /// </summary>
        private void WindowStateChanged(WindowState newState)
        {
            switch (newState)
            {
                case WindowState.Maximized:
                    this.btnWindowMaximizeButton.Content = "2";
                    this.borderWindowCaption.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    break;
                case WindowState.Normal:
                    this.btnWindowMaximizeButton.Content = "1";
                    this.borderWindowCaption.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
            }
        }

        /// <summary>
        /// Toggles between maximized and normal and then updates the caption; Maximize and
        /// ResumeSize called through IParentWindow change the state without this update.
        /// </summary>
        private void btnWindowMaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.ResumeSize();
                this.WindowStateChanged(WindowState.Normal);
                return;
            }
            this.Maximize();
            this.WindowStateChanged(WindowState.Maximized);
        }
        private void btnWindowMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Minimize();
        }
        private void btnWindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls Window.Close, not the IParentWindow overloads, so no DialogResult is set.
            this.Close();
        }
    }
}
