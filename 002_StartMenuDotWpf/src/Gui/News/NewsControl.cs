/*
 * Drives the news feed displays. Init parses feed settings into a dictionary keyed by feed id.
 * GetControl builds at most one large and one small control per feed and records it in that feed's
 * entry. Tick, called repeatedly with the current time, starts a fetch through NewsCheckerProc for
 * feeds not yet loaded or due for reload, and otherwise rotates the shown article every ten
 * seconds. Left-clicks open a detail window and right-clicks open an article menu through the
 * controller set by Parent, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using StartMenuDotWPF.Enumeration;
using StartMenuDotWPF.Gui.News;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading.Tasks;
using lorvoFen;
using lorvoFen.gui;
using lorvoFen.xml;

namespace StartMenuDotWPF.Gui.News
{
    public class NewsControl : IComponentController, IDisposable
    {
        /// <summary>
        /// TYPE_ID is both the item type key and the element name used for the feed settings and
        /// for the feed reference inside an item node.
        /// </summary>
        private static readonly string TYPE_ID = "news";
        private static readonly int ARTICLE_SHRINK_LENGTH = 30;

        /// <summary>
        /// Per-feed state: the loaded settings and articles, the controls now showing the feed
        /// (null when none), and whether a fetch has succeeded at least once.
        /// </summary>
        private class NewsFeedInfo
        {
            public NewsInfo news = null;
            public NewsCheckControlLarge large = null;
            public NewsCheckControlSmall small = null;
            public bool initialized = false;
        }

        private Dictionary<string, NewsControl.NewsFeedInfo> _newsInfo = null;
        private ApplicationControler _controller = null;

        public ApplicationControler Parent { set { _controller = value; } }

        public string ItemTypeKey { get { return NewsControl.TYPE_ID; } }

        public IComponentController Init(XmlNode configNode)
        {
            this._newsInfo = this.LoadNewsSettings(configNode);

            return this;
        }

        /// <summary>
        /// Resolves the feed named by the news child of key and creates its control for the window
        /// type. A missing news child, an unknown feed id, or a feed already shown on that window
        /// type throws WindowInitializeException; any other item type returns null.
        /// </summary>
        public Control GetControl(MenubarItemType itemType, XmlNode key)
        {
            XmlNode feedNode = key.FindNode(NewsControl.TYPE_ID);
            if (feedNode != null)
            {
                string feedID = feedNode.Text;

                if (this._newsInfo.ContainsKey(feedID))
                {
                    switch (itemType)
                    {
                        case MenubarItemType.LargeWindow:
                            {
                                if (this._newsInfo[feedID].large != null)
                                {
                                    throw new WindowInitializeException(string.Format("Feed {0} already show on Large window", feedID));
                                }

                                NewsInfo news = this._newsInfo[feedID].news;

                                // The large control takes left-click for the detail view and
                                // right-click for the article menu, and shows only the feed title
                                // until the first successful fetch calls ShowNews.
                                NewsCheckControlLarge c = new NewsCheckControlLarge();

                                // イベントハンドラ定義
                                c.MouseLeftButtonDown += ((sender, e) => { OnClick(sender); });
                                c.MouseRightButtonUp += ((sender, e) => { OnShowMenu(sender); });

                                // コンテンツ反映
                                c.NewsTitle = news.NewsTitle;

                                // Storing the control lets FindFeedInfoFromControl map events back
                                // to this feed and lets ShowNews update it, and it makes a second
                                // request for this window type throw.
                                this._newsInfo[feedID].large = c;

                                return c;
                            }
                        case MenubarItemType.SmallWindow:
                            {
                                if (this._newsInfo[feedID].small != null)
                                {
                                    throw new WindowInitializeException(string.Format("Feed {0} already show on Small window", feedID));
                                }

                                NewsInfo news = this._newsInfo[feedID].news;

                                NewsCheckControlSmall c = new NewsCheckControlSmall();

                                // イベントハンドラ定義
                                c.MouseRightButtonUp += ((sender, e) => { OnShowMenu(sender); });

                                // コンテンツ反映
                                c.NewsCount = 0;

                                this._newsInfo[feedID].small = c;

                                return c;
                            }
                        default:
                            return null;
                    }
                }
                else
                {
                    throw new WindowInitializeException(string.Format("no defined feed id {0}", feedID));
                }

            }

            throw new WindowInitializeException("no specified account tag in Item tag");
        }

        /// <summary>
        /// インスタンス終了処理
        /// </summary>
        public void Dispose()
        {
            this._newsInfo.Clear();
            this._newsInfo = null;
        }

        /// <summary>
        /// 新着記事の取得
        /// </summary>
        private List<NewsArticle> GetNewArticles(NewsInfo info)
        {
            List<NewsArticle> result = new List<NewsArticle>();


            return result;
        }

        private Dictionary<string, NewsFeedInfo> LoadNewsSettings(XmlNode node)
        {

            // A feed is kept only if it has an id, a title, a url and at least one parsed reload
            // hour; others are skipped. A repeated id makes Dictionary.Add throw
            // ArgumentException. A null node or no rss elements gives an empty table.
            Dictionary<string, NewsFeedInfo> result = new Dictionary<string, NewsFeedInfo>();

            List<XmlNode> newsNodes = (node == null) ? null : node.FindNodes(new string[] { NewsControl.TYPE_ID, "rss" });
            if (newsNodes == null)
            {
                return result;
            }

            foreach (XmlNode nn in newsNodes)
            {
                string id = nn.Attributes["id"];
                XmlNode titleNode = nn.FindNode("title");
                XmlNode urlNode = nn.FindNode("url");

                List<int> reloadHours = GetNewsReloadHours(nn);

                if (id != null && titleNode != null && urlNode != null && 0 < reloadHours.Count)
                {
                    result.Add(id, new NewsFeedInfo()
                    {
                        news = new NewsInfo()
                        {
                            NewsTitle = titleNode.Text,
                            RssURL = urlNode.Text,
                            ReloadHours = reloadHours.ToArray()
                        }
                    });
                }

            }

            return result;
        }

        /// <summary>
        /// 設定から再読込を行う時刻を取得する
        /// </summary>
        private List<int> GetNewsReloadHours(XmlNode node)
        {
            // Hour texts that int.TryParse rejects are dropped and the rest sorted, so "9", "x",
            // "6" give [6, 9]. An hour outside 0 to 23 is kept but never equals DateTime.Hour.
            List<XmlNode> reloadsNode = node.FindNodes(new string[] { "reload", "hour" });
            if (reloadsNode == null)
            {
                return new List<int>();
            }

            List<int> result = new List<int>();

            int i = 0;
            foreach (XmlNode n in reloadsNode)
            {
                i = 0;

                if (int.TryParse(n.Text, out i))
                {
                    result.Add(i);
                }
            }

            result.Sort();

            return result;
        }

        /// <summary>
        /// コントロールから、対応するフィード情報を返す
        /// </summary>
        private NewsFeedInfo FindFeedInfoFromControl(Control ctl)
        {

            // Compares ctl by reference with both stored controls of each feed and returns null
            // when no feed holds it, for example after DisposeControl.
            foreach (string key in _newsInfo.Keys)
            {
                NewsFeedInfo info = _newsInfo[key];

                if (info.large != null && info.large == ctl)
                {
                    return info;
                }

                if (info.small != null && info.small == ctl)
                {
                    return info;
                }
            }

            return null;
        }

        private List<Control> CreateNewsSummaryButtons(NewsFeedInfo feed)
        {
            List<Control> ctrls = new List<Control>();
            NewsSummaryButton btn = null;
            foreach (NewsArticle a in feed.news.Articles)
            {
                // Each button's click action captures the clone made in its own iteration, so it
                // opens the article that button was built from.
                NewsArticle copyArticle = (NewsArticle)a.Clone();
                btn = new NewsSummaryButton()
                {
                    Caption = a.Title,
                    Description = a.Description,
                    PublishDate = a.PublishDate,
                    OnClickEvent = new Action(() => { ShowNewsDetail(copyArticle); })
                };

                ctrls.Add(btn);
            }

            return ctrls;
        }

        #region イベント処理

        /// <summary>
        /// The first pass picks feeds to fetch. It skips a feed already being fetched and picks any
        /// feed that has never loaded, on every call until it does. A loaded feed is picked only at
        /// exactly 15 minutes and 0 seconds past an hour in ReloadHours; with hours [6, 18] that is
        /// 06:15:00 and 18:15:00, and only if Tick runs during that second.
        /// </summary>
        public void Tick(DateTime currentTime)
        {
            // 初期化時に情報を最新化する
            HashSet<string> reloadTargets = new HashSet<string>();

            // まず未取得のものを確認する
            foreach (string key in _newsInfo.Keys)
            {
                NewsFeedInfo feed = _newsInfo[key];

                if (feed.news.Checking)
                {
                    continue;
                }

                if (!feed.initialized)
                {
                    reloadTargets.Add(key);
                    continue;
                }

                // 次に再読込時間に来ているものについて確認する
                if (currentTime.Minute == 15 && currentTime.Second == 0 && feed.news.ReloadHours.Contains(currentTime.Hour))
                {
                    reloadTargets.Add(key);
                    continue;
                }
            }


            foreach (string key in _newsInfo.Keys)
            {
                Action<NewsCheckResult> setResult = null;
                NewsFeedInfo targetInfo = _newsInfo[key];
                NewsInfo news = _newsInfo[key].news;

                if (reloadTargets.Contains(key))
                {
                    // Setting Checking before the call stops later ticks from starting a second
                    // fetch. The callback clears it whatever result it gets, so after a failure
                    // initialized stays false and the next tick retries.
                    news.Checking = true;

                    setResult = ((result) =>
                        {
                            targetInfo.news.Checking = false;

                            if (result != NewsCheckResult.SUCCEEDED)
                            {
                                return;
                            }

                            targetInfo.initialized = true;

                            NewsInfo info = targetInfo.news;

                            // A successful fetch restarts at the first article; with no articles
                            // the index and controls are left unchanged.
                            if (0 < info.Articles.Count)
                            {
                                info.CurrentIndex = 0;

                                ShowNews(targetInfo);
                            }

                        });

                    // TaskScheduler.FromCurrentSynchronizationContext throws
                    // InvalidOperationException when the calling thread has no synchronization
                    // context, so Tick must run on a thread that has one, such as the WPF UI
                    // thread.
                    NewsCheckerProc.CheckNews(news, TaskScheduler.FromCurrentSynchronizationContext(), setResult);
                }
                else
                {
                    // 10秒ごとに表示する記事を1つ進める
                    if (currentTime.Second % 10 == 0)
                    {

                        if (0 < targetInfo.news.Articles.Count)
                        {
                            // Runs on any tick whose second is 0, 10, 20 and so on, and wraps:
                            // with 3 articles, index 2 becomes (2 + 1) % 3 = 0.
                            news.CurrentIndex = (news.CurrentIndex + 1) % news.Articles.Count;

                            ShowNews(targetInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both callers first check that articles exist, because CurrentIndex is read here without
        /// a range check. The large control gets a 1-based position, e.g. CurrentIndex 1 of 5 gives
        /// "(2 of 5) Title", plus the description and publish time. The small control gets only the
        /// count.
        /// </summary>
        private void ShowNews(NewsFeedInfo targetInfo)
        {
            // 画面に表示する記事を取得
            if (targetInfo.large != null)
            {
                NewsArticle showTarget = targetInfo.news.Articles[targetInfo.news.CurrentIndex];

                targetInfo.large.NewsTitle = string.Format("({1} of {2}) {0}", showTarget.Title, targetInfo.news.CurrentIndex + 1, targetInfo.news.Articles.Count);
                // A 40-character description becomes its first 27 characters plus "...", 30 in
                // all; one of 30 characters or fewer is shown whole.
                targetInfo.large.NewsDescription = NewsControl.ARTICLE_SHRINK_LENGTH < showTarget.Description.Length ? showTarget.Description.Substring(0, NewsControl.ARTICLE_SHRINK_LENGTH - 3) + "..." : showTarget.Description;
                targetInfo.large.NewsPublishTime = showTarget.PublishDate;
            }

            if (targetInfo.small != null)
            {
                targetInfo.small.NewsCount = targetInfo.news.Articles.Count;
            }
        }

        private void ShowNewsDetail(NewsArticle target)
        {
            TransparentWindow detailDialog = null;

            NewsDetailControl ctl = new NewsDetailControl();
            NewsDetailViewModel vm = (NewsDetailViewModel)ctl.DataContext;

            vm.Article = target;

            // モードレスなウィンドウの作成
            detailDialog = new TransparentWindow()
            {
                Title = "News Detail",
                VisibleCloseButton = true,
                VisibleTitleBar = true,
                WindowContent = ctl,
                Width = 480,
                Height = 320,
                Resources = _controller.CustomWindowStyle
            };

            // The close action is set after the window exists because it captures detailDialog. OK
            // opens the article's link first, and either choice closes the window.
            vm.CloseDialogAction = new Action<bool>((isOK) =>
                {
                    if(isOK) {
                        ShowNewsUrl(target);
                    }

                    detailDialog.Close();
                }) ;

            detailDialog.Show();
            detailDialog.Focus();

        }

        private void ShowNewsUrl(NewsArticle target)
        {
            // Only an absolute http or https LinkUrl is passed to Process.Start; any other value
            // is ignored without notice.
            if (target.PermaLink != null)
            {
                Uri link;
                if (Uri.TryCreate(target.LinkUrl, UriKind.Absolute, out link)
                    && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(link.AbsoluteUri);
                }
            }
        }

        /// <summary>
        /// 表示中の記事の詳細を表示する
        /// </summary>
        /// <param name="sender">クリックされたコントロール</param>
        public void OnClick(object sender)
        {
            // The sender must be a Control. The detail window opens only for a feed that has
            // loaded successfully and has articles.
            NewsFeedInfo targetInfo = FindFeedInfoFromControl((Control)sender);

            if (targetInfo == null || !targetInfo.initialized)
            {
                return;
            }

            NewsInfo targetNews = targetInfo.news;

            if (targetNews.Articles.Count == 0 || targetNews.Articles.Count < targetNews.CurrentIndex)
            {
                return;
            }


            NewsArticle target = targetNews.Articles[targetNews.CurrentIndex];

            ShowNewsDetail(target);
        }

        /// <summary>
        /// Scales the cursor's screen position relative to the sender and hands it, the feed title
        /// and one summary button per article to the controller's menu.
        /// </summary>
        public void OnShowMenu(object sender)
        {
            NewsFeedInfo targetInfo = FindFeedInfoFromControl((Control)sender);

            // カーソル位置を取得する
            System.Drawing.Point pt = Scaling.GetScaledPoint((Visual)sender, System.Windows.Forms.Cursor.Position, false);

            _controller.ShowMenu(pt.X, pt.Y, targetInfo.news.NewsTitle, CreateNewsSummaryButtons(targetInfo));
        }

        #endregion

        #region IComponentController メンバ

        /// <summary>
        /// Clears whichever slot of a feed holds ctl by reference. Once both slots are empty the
        /// feed is removed, so a later GetControl for its id throws. Removal waits until after the
        /// loop because changing a Dictionary while enumerating it throws.
        /// </summary>
        public void DisposeControl(Control ctl)
        {
            List<string> removeKeys = new List<string>();

            foreach (string key in _newsInfo.Keys)
            {
                NewsFeedInfo info = _newsInfo[key];

                if (ctl is NewsCheckControlLarge && info.large == (NewsCheckControlLarge)ctl)
                {
                    info.large = null;
                }
                else if (ctl is NewsCheckControlSmall && info.small == (NewsCheckControlSmall)ctl)
                {
                    info.small = null;
                }
                else
                {
                    continue;
                }

                if (info.large == null && info.small == null)
                {
                    removeKeys.Add(key);
                }
            }

            foreach (string key in removeKeys)
            {
                this._newsInfo.Remove(key);
            }
        }

        public void SaveConfig(System.Xml.XmlTextWriter writer){
        }

        #endregion
    }
}
