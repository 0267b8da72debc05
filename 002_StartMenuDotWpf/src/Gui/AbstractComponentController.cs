/*
 * Base class for a component that can supply at most one large-window control and at most one
 * small-window control. GetControl routes each size to the abstract InitLargeControl or
 * InitSmallControl and keeps the result in _large or _small; a second request for the same size
 * throws. Derived classes supply Init, OnShowMenu and ItemTypeKey, and may override the empty
 * Tick, OnClick, DisposeControl, SaveConfig and Dispose. The parent controller is injected through
 * the write-only Parent property into _controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lorvoFen.xml;
using StartMenuDotWPF.Enumeration;

namespace StartMenuDotWPF.Gui
{
    /// <summary>
    /// コンポーネントの抽象クラス。
    /// </summary>
    public abstract class AbstractComponentController<TL, TS>
        : IComponentController, IDisposable
        where TL : Control
        where TS : Control
    {
        #region フィールド

        /// <summary>
        /// ラージコントロールのフィールド。
        /// </summary>
        protected TL _large = null;

        /// <summary>
        /// スモールコントロールのフィールド。
        /// </summary>
        protected TS _small = null;

        /// <summary>
        /// 親コントローラ。
        /// </summary>
        protected ApplicationControler _controller;

        #endregion

        #region IComponentController メンバ

        /// <summary>
        /// コンポーネント設定タイプ名。
        /// </summary>
        public abstract string ItemTypeKey { get; }

        /// <summary>
        /// Derived classes read their settings from configNode here and return the controller for
        /// the caller to use.
        /// </summary>
        public abstract IComponentController Init(XmlNode configNode);

        /// <summary>
        /// ラージコントロールを初期化します。
        /// </summary>
        /// <param name="key">設定情報。</param>
        protected abstract TL InitLargeControl(XmlNode key);

        /// <summary>
        /// スモールコントロールを初期化します。
        /// </summary>
        /// <param name="key">設定情報。</param>
        protected abstract TS InitSmallControl(XmlNode key);

        public abstract void OnShowMenu(object sender);

        /// <summary>
        /// Write-only: the value is only stored in _controller, for derived classes to use.
        /// </summary>
        public ApplicationControler Parent
        {
            set
            {
                _controller = value;
            }
        }

        /// <summary>
        /// このコントローラが保持するコントロールを取得します。
        /// </summary>
        /// <param name="itemType">取得するコントロールのサイズ種類。</param>
        /// <param name="key">設定情報。</param>
        /// <returns>取得したコントロール。</returns>
        /// <exception cref="WindowInitializeException">コンポーネント設定に問題がある場合の例外。</exception>
        public Control GetControl(MenubarItemType itemType, XmlNode key)
        {
            // Each size slot is filled at most once per instance. Nothing in this class clears
            // _large or _small, since DisposeControl and Dispose are empty here.
            switch (itemType)
            {
                case MenubarItemType.LargeWindow:
                    // A non-null field means this size was already created, so a second placement
                    // throws; the message text is fixed and names the clock control.
                    if(_large != null)
                    {
                        throw new WindowInitializeException("Clock control can put only one instance in large window.");
                    }

                    _large = InitLargeControl(key);
                    return _large;

                case MenubarItemType.SmallWindow:
                    if (_small != null)
                    {
                        throw new WindowInitializeException("Clock control can put only one instance in small window.");
                    }

                    _small = InitSmallControl(key);
                    return _small;

                // Any other item type yields null, so callers must allow for a null control.
                default:
                    return null;
            }
        }

        /// <summary>
        /// メインウィンドウが表示中の場合の１秒動作。
        /// </summary>
        /// <param name="currentTime">メインウィンドウが１秒呼び出される時の時刻。</param>
        public virtual void Tick(System.DateTime currentTime)
        {
        }

        /// <summary>
        /// クリック時動作。MouseUp時に動作します。
        /// </summary>
        public virtual void OnClick(object sender)
        {
        }

        /// <summary>
        /// コントロールを破棄します。
        /// </summary>
        /// <param name="ctl">破棄するコントロール。</param>
        public virtual void DisposeControl(Control ctl)
        {
        }

        /// <summary>
        /// 設定情報を保存します。
        /// </summary>
        /// <param name="writer">設定ファイルの書き込みクラス。</param>
        public virtual void SaveConfig(System.Xml.XmlTextWriter writer)
        {
        }

        /// <summary>
        /// コンポーネントを破棄します。
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
