/*
 * Builds an ordered list of playable audio media, either from a .wpl file on disk or from a
 * Windows Media Player playlist object. Both constructors keep only entries that
 * PlayMedia.IsSupported accepts, so unsupported items are dropped without error. Previous and Next
 * find the given media's position by reference and return its neighbour, or null at either end or
 * when it is not in the list.
 */
using System;
using System.Collections.Generic;

using WMPLib;
using System.Xml.XPath;
using System.IO;

namespace StartMenuDotWPF.Gui.Wmp
{
    /// <summary>
    /// プレイリスト。
    /// </summary>
    public class PlayList
    {
        #region フィールド

        /// <summary>
        /// Item attribute read from the WMP playlist; only the value "wpl" is accepted.
        /// </summary>
        static readonly string ATTRNAME_PLAYLISTTYPE = "PlayListType";
        static readonly string PLAYLISTTYPE_WMP_PLAYLIST = "wpl";

        #endregion

        #region プロパティ

        /// <summary>
        /// プレイリスト名。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// プレイリスト内のメディア。
        /// </summary>
        public List<PlayMedia> MediaList { get; set; }
        #endregion

        #region ctor

        /// <summary>
        /// Leaves Name and MediaList null. Previous and Next then throw on a non-null argument,
        /// because FindMedia reads MediaList.Count.
        /// </summary>
        public PlayList()
        {
        }

        /// <summary>
        /// インスタンスを生成します。
        /// </summary>
        /// <param name="wplFile">WMPファイル情報。</param>
        public PlayList(FileInfo wplFile)
        {
            // For example, "Morning.wpl" gives the name "Morning".
            this.Name = System.IO.Path.GetFileNameWithoutExtension(wplFile.Name);

            XPathDocument docWpl = new XPathDocument(wplFile.FullName);
            XPathNavigator navWpl = docWpl.CreateNavigator();
            // Selects every media element under smil/body/seq, in document order.
            XPathNodeIterator iterMedia = (XPathNodeIterator)navWpl.Evaluate("/smil/body/seq/media");

            // Used as the base URI, so a relative src resolves against the playlist's location:
            // for C:\Music\list.wpl, "a.mp3" becomes C:\Music\a.mp3. An absolute src is kept as it
            // is.
            Uri wplUri = new Uri(wplFile.FullName);
            List<PlayMedia> medias = new List<PlayMedia>();

            while (iterMedia.MoveNext())
            {
                Uri mediaUri = new Uri(wplUri, iterMedia.Current.GetAttribute("src", string.Empty));
                FileInfo mediaInfo = new FileInfo(mediaUri.LocalPath);

                // Missing files and unsupported extensions are skipped without error.
                if( PlayMedia.IsSupported(mediaInfo) )
                {
                    medias.Add(new PlayMedia(mediaInfo));
                }
            }

            this.MediaList = medias;
        }

        /// <summary>
        /// インスタンスを生成します。
        /// </summary>
        /// <param name="playList">メディアプレイヤーの再生リスト。</param>
        /// <exception cref="NotSupportedException">WMP形式プレイリストでは無い場合の例外。</exception>
        public PlayList(IWMPPlaylist playList)
        {
            // Any type other than exactly "wpl" makes the constructor throw NotSupportedException.
            string type = playList.getItemInfo(ATTRNAME_PLAYLISTTYPE);

            if (type == PLAYLISTTYPE_WMP_PLAYLIST)
            {
                this.Name = playList.name;

                this.MediaList = new List<PlayMedia>();

                int mediaCount = playList.count;
                // Items are read by index in playlist order; only those whose media type is audio
                // are kept.
                for (int cnt = 0; cnt < mediaCount; cnt++)
                {
                    IWMPMedia media = playList[cnt];
                    {
                        if (PlayMedia.IsSupported(media))
                        {
                            this.MediaList.Add(new PlayMedia(media));
                        }
                    }
                }
            }
            else
            {
                throw new NotSupportedException(playList.name + " is not supported MediaList.");
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 引数で指定されたメディアがコレクションの何番目にあるかを検索します。
        /// </summary>
        /// <param name="media">検索対象のメディア。</param>
        /// <returns>見つかった場合はコレクションの添え字。見つからなかった場合は-1。</returns>
        private int FindMedia(PlayMedia media)
        {
            // The shown PlayMedia defines no == operator, so this is reference equality: a
            // different instance with the same Path is not found.
            for (int index = 0, max = MediaList.Count; index < max; index++)
            {
                if (MediaList[index] == media)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// 指定したメディアより前のメディアを取得します。
        /// </summary>
        /// <param name="media">元になるメディア。</param>
        /// <returns>指定したメディアより前のメディア。指定したメディアが要素の先頭もしくは要素外の場合はnull。</returns>
        public PlayMedia Previous(PlayMedia media)
        {
            if (media == null)
            {
                return null;
            }

            int index = FindMedia(media);
            // Covers both "not found" (-1) and "first element" (0).
            if (index < 1)
            {
                return null;
            }

            return MediaList[index - 1];
        }

        /// <summary>
        /// 指定したメディアより後のメディアを取得します。
        /// </summary>
        /// <param name="media">元になるメディア。</param>
        /// <returns>指定したメディアより後のメディア。指定したメディアが要素の末端もしくは要素外の場合はnull。</returns>
        public PlayMedia Next(PlayMedia media)
        {
            if (media == null)
            {
                return null;
            }

            int index = FindMedia(media);
            if (index < 0)
            {
                return null;
            }

            // With 3 items, index 2 is the last one, so the method returns null.
            if (index < MediaList.Count - 1)
            {
                return MediaList[index + 1];
            }

            return null;
        }

        #endregion
    }
}
