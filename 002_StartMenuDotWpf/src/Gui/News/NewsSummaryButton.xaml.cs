/*
 * User control that shows one news item: caption, description and publication date. Each setter
 * stores its value and also pushes it straight into a named child control from the XAML. A left
 * click, or a call to Select, runs the optional callback. Hovering switches the background between
 * two shared brushes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace StartMenuDotWPF.Gui.News
{
    /// <summary>
    /// NewsSummaryButton.xaml の相互作用ロジック
    /// </summary>
    public partial class NewsSummaryButton : UserControl
    {
        protected static readonly Brush _focusedBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 255));
        /// <summary>
        /// Alpha 1 keeps the background almost invisible but not null, so WPF hit testing still
        /// sends mouse events from the control's empty areas.
        /// </summary>
        protected static readonly Brush _unfocusedBrush = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

        private DateTime _publishDate;
        private string _description;
        private string _caption;

        private Action _onClickEvent = null;

        /// <summary>
        /// Write-only. While it is null, clicks and Select do nothing.
        /// </summary>
        public Action OnClickEvent
        {
            set { _onClickEvent = value; }
        }

        public string Caption
        {
            set
            {
                _caption = value;
                lblCaption.Content = value;
            }
            get { return _caption; }
        }

        public string Description
        {
            get { return _description; }
            // The description label's content must be a TextBlock, or this cast throws.
            set
            {
                _description = value;
                ((TextBlock)lblDescription.Content).Text = value;
            }
        }

        public DateTime PublishDate
        {
            get { return _publishDate; }
            set
            {
                _publishDate = value;
                // Uses a 24-hour clock with minutes and no seconds. In a .NET custom format, the
                // slash and colon are replaced by the current culture's date and time separators.
                lblPubDate.Content = value.ToString("yyyy/MM/dd HH:mm");
            }
        }

        public NewsSummaryButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 設定されているイベントハンドラが存在する場合に実行結果を返します。
        /// </summary>
        public void Select()
        {
            // Lets code or keyboard handling trigger the same callback as a left click.
            if (_onClickEvent != null)
            {
                _onClickEvent();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The callback runs before the base handler raises the routed mouse event.
            if (_onClickEvent != null)
            {
                _onClickEvent();
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Background = _focusedBrush;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Background = _unfocusedBrush;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }
    }
}
