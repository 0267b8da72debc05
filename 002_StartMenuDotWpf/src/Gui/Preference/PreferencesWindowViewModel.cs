/*
 * Exposes a ConfigModel's common, per-window, mail-account and RSS-feed settings as bindable
 * properties and commands for a preferences dialog. The per-window properties resolve their target
 * through GetCurrentWindowStartup, using the name in SelectedWindowName. Menu items are shown as
 * "type(key=value, )" strings and parsed back into ItemModel objects when they are added or
 * removed. Account and feed edits open a modal TransparentWindow, then purge menu items that point
 * at IDs which no longer exist and refresh the affected lists. Save and Cancel pass the result to
 * a CloseDialogAction callback that the owner must supply. ValidationMessageConverter turns a
 * binding's validation errors into a multi-line message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


using lorvoFen.mvvm;
using lorvoFen.gui;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;

using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Controls;


using StartMenuDotWPF.Gui.Preference.Types;
using StartMenuDotWPF.Gui.Mail;

namespace StartMenuDotWPF.Gui.Preference
{
    /// <summary>
    /// Every state change is reported through RaisePropertyChanged, using the name constants below.
    /// Derived properties such as EnableAccountEdit or WindowItemList are recomputed on each get,
    /// so a setter that changes their inputs must also raise their names.
    /// </summary>
    public class PreferencesWindowViewModel : ViewModelBase
    {

        #region 定数定義

        /// <summary>
        /// These strings are passed to RaisePropertyChanged, so each must match the exact name of
        /// the bound property. For example, "StartmenuBasePath" matches the StartmenuBasePath
        /// property, not the constant's own wording. Renaming a property without updating its
        /// string stops the view from refreshing it.
        /// </summary>
        public readonly string COMMON_ENABLE_MULTI_INSTANCE = "EnableMultiInstance";
        public readonly string COMMON_MOUSE_HOOK = "MouseHook";
        public readonly string COMMON_MAX_LEVEL = "MaxLevel";
        public readonly string COMMON_MENU_BASE_PATH = "StartmenuBasePath";
        public readonly string COMMON_MENU_SIZE = "MenuSize";               // SmallとLarge
        public readonly string COMMON_BG_COLOR = "BackgroundColor";         // メニュー部の背景色
        public readonly string COMMON_WINDOW_NAME_LIST = "WindowNameList";  // Small, Large

        public readonly string WINDOW_ENABLE_SETTINGS = "EnableWindowSettings";
        public readonly string WINDOW_VISIBLE = "WindowVisible";
        public readonly string WINDOW_TOPMOST = "WindowTopMost";
        public readonly string WINDOW_POSITION = "WindowPosition";

        public readonly string WINDOW_ITEM_LIST = "WindowItemList";
        public readonly string WINDOW_SELECTED_WINDOW_ITEM = "SelectedWindowItem";
        public readonly string WINDOW_USABLE_ITEM_LIST = "WindowUsableItemList";
        public readonly string WINDOW_SELECTED_USABLE_ITEM = "SelectedWindowUsableItem";

        public readonly string ACCOUNTS_ACCOUNT_NAME_LIST = "AccountNameList";
        public readonly string ACCOUNTS_ACCOUNT_INDEX = "CurrentSelectedAccountIndex";
        public readonly string ACCOUNTS_ENABLE_EDIT_BUTTON = "EnableAccountEdit";

        public readonly string NEWS_FEED_NAME_LIST = "RssNameList";
        public readonly string NEWS_FEED_INDEX = "CurrentSelectedRssIndex";
        public readonly string NEWS_ENABLE_EDIT_BUTTON = "EnableNewsEdit";

        /// <summary>
        /// Display names for the window-size selector, in the order they appear.
        /// GetCurrentWindowStartup compares them in lower case, so "Large" and "Small" map to the
        /// two WindowModel slots.
        /// </summary>
        private static readonly string[] WINDOW_INDEX_NAME =
        {
            "Large", "Small"
        };

        // Binding用command
        private readonly string COMMAND_BROWSE_BASEPATH = "Command.BrowseBasePath";                     // メニューのベースパス選択ファンクション

        /// <summary>
        /// Keys handed to GetDelegateCommand together with the handler methods; each command
        /// property uses its own key.
        /// </summary>
        private readonly string COMMAND_ADD_MENUITEM = "Command.AddMenuItem";
        private readonly string COMMAND_REMOVE_MENUITEM = "Command.RemoveMenuItem";

        private readonly string COMMAND_ADD_ACCOUNT = "Command.AddAccount";
        private readonly string COMMAND_MODIFY_ACCOUNT = "Command.ModifyAccount";
        private readonly string COMMAND_REMOVE_ACCOUNT = "Command.RemoveAccount";

        private readonly string COMMAND_ADD_NEWS = "Command.AddNews";
        private readonly string COMMAND_MODIFY_NEWS = "Command.ModifyNews";
        private readonly string COMMAND_REMOVE_NEWS = "Command.RemoveNews";

        private readonly string COMMAND_SAVE_PREFERENCE = "Command.SavePreference";
        private readonly string COMMAND_SAVE = "Command.Save";
        private readonly string COMMAND_CANCEL = "Command.Cancel";

        #endregion

        #region メンバ変数

        /// <summary>
        /// The model that every binding reads and writes directly, so edits land in it immediately;
        /// the view model keeps no separate copy.
        /// </summary>
        private ConfigModel _configuration; // 設定モデル

        /// <summary>
        /// Holds the display string of the selected entry, not an ItemModel. It is parsed back with
        /// CreateItemModelFromString when the remove command runs.
        /// </summary>
        private string _selectedWindowItem = null;  // ListBoxのSelectedItemをTwoWayでバインドするプロパティのバッキングフィールド
        private string _selectedUsableItem = null;  // ListBoxのSelectedItemをTwoWayでバインドするプロパティのバッキングフィールド


        /// <summary>
        /// Null until the user picks a window size. While it is null, the per-window getters return
        /// defaults, and EnableWindowSettings is false.
        /// </summary>
        private string currentWindowName;// ウインドウのレイアウト設定タブ

        /// <summary>
        /// Starts at -1, meaning no selection, which keeps EnableAccountEdit false until the list
        /// box sets an index.
        /// </summary>
        private int _currentSelectedAccountIndex = -1;
        private string currentSelectedAccountName;

        private int _currentSelectedRssIndex = -1;
        private string currentSelectedRssName;

        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public PreferencesWindowViewModel()
        {
            // Starts with an empty ConfigModel so that getters have something to read before
            // ConfigurationTarget is assigned.
            _configuration = new ConfigModel();
        }

        #region プロパティ定義

        /// <summary>
        /// 設定モデルプロパティ
        /// </summary>
        public ConfigModel ConfigurationTarget
        {
            get { return _configuration; }
            set
            {
                // Swapping the model does not change this view model's identity, so the listed
                // names are raised to make the bindings re-read from the new instance.
                _configuration = value;
                // クラスの内容は変わっていないので、再度実体渡してあげないと元の名前で参照されてるからダメだった。
                RaisePropertyChanged(COMMON_ENABLE_MULTI_INSTANCE);
                RaisePropertyChanged(COMMON_MOUSE_HOOK);
                RaisePropertyChanged(COMMON_MENU_BASE_PATH);
                RaisePropertyChanged(COMMON_MAX_LEVEL);
                RaisePropertyChanged(COMMON_WINDOW_NAME_LIST);
                RaisePropertyChanged(WINDOW_USABLE_ITEM_LIST);
                RaisePropertyChanged(ACCOUNTS_ACCOUNT_NAME_LIST);
                RaisePropertyChanged(NEWS_FEED_NAME_LIST);
            }
        }

        #region 共通設定バインドプロパティ
        // ---- 共通設定バインドプロパティ
        /// <summary>
        /// 多重起動できるかどうかを示す値を取得または設定する。
        /// </summary>
        public bool EnableMultiInstance
        {
            get
            {
                // Reads and writes go straight to the Common section of the current model, and the
                // setter notifies under the same property name.
                return _configuration.Common.EnableMultiInstance;
            }
            set
            {
                _configuration.Common.EnableMultiInstance = value;
                RaisePropertyChanged(COMMON_ENABLE_MULTI_INSTANCE);
            }
        }

        /// <summary>
        /// マウスフック有無を示す値を取得または設定する。
        /// </summary>
        public bool MouseHook
        {
            get
            {
                return _configuration.Common.MouseHook;
            }
            set
            {
                _configuration.Common.MouseHook = value;
                RaisePropertyChanged(COMMON_MOUSE_HOOK);
            }
        }

        /// <summary>
        /// スタートメニューのベースパスを取得または設定する
        /// </summary>
        public string StartmenuBasePath
        {
            get
            {
                return _configuration.Common.StartMenuBasePath;
            }
            set
            {
                // Also assigned by ShowBrowseBasepathDialog; going through this setter there is
                // what refreshes the text box.
                _configuration.Common.StartMenuBasePath = value;
                RaisePropertyChanged(COMMON_MENU_BASE_PATH);
            }
        }

        /// <summary>
        /// メニューを展開していく限界のレベルを取得または設定する。。
        /// </summary>
        public int MaxLevel
        {
            get
            {
                return _configuration.Common.MaxLevel;
            }
            set
            {
                _configuration.Common.MaxLevel = value;
                RaisePropertyChanged(COMMON_MAX_LEVEL);
            }
        }


        /// <summary>
        /// ウインドウサイズの名称リストを取得する。。
        /// </summary>
        public string[] WindowNameList
        {
            // Returns the same static array every time, so the selector's items never change at
            // run time.
            get { return WINDOW_INDEX_NAME; }
        }
        #endregion

        #region ウインドウ設定バインドプロパティ
        // ---- ウインドウ設定バインドプロパティ
        /// <summary>
        /// ウインドウ設定項目の有効をConfigModel上でチェック
        /// </summary>
        public bool EnableWindowSettings
        {
            get
            {
                // True only when SelectedWindowName is "small" or "large", in any letter case. A
                // null or any other name gives false, and the window controls are then disabled.
                return GetCurrentWindowStartup(currentWindowName) != null;
            }
        }

        public string SelectedWindowName
        {
            get { return currentWindowName; }
            set
            {
                // Skipping an unchanged value avoids re-raising the five dependent notifications
                // when the binding writes back the same selection.
                if (currentWindowName == value)
                {
                    return;
                }
                // Every per-window property reads through currentWindowName, so changing it
                // requires all of them to be re-read.
                currentWindowName = value;
                RaisePropertyChanged(WINDOW_ENABLE_SETTINGS);
                RaisePropertyChanged(WINDOW_VISIBLE);
                RaisePropertyChanged(WINDOW_TOPMOST);
                RaisePropertyChanged(WINDOW_POSITION);
                RaisePropertyChanged(WINDOW_ITEM_LIST);
            }
        }



        /// <summary>
        /// [バインド・プロパティ]ウインドウ設定のvisible
        /// </summary>
        public bool WindowVisible
        {
            get
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                // Falls back to false when no window is selected, so a checkbox can stay bound
                // without a WindowModel behind it.
                return (startup == null) ? false : startup.Visible;
            }
            set
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                startup.Visible = value;
                RaisePropertyChanged(WINDOW_VISIBLE);
            }
        }

        /// <summary>
        /// [バインド・プロパティ]ウインドウ設定のTopMost
        /// </summary>
        public bool WindowTopMost
        {
            get
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                return (startup == null) ? false : startup.TopMost;
            }
            set
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                startup.TopMost = value;
                RaisePropertyChanged(WINDOW_TOPMOST);
            }
        }

        /// <summary>
        /// [バインド・プロパティ]ウインドウの表示場所座標
        /// </summary>
        public string WindowPosition
        {
            get
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                // Formats the position as "X,Y". For example, Position (120, 45) is shown as
                // "120,45", which the setter below accepts back.
                return (startup == null) ? "" : String.Format("{0},{1}", startup.Position.X, startup.Position.Y);
            }
            set
            {
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                if (startup == null)
                {
                    return;
                }

                // Parses the "X,Y" text typed by the user. For example, "120,45" splits into
                // ["120", "45"], and both parse, so Position becomes (120, 45).
                string[] sa = value.Split(',');
                // Input without exactly one comma, such as "120" or "1,2,3", is ignored, and no
                // change is raised.
                if (sa.Length == 2)
                {
                    int x, y;
                    if (int.TryParse(sa[0], out x) && int.TryParse(sa[1], out y))
                    {
                        startup.Position = new Point(x, y);
                    }
                    // This is raised even when parsing fails. With "a,b", the stored position is
                    // unchanged, and the notification makes the text box re-read and show the
                    // previous "X,Y" value.
                    RaisePropertyChanged(WINDOW_POSITION);
                }
            }
        }

        /// <summary>
        /// Set by the window that hosts this view model. It receives true for Save and false for
        /// Cancel, and only this class can invoke it because the getter is private.
        /// </summary>
        private Action<bool> _closeDialogAction;
        public Action<bool> CloseDialogAction
        {
            private get { return _closeDialogAction; }
            set { _closeDialogAction = value; }
        }

        #region ListBox上のアイテムバインド

        /// <summary>
        /// [バインド・プロパティ]Itemsデータを表示用文字列で返す。
        /// </summary>
        public List<string> WindowItemList
        {
            get
            {
                // Builds a new list on each read; with no window selected, it returns an empty
                // list instead of null.
                WindowModel startup = GetCurrentWindowStartup(currentWindowName);
                if (startup == null)
                {
                    return new List<string>();
                }
                List<string> itemStrList = new List<string>();
                foreach (ItemModel item in startup.Items)
                {
                    StringBuilder strBld = new StringBuilder();
                    // Produces "type(" + "key=value, " for each attribute + ")". For example, a
                    // mail item with account=account01 becomes "mail(account=account01, )". The
                    // trailing ", " is harmless because the parser skips blank parts.
                    strBld.Append(item.ItemType).Append("(");

                    List<string> attr_keys = new List<string>(item.Attributes.Keys);
                    // Sorting the keys makes the string the same for items with the same
                    // attributes, whatever order the dictionary returns them in.
                    attr_keys.Sort();                       // キー名でソート
                    foreach (string attr in attr_keys)
                    {
                        strBld.Append(attr).Append("=").Append(item.Attributes[attr]).Append(", ");
                    }
                    strBld.Append(")");
                    itemStrList.Add(strBld.ToString());
                }
                return itemStrList;
            }
        }

        /// <summary>
        /// [バインド・プロパティ]追加できるアイテムを表示用文字列で返す。（設定に対して不足してる項目）
        /// </summary>
        public List<string> WindowUsableItemList
        {
            get
            {
                List<string> itemList = new List<string>();
                // Lists one mediaplayer entry plus one entry for each configured account and each
                // configured feed. Items already in the window are still listed, and
                // AddMenuItemCanExecuteImpl is what blocks duplicates.
                itemList.Add("mediaplayer()"); // mailとnewsは後づけDBで取ってきて生成するので特殊扱い

                foreach (string key in _configuration.Accounts.Keys)
                {
                    AccountModel account = _configuration.Accounts[key];
                    // This format must parse back through CreateItemModelFromString.
                    // "mail(account=account01,)" gives type "mail" and the attribute
                    // account=account01, and the empty part after the comma is dropped.
                    itemList.Add(string.Format("mail(account={0},)", account.AccountID));
                }

                foreach (string key in _configuration.RssFeeds.Keys)
                {
                    RssModel rssFeed = _configuration.RssFeeds[key];
                    itemList.Add(string.Format("news(news={0},)", rssFeed.RssID));
                }

                return itemList;
            }
        }

        /// <summary>
        /// [バインド・プロパティ]選択されたアイテム
        /// </summary>
        public string SelectedWindowItem
        {
            get
            {
                return _selectedWindowItem;
            }
            set
            {
                // Setting this to null after a removal clears the list box selection, and that in
                // turn disables RemoveMenuItem.
                _selectedWindowItem = value;
                RaisePropertyChanged(WINDOW_SELECTED_WINDOW_ITEM);
            }
        }

        /// <summary>
        /// [バインド・プロパティ]追加可能なアイテムで選ばれているもの
        /// </summary>
        public string SelectedWindowUsableItem
        {
            get
            {
                return _selectedUsableItem;
            }
            set
            {
                _selectedUsableItem = value;

                RaisePropertyChanged(WINDOW_SELECTED_USABLE_ITEM);

            }
        }
        #endregion
        #endregion


        #region アカウント設定バインドプロパティ
        /// <summary>
        /// アカウント名リスト
        /// </summary>
        public List<string> AccountNameList
        {
            get
            {
                List<string> acStringList = new List<string>();

                // The keys are sorted so the list order is stable. Because the dictionary is keyed
                // by AccountID, the entries appear in ID order, for example account01 before
                // account02.
                List<string> key_list = new List<string>(_configuration.Accounts.Keys);
                key_list.Sort(); // キー順にソート

                foreach (string key in key_list)
                {
                    AccountModel acc = _configuration.Accounts[key];
                    // Shown as "ID(Name)". GetSelectedAccount relies on this and takes everything
                    // before the first '(' as the key, for example "account01" from "account01(New
                    // Account)".
                    acStringList.Add(String.Format("{0}({1})", acc.AccountID, acc.Name));
                }
                return acStringList;
            }
        }

        /// <summary>
        /// [バインド]AccountListBoxの選択されたアカウント。
        /// </summary>
        public string CurrentSelectedAccountName
        {
            get { return currentSelectedAccountName; }
            // This setter raises nothing, because nothing else binds to the name. It is read only
            // when a command runs.
            set { currentSelectedAccountName = value; }
        }


        /// <summary>
        /// [バインド]AccountListBoxのインデックス。-1の時はSelectedされていない ListBoxで選択時にCommandを使うのが難しいため。
        /// </summary>
        public int CurrentSelectedAccountIndex
        {
            get
            {
                return _currentSelectedAccountIndex;
            }
            set
            {
                // EnableAccountEdit is derived from this index, so it is notified as well;
                // otherwise the Modify and Remove buttons would not update their enabled state.
                this._currentSelectedAccountIndex = value;
                RaisePropertyChanged(ACCOUNTS_ACCOUNT_INDEX);
                RaisePropertyChanged(ACCOUNTS_ENABLE_EDIT_BUTTON);
            }
        }


        /// <summary>
        /// [バインド]AccountListBoxで項目が選択されているとき
        /// </summary>
        public bool EnableAccountEdit
        {
            get
            {
                // Any index of 0 or more counts as selected; -1 disables editing.
                return 0 <= CurrentSelectedAccountIndex;// アカウントリストでアイテムが選択されている時。
            }
        }

        #endregion

        #region Rss Feed 設定バインドプロパディ
        /// <summary>
        /// RSS Feed名リスト
        /// </summary>
        public List<string> RssNameList
        {
            get
            {
                List<string> rssStrList = new List<string>();
                // Entries follow the dictionary's own enumeration order, with no sorting, and use
                // the same "ID(Title)" format that GetSelectedNews parses.
                foreach (String rssKey in _configuration.RssFeeds.Keys)
                {
                    RssModel rssFeed = _configuration.RssFeeds[rssKey];
                    rssStrList.Add(String.Format("{0}({1})", rssFeed.RssID, rssFeed.Title));
                }
                return rssStrList;
            }
        }

        /// <summary>
        /// [バインド]RssListBoxの選択されたRSS Feed
        /// </summary>
        public string CurrentSelectedRssName
        {
            get { return currentSelectedRssName; }
            set { currentSelectedRssName = value; }
        }

        /// <summary>
        /// [バインド]RssListBoxのインデックス
        /// </summary>
        public int CurrentSelectedRssIndex
        {
            get
            {
                return _currentSelectedRssIndex;
            }
            set
            {
                // As with the account index, EnableNewsEdit depends on this value and is re-raised
                // with it.
                this._currentSelectedRssIndex = value;
                RaisePropertyChanged(NEWS_FEED_INDEX);
                RaisePropertyChanged(NEWS_ENABLE_EDIT_BUTTON);
            }
        }

        public bool EnableNewsEdit
        {
            get
            {
                return 0 <= CurrentSelectedRssIndex;// RSSリストでアイテムが選択されている時。
            }
        }








        #endregion
        #endregion

        #region Command定義

        public DelegateCommand BrowseBasePath
        {
            // The command has no can-execute check, so browsing is always available.
            get { return GetDelegateCommand(COMMAND_BROWSE_BASEPATH, ShowBrowseBasepathDialog); }
        }

        #region ウインドウの設定Command
        /// <summary>
        /// Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialogを使用してBaseFolderの選択ダイアログを表示する。
        /// </summary>
        private void ShowBrowseBasepathDialog()
        {
            using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
            {
                // Configures a folder-only picker that rejects non-file-system locations, so the
                // returned FileName is a directory path.
                dialog.EnsureReadOnly = true;
                dialog.IsFolderPicker = true;
                dialog.AllowNonFileSystemItems = false;

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // Assigned through the property rather than the field so the bound text box is
                    // notified; a cancelled dialog leaves the path unchanged.
                    StartmenuBasePath = dialog.FileName;
                }
            }
        }



        ////////// MenuItem edit

        public DelegateCommand AddMenuItem
        {
            get { return GetDelegateCommand(COMMAND_ADD_MENUITEM, AddMenuItemImpl, AddMenuItemCanExecuteImpl); }
        }

        /// <summary>
        /// 追加できるアイテムリストから選ばれたアイテムを設定に追加する。
        /// </summary>
        private void AddMenuItemImpl()
        {
            // An empty selection returns without changing anything. The can-execute check normally
            // prevents this, but it does not test for an empty string.
            if (SelectedWindowUsableItem == null || SelectedWindowUsableItem == "")
            {
                return; // null, 空文字列を除外
            }
            // Converts the chosen display string into a new ItemModel and appends it to the
            // selected window's items, then raises WindowItemList so the list is rebuilt.
            ItemModel obj = CreateItemModelFromString(SelectedWindowUsableItem);
            GetCurrentWindowStartup(currentWindowName).Items.Add(obj);

            RaisePropertyChanged(WINDOW_ITEM_LIST);
            return;
        }

        private bool AddMenuItemCanExecuteImpl()
        {
            // Disabled when no window is selected, nothing is chosen, or an equal item (by
            // ItemModel.Equals) is already in that window's list. Together these keep duplicate
            // items out through this command.
            WindowModel startup = GetCurrentWindowStartup(currentWindowName);
            if (startup == null)
            {
                return false;
            }
            return
                (SelectedWindowUsableItem != null)
                && EnableWindowSettings
                && !ContainsItemModel(startup.Items, CreateItemModelFromString(SelectedWindowUsableItem));
        }


        public DelegateCommand RemoveMenuItem
        {
            get { return GetDelegateCommand(COMMAND_REMOVE_MENUITEM, RemoveMenuItemImpl, RemoveMenuItemCanExecuteImpl); }
        }

        /// <summary>
        /// 設定のアイテムリストから選ばれたアイテムを削除する。
        /// </summary>
        private void RemoveMenuItemImpl()
        {
            if (SelectedWindowItem == null)
            {
                return; // nullを除外
            }
            // Rebuilds an ItemModel from the selected display string, so matching depends on
            // ItemModel.Equals rather than on identity. For example, "mail(account=account01, )"
            // gives type mail with account=account01.
            ItemModel removeTarget = CreateItemModelFromString(SelectedWindowItem);

            List<ItemModel> items = GetCurrentWindowStartup(currentWindowName).Items;
            for (int i = 0; i < items.Count; i++)
            {
                // Only the first equal item is removed, and the loop stops at once, so the index
                // shift caused by RemoveAt never matters here.
                if (items[i].Equals(removeTarget))
                {
                    items.RemoveAt(i);
                    break;
                }
            }
            // The selection is cleared because the string it held no longer names an item in the
            // list.
            SelectedWindowItem = null;
            RaisePropertyChanged(WINDOW_ITEM_LIST);
            return;
        }

        private bool RemoveMenuItemCanExecuteImpl()
        {
            return (SelectedWindowItem != null)
                && EnableWindowSettings;
        }
        #endregion

        ////////// アカウント編集関係
        #region アカウント編集関係

        public DelegateCommand AddAccount
        {
            get { return GetDelegateCommand(COMMAND_ADD_ACCOUNT, AddMailAccountImpl); }
        }

        public DelegateCommand ModifyAccount
        {
            get { return GetDelegateCommand(COMMAND_MODIFY_ACCOUNT, ModifyMailAccountImpl); }
        }

        public DelegateCommand RemoveAccount
        {
            get { return GetDelegateCommand(COMMAND_REMOVE_ACCOUNT, RemoveMailAccountImpl); }
        }



        private void AddMailAccountImpl()
        {
            // Creates a placeholder account under the next free ID and adds it straight to the
            // model; the user is expected to edit it afterwards with Modify.
            AccountModel newAccountModel = new AccountModel
            {
                AccountID = CreateNewAccountId(),
                Name = "New Account",
                Host = "pop.server.com",
                UserId = "userid",
                Password = "password",
                Port = MailAccount.DEFAULT_POP3_PORT,
                Interval = 600
            };
            // Adding by AccountID keeps the dictionary key equal to the account's own ID, which
            // GetSelectedAccount and the mail items rely on.
            _configuration.Accounts.Add(newAccountModel.AccountID, newAccountModel);
            RefreshMailAccounts();
        }

        private string CreateNewAccountId()
        {
            // Tries account01, account02 and so on until an ID is unused. For example, with
            // account01 and account02 taken, it returns account03. The format pads to two digits,
            // so the 100th becomes account100.
            int counter = 1;
            string id = String.Format("account{0:00}", counter);
            while (_configuration.Accounts.ContainsKey(id))
            {
                counter++;
                id = String.Format("account{0:00}", counter);
            }
            return id;
        }

        private void ModifyMailAccountImpl()
        {
            // The edit dialog gets the selected account and the whole account dictionary. What
            // happens to them inside AccountEditViewModel is decided there.
            AccountModel account = GetSelectedAccount();    // 選ばれたアカウント
            if (account == null)
            {
                return;
            }

            // アカウント編集モーダルウインドウの生成
            AccountEditControl editControl = new AccountEditControl()
            {
                DataContext = new AccountEditViewModel { MailAccount = account, MailAccounts = _configuration.Accounts }
            };

            lorvoFen.gui.TransparentWindow editDialog = new lorvoFen.gui.TransparentWindow()
            {
                Width = 480,
                Height = 640,
                Title = "Mail Accounts",
                Resizable = true,
                VisibleCloseButton = false,
                VisibleTitleBar = true,
                WindowContent = editControl,
                Resources = ApplicationControler.Instance.CustomWindowStyle
            };

            // モーダルウインドウを閉じるコールバック設定
            ((AccountEditViewModel)editControl.DataContext).CloseDialogAction = (isOK) => { editDialog.Close(isOK); };

            // 表示
            bool? result = editDialog.ShowDialog(); // owner も親ウインドウを指定してやらないと表示の設定がめちゃくちゃになる。
            if (result == true)
            {   // 修正されたらアカウント名の再表示, currentAccountをキーとしたアカウントを編集されたものに入れ替え
                AccountEditViewModel aeVM = (AccountEditViewModel)(editControl.DataContext);
                // The old entry is removed before the edited one is added, so an unchanged ID is
                // not added twice, and a renamed ID does not leave a stale key.
                // RefreshMailAccounts then drops any mail items that pointed at the old ID.
                _configuration.Accounts.Remove(aeVM.PreviousAccount.AccountID);
                _configuration.Accounts.Add(aeVM.MailAccount.AccountID, aeVM.MailAccount);
                RefreshMailAccounts();
            }
        }

        private void RemoveMailAccountImpl()
        {
            AccountModel account = GetSelectedAccount();    // 選ばれたアカウント
            if (account == null)
            {
                return;
            }

            // Removal asks for confirmation first, and only OK deletes the account and cascades to
            // the menu items.
            MessageBoxResult ret = System.Windows.MessageBox.Show(
                String.Format("Remove Account {0}({1})?", account.AccountID, account.Name),
                "Remove Account",
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (ret == MessageBoxResult.OK)
            {
                _configuration.Accounts.Remove(account.AccountID);
                RefreshMailAccounts();
            }
        }

        // ユーティリティメソッド 選ばれているアカウントをCurrentSelectedAccountNameから撮ってきて返す
        private AccountModel GetSelectedAccount()
        {
            // Checks the index against the account count, then takes the key from the selected
            // name instead of using the index. The name must therefore be in "ID(Name)" form, with
            // at least one '('.
            if (CurrentSelectedAccountIndex < 0 || _configuration.Accounts.Count <= CurrentSelectedAccountIndex)
            {
                return null;  // 未選択ならnullを返す
            }
            // For example, "account02(Work)" gives the key "account02", which is then looked up in
            // the dictionary.
            string key = CurrentSelectedAccountName.Substring(0, CurrentSelectedAccountName.IndexOf('('));
            return _configuration.Accounts[key];
        }

        // ユーティリティメソッド 存在しないアカウントを参照するMailアイテムモデルを削除
        private void RefreshMailAccounts()
        {
            // Walks the items of every window and removes each mail item whose account attribute
            // is no longer a key in Accounts.
            foreach (WindowModel window in _configuration.Windows)
            {
                // Mailアイテム削除
                for (int i = 0; i < window.Items.Count; )
                {
                    ItemModel item = window.Items[i];
                    bool deleteFlag = false;
                    if (item.ItemType == "mail")
                    {
                        if (!_configuration.Accounts.ContainsKey(item.Attributes["account"]))
                        {
                            window.Items.RemoveAt(i);
                            deleteFlag = true;
                        }
                    }
                    if (!deleteFlag)
                    {
                        i++;
                    }
                }
            }
            // リストアイテムの再表示
            RaisePropertyChanged(ACCOUNTS_ACCOUNT_NAME_LIST);
            // The name list, the index, the usable-item list and the window's item list all depend
            // on the account set, so each is raised after a change.
            RaisePropertyChanged(ACCOUNTS_ACCOUNT_INDEX);
            RaisePropertyChanged(WINDOW_USABLE_ITEM_LIST);
            RaisePropertyChanged(WINDOW_ITEM_LIST);
        }

        #endregion

        ////////// RSS編集関係
        #region RSS Feed編集関係

        public DelegateCommand AddNews
        {
            get { return GetDelegateCommand(COMMAND_ADD_NEWS, AddFeedImpl); }
        }

        public DelegateCommand ModifyNews
        {
            get { return GetDelegateCommand(COMMAND_MODIFY_NEWS, ModifyFeedImpl); }
        }

        public DelegateCommand RemoveNews
        {
            get { return GetDelegateCommand(COMMAND_REMOVE_NEWS, RemoveRssFeedImpl); }
        }

        private void AddFeedImpl()
        {
            // A placeholder feed under the next free ID, meant to be edited afterwards with
            // Modify.
            RssModel newRssFeed = new RssModel
            {
                RssID = CreateFeedId(),
                Title = "New Feed",
                Url = "http://example.server.com/example.xml",
                Reload = new List<int> { 8, 12, 17 }
            };
            _configuration.RssFeeds.Add(newRssFeed.RssID, newRssFeed);
            RefreshNews();
        }

        private string CreateFeedId()
        {
            // Uses the same probing as CreateNewAccountId, with the prefix "news": news01, news02,
            // and so on, taking the first unused one.
            int counter = 1;
            string id = String.Format("news{0:00}", counter);
            while (_configuration.RssFeeds.ContainsKey(id))
            {
                counter++;
                id = String.Format("news{0:00}", counter);
            }
            return id;
        }

        private void ModifyFeedImpl()
        {
            // RSS取得先編集モーダルウインドウの生成
            RssModel feed = GetSelectedNews();    // 選ばれたRSS Feed
            if (feed == null)
            {
                return;
            }
            // Mirrors ModifyMailAccountImpl: a modal edit dialog over the selected feed and the
            // feed dictionary.
            RssFeedEditControl rssEditControl = new RssFeedEditControl()
            {
                DataContext = new RssFeedEditViewModel { RssFeed = feed, RssFeeds = _configuration.RssFeeds }
            };

            TransparentWindow editDialog = new TransparentWindow()
            {
                Width = 480,
                Height = 640,
                Title = "RSS Feeds",
                Resizable = true,
                VisibleCloseButton = false,
                VisibleTitleBar = true,
                WindowContent = rssEditControl,
                Resources = ApplicationControler.Instance.CustomWindowStyle
            };

            // モーダルウインドウを閉じるコールバック設定
            ((RssFeedEditViewModel)rssEditControl.DataContext).CloseDialogAction = (isOK) => { editDialog.Close(isOK); };

            // 表示
            bool? result = editDialog.ShowDialog(); // owner も親ウインドウを指定してやらないと表示の設定がめちゃくちゃになる。
            if (result == true)
            {   // 修正されたらrssFeed名の再表示, currentRssFeedをキーとしたアカウントを編集されたものに入れ替え
                RssFeedEditViewModel reVM = (RssFeedEditViewModel)(rssEditControl.DataContext);
                // Removes the previous ID before adding the edited feed under its possibly new ID,
                // then purges news items that referenced an ID which no longer exists.
                _configuration.RssFeeds.Remove(reVM.PrevRssFeed.RssID);
                _configuration.RssFeeds.Add(reVM.RssFeed.RssID, reVM.RssFeed);
                RefreshNews();
            }
        }

        private void RemoveRssFeedImpl()
        {
            RssModel rssFeed = GetSelectedNews();    // 選ばれたRSS Feed
            if (rssFeed == null)
            {
                return;
            }

            // Only an OK answer removes the feed; Cancel leaves the model untouched.
            MessageBoxResult ret = System.Windows.MessageBox.Show(
                String.Format("Remove News {0}({1})?", rssFeed.RssID, rssFeed.Title),
                "Remove News",
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (ret == MessageBoxResult.OK)
            {
                _configuration.RssFeeds.Remove(rssFeed.RssID);
                RefreshNews();
            }
        }

        // ユーティリティメソッド 選ばれているRSS FeedをCurrentSelectedRssNameから撮ってきて返す
        private RssModel GetSelectedNews()
        {
            // Uses the same bounds check and "ID(Title)" parsing as GetSelectedAccount, taking the
            // text before the first '(' of the selected name as the dictionary key.
            if (_currentSelectedRssIndex < 0 || _configuration.RssFeeds.Count <= _currentSelectedRssIndex)
            {
                return null;  // 未選択ならnullを返す
            }
            string key = CurrentSelectedRssName.Substring(0, CurrentSelectedRssName.IndexOf('('));
            return _configuration.RssFeeds[key];
        }

        // ユーティリティメソッド 存在しないRSS Feedを参照するNewsアイテムモデルを削除
        private void RefreshNews()
        {
            // Same compaction loop as RefreshMailAccounts, except that it checks news items
            // against the RssFeeds keys through their "news" attribute.
            foreach (WindowModel window in _configuration.Windows)
            {
                // Newsアイテム削除
                for (int i = 0; i < window.Items.Count; )
                {
                    ItemModel item = window.Items[i];
                    bool deleteFlag = false;
                    if (item.ItemType == "news")
                    {
                        if (!_configuration.RssFeeds.ContainsKey(item.Attributes["news"]))
                        {
                            window.Items.RemoveAt(i);
                            deleteFlag = true;
                        }
                    }
                    if (!deleteFlag)
                    {
                        i++;
                    }
                }
            }
            // リストアイテムの再表示
            RaisePropertyChanged(NEWS_FEED_NAME_LIST);
            // Raises every list whose contents depend on the set of feeds.
            RaisePropertyChanged(NEWS_FEED_INDEX);
            RaisePropertyChanged(WINDOW_USABLE_ITEM_LIST);
            RaisePropertyChanged(WINDOW_ITEM_LIST);
        }

        #endregion

        ////////// 設定画面のボタン関連

        public DelegateCommand Save
        {
            get { return GetDelegateCommand(COMMAND_SAVE, SaveCommandImpl); }
        }

        public DelegateCommand Cancel
        {
            get { return GetDelegateCommand(COMMAND_CANCEL, CancelCommandImpl); }
        }

        /// <summary>
        /// 保存ボタンの処理
        /// </summary>
        private void SaveCommandImpl()
        {
            // The owner must assign CloseDialogAction before the buttons are used. Without it,
            // Save throws instead of silently doing nothing.
            if (CloseDialogAction == null)
            {
                throw new InvalidOperationException("Not Specify CloseDialogAction on PreferencesWindowViewModel.");
            }
            // dialog ok
            CloseDialogAction(true);
        }

        /// <summary>
        /// キャンセルボタンの処理
        /// </summary>
        private void CancelCommandImpl()
        {
            if (CloseDialogAction == null)
            {
                throw new InvalidOperationException("Not Specify CloseDialogAction on PreferencesWindowViewModel.");
            }

            // False reports a cancel to the host; the model has already been modified by the
            // bindings at this point.
            CloseDialogAction(false);
        }

        #endregion

        #region ユーティリティメソッド

        /// <summary>
        /// 　ウインドウ名に対応したStartupを返す。
        /// </summary>
        /// <param name="windowName">ウインドウ設定名。SmallまたはLarge。</param>
        /// <returns>指定したウインドウのそのウインドウに対する設定（他の設定はコモンに格納されている）</returns>
        private WindowModel GetCurrentWindowStartup(string windowName)
        {
            // A null name gives null, and every caller treats null as "no window selected".
            if (windowName == null)
            {
                return null;
            }
            else if (windowName.ToLower() == "small")
            {
                return _configuration.Windows[Configuration.WINDOW_INDEX_SMALL];
            }
            else if (windowName.ToLower() == "large")
            {
                return _configuration.Windows[Configuration.WINDOW_INDEX_LARGE];
            }
            else
            {
                // Any name other than small or large also gives null, which disables the
                // per-window settings.
                return null;
            }
        }

        /// <summary>
        /// List内にtarget と等しいアイテムモデルが含まれているかを返す。
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private bool ContainsItemModel(List<ItemModel> source, ItemModel target)
        {
            // Uses ItemModel.Equals, so what counts as "already present" is decided by that type's
            // equality, not by reference.
            foreach (ItemModel item in source)
            {
                if (item.Equals(target))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 表示される文字列からItemModelを生成する。
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private ItemModel CreateItemModelFromString(string source)
        {
            // The type is the text before the first '('. "mediaplayer()" gives "mediaplayer" with
            // no attributes. A string without '(' makes IndexOf return -1, so the input is
            // expected to be in display format.
            string type = source.Substring(0, source.IndexOf('('));
            Dictionary<string, string> attributes = GetItemModelAttributesFromString(source);

            ItemModel objModel = new ItemModel { ItemType = type };
            foreach (string attr in attributes.Keys)
            {
                // The parsed attributes are copied one by one into the new model's own Attributes
                // dictionary.
                objModel.Attributes.Add(attr, attributes[attr]);
            }

            return objModel;
        }

        /// <summary>
        /// ItemModelの表示用文字列から属性部分を取り出し、属性辞書を生成して返す。
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetItemModelAttributesFromString(string source)
        {
            // Takes the text between the first '(' and the last ')' and splits it on commas. For
            // "mail(account=account01, )", cutting at the last ')' leaves "mail(account=account01,
            // ". Starting after the '(' at index 4 gives "account=account01, ", which splits into
            // "account=account01" and " ".
            string[] attributeStrings = source.Substring(0, source.LastIndexOf(')')).Substring(source.IndexOf('(') + 1).Split(',');
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            foreach (string attrStr in attributeStrings)
            {   // 要素が<key>=無しはvalue空文字列,  <key>=<value>の場合はkeyとvalueを取得して辞書に登録
                //  value==""は'='がない場合があるので要素は空でない場合
                if (attrStr.IndexOf('=') < 0)
                {   // 空文字でないのに'='が見当たらない場合
                    // Blank parts, such as the one left by the trailing ", " or by "()", are
                    // skipped. A non-blank part without '=' is stored as a key with an empty
                    // value.
                    if (0 < attrStr.Trim().Length)
                    {
                        attributes.Add(attrStr.Trim(), ""); // 指定した属性名が不正（IllegalAttribute）
                    }
                    continue;
                }
                // Splits at the first '=', so a value may itself contain '='. Both sides are
                // trimmed, which drops the space that follows each comma.
                string key = attrStr.Substring(0, attrStr.IndexOf('=')).Trim();
                string value = attrStr.Substring(attrStr.IndexOf('=') + 1).Trim();

                // ダブルコーテーション除去はしない。　しちゃだめ
                attributes.Add(key, value);
            }

            return attributes;
        }
        #endregion

    }

    /// <summary>
    /// Turns a binding's validation error collection into text for display, one error per line.
    /// </summary>
    public class ValidationMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            StringBuilder builder = new StringBuilder();
            // Any value that is not a ReadOnlyCollection of ValidationError gives an empty string
            // rather than an exception.
            ReadOnlyCollection<ValidationError> errors = value as ReadOnlyCollection<System.Windows.Controls.ValidationError>;
            if (errors != null)
            {
                // Errors whose ErrorContent is null are skipped, and each remaining one adds its
                // ToString text followed by a line break.
                foreach (var error in errors.Where(error => error.ErrorContent != null))
                {
                    builder.AppendLine(error.ErrorContent.ToString());
                }
            }
            return builder.ToString();
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only, so a binding that writes back through it gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
