/*
 * Shows the playing media as a caption, the file's parent folder name as album, and album art from
 * WmpControl.LoadAlbumArt. When no art is found, a bundled music icon sized by SmallImage is shown
 * instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;

namespace StartMenuDotWPF.Gui.Wmp
{
	/// <summary>
	/// WmpControlLarge.xaml の相互作用ロジック
	/// </summary>
	public partial class WmpControlLarge : UserControl
	{
		bool _smallImage;
		public bool SmallImage
		{
			get { return _smallImage; }
			set
			{
				_smallImage = value;
				// true gives a 75-pixel square icon and column, false gives 150.
				int size = (_smallImage ? 75 : 150);
				imgIcon.Width = size;
				imgIcon.Height = size;
				iconColumn.Width = new GridLength(size, GridUnitType.Pixel);
				// Reloading the placeholder keeps it at the new size, but it also replaces any
				// album art currently shown.
				this.setNullIcon();
			}
		}
		public PlayMedia PlayingMedia
		{
			set
			{
				if (value != null)
				{
					this.lblCaption.Content = value.Name;
					this.lblAlbumName.Content = this.getAlbumName(value);
					ImageSource icon = WmpControl.LoadAlbumArt(value, false);
					if (icon != null)
					{
						this.imgIcon.Source = icon;
					}
					else
					{
						this.setNullIcon();
					}
				}
				else
				{
					this.lblCaption.Content = "Media Player";
					this.lblAlbumName.Content = "Playing Title";
					this.imgIcon.Source = null;
					this.setNullIcon();
				}
			}
		}
		/// <summary>
		/// 親ディレクトリ名（アルバム名）を取得する
		/// </summary>
		private string getAlbumName(PlayMedia media)
		{
			FileInfo info = new FileInfo(media.Path);
			// For a path like C:\Music\Album\song.mp3 this yields "Album".
			return info.Directory.Name;
		}
		public WmpControlLarge()
		{
			this.InitializeComponent();
			this.setNullIcon();
		}

		private void setNullIcon()
		{
			// The icon file is picked from _smallImage, so the setting in force when this runs
			// decides its size.
			this.imgIcon.Source = new BitmapImage(lorvoFen.Commons.GetAbsoluteResourceUri("StartMenuDotWpf",
				_smallImage ? "/Resources/music_icon_small.png" : "/Resources/music_icon_large.png"));
		}
	}
}
