/*
 * Shows one news article's title, body text and publish time in a clock-window control. The three
 * write-only properties marshal each value onto the owning label's dispatcher, so they can be set
 * from a background thread.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StartMenuDotWPF.Gui.News
{
    /// <remarks>
    /// 時計ウィンドウ用ニュース確認コントロール(横書き用)。
    /// </remarks>
    public partial class NewsCheckControlLarge : UserControl
	{

        #region プロパティ
        /// <summary>記事のタイトル。</summary>
        public string NewsTitle
		{
            set
            {
                // The label is only touched inside this delegate, which runs on the label's own UI
                // thread rather than on the caller's thread.
                Action action = delegate
                {
                    this.lblNewsTitle.Content = value;
                };
                // Invoke is synchronous, so the setter does not return until the UI thread has run
                // the delegate at Background priority.
                this.lblNewsTitle.Dispatcher.Invoke( DispatcherPriority.Background, action );
            }
		}

        /// <summary>記事の内容。</summary>
        public string NewsDescription
        {
            set
            {
                Action action = delegate
                {
                    ((TextBlock)this.lblDescription.Content).Text = value;
                };
                // The delegate casts the label's Content to TextBlock, so the markup must give
                // lblDescription a TextBlock child; otherwise the cast throws on the UI thread.
                this.lblDescription.Dispatcher.Invoke( DispatcherPriority.Background, action );
            }
        }

        /// <summary>記事の公開時刻。</summary>
        public System.DateTime NewsPublishTime
        {
            set
            {
                Action action = delegate
                {
                    // The format gives a four-digit year, then two-digit month, day, 24-hour hour
                    // and minute, joined by slashes, a space and a colon.
                    this.lblNewsTime.Content = value.ToString( "yyyy/MM/dd HH:mm" );
                };
                this.lblNewsTime.Dispatcher.Invoke( DispatcherPriority.Background, action );
            } 
        }
		#endregion

		#region [public] 構築
        /// <summary>コンストラクタ。</summary>
		public NewsCheckControlLarge()
		{
			this.InitializeComponent();
		}
		#endregion
	}
}
