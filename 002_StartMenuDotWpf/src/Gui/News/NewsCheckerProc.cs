/*
 * Downloads an RSS feed on the given scheduler and parses its channel items into NewsArticle
 * objects. It replaces the NewsInfo article list only when both the download and the parse
 * succeed. Download errors become DOWNLOAD_FAILED and parse errors become READ_FAILED. A
 * continuation then passes the result to endAction, so CheckNews returns before any work is done.
 * ReadArticles and GetValue pull item fields by element name with XPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;

namespace StartMenuDotWPF.Gui.News
{
    public static class NewsCheckerProc
    {
        /// <summary>
        /// RSSを取得し、ニュース記事を読み込みます。
        /// </summary>
        /// <param name="news">取得対象のニュース情報。成功した場合は記事を入れ替えます。</param>
        /// <param name="taskScheduler">バックグラウンド処理する為のタスクスケジューラ。</param>
        /// <param name="endAction">ニュース取得が完了した時処理。</param>
        public static void CheckNews(NewsInfo news, TaskScheduler taskScheduler, Action<NewsCheckResult> endAction)
        {
            // With TaskScheduler.Default the body runs on a thread-pool thread; the scheduler
            // argument decides where the download and the list update happen.
            Task<NewsCheckResult> task = Task.Factory.StartNew<NewsCheckResult>(() =>
            {
                byte[] rss;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        rss = client.DownloadData(news.RssURL);
                    }
                }
                catch (Exception)
                {
                    // Any download exception, such as a 404 surfacing as a WebException, ends the
                    // check here and leaves news.Articles untouched.
                    return NewsCheckResult.DOWNLOAD_FAILED;
                }

                List<NewsArticle> articles;
                try
                {
                    articles = ReadArticles(rss);
                }
                catch (Exception)
                {
                    return NewsCheckResult.READ_FAILED;
                }

                // The list is cleared only after the whole document has parsed. A failed check
                // therefore keeps the previous articles, and a successful one replaces them all at
                // once.
                news.Articles.Clear();
                news.Articles.AddRange(articles);
                return NewsCheckResult.SUCCEEDED;
            }, CancellationToken.None, TaskCreationOptions.None, taskScheduler);

            // endAction runs from this continuation and never on the thread that called CheckNews.
            task.ContinueWith((result) =>
            {
                // The body catches its own download and parse errors, so Exception is set only
                // when something else throws, such as the list update. That case is reported as
                // READ_FAILED. Result is read only when there is no exception, so no
                // AggregateException is rethrown here.
                endAction(result.Exception == null ? result.Result : NewsCheckResult.READ_FAILED);
            });
        }

        /// <summary>
        /// RSS 2.0 のchannelのitemを記事にします。
        /// </summary>
        private static List<NewsArticle> ReadArticles(byte[] rss)
        {
            List<NewsArticle> articles = new List<NewsArticle>();
            // XPathDocument reads the bytes as a stream, so the XML declaration or byte order mark
            // decides the encoding.
            XPathNavigator nav = new XPathDocument(new MemoryStream(rss)).CreateNavigator();
            // The path is absolute and has no namespace. A document whose root is not rss yields
            // no items, and an empty list still counts as SUCCEEDED, which clears the old
            // articles.
            XPathNodeIterator items = nav.Select("/rss/channel/item");
            while (items.MoveNext())
            {
                XPathNavigator item = items.Current;
                string link = GetValue(item, "link");
                string guid = GetValue(item, "guid");
                DateTime publishDate;
                // The return value is ignored. A missing or unparsable pubDate leaves publishDate
                // at default(DateTime). A date ending in GMT is parsed and converted to local
                // time, which is why the tests compare through ToUniversalTime.
                DateTime.TryParse(GetValue(item, "pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out publishDate);

                // Title and Description fall back to "", but LinkUrl can stay null. PermaLink uses
                // guid when present and otherwise falls back to link, as with the second test
                // item.
                articles.Add(new NewsArticle
                {
                    Title = GetValue(item, "title") ?? "",
                    LinkUrl = link,
                    Description = GetValue(item, "description") ?? "",
                    PermaLink = guid ?? link,
                    PublishDate = publishDate
                });
            }
            return articles;
        }

        /// <summary>
        /// Returns null only when there is no child element with that name, so a missing element
        /// can be told apart from an empty one. Value is the element's text, and CDATA comes back
        /// unparsed, as in "&lt;b&gt;Bold&lt;/b&gt; start".
        /// </summary>
        private static string GetValue(XPathNavigator item, string name)
        {
            XPathNavigator node = item.SelectSingleNode(name);
            return (node == null) ? null : node.Value;
        }
    }
}
