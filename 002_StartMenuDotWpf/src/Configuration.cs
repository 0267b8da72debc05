/*
 * Holds the application's user settings, fills them from a parsed XML tree, and writes them back
 * as an XML file under the local application data folder. A new instance starts with built-in
 * defaults, and Init then overlays the common block and the window blocks on top of them. Init
 * also keeps the accounts and news subtrees as they were read, so Save can write them back
 * unchanged. Loading is forgiving: missing sections are skipped, and most read failures are
 * swallowed, so the value held before that read stays. Save writes the same element names the
 * loaders look for, and it reads the Windows list by the two index constants.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using lorvoFen.xml;
using XmlNode = lorvoFen.xml.XmlNode;
using StartMenuDotWPF.Gui.Mail;
using System.IO;
using System.Text;

namespace StartMenuDotWPF
{
    public class Configuration : ICloneable
    {
        /// <summary>
        /// Positions in the Windows list. The constructor and LoadWindowSettings both add the small
        /// window first and the large one second, so these indexes match what Save reads.
        /// </summary>
        public static readonly int WINDOW_INDEX_LARGE = 1;
        public static readonly int WINDOW_INDEX_SMALL = 0;
        
        public static readonly int DEFAULT_MAX_LEVEL = 3;
        /// <summary>
        /// Black at alpha 192 out of 255, which is about 75% opaque.
        /// </summary>
        public static readonly Color DEFAULT_BACKGROUND_COLOR = new Color { A = 192, R = 0, G = 0, B = 0 };

        public List<WindowStartup> Windows;
        public string ConfigFilePath { get { return _configFilePath; } }

        /// <summary>
        /// Starts as the standard per-user path, and Clone copies it to the new instance.
        /// </summary>
        private string _configFilePath = ConfigFileFullPath;
        private bool _enableMultiInstance;
        private bool _saveWhenFinish;
        private bool _mouseHook;
        private int _startMenuMaxLevel;
        private string _startMenuBasePath;
        private Size _menuSize;
        private Color _backgroundColor;
        /// <summary>
        /// Empty named nodes are kept when the loaded file has no accounts or news section, so Save
        /// still writes an accounts element and a news element.
        /// </summary>
        private XmlNode _accountsNode = new XmlNode { Name = "accounts" };
        private XmlNode _newsNode = new XmlNode { Name = "news" };

        /// <summary>
        /// MenuSize is not set here, so it stays 0 by 0, and Save leaves out startmenuSize until a
        /// positive width is assigned.
        /// </summary>
        public Configuration()
        {
            EnableMultiInstance = true;
            SaveWhenFinish = false;
            MouseHook = false;
            StartMenuMaxLevel = DEFAULT_MAX_LEVEL;
            StartMenuBasePath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            BackgroundColor = DEFAULT_BACKGROUND_COLOR;
            // Windowsの設定初期化
            Windows = new List<WindowStartup> { WindowStartup.Default, WindowStartup.Default };
        }

        #region アクセサ

        public bool EnableMultiInstance { get { return _enableMultiInstance; } set { _enableMultiInstance = value; } }
        public bool SaveWhenFinish { get { return _saveWhenFinish; } set { _saveWhenFinish = value; } }
        public bool MouseHook { get { return _mouseHook; } set { _mouseHook = value; } }

        public int StartMenuMaxLevel { get { return _startMenuMaxLevel; } set { _startMenuMaxLevel = value; } }
        public string StartMenuBasePath { get { return _startMenuBasePath; } set { _startMenuBasePath = value; } }

        public Size MenuSize { get { return _menuSize; } set { _menuSize = value; } }
        public Color BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }

        #endregion

        #region 設定ファイル読み書き

        public static string ConfigFolderPath
        {
            get
            {
                // Builds the path LocalApplicationData, then a vendor folder, then
                // StartMenuDotWpf, joined with the platform separator. ConfigFileFullPath appends
                // UserEnvironments.xml to it.
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar +
                      "ObraTo" + Path.DirectorySeparatorChar + "StartMenuDotWpf";
            }
        }
        public static string ConfigFileName { get { return "UserEnvironments.xml"; } }
        public static string ConfigFileFullPath { get { return ConfigFolderPath + Path.DirectorySeparatorChar + ConfigFileName; } }

        /// <summary>
        /// Returns this so that it can be chained after the constructor. A null tree leaves every
        /// constructor default in place. The common block is read before the window block, but the
        /// two do not depend on each other.
        /// </summary>
        public Configuration Init(XmlNode configFile)
        {
            if (configFile != null)
            {
                // 共通設定読み込み
                LoadCommonSettings(configFile);
                // ウィンドウ設定読み込み
                LoadWindowSettings(configFile);
                // アカウント・ニュース設定は保存用に保持
                _accountsNode = configFile.FindNode("accounts") ?? _accountsNode;
                _newsNode = configFile.FindNode("news") ?? _newsNode;
            }
            return this;
        }

        public void SaveConfig(XmlTextWriter writer)
        {
        }

        /// <summary>
        /// シャローコピーを返す。
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds on a fresh instance, so the constructor's default window pair is created
            // first and then replaced below.
            Configuration cfg = new Configuration();
            cfg._configFilePath = _configFilePath;
            cfg.EnableMultiInstance = EnableMultiInstance;
            cfg.SaveWhenFinish = SaveWhenFinish;
            cfg.MouseHook = MouseHook;
            cfg.StartMenuMaxLevel = StartMenuMaxLevel;
            cfg.StartMenuBasePath = StartMenuBasePath;
            cfg.MenuSize = MenuSize;
            cfg.BackgroundColor = BackgroundColor;
            // ウィンドウ設定は明示的にコピー
            List<WindowStartup> newWindows = new List<WindowStartup>();
            // Each window entry is replaced by the result of its own Clone, so the copy gets its
            // own list of WindowStartup objects.
            foreach (WindowStartup wnd in Windows)
            {
                newWindows.Add((WindowStartup)wnd.Clone());
            }
            cfg.Windows = newWindows;
            // The accounts and news nodes are assigned by reference, so both configurations hold
            // the same node objects.
            cfg._accountsNode = _accountsNode;
            cfg._newsNode = _newsNode;
            return cfg;
        }

        /// <summary>
        /// Reads the common element, if present, in three independent try blocks. A failure in one
        /// block does not stop the background color or the size from being read.
        /// </summary>
        private void LoadCommonSettings(XmlNode node)
        {
            XmlNode commonNode = node.FindNode("common");
            if (commonNode == null)
            {
                // 共通設定はスキップ
                return;
            }
            // 共通設定
            try
            {
                // Each read passes a fallback value. If one of these calls throws, the assignments
                // after it in this block are skipped and keep their earlier values.
                EnableMultiInstance = XmlUtil.GetNodeBoolean(commonNode, "enableMultiInstance", false);
                SaveWhenFinish = XmlUtil.GetNodeBoolean(commonNode, "saveWhenFinish", false);
                MouseHook = XmlUtil.GetNodeBoolean(commonNode, "mouseHook", false);
                StartMenuMaxLevel = XmlUtil.GetNodeInt(commonNode, "maxLevel", DEFAULT_MAX_LEVEL);
                StartMenuBasePath = XmlUtil.GetNodeString(commonNode, "startmenuBasePath",
                    Environment.GetFolderPath(Environment.SpecialFolder.StartMenu));
            }
            catch (Exception) { /* ignore */ }
            // 背景色
            try
            {
                XmlNode backNode = commonNode.FindNode("backgroundColor");
                // All four channels must be readable, or the catch below resets the color to the
                // default. Each int is cast to byte; in an unchecked context a stored 300 would
                // wrap to 44.
                BackgroundColor = backNode != null ? Color.FromArgb((byte)backNode.FindNode("alpha").IntValue, 
                    (byte)backNode.FindNode("red").IntValue,
                    (byte)backNode.FindNode("green").IntValue,
                    (byte)backNode.FindNode("blue").IntValue)
                    : DEFAULT_BACKGROUND_COLOR;
            }
            catch (Exception) 
            {
                BackgroundColor = DEFAULT_BACKGROUND_COLOR; 
            }
            // メニューのサイズ
            try
            {
                // サイズ情報
                XmlNode sizeNode = commonNode.FindNode("startmenuSize");
                if (sizeNode != null)
                {
                    // Both values must be positive, or MenuSize keeps its previous value. For
                    // example, width 0 with height 200 is dropped. A missing child node lands in
                    // the catch and is also ignored.
                    int width = sizeNode.FindNode("width").IntValue;
                    int height = sizeNode.FindNode("height").IntValue;
                    // 0以下の値はエラーとして捨てる
                    if (0 < width && 0 < height)
                    {
                        MenuSize = new Size(width, height);
                    }
                }
            }
            catch (Exception) { /* ignore */ }
        }

        /// <summary>
        /// Expects window elements nested under a windows element. If the lookup returns null, the
        /// current Windows list, such as the constructor's defaults, is kept as it is.
        /// </summary>
        private void LoadWindowSettings(XmlNode node)
        {
            List<XmlNode> windowNodes = node.FindNodes(new string[] { "windows", "window" });
            if (windowNodes == null)
            {
                // ウィンドウ設定はスキップ
                return;
            }
            // Windowの設定をあれする。
            WindowStartup wndStartupSmall = null;
            WindowStartup wndStartupLarge = null;
            // A window whose name or contents cannot be read is skipped. If two windows share a
            // name, the later one wins, and names other than small and large are ignored.
            foreach (XmlNode wndNode in windowNodes)
            {
                try
                {
                    string wndname = wndNode.Attributes["name"];
                    WindowStartup wndStartup = LoadWindowStartup(wndNode);
                    switch (wndname)
                    {
                        case "small":
                            {
                                wndStartupSmall = wndStartup;
                            }
                            break;

                        case "large":
                            {
                                wndStartupLarge = wndStartup;
                            }
                            break;
                    }
                }
                catch (Exception) { /* ignore */ }
            }
            // なかったらデフォルト設定にしとく
            Windows.Clear();
            // Clear and rebuild always leaves two entries, small then large, and fills any missing
            // side with the default.
            Windows.Add(wndStartupSmall != null ? wndStartupSmall : WindowStartup.Default);
            Windows.Add(wndStartupLarge != null ? wndStartupLarge : WindowStartup.Default);
        }
        /// <summary>
        /// Starts from the default and overwrites visibility, topmost and position in one try
        /// block, so a failure partway leaves the later fields at their defaults.
        /// </summary>
        private WindowStartup LoadWindowStartup(XmlNode node)
        {
            WindowStartup wndStartup = WindowStartup.Default;
            // 表示状態
            try
            {
                wndStartup.Visibility = node.FindNode("visible").BooleanValue;
                wndStartup.TopMost = node.FindNode("topMost").BooleanValue;
                wndStartup.Location = new Point(node.FindNode(new string[] { "position", "x" }).IntValue, node.FindNode(new string[] { "position", "y" }).IntValue);
            }
            catch (Exception) { /* ignore */ }
            // アイテム一覧
            List<XmlNode> items = new List<XmlNode>();
            // Item nodes are kept as raw XML, not parsed, and SaveWindowSettings writes them back
            // with SaveXmlNode.
            foreach (XmlNode itemNode in node.FindNodes(new string[] { "items", "item" }))
            {
                items.Add(itemNode);
            }
            wndStartup.Items = items;

            return wndStartup;
        }

        public void Save()
        {
            Save(ConfigFilePath);
        }
        /// <summary>
        /// Creates the target directory first and reports a failure as an IOException that names
        /// the directory. Write errors are rethrown as an IOException that names the file, and the
        /// finally block closes the writer.
        /// </summary>
        public void Save(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            try
            {
                fi.Directory.Create();
            }
            catch (IOException e)
            {
                throw new IOException("Directory \"" + fi.Directory + "\" create failed.", e);
            }

            XmlTextWriter sw = null;
            try
            {
                // Writes UTF-8, indented, with a standalone declaration. The root is config,
                // holding common, windows, accounts and news in that order.
                sw = new XmlTextWriter(filePath, Encoding.UTF8);
                // 整形フォーマット
                sw.Formatting = Formatting.Indented;
                // ドキュメント
                sw.WriteStartDocument(true);
                // ノードのルート要素
                sw.WriteStartElement("config");
                // - 共通設定
                sw.WriteStartElement("common");
                // Booleans are written with bool.ToString, which gives True or False.
                sw.WriteElementString("enableMultiInstance", EnableMultiInstance.ToString());
                sw.WriteElementString("saveWhenFinish", SaveWhenFinish.ToString());
                sw.WriteElementString("mouseHook", MouseHook.ToString());
                sw.WriteElementString("maxLevel", StartMenuMaxLevel.ToString());
                sw.WriteElementString("startmenuBasePath", StartMenuBasePath);
                // Only the width is checked here, so a stored size with a positive width and a
                // zero height is written but dropped on the next load.
                if (0 < MenuSize.Width)
                {
                    sw.WriteStartElement("startmenuSize");
                    sw.WriteElementString("width", MenuSize.Width.ToString());
                    sw.WriteElementString("height", MenuSize.Height.ToString());
                    sw.WriteEndElement();
                }
                sw.WriteStartElement("backgroundColor");
                sw.WriteElementString("alpha", BackgroundColor.A.ToString());
                sw.WriteElementString("red", BackgroundColor.R.ToString());
                sw.WriteElementString("green", BackgroundColor.G.ToString());
                sw.WriteElementString("blue", BackgroundColor.B.ToString());
                sw.WriteEndElement();
                sw.WriteEndElement();
                // - Window設定

                sw.WriteStartElement("windows");
                // The name attributes small and large are the ones the load switch matches on.
                SaveWindowSettings(sw, "small", Windows[WINDOW_INDEX_SMALL]);
                SaveWindowSettings(sw, "large", Windows[WINDOW_INDEX_LARGE]);
                sw.WriteEndElement();
                // - アカウント・ニュース設定（読み込んだまま書き戻す）
                SaveXmlNode(sw, _accountsNode);
                SaveXmlNode(sw, _newsNode);
                // ノード閉じる
                sw.WriteEndElement();
                // ドキュメント終わり
                sw.WriteEndDocument();
                // 閉じる。
                sw.Close();
            }
            catch (IOException e)
            {
                throw new IOException("Configuration file \"" + filePath + "\" save failed.", e);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }
        /// <summary>
        /// Writes one window element in the layout LoadWindowStartup reads: visible, topMost,
        /// position with x and y, then items.
        /// </summary>
        private void SaveWindowSettings(XmlTextWriter writer, string id, WindowStartup wnd)
        {
            writer.WriteStartElement("window");
            writer.WriteAttributeString("name", id);
            writer.WriteElementString("visible", wnd.Visibility.ToString());
            writer.WriteElementString("topMost", wnd.TopMost.ToString());
            writer.WriteStartElement("position");
            writer.WriteElementString("x", wnd.Location.X.ToString());
            writer.WriteElementString("y", wnd.Location.Y.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("items");
            foreach (XmlNode item in wnd.Items)
            {
                SaveXmlNode(writer, item);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the node recursively in this order: its name, its attributes, its text, and then
        /// each child in order.
        /// </summary>
        private void SaveXmlNode(XmlTextWriter writer, XmlNode node)
        {
            writer.WriteStartElement(node.Name);
            foreach (KeyValuePair<string, string> attr in node.Attributes)
            {
                writer.WriteAttributeString(attr.Key, attr.Value);
            }
            writer.WriteString(node.Text);
            foreach (XmlNode child in node.Children)
            {
                SaveXmlNode(writer, child);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes one account element, with the id as an attribute and the account's fields as
        /// child elements. Numbers are turned into text with ToString.
        /// </summary>
        private void SaveMailSettings(XmlTextWriter writer, string id, MailAccount account)
        {
            writer.WriteStartElement("account");
            writer.WriteAttributeString("id", id);
            writer.WriteElementString("name", account.AccountName);
            writer.WriteElementString("host", account.hostName);
            writer.WriteElementString("port", account.port.ToString());
            writer.WriteElementString("userid", account.userName);
            writer.WriteElementString("password", account.password);
            writer.WriteElementString("interval", account.checkInterval.ToString());
            writer.WriteEndElement();
        }
        #endregion   
    }
}
