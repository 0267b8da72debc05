/*
 * Exception that carries only a message, for failures while setting up a window.
 */
using System;

namespace StartMenuDotWPF.Gui
{
    /// <summary>
    /// ConfigWindowの初期化中に発生したエラーを表すクラスです。
    /// </summary>
    public class WindowInitializeException : Exception
    {
        public WindowInitializeException(string message) : base(message) { }
    }
}
