/*
 * Holds one news article's title, permalink, description, link URL and publication date as plain
 * settable properties, and copies itself through ICloneable.
 */
using System;

namespace StartMenuDotWPF.Gui.News
{
    /// <summary>
    /// RSSの各ニュースの記事データを扱うクラスです。
    /// </summary>
    public class NewsArticle : ICloneable
    {
        private string _title;
        private string _permaLink;
        private string _description;
        private string _linkUrl;
        private DateTime _publishDate;

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get { return _title; } set { _title = value; } }

        /// <summary>
        /// パーマリンク
        /// </summary>
        public string PermaLink { get { return _permaLink; } set { _permaLink = value; } }

        /// <summary>
        /// 記事の概要
        /// </summary>
        public string Description { get { return _description; } set { _description = value; } }
        
        /// <summary>
        /// 記事のURL
        /// </summary>
        public string LinkUrl { get { return _linkUrl; } set { _linkUrl = value; } }
        
        /// <summary>
        /// 記事の公開日
        /// </summary>
        public DateTime PublishDate { get { return _publishDate; } set { _publishDate = value; } }

        public NewsArticle() { }
        
        /// <summary>
        /// クローン
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies all five properties into a new instance. The strings are the same references,
            // and .NET strings cannot be changed in place; DateTime is a value type and is copied.
            return new NewsArticle
                {
                    Title = Title,
                    Description = Description,
                    LinkUrl = LinkUrl,
                    PermaLink = PermaLink,
                    PublishDate = PublishDate
                };
        }
    }
}
