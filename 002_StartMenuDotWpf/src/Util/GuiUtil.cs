/*
 * Helpers that build bold white group header labels and fill a MenuItemButton's path, caption and
 * icon from a file or a MenuItemSource.
 */
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using StartMenuDotWPF.Gui.MenuButton;

namespace StartMenuDotWPF.Util {
  public static class GuiUtil {

    public static Label CreateGroupLabel(string caption) {
      return new Label {
        Content      = caption,
        FontWeight   = System.Windows.FontWeights.Bold,
        Foreground   = new SolidColorBrush( System.Windows.Media.Colors.White ),
      };
    }

    public static void SetMenuItemLabel(MenuItemButton target, FileSystemInfo targetFile) {
      target.TargetPath = targetFile.FullName;
      if (FileSystemInfoUtil.IsShortcut( targetFile )) {
        target.Caption = targetFile.Name.Substring( 0, targetFile.Name.LastIndexOf( ".lnk" ) );
      } else {
        target.Caption = targetFile.Name;
      }
      // IconImage is only replaced when an icon was found, so a previous image stays otherwise.
      var img = IconExtractor.GetImageSourceFromFile( targetFile.FullName );
      if (img != null) {
        target.IconImage = img;
      }
    }

    public static void SetMenuItemLabel(MenuItemButton target, MenuItemSource source) {
      target.TargetPath = source.FullPath;
      target.Caption    = source.Caption;
      // Reading IconImageSource may run icon extraction again, and a null result is assigned as
      // is.
      target.IconImage  = source.IconImageSource;
    }
  }
}
