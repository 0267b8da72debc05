/*
 * Reads and writes the application's XML settings file, turning it into a ConfigModel and back.
 * Load reads the root node, then hands the common, windows, accounts and news sections to private
 * loaders, which fill in defaults where elements are missing. Save writes the same four sections
 * in that order through one shared XmlTextWriter. The element names each Save helper writes are
 * the ones the matching loader looks for, so a saved file loads back into the same model. Every
 * method calls PrintPush on entry and PrintPop on its way out, so the logger's nesting stays
 * balanced.
 */
using System;
using System.IO;
using System.Text;
using lorvoFen.log;
using lorvoFen.xml;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using StartMenuDotWPF.Gui.Mail;
using StartMenuDotWPF.Gui.Preference.Types;

namespace StartMenuDotWPF.Gui.Preference {
/// <summary>
/// 設定ファイル処理
/// </summary>
public class PreferenceProc {
  #region フィールド
  #endregion

  #region プロパティ
  /// <summary>
  /// ロガー
  /// </summary>
  private ILogger logger;
  /// <summary>
  /// Replaceable logger; the constructor sets a null logger, so logging does nothing until a caller
  /// assigns one.
  /// </summary>
  public ILogger Logger
  {
    set { this.logger = value; }
    get { return this.logger; }
  }
  #endregion

  #region コンストラクタ
  /// <summary>
  /// コンストラクタ
  /// </summary>
  public PreferenceProc() {
    Logger = LoggerFactory.CreateLogger(LoggerName.NullLogger);
  }
  #endregion

  #region パブリックメソッド
  /// <summary>
  /// ファイルから読込む
  /// </summary>
  /// <param name="filePath">ファイル名</param>
  /// <returns>設定情報インスタンス</returns>
  public ConfigModel Load(String filePath) {
    Logger.PrintPush(LogLevel.VERBOSE, "Load");
    // Any exception from reading or from a section loader lands in the catch below, so one bad
    // required field discards the whole file in favour of defaults.
    try {
      XmlReader reader = new XmlReader();
      XmlNode configNode = reader.LoadFromFile(filePath);

      // Sections are looked up by element name, so their order in the file does not matter; a
      // missing section gives a null node, which each loader turns into defaults.
      ConfigModel configModel = new ConfigModel { 
          Common = this.LoadCommon(
                          configNode.FindNode("common")),
          Windows = this.LoadWindows(
                          configNode.FindNode("windows")),
          Accounts = this.LoadAccounts(
                          configNode.FindNode("accounts")),
          RssFeeds = this.LoadRssFeeds(
                          configNode.FindNode("news"))
      };
      return configModel;

    } catch (Exception ex) {
      Logger.Print(LogLevel.ERROR, ex.Message);
      // Fallback when the file is missing or malformed: both windows are visible and topmost at
      // (0,0), and the accounts map is empty.
      return new ConfigModel {
          Common   = 
              new CommonConfigModel {
                  SaveWhenFinish = false, 
                  MouseHook = false, 
                  StartMenuBasePath = Environment.
                      GetFolderPath(Environment.SpecialFolder.StartMenu), 
                  MaxLevel = Configuration.DEFAULT_MAX_LEVEL, 
                  BackGroundColor = 
                      Configuration.DEFAULT_BACKGROUND_COLOR
              },
          Windows  = 
              new System.Collections.Generic.List<WindowModel>() {
                  new WindowModel {
                      // Two entries in small-then-large order, matching the list LoadWindows
                      // returns and the indexes SaveWindows reads.
                      Visible  = true, 
                      TopMost = true, 
                      Position = new System.Windows.Point(0, 0)
                  },
                  new WindowModel {
                      Visible = true, 
                      TopMost = true, 
                      Position = new System.Windows.Point(0, 0)
                  }},
          Accounts = new System.Collections.Generic.Dictionary<string, AccountModel>()
      };
    } finally {
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// Builds the common settings; each simple value falls back to its default through XmlUtil when
  /// its element is absent.
  /// </summary>
  private CommonConfigModel LoadCommon(XmlNode node) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadCommon");
    if(null != node) {
      CommonConfigModel model = new CommonConfigModel {
          EnableMultiInstance = 
              XmlUtil.GetNodeBoolean(node, "enableMultiInstance", false),
          SaveWhenFinish  = 
              XmlUtil.GetNodeBoolean(node, "saveWhenFinish", false),
          MouseHook       = 
              XmlUtil.GetNodeBoolean(node, "mouseHook", false), 
          MaxLevel        =
              XmlUtil.GetNodeInt(node, 
                     "maxLevel", Configuration.DEFAULT_MAX_LEVEL),
          StartMenuBasePath = 
              XmlUtil.GetNodeString(node, "startmenuBasePath", 
                      Environment.GetFolderPath(Environment.SpecialFolder.StartMenu))
      };
      // A missing startmenuSize, width or height throws on the null node, and the empty catch
      // leaves StartMenuSize at the model's own default.
      try {
        XmlNode sizeNode = node.FindNode("startmenuSize");
        model.StartMenuSize = 
          new System.Windows.Size(
              sizeNode.FindNode("width").IntValue, 
              sizeNode.FindNode("height").IntValue);
      } catch(Exception) {
        // do nothing
      }
      try {
        XmlNode colorNode = node.FindNode("backgroundColor");
        // Each channel is cast from int to byte; in an unchecked context a value like 300 wraps to
        // 44 instead of failing.
        model.BackGroundColor = 
            new System.Windows.Media.Color {
              A = (byte)colorNode.FindNode("alpha").IntValue, 
              R = (byte)colorNode.FindNode("red").IntValue, 
              G = (byte)colorNode.FindNode("green").IntValue, 
              B = (byte)colorNode.FindNode("blue").IntValue
            };
      } catch(Exception) {
        // If any of the four channels is missing, the whole colour reverts to the default rather
        // than keeping the channels that were read.
        model.BackGroundColor = Configuration.DEFAULT_BACKGROUND_COLOR;
      }
      Logger.PrintPop();
      return model;
    } else {
      // Pops here as well as in the other branch, so the log nesting stays balanced when the
      // common section is missing.
      Logger.PrintPop();
      return new CommonConfigModel {
              EnableMultiInstance = false, 
              SaveWhenFinish      = false, 
              MouseHook           = false, 
              MaxLevel            = Configuration.DEFAULT_MAX_LEVEL, 
              StartMenuBasePath   = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), 
              BackGroundColor     = Configuration.DEFAULT_BACKGROUND_COLOR
      };
    }
  }

  /// <summary>
  /// Always returns exactly two windows, small at index 0 and large at index 1, whatever the file
  /// holds.
  /// </summary>
  private List<WindowModel> LoadWindows(XmlNode node) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadWindows");
    // 無いウィンドウは既定の設定（表示する）にしておく
    WindowModel smallModel = new WindowModel { Visible = true };
    WindowModel largeModel  = new WindowModel { Visible = true };
    // Window elements named anything other than "large" or "small" are ignored; if a name repeats,
    // the later element wins.
    foreach(XmlNode windowNode in (null == node) ? new List<XmlNode>() : node.FindNodes("window")) {
      String windowName = windowNode.Attributes["name"];
      if("large" == windowName) {
        largeModel = this.LoadWindow(windowNode);
      } else if("small" == windowName) {
        smallModel = this.LoadWindow(windowNode);
      }
    }
    Logger.PrintPop();
    // index 0:small 1:large
    return new List<WindowModel>() {smallModel, largeModel};
  }

  /// <summary>
  /// Reads one window; a missing visible, topMost or position child makes FindNode return null and
  /// throws into the catch.
  /// </summary>
  private WindowModel LoadWindow(XmlNode windowNode) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadWindows");
    try {
      WindowModel windowModel = new WindowModel {
          Visible  = windowNode.FindNode("visible").BooleanValue, 
          TopMost = windowNode.FindNode("topMost").BooleanValue,
          Position = 
            new System.Windows.Point(
                windowNode.FindNode("position", "x").IntValue, 
                windowNode.FindNode("position", "y").IntValue)
      };
      // The items element is optional; without it the window keeps an empty item list.
      XmlNode itemsNode = windowNode.FindNode("items");
      if(null != itemsNode) {
        windowModel.Items.AddRange(this.LoadItems(itemsNode));
      }
      return windowModel;
    } catch {
      // Fallback for a malformed window: visible at (0,0) with no items, and not topmost, unlike
      // the fallback in Load.
      return new WindowModel {
          Visible  = true, 
          TopMost = false, 
          Position = new System.Windows.Point(0, 0)
      };
    } finally {
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// Has no catch, so a failure here, such as a mail item with no account child, reaches LoadWindow
  /// and replaces the whole window with its fallback.
  /// </summary>
  private System.Collections.Generic.List<ItemModel> LoadItems(XmlNode itemsNode) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadItems");
    try {
      List<ItemModel> itemModels = new List<ItemModel>();
      foreach(XmlNode itemNode in itemsNode.FindNodes("item")) {
        ItemModel itemModel = new ItemModel {
            ItemType = itemNode.Attributes["type"]
        };
        // Only mail and news items carry an extra value; other types, such as mediaplayer, keep
        // just the type.
        switch(itemModel.ItemType) {
        case "mail":
          itemModel.Attributes.Add("account", itemNode.FindNode("account").Text);
          break;
        case "news":
          itemModel.Attributes.Add("news", itemNode.FindNode("news").Text);
          break;
        }
        itemModels.Add(itemModel);
      }
      return itemModels;
    } finally {
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// Keys the map by account id; a repeated id makes Dictionary.Add throw, which reaches Load and
  /// resets the whole configuration.
  /// </summary>
  private Dictionary<String, AccountModel> LoadAccounts(XmlNode node) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadAccounts");
    Dictionary<String, AccountModel> accountMap 
            = new Dictionary<String, AccountModel>();
    foreach(XmlNode accountNode in (null == node) ? new List<XmlNode>() : node.FindNodes("account")) {
      AccountModel account = this.LoadAccount(accountNode);
      accountMap.Add(account.AccountID, account);
    }
    Logger.PrintPop();
    return accountMap;
  }

  /// <summary>
  /// Name, host, userid and password are required, and a missing one throws past this method; port
  /// and interval are optional.
  /// </summary>
  private AccountModel LoadAccount(XmlNode accountNode) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadAccount");
    try {
      AccountModel account = new AccountModel {
          AccountID    = accountNode.Attributes["id"], 
          Name     = accountNode.FindNode("name").Text, 
          Host     = accountNode.FindNode("host").Text, 
          UserId   = accountNode.FindNode("userid").Text, 
          Password = accountNode.FindNode("password").Text, 
          Port     = accountNode.FindNode("port")!=null
                       ?accountNode.FindNode("port").IntValue:MailAccount.DEFAULT_POP3_PORT, 
          Interval = accountNode.FindNode("interval")!=null
                       ?accountNode.FindNode("interval").IntValue:MailChecker.DEFAULT_INTERVAL
      };
      return account;
    } finally {
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// Keys feeds by their id attribute; as with accounts, a duplicate id throws out of Load's try
  /// block.
  /// </summary>
  private Dictionary<String, RssModel> LoadRssFeeds(XmlNode node) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadRssFeeds");
    Dictionary<String, RssModel> rssMap 
            = new Dictionary<String, RssModel>();
    foreach(XmlNode rssNode in (null == node) ? new List<XmlNode>() : node.FindNodes("rss")) {
      RssModel rss = this.LoadRss(rssNode);
      rssMap.Add(rss.RssID, rss);
    }
    Logger.PrintPop();
    return rssMap;
  }

  /// <summary>
  /// Title and url are required; reload hours are optional and may be empty.
  /// </summary>
  private RssModel LoadRss(XmlNode rssNode) {
    Logger.PrintPush(LogLevel.VERBOSE, "LoadRss");
    try {
      RssModel rss = new RssModel {
          RssID = rssNode.Attributes["id"], 
          Title = rssNode.FindNode("title").Text, 
          Url   = rssNode.FindNode("url").Text
      };
      // Collects every hour element under reload. An hour that fails to parse is skipped on its
      // own, so the feed keeps the hours that did parse.
      foreach(XmlNode reloadNode in rssNode.FindNodes("reload", "hour")) {
        try {
          rss.Reload.Add(reloadNode.IntValue);
        } catch {
          // ignore error
        }
      }
      return rss;
    } finally {
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// ファイルに保存
  /// </summary>
  /// <param name="config">設定情報インスタンス</param>
  /// <param name="filePath">保存ファイル名</param>
  public void Save(ConfigModel config, String filePath) {
    // Creates the target directory first; an IOException there is rethrown with the directory
    // name, keeping the original as the inner exception.
    Logger.PrintPush(LogLevel.VERBOSE, "Save");
    FileInfo saveFile = new FileInfo(filePath);
    try {
      saveFile.Directory.Create();
    } catch (IOException ioe) {
      throw new IOException(
              "Directory \"" + saveFile.Directory + "\" create failed.", ioe);
    }

    // Declared outside the try so the finally block can close it even when a section writer throws
    // partway through.
    System.Xml.XmlTextWriter writer = null;
    try {
      writer = new System.Xml.XmlTextWriter(
              filePath, System.Text.Encoding.UTF8);
      // Indented output with an XML declaration marked standalone, encoded as UTF-8.
      writer.Formatting = System.Xml.Formatting.Indented;
      writer.WriteStartDocument(true);
      writer.WriteStartElement("config");
      // Section order here is only cosmetic, since the loaders find sections by name.
      this.SaveCommon(config.Common, writer);
      this.SaveWindows(config.Windows, writer);
      this.SaveAccounts(config.Accounts, writer);
      this.SaveNews(config.RssFeeds, writer);
      writer.WriteEndElement();
      writer.WriteEndDocument();
      writer.Close();
    } finally {
      if(null != writer) {
        writer.Close();
      }
      Logger.PrintPop();
    }
  }

  /// <summary>
  /// Writes the common section with the same element names LoadCommon reads; booleans and numbers
  /// go through ToString.
  /// </summary>
  private void SaveCommon(CommonConfigModel commonModel, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveCommon");

    writer.WriteStartElement("common");
    writer.WriteElementString("enableMultiInstance", commonModel.EnableMultiInstance.ToString());
    writer.WriteElementString("saveWhenFinish", commonModel.SaveWhenFinish.ToString());
    writer.WriteElementString("mouseHook", commonModel.MouseHook.ToString());
    writer.WriteElementString("maxLevel", commonModel.MaxLevel.ToString());
    writer.WriteElementString("startmenuBasePath", commonModel.StartMenuBasePath);
    // The size is written only when its width is positive, so a zero or unset size is left out and
    // loads back as the model default.
    if(0 < commonModel.StartMenuSize.Width) {
      writer.WriteStartElement("startmenuSize");
      writer.WriteElementString("width", commonModel.StartMenuSize.Width.ToString());
      writer.WriteElementString("height", commonModel.StartMenuSize.Height.ToString());
      writer.WriteEndElement();
    }
    // The background colour is always written as four decimal bytes, 0 to 255, one element per
    // channel.
    writer.WriteStartElement("backgroundColor");
    writer.WriteElementString("alpha", commonModel.BackGroundColor.A.ToString());
    writer.WriteElementString("red", commonModel.BackGroundColor.R.ToString());
    writer.WriteElementString("green", commonModel.BackGroundColor.G.ToString());
    writer.WriteElementString("blue", commonModel.BackGroundColor.B.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Reads the small and large windows by their configured indexes, so the list needs at least two
  /// entries in the order LoadWindows produces.
  /// </summary>
  private void SaveWindows(System.Collections.Generic.List<WindowModel> windowModels, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveWindows");

    writer.WriteStartElement("windows");
    this.SaveWindow(windowModels[Configuration.WINDOW_INDEX_SMALL], "small", writer);
    this.SaveWindow(windowModels[Configuration.WINDOW_INDEX_LARGE], "large", writer);
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// The name attribute is what LoadWindows matches on to decide which slot the window loads into.
  /// </summary>
  private void SaveWindow(WindowModel windowModel, string windowId, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveWindow");

    writer.WriteStartElement("window");
    writer.WriteAttributeString("name", windowId);
    writer.WriteElementString("visible", windowModel.Visible.ToString());
    writer.WriteElementString("topMost", windowModel.TopMost.ToString());
    writer.WriteStartElement("position");
    writer.WriteElementString("x", windowModel.Position.X.ToString());
    writer.WriteElementString("y", windowModel.Position.Y.ToString());
    writer.WriteEndElement();
    // An items element is written even when the list is empty; LoadItems then returns no items.
    writer.WriteStartElement("items");
    foreach(ItemModel itemModel in windowModel.Items) {
      this.SaveWindowItem(itemModel, writer);
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Only the type attribute is always written; mail and news add the one child element their
  /// loader reads back.
  /// </summary>
  private void SaveWindowItem(ItemModel item, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveWindowItem");

    writer.WriteStartElement("item");
    writer.WriteAttributeString("type", item.ItemType);
    // Types not listed here, like mediaplayer, get just the type attribute, which LoadItems reads
    // back with no extra values.
    switch (item.ItemType) {
    case "mediaplayer":
      // do nothing
      break;
    case "mail":
      writer.WriteElementString("account", item.Attributes["account"]);
      break;
    case "news":
      writer.WriteElementString("news", item.Attributes["news"]);
      break;
    }
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Writes accounts in the dictionary's enumeration order; the id attribute is what LoadAccounts
  /// uses as the key on reload.
  /// </summary>
  private void SaveAccounts(Dictionary<string, AccountModel> accounts, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveAccounts");

    writer.WriteStartElement("accounts");
    foreach(string accountId in accounts.Keys) {
      this.SaveAccount(accounts[accountId], writer);
    }
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Port and interval are always written, so a reloaded account never falls back to the defaults
  /// in LoadAccount.
  /// </summary>
  private void SaveAccount(AccountModel account, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveAccount");

    writer.WriteStartElement("account");
    writer.WriteAttributeString("id", account.AccountID);
    writer.WriteElementString("name", account.Name);
    writer.WriteElementString("host", account.Host);
    writer.WriteElementString("port", account.Port.ToString());
    writer.WriteElementString("userid", account.UserId);
    writer.WriteElementString("password", account.Password);
    writer.WriteElementString("interval", account.Interval.ToString());
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Feeds go under a "news" element, the name Load looks up for RSS feeds.
  /// </summary>
  private void SaveNews(Dictionary<String, RssModel> rss, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveNews");

    writer.WriteStartElement("news");
    foreach(String rssId in rss.Keys) {
      this.SaveRss(rss[rssId], writer);
    }
    writer.WriteEndElement();
    Logger.PrintPop();
  }

  /// <summary>
  /// Each reload hour becomes its own hour element under reload, matching the reload/hour path
  /// LoadRss reads.
  /// </summary>
  private void SaveRss(RssModel rssModel, System.Xml.XmlTextWriter writer) {
    Logger.PrintPush(LogLevel.VERBOSE, "SaveRss");

    writer.WriteStartElement("rss");
    writer.WriteAttributeString("id", rssModel.RssID);
    writer.WriteElementString("title", rssModel.Title);
    writer.WriteElementString("url", rssModel.Url);
    // The reload element is written even with no hours, so an empty list round-trips as an empty
    // list.
    writer.WriteStartElement("reload");
    foreach(int hour in rssModel.Reload) {
      writer.WriteElementString("hour", hour.ToString());
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
    Logger.PrintPop();
  }
  #endregion
}
}
