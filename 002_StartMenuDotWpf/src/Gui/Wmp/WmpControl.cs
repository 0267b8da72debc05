/*
 * Media player component. One MediaPlayer is shared by the small and large controls, and the play
 * lists are loaded in the background. Right-click opens a menu with a Stop entry while something
 * plays and one entry per play list. Choosing a list replaces the menu with that list's tracks,
 * and choosing a track plays it. Play keeps _playingList and _playingMedia current and pushes the
 * track to whichever controls exist, and the MediaEnded handler moves on through the list. Init
 * must run first, because it creates the player that Play and Dispose use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using lorvoFen.gui;
using lorvoFen.xml;
using StartMenuDotWPF.Gui.MenuButton;

namespace StartMenuDotWPF.Gui.Wmp
{
    /// <summary>
    /// メディアプレイヤーコンポーネント。
    /// </summary>
    public class WmpControl : AbstractComponentController<WmpControlLarge, WmpControlSmall>
    {
        private static readonly string TYPE_ID = "mediaplayer";
        private static readonly string MENU_CAPTION = "Media Player";

        /// <summary>
        /// Starts empty, so a menu opened before loading finishes lists no play lists. The load
        /// callback replaces the whole list.
        /// </summary>
        private List<PlayList> _playLists = new List<PlayList>();
        private MediaPlayer _player;
        /// <summary>
        /// Both stay null while stopped. New controls copy _playingMedia, so a control created
        /// during playback shows the current track.
        /// </summary>
        private PlayList _playingList;
        private PlayMedia _playingMedia;

        public override string ItemTypeKey
        {
            get { return TYPE_ID; }
        }

        public override IComponentController Init(XmlNode configNode)
        {
            _player = new MediaPlayer();
            // 曲が終わったら次の曲を再生する
            _player.MediaEnded += (sender, e) => Play(_playingList, _playingList.Next(_playingMedia));

            // マイミュージックを探すのでバックグラウンドで読み込む
            PlayListProc.LoadPlayLists(TaskScheduler.Default, playLists => { _playLists = playLists; });
            return this;
        }

        protected override WmpControlLarge InitLargeControl(XmlNode key)
        {
            WmpControlLarge c = new WmpControlLarge();
            c.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
            // Starts the new control on the current track instead of waiting for the next Play
            // call.
            c.PlayingMedia = _playingMedia;
            return c;
        }

        protected override WmpControlSmall InitSmallControl(XmlNode key)
        {
            WmpControlSmall c = new WmpControlSmall();
            c.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
            c.PlayingMedia = _playingMedia;
            return c;
        }

        public override void OnShowMenu(object sender)
        {
            // カーソル位置を取得する
            System.Drawing.Point pt = Scaling.GetScaledPoint((Visual)sender, System.Windows.Forms.Cursor.Position, false);

            // The menu gets the "Media Player" caption and the play-list entries.
            _controller.ShowMenu(pt.X, pt.Y, MENU_CAPTION, CreatePlayListButtons());
        }

        /// <summary>
        /// プレイリストごとのメニュー項目と、再生中なら停止の項目を作る
        /// </summary>
        private List<Control> CreatePlayListButtons()
        {
            List<Control> ret = new List<Control>();
            // The Stop entry appears only while a track is set; clicking it calls Play(null,
            // null), which closes the player.
            if (_playingMedia != null)
            {
                ret.Add(new GryphLabelButton()
                {
                    LabelFont = new FontFamily("webdings"),
                    LabelString = "<",
                    Caption = "Stop",
                    OnClickEvent = () => Play(null, null)
                });
            }
            foreach (PlayList playList in _playLists)
            {
                // Each lambda captures its own play list, so every button opens the tracks of the
                // list it shows.
                PlayList target = playList;
                ret.Add(new MenuItemButton()
                {
                    Caption = target.Name,
                    OnClickEvent = () => ShowTracks(target)
                });
            }
            return ret;
        }

        /// <summary>
        /// プレイリストの曲をメニューに表示する
        /// </summary>
        private void ShowTracks(PlayList playList)
        {
            MenuItemList tracks = new MenuItemList();
            foreach (PlayMedia media in playList.MediaList)
            {
                PlayMedia target = media;
                // Each track button passes its list along with the track, so MediaEnded can move
                // to the next track in that same list.
                tracks.Add(new MenuItemButton()
                {
                    Caption = target.Name,
                    OnClickEvent = () => Play(playList, target)
                }, playList.Name);
            }
            // The track list is handed to the controller in place of the play-list entries.
            _controller.UpdateMenu(tracks);
        }

        /// <summary>
        /// 曲を再生する。nullなら停止する。
        /// </summary>
        private void Play(PlayList playList, PlayMedia media)
        {
            // The fields are set before the player opens the track, so MediaEnded and any new
            // control see the new track.
            _playingList = playList;
            _playingMedia = media;
            if (media != null)
            {
                _player.Open(media.MediaUri);
                _player.Play();
            }
            else
            {
                _player.Close();
            }

            // Each control that exists gets the new track, or null, so its caption follows
            // playback.
            if (_large != null)
            {
                _large.PlayingMedia = media;
            }
            if (_small != null)
            {
                _small.PlayingMedia = media;
            }
        }

        /// <summary>
        /// Windows Media Playerが曲のフォルダに置くアルバムアートを読み込む
        /// </summary>
        /// <returns>アルバムアート。なければnull。</returns>
        public static ImageSource LoadAlbumArt(PlayMedia media, bool small)
        {
            // Looks next to the media file: with media in C:\Music\A, small gives
            // C:\Music\A\AlbumArtSmall.jpg and large gives C:\Music\A\Folder.jpg.
            string path = Path.Combine(Path.GetDirectoryName(media.Path), small ? "AlbumArtSmall.jpg" : "Folder.jpg");
            if (!File.Exists(path))
            {
                // A missing image file gives null rather than an exception.
                return null;
            }
            return new BitmapImage(new Uri(path));
        }

        public override void Dispose()
        {
            // _player exists only after Init, so Dispose relies on Init having run.
            _player.Close();
        }
    }
}
