using System;
using System.Collections.Generic;
using StartMenuDotWPF.Gui;
using System.IO;
using StartMenuDotWPF.Gui.MenuButton;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows;

namespace StartMenuDotWPF.Util
{
    public static class FileSystemUtil
    {
        /// <summary>
        /// 指定されたディレクトリから、スタートメニュー用の項目を列挙します。
        /// </summary>
        /// <param name="targetWindow">対象のMenuWindow</param>
        /// <param name="dir">ディレクトリ</param>
        /// <param name="level">現在の階層レベル</param>
        /// <param name="maxLevel">最大階層</param>
        public static List<Control> FindStartMenuItems(MenuWindow targetWindow,
            DirectoryInfo dir, int level, int maxLevel)
        {
            // Folder buttons are added before file buttons, so subfolders always head the menu.
            List<Control> ret = new List<Control>();

            ret.AddRange(FindStartMenuDirectories(targetWindow, dir, level, maxLevel));
            ret.AddRange(FindStartMenuFiles(targetWindow, dir));

            return ret;
        }

        private static List<Control> FindStartMenuDirectories(MenuWindow targetWindow,
            DirectoryInfo dir, int level, int maxLevel)
        {
            // The level limit only stops folder buttons; files are still listed. With maxLevel 2,
            // the menus at levels 0 and 1 show subfolders and the level 2 menu shows only files.
            if (maxLevel <= level)
            {   
                return new List<Control>();
            }

            List<Control> ret = new List<Control>();

            // Any exception ends the listing and returns the buttons made before it, which is none
            // when GetDirectories itself throws.
            try
            {
                foreach (var d in dir.GetDirectories())
                {
                    MenuItemButton btn = new MenuItemButton();
                    GuiUtil.SetMenuItemLabel(btn, d);

                    // A submenu is read only when its button is clicked, one level deeper, so the
                    // tree is never scanned ahead.
                    btn.OnClickEvent = () =>
                    {
                        DirectoryInfo clickedDir = new DirectoryInfo(btn.TargetPath);
                        MenuItemList list = new MenuItemList();
                        list.AddRange(
                            FindStartMenuItems(targetWindow, clickedDir, level + 1, maxLevel),
                            clickedDir.Name);
                        targetWindow.PushMenu(list);
                    };
                    ret.Add(btn);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        private static List<Control> FindStartMenuFiles(MenuWindow targetWindow, DirectoryInfo dir)
        {
            List<Control> ret = new List<Control>();

            try
            {
                foreach (var d in dir.GetFiles())
                {
                    MenuItemButton btn = new MenuItemButton();
                    GuiUtil.SetMenuItemLabel(btn, d);
                    btn.OnClickEvent = () =>
                    {
                        // A file that cannot be started shows a message box instead of throwing
                        // out of the click handler.
                        try
                        {
                            Process.Start(btn.TargetPath);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, btn.Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    };
                    ret.Add(btn);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }

    public static class FileSystemInfoUtil
    {
        public static bool IsShortcut(this FileSystemInfo fsi)
        {
            // Only files count as shortcuts, and ".LNK" matches as well as ".lnk".
            return (fsi is FileInfo) && (fsi.Name.ToLower().EndsWith(".lnk"));
        }
    }
}
