/*
 * Chooses which window a component control is meant for: small or large.
 */
namespace StartMenuDotWPF.Enumeration
{
    /// <summary>
    /// コントロールを置くウィンドウの種類。
    /// </summary>
    public enum MenubarItemType
    {
        SmallWindow,
        LargeWindow
    }
}
