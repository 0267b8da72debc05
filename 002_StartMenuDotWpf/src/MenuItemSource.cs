/*
 * Describes a menu entry for one file: its path, a caption without the shortcut extension, and its
 * icon.
 */
using System.IO;
using System.Windows.Media;

namespace StartMenuDotWPF {
  public class MenuItemSource {
    public string       Caption { get; set; }
    public ImageSource  IconImageSource {
      get {
        // Loaded in the constructor; if that gave null, each read tries extracting again.
        if (_imgSource == null) {
          _imgSource = IconExtractor.GetImageSourceFromFile( FullPath );
        }
        return _imgSource;
      }
    }
    public string       FullPath { get; set; }

    private ImageSource _imgSource = null;

    public MenuItemSource(FileInfo fileInfo) {
      FullPath = fileInfo.FullName;
      // E.g. "Editor.lnk" gives "Editor"; the suffix check is case-sensitive.
      if (fileInfo.Name.EndsWith( ".lnk" )) {
        Caption = fileInfo.Name.Substring( 0, fileInfo.Name.LastIndexOf( ".lnk" ) );
      } else {
        Caption = fileInfo.Name;
      }
      _imgSource = IconExtractor.GetImageSourceFromFile( FullPath );
    }
  }
}
