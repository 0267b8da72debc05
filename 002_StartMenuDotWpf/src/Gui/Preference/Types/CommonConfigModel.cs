/*
 * Holds application-wide preference values as plain properties, and Clone returns an independent
 * copy of them.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace StartMenuDotWPF.Gui.Preference.Types
{
    /// <summary>
    /// 設定クラス
    /// </summary>
    public class CommonConfigModel : ICloneable
    {
        /// <summary>
        /// 多重起動の有無
        /// </summary>
        public bool EnableMultiInstance { get; set; }
        /// <summary>
        /// 終了時に保存するか
        /// </summary>
        public bool SaveWhenFinish { get; set; }
        /// <summary>
        /// マウスホックを仕掛けるかどうか
        /// </summary>
        public bool MouseHook { get; set; }
        /// <summary>
        /// 起動メニューの最大階層数
        /// サブメニューをつけた時に、これを越えたら付けないようにする
        /// </summary>
        public int MaxLevel { get; set; }
        /// <summary>
        /// 起動メニューを開始する場所
        /// </summary>
        public String StartMenuBasePath { get; set; }
        /// <summary>
        /// 起動メニューのサイズ
        /// </summary>
        public Size StartMenuSize { get; set; }
        /// <summary>
        /// 背景色
        /// </summary>
        public Color BackGroundColor { get; set; }

        /// <summary>
        /// ディープコピー
        /// </summary>
        public object Clone()
        {
            // The copy is fully independent, because every property is a value type (bool, int,
            // Size, Color) or an immutable string. A new property must also be copied here, or the
            // clone keeps that property's default.
            return new CommonConfigModel()
            {
                EnableMultiInstance = this.EnableMultiInstance,
                SaveWhenFinish = this.SaveWhenFinish,
                MouseHook = this.MouseHook,
                MaxLevel = this.MaxLevel,
                StartMenuBasePath = this.StartMenuBasePath,
                StartMenuSize = this.StartMenuSize,
                BackGroundColor = this.BackGroundColor,

            };
        }
    }
}
