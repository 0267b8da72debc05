/*
 * Small news view. Its write-only NewsCount is pushed into lblNewsCount through the label's
 * dispatcher, so a background thread can set it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StartMenuDotWPF.Gui.News
{
    /// <remarks>
    /// 小さいウィンドウ用ニュース確認コントロール。
    /// </remarks>
    public partial class NewsCheckControlSmall : UserControl
	{

        #region プロパティ
        /// <summary>記事の件数。</summary>
        public int NewsCount
		{
            set
            {
                Action action = delegate
                {
                    // The int is stored as Content and shown as its text, so 5 displays as "5".
                    this.lblNewsCount.Content = value;
                };
                // Invoke blocks the caller until the UI thread has run the action at Background
                // priority.
                this.lblNewsCount.Dispatcher.Invoke( DispatcherPriority.Background, action );
            }
		}
		#endregion

		#region [public] 構築
        /// <summary>コンストラクタ。</summary>
		public NewsCheckControlSmall()
		{
			this.InitializeComponent();
		}
		#endregion
	}
}
