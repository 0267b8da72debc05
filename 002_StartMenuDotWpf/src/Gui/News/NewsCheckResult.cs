/*
 * Result codes for a news check: success, download failure or parse failure.
 */
namespace StartMenuDotWPF.Gui.News
{
    /// <summary>
    /// ニュース確認の結果。
    /// </summary>
    public enum NewsCheckResult
    {
        SUCCEEDED,
        DOWNLOAD_FAILED,
        READ_FAILED
    }
}
