/*
 * Turns a path into a frozen WPF ImageSource of its icon. The associated icon from System.Drawing
 * is tried first. If that throws, the shell's SHGetFileInfo is asked for a large icon instead, and
 * null is returned when that also fails.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace StartMenuDotWPF
{
    public static class IconExtractor
    {
        private const uint SHGFI_ICON = 0x000000100;     // get icon
        private const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

        [DllImport("comctl32.dll", SetLastError = true)]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);
        public const uint SHGFI_SYSICONINDEX = 0x00004000; // get system icon index 

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath,
                                               uint dwFileAttributes,
                                               ref SHFILEINFO psfi,
                                               uint cbFileInfo,
                                               uint uFlags);

        /// <summary>
        /// Field order, types and fixed string lengths must match the native structure for
        /// SHGetFileInfo to fill it; its size is passed with Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Both branches convert the icon handle to a BitmapSource and freeze it, which also lets
        /// it be used from threads other than the one that created it. In the first branch, the
        /// using block disposes the Icon once the result is built. Exceptions thrown inside the
        /// fallback are not caught and reach the caller.
        /// </summary>
        public static ImageSource GetImageSourceFromFile(string filePath)
        {
            try
            {
                // 関連づけられたアイコンを取得
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(filePath))
                {
                    // ImageSource型のアイコンに変換
                    ImageSource ret = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle, System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    // 以降の操作を不可にし、スレッド パフォーマンスを向上
                    ret.Freeze();

                    return ret;
                }
            }
            catch(Exception)
            {
                SHFILEINFO shfi = new SHFILEINFO();

                // ファイル・フォルダのアイコンを取得
                IntPtr hSuccess = SHGetFileInfo(filePath, 0,
                        ref shfi, (uint)Marshal.SizeOf(shfi),
                        SHGFI_ICON | SHGFI_LARGEICON | SHGFI_SYSICONINDEX);

                // A zero return from SHGetFileInfo is taken as failure, so null is returned.
                if (hSuccess != IntPtr.Zero)
                {
                    ImageSource ret = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        shfi.hIcon, System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    // シェルが返したアイコンはコピー済みなので破棄する
                    DestroyIcon(shfi.hIcon);
                    // 以降の操作を不可にし、スレッド パフォーマンスを向上
                    ret.Freeze();

                    return ret;
                }
                return null;
            }
        }
    }
}
