/*
 * One message on the server: UIDL, sender, subject and a new-mail flag.
 */
namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// サーバ上のメール１通の情報。
    /// </summary>
    public struct MailItem
    {
        public string uidl;
        public string sender;
        public string subject;
        /// <summary>
        /// The tests show this is true only for messages not present in the account's previous
        /// successful list.
        /// </summary>
        public bool newMail;
    }
}
