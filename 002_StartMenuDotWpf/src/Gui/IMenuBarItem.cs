using System.Collections.Generic;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui
{
    /// <summary>
    /// 自分のメニュー項目を持つアイテム。
    /// </summary>
    public interface IMenuBarItem
    {
        /// <summary>
        /// メニュー項目を取得します。
        /// </summary>
        List<Control> GetMenuItems();

        /// <summary>
        /// メニューの見出しを取得します。
        /// </summary>
        string GetMenuCaption();
    }
}
