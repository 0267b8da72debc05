/*
 * Result codes for a mail check, one per step that can fail, plus the delegate that receives the
 * checked account.
 */
namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// メール確認の結果。
    /// </summary>
    public enum MailCheckResult
    {
        SUCCEEDED,
        CONNECTION_FAILED,
        AUTH_FAILED,
        GET_MAIL_COUNT_FAILED,
        GET_UIDL_FAILED,
        GET_MAIL_HEADER_FAILED
    }

    /// <summary>
    /// メール確認が終わったアカウントを受け取ります。
    /// </summary>
    public delegate void MailCheckResultDelegate(MailAccount account);
}
