using System;
using System.Windows.Controls;
using lorvoFen.xml;
using StartMenuDotWPF.Enumeration;

namespace StartMenuDotWPF.Gui
{
    /// <summary>
    /// ウィンドウに置くコンポーネントのコントローラ。
    /// </summary>
    public interface IComponentController : IDisposable
    {
        /// <summary>
        /// コンポーネント設定タイプ名。
        /// </summary>
        string ItemTypeKey { get; }

        /// <summary>
        /// 設定情報から初期化します。
        /// </summary>
        IComponentController Init(XmlNode configNode);

        /// <summary>
        /// 指定したウィンドウ用のコントロールを取得します。
        /// </summary>
        Control GetControl(MenubarItemType itemType, XmlNode key);

        /// <summary>
        /// １秒ごとの動作。
        /// </summary>
        void Tick(DateTime currentTime);

        /// <summary>
        /// クリック時動作。
        /// </summary>
        void OnClick(object sender);

        /// <summary>
        /// コントロールを破棄します。
        /// </summary>
        void DisposeControl(Control ctl);
    }
}
