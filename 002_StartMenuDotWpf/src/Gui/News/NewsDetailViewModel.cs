/*
 * View model for a dialog that shows one news article. Setting Article raises change notifications
 * for the three display strings derived from it, and each string falls back to empty text when no
 * article is set. The OK and Cancel commands both go through CloseDialogAction, passing true or
 * false. That action must be assigned before either command runs.
 */
using lorvoFen.mvvm;
using System;

namespace StartMenuDotWPF.Gui.News
{
    /// <summary>ニュース記事詳細ダイアログ ViewModel クラス。</summary>
    public class NewsDetailViewModel : ViewModelBase
    {
        #region 定数 (private)
        /// <summary>
        /// These strings must match the names of the properties below exactly, or bound views will
        /// not refresh when a notification is raised.
        /// </summary>
        private readonly string PROPERTY_TITLE = "Title";
        private readonly string PROPERTY_DESCRIPTION = "Description";
        private readonly string PROPERTY_PUBDATE = "PublishDate";

        private readonly string COMMAND_OK = "Command.OK";
        private readonly string COMMAND_CANCEL = "Command.Cancel";
        #endregion
        #region 変数 (private)
        private NewsArticle _article;
        #endregion

        #region プロパティ
        /// <summary>表示中の記事データ。</summary>
        public NewsArticle Article
        { 
            get
            {
                return this._article; 
            }
            set
            {
                this._article = value;
                // Title, Description and PublishDate have no backing fields and read straight from
                // the article, so replacing the article is the only thing that has to signal them.
                RaisePropertyChanged( PROPERTY_TITLE );
                RaisePropertyChanged( PROPERTY_DESCRIPTION );
                RaisePropertyChanged( PROPERTY_PUBDATE );
            }
        }

        /// <summary>タイトル。</summary>
        public string Title
        {
            get { return this.Article!=null ? this.Article.Title : ""; }
        }

        /// <summary>記事本文。</summary>
        public string Description
        {
            get { return this.Article!=null ? this.Article.Description : ""; }
        }

        /// <summary>公開時刻。</summary>
        public string PublishDate
        {
            // With an article set, the date is formatted as four-digit year, then two-digit month,
            // day, 24-hour hour and minute. With no article the view shows an empty string rather
            // than null.
            get { return this.Article!=null ? this.Article.PublishDate.ToString( "yyyy/MM/dd HH:mm" ) : ""; }
        }

        /// <summary>ダイアログを閉じるアクション。</summary>
        public Action<bool> CloseDialogAction
        {
            // The getter is private, so only this view model can invoke the action; the dialog's
            // owner supplies it through the setter.
            private get;
            set;
        }
        #endregion

        #region コマンド
        /// <summary>OK コマンド。</summary>
        public DelegateCommand Ok
        {
            get
            {
                // The key string and the handler go to the base class's GetDelegateCommand, which
                // returns the command object that the view binds to.
                return GetDelegateCommand( COMMAND_OK, OkCommandImpl );
            }
        }

        /// <summary>取消コマンド。</summary>
        public DelegateCommand Cancel
        {
            get
            {
                return GetDelegateCommand( COMMAND_CANCEL, CancelCommandImpl );
            }
        }
        #endregion
        #region [private] 命令発効
        /// <summary>OK 命令。</summary>
        private void OkCommandImpl()
        {
			// With no close action assigned, the command throws InvalidOperationException instead
			// of silently doing nothing.
			if (this.CloseDialogAction == null)
			{
				throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
			}
            this.CloseDialogAction( true );
        }

		/// <summary>取消 命令。</summary>
		private void CancelCommandImpl()
		{
			if (this.CloseDialogAction == null)
			{
				throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
			}
            this.CloseDialogAction( false );
		}
        #endregion
    }
}
