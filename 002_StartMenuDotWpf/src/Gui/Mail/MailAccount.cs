/*
 * Holds one mail account's connection settings, its last known mail list and check state.
 * HasNewMail scans that list for items flagged as new, and Clone copies the account with a
 * separate list object.
 */
using System;
using System.Collections.Generic;


namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// メールアカウント情報。
    /// </summary>
    public class MailAccount : ICloneable
    {
        #region フィールド

        /// <summary>
        /// 110 is the standard POP3 port; the constructor does not apply it, so the caller passes
        /// the port explicitly.
        /// </summary>
        public static readonly int DEFAULT_POP3_PORT = 110;

        public string id { get; set; }

        public string AccountName { get; set; }
        public string hostName { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        /// <summary>
        /// Public field, so the whole list can be swapped for a new one rather than edited in
        /// place.
        /// </summary>
        public List<MailItem> mails;
        public DateTime previousCheck { get; set; }
        public bool previousResult { get; set;}
        public int checkInterval { get; set; }

        #endregion

        public MailAccount(string id, string name, string host, string user, string password, int port, int interval)
        {
            this.id = id;
            AccountName = name;
            hostName = host;
            userName = user;
            this.password = password;
            this.port = port;
            mails = new List<MailItem>();
            checkInterval = interval;
            // The first check time starts as the moment of construction.
            previousCheck = DateTime.Now;
        }

        /// <summary>
        /// 新着メールが存在するかどうかを確認します。
        /// </summary>
        /// <returns>新着メールが存在する場合はtrue。</returns>
        public bool HasNewMail()
        {
            // Returns on the first flagged item; an empty list gives false.
            foreach (MailItem item in mails)
            {
                if (item.newMail)
                {
                    return true;
                }
            }

            return false;
        }

        #region ICloneable メンバ

        public object Clone()
        {
            List<MailItem> cloneMails = new List<MailItem>();

            // A fresh list is built so adding or removing entries on the clone leaves the original
            // account's list unchanged.
            foreach (MailItem mailItem in mails)
            {
                cloneMails.Add(mailItem);
            }

            // The constructor resets previousCheck to now; the initializer then overwrites it and
            // previousResult with this instance's values.
            return new MailAccount(id, AccountName, hostName, userName, password, port, checkInterval)
            {
                mails = cloneMails,
                previousCheck = this.previousCheck,
                previousResult = this.previousResult
            };
        }

        #endregion

    }
}
