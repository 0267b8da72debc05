/*
 * Tests NewsCheckerProc.CheckNews against a local HttpListener that serves a fixed two-item RSS
 * 2.0 document. The first test checks how each item field becomes an article, including a CDATA
 * description, the guid fallback and date parsing. The second requests a missing path and checks
 * that the failure leaves the existing article list untouched.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using StartMenuDotWPF.Gui.News;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class NewsCheckTests
    {
        /// <summary>
        /// The first item has a guid and a CDATA description; the second has no guid, so its
        /// PermaLink must come from link.
        /// </summary>
        private const string Rss =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<rss version=\"2.0\"><channel><title>Test feed</title>" +
            "<item><title>First</title><link>http://news.example/first</link>" +
            "<description><![CDATA[<b>Bold</b> start]]></description>" +
            "<pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate><guid>urn:news:first</guid></item>" +
            "<item><title>Second</title><link>http://news.example/second</link>" +
            "<description>Plain text</description><pubDate>Wed, 11 Jun 2003 05:30:00 GMT</pubDate></item>" +
            "</channel></rss>";

        /// <summary>Serves the RSS document at /rss.xml on 127.0.0.1 and 404 for every other path.</summary>
        private static HttpListener Serve(out string baseUrl)
        {
            // Pop3TestServer.FreePort supplies the port. An HttpListener prefix must end with "/".
            baseUrl = "http://127.0.0.1:" + Pop3TestServer.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // Each request is answered in a loop. GetContextAsync throws once the listener is
            // stopped or disposed, and the catch then ends the loop.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    byte[] body = Encoding.UTF8.GetBytes(Rss);
                    if (context.Request.Url.AbsolutePath == "/rss.xml")
                    {
                        context.Response.ContentType = "application/rss+xml";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // A 404 makes the download throw, so the check reports a failure other
                        // than SUCCEEDED.
                        context.Response.StatusCode = 404;
                    }
                    // Closing the response sends it and finishes the request.
                    context.Response.Close();
                }
            });
            return listener;
        }

        private static NewsCheckResult Check(NewsInfo news)
        {
            TaskCompletionSource<NewsCheckResult> done = new TaskCompletionSource<NewsCheckResult>();
            NewsCheckerProc.CheckNews(news, TaskScheduler.Default, result => done.TrySetResult(result));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)), "the news check did not end");
            return done.Task.Result;
        }

        [Fact]
        public void CheckNewsReadsEveryItemOfTheChannel()
        {
            using HttpListener listener = Serve(out string baseUrl);
            NewsInfo news = new NewsInfo { RssURL = baseUrl + "rss.xml" };

            Assert.Equal(NewsCheckResult.SUCCEEDED, Check(news));

            Assert.Equal(2, news.Articles.Count);
            NewsArticle first = news.Articles[0];
            Assert.Equal("First", first.Title);
            Assert.Equal("http://news.example/first", first.LinkUrl);
            Assert.Equal("urn:news:first", first.PermaLink);
            // CDATA content comes back as raw text, with the markup kept.
            Assert.Equal("<b>Bold</b> start", first.Description);
            // Parsing converts the GMT date to local time, so the comparison goes through
            // ToUniversalTime.
            Assert.Equal(new DateTime(2003, 6, 10, 4, 0, 0, DateTimeKind.Utc), first.PublishDate.ToUniversalTime());

            NewsArticle second = news.Articles[1];
            Assert.Equal("Second", second.Title);
            // With no guid, PermaLink equals the link.
            Assert.Equal("http://news.example/second", second.PermaLink);
            Assert.Equal("Plain text", second.Description);
            Assert.Equal(new DateTime(2003, 6, 11, 5, 30, 0, DateTimeKind.Utc), second.PublishDate.ToUniversalTime());
        }

        [Fact]
        public void CheckNewsFailsOnMissingFeedAndKeepsTheArticles()
        {
            using HttpListener listener = Serve(out string baseUrl);
            NewsInfo news = new NewsInfo { RssURL = baseUrl + "missing.xml" };
            NewsArticle kept = new NewsArticle { Title = "Kept", Description = "" };
            news.Articles.Add(kept);

            Assert.NotEqual(NewsCheckResult.SUCCEEDED, Check(news));
            // Single checks that the list still has one entry, and Same checks that it is the
            // original instance, not a copy.
            Assert.Same(kept, Assert.Single(news.Articles));
        }
    }
}
