/*
 * Connects configured mail accounts to menubar controls and schedules their checks. Init loads
 * accounts from XML into a dictionary keyed by account id. GetControl then attaches at most one
 * large and one small control to an account, and DisposeControl detaches them, dropping the
 * account once neither is left. Tick counts each idle account down and starts a check through
 * MailCheckerProc; its callback shows the mail count (or -1 on failure) on the attached controls
 * and restarts the countdown. Right-clicking a control opens a menu listing the account's mails.
 */
using System;
using System.Collections.Generic;
using lorvoFen.xml;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Input;
using StartMenuDotWPF.Gui.MenuButton;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using StartMenuDotWPF.Enumeration;

namespace StartMenuDotWPF.Gui.Mail
{
    public class MailCheckerControl : IComponentController, IDisposable
    {
        /// <summary>
        /// Per-account state shared by Tick, the check callback and the control methods: the
        /// attached controls, the countdown measured in Tick calls, and whether a check is running.
        /// </summary>
        private class MailAccountInfo
        {
            public MailAccount account;
            public MailCheckControlLarge large;
            public MailCheckControlSmall small;
            public int remainTime;
            public bool checking;
        }

        private ApplicationControler _controller;

        private Dictionary<string, MailAccountInfo> _accounts;

        private static readonly string TYPE_ID = "mail";


        public static readonly string ICON_NOMAIL = "/";
        public static readonly string ICON_MAILED = "-";

        /// <summary>
        /// Opens the menu at the raw cursor position with no title or buttons, unlike OnShowMenu,
        /// which scales the point and adds the mail list.
        /// </summary>
        private void ItemClicked()
        {
            System.Drawing.Point pos = System.Windows.Forms.Cursor.Position;
            _controller.ShowMenu(pos.X, pos.Y, null, null);
        }

        #region IComponentController メンバ

        public ApplicationControler Parent
        {
            set { _controller = value; }
        }

        public string ItemTypeKey
        {
            get { return TYPE_ID; }
        }

        /// <summary>
        /// Must be called before the other members, since they all use the dictionary it fills.
        /// </summary>
        public IComponentController Init(lorvoFen.xml.XmlNode configNode)
        {
            _accounts = LoadMailSettings(configNode);
            return this;
        }

        /// <summary>
        /// The item node's 'account' child names the account the control shows. A missing or
        /// unknown id, or a second control of the same size for one account, throws
        /// WindowInitializeException. Item types other than large and small return null.
        /// </summary>
        public System.Windows.Controls.Control GetControl(Enumeration.MenubarItemType itemType,
            lorvoFen.xml.XmlNode key)
        {
            lorvoFen.xml.XmlNode node = key.FindNode("account");
            if (node == null)
            {
                throw new WindowInitializeException("no specified account tag in Item tag");
            }
            string accountId = node.Text;

            if (!_accounts.ContainsKey(accountId))
            {
                throw new WindowInitializeException(string.Format("no defined account id {0}", accountId));
            }

            switch (itemType)
            {
                case MenubarItemType.LargeWindow:
                    if (_accounts[accountId].large != null)
                    {
                        throw new WindowInitializeException(
                            string.Format("Account {0} already show on Large window", accountId));
                    }
                    var largeAccountInfo = _accounts[accountId];
                    var retLarge = new MailCheckControlLarge();
                    // Right-click opens the mail menu; OnShowMenu finds the account again by
                    // comparing the sender with the stored controls.
                    retLarge.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
                    retLarge.lblAccountName.Content = largeAccountInfo.account.AccountName;
                    largeAccountInfo.large = retLarge;
                    return retLarge;
                case MenubarItemType.SmallWindow:
                    if (_accounts[accountId].small != null)
                    {
                        throw new WindowInitializeException(
                            string.Format("Account {0} already show on Small window", accountId));
                    }
                    var retSmall = new MailCheckControlSmall();
                    retSmall.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
                    _accounts[accountId].small = retSmall;
                    return retSmall;
                default:
                    return null;
            }
        }

        #endregion

        #region IComponentController メンバ

        /// <summary>
        /// remainTime starts at 0, so the first Tick takes it to -1 and checks at once. After a
        /// check it is reset to the interval, e.g. 1800, and the next check starts on the 1801st
        /// Tick after the callback. The countdown pauses while checking is set, so one account
        /// never has two checks running.
        /// </summary>
        public void Tick(DateTime currentTime)
        {
            // メール確認
            foreach (var accountKey in _accounts.Keys)
            {
                if (_accounts[accountKey].checking == false)
                {
                    _accounts[accountKey].remainTime--;
                    if (_accounts[accountKey].remainTime < 0)
                    {   // 時刻になったのでスレッド起動
                        var accountInfo = _accounts[accountKey];
                        accountInfo.checking = true;
                        // The scheduler is taken from the synchronization context of the thread
                        // calling Tick; FromCurrentSynchronizationContext throws
                        // InvalidOperationException when that thread has none.
                        MailCheckerProc.CheckMail(accountInfo.account, TaskScheduler.FromCurrentSynchronizationContext(),
                            result =>
                        {
                            int mailCount = 0;
                            switch (result)
                            {
                                case MailCheckResult.SUCCEEDED:
                                    mailCount = accountInfo.account.mails.Count;
                                    break;
                                default:
                                    // A value of -1 tells the controls the check failed, as
                                    // distinct from a mailbox with zero mails.
                                    mailCount = -1;
                                    break;
                            }
                            if (accountInfo.small != null)
                            {
                                accountInfo.small.MailCount = mailCount;
                            }
                            if (accountInfo.large != null)
                            {
                                accountInfo.large.MailCount = mailCount;
                            }

                            accountInfo.checking = false;
                            // Clearing checking and reloading the countdown here, rather than when
                            // the check starts, makes the interval count from the end of the
                            // previous check.
                            accountInfo.remainTime = accountInfo.account.checkInterval;
                        });
                    }
                }
            }
        }

        #endregion

        #region IComponentController メンバ

        public void OnClick(object sender)
        {
        }

        #endregion

        /// <summary>
        /// The cursor position is converted with the control's scaling before use. The menu is
        /// titled with the account name and lists one button per fetched mail.
        /// </summary>
        public void OnShowMenu(object sender)
        {
            MailAccountInfo info = FindMailAccountFromControl(sender as Control);
            System.Drawing.Point pt = lorvoFen.gui.Scaling.GetScaledPoint((sender as Control), System.Windows.Forms.Cursor.Position, false);
            _controller.ShowMenu(pt.X, pt.Y, info.account.AccountName, CreateMailSummaryButtons(info.account));
        }

        #region IComponentController メンバ

        /// <summary>
        /// Clears whichever slot holds ctl; a control that belongs to no account is ignored. An
        /// account with neither control left is removed, and GetControl then rejects its id until
        /// Init loads the settings again.
        /// </summary>
        public void DisposeControl(Control ctl)
        {
            // Keys are collected here and removed in a second loop, because removing from a
            // Dictionary while enumerating its Keys throws InvalidOperationException.
            List<string> removeKeys = new List<string>();

            foreach (var key in _accounts.Keys)
            {  
                MailAccountInfo info = _accounts[key];

                if (ctl is MailCheckControlLarge && info.large == (ctl as MailCheckControlLarge))
                {
                    info.large = null;
                }
                else if (ctl is MailCheckControlSmall && info.small == (ctl as MailCheckControlSmall))
                {
                    info.small = null;
                }
                else
                {
                    continue;
                }

                // 誰からも参照されなくなったアカウントは削除対象
                if (info.large == null && info.small == null)
                {
                    removeKeys.Add(key);
                }
            }

            // 削除
            foreach(var key in removeKeys)
            {
                _accounts.Remove(key);
            }
        }

        #endregion

        public void SaveConfig(System.Xml.XmlTextWriter writer)
        {
        }

        #region IDisposable メンバ

        /// <summary>
        /// After this, _accounts is null, so Tick, GetControl and the other members that use the
        /// dictionary must not be called again.
        /// </summary>
        public void Dispose()
        {
            _accounts.Clear();
            _accounts = null;
        }

        #endregion

        /// <summary>
        /// Builds one entry per accounts/account node. Port defaults to
        /// MailAccount.DEFAULT_POP3_PORT and interval to MailChecker.DEFAULT_INTERVAL when their
        /// nodes are absent. An account is skipped when a required value is null, when port or
        /// interval is 0, or when any lookup throws. A repeated id makes Dictionary.Add throw, so
        /// the first account with that id is kept.
        /// </summary>
        private Dictionary<string, MailAccountInfo> LoadMailSettings(XmlNode node)
        {
            Dictionary<string, MailAccountInfo> accounts = new Dictionary<string, MailAccountInfo>();

            // A null config, or one with no account nodes, gives an empty dictionary instead of an
            // error.
            List<XmlNode> setting = (node == null) ? null : node.FindNodes(new string[] { "accounts", "account" });
            if (setting == null)
            {
                return accounts;
            }

            foreach (var account in setting)
            {
                try
                {
                    string id = account.Attributes["id"];
                    string name = account.FindNode("name").Text;
                    string host = account.FindNode("host").Text;
                    string userId = account.FindNode("userid").Text;
                    string pass = account.FindNode("password").Text;
                    int port = (account.FindNode("port") != null) ? account.FindNode("port").IntValue : MailAccount.DEFAULT_POP3_PORT;
                    int interval = (account.FindNode("interval") != null) ? account.FindNode("interval").IntValue : MailChecker.DEFAULT_INTERVAL;

                    if (id != null && name != null && host != null && userId != null && pass != null 
                        && port != 0 && interval != 0)
                    {
                        accounts.Add(id, new MailAccountInfo
                        {
                            account = new MailAccount(id, name, host, userId, pass, port, interval),
                            checking = false,
                            remainTime = 0
                        });
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return accounts;
        }

        private List<Control> CreateMailSummaryButtons(MailAccount account)
        {
            List<Control> controls = new List<Control>();
            foreach (var mail in account.mails)
            {
                controls.Add(new MailSummaryButton { Caption = mail.sender, Description=mail.subject});
            }
            return controls;
        }

        /// <summary>
        /// Matches by reference against both slots of every account, and returns null when ctrl
        /// belongs to none.
        /// </summary>
        private MailAccountInfo FindMailAccountFromControl(Control ctrl)
        {
            foreach (var accKey in _accounts.Keys)
            {
                MailAccountInfo info = _accounts[accKey];
                if (info.large != null && info.large == ctrl)
                {
                    return info;
                }
                if (info.small != null && info.small == ctrl)
                {
                    return info;
                }
            }
            return null;
        }
    }
}
