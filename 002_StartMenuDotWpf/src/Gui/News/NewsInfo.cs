/*
 * Holds one news feed's settings and its reading state. That covers the title, source URL, reload
 * hours and a busy flag, plus the fetched articles and which one is shown.
 */
using System.Collections.Generic;

namespace StartMenuDotWPF.Gui.News
{
    /// <remarks>ニュース情報。</remarks>
    public class NewsInfo
	{
		#region プロパティ
        /// <summary>フィードタイトル。</summary>
		public string NewsTitle
			{	get; set; }

	    /// <summary>RSSサイトのURL。</summary>
		public string RssURL
			{	get; set; }

        /// <summary>再読込時刻。</summary>
		public int[] ReloadHours
			{	get; set; }

	    /// <summary>読み込み中かどうか。</summary>
		public bool Checking
			{	get; set; }

        /// <summary>ニュース記事リスト。</summary>
		public List<NewsArticle> Articles
			{	get;  private set; }

        /// <summary>表示中の記事のインデックス。</summary>
        public int CurrentIndex
			{	get;  set; }
		#endregion

		#region [public] 構築
        /// <summary>コンストラクタ。</summary>
		public NewsInfo()
		{
			// The list is created once here and has a private setter, so callers can change its
			// contents but cannot replace it.
			this.Articles = new List<NewsArticle>();
			this.CurrentIndex = 0;
		}
		#endregion
	}
}
