/*
 * Describes one playable audio item by display name and path, and decides which sources count as
 * supported. For WMP media, the "MediaType" attribute must be "audio". For files, the file must
 * exist and have a .wma, .mp3 or .wav extension. Both constructors repeat that check and throw
 * NotSupportedException when it fails.
 */
using System;

using System.Windows.Controls;
using System.IO;

namespace StartMenuDotWPF.Gui.Wmp
{
    /// <summary>
    /// 再生情報。
    /// </summary>
    public class PlayMedia
    {
        #region フィールド

        /// <summary>
        /// Attribute read from WMP media; only the exact, case-sensitive value "audio" is accepted.
        /// </summary>
        static readonly string ATTRNAME_MEDIATYPE = "MediaType";
        static readonly string MEDIATYPE_AUDIO = "audio";

        #endregion

        #region プロパティ

        /// <summary>
        /// アルバムアート。
        /// </summary>
        public Image AlbumArtSmall { get; set; }

        /// <summary>
        /// アルバムアート。
        /// </summary>
        public Image AlbumArt { get; set; }

        /// <summary>
        /// ファイル名称。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ファイルパス。
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 再生ファイルのURI。
        /// </summary>
        public Uri MediaUri
        {
            get
            {
                // A new Uri is built on each access. A relative Path throws UriFormatException,
                // and a null Path throws ArgumentNullException.
                return new Uri(Path, UriKind.Absolute);
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Leaves Name and Path null, so MediaUri throws until Path is set.
        /// </summary>
        public PlayMedia()
        {
        }

        /// <summary>
        /// インスタンスを生成します。
        /// </summary>
        /// <param name="media">元になるメディア。</param>
        /// <exception cref="System.NotSupportedException">サポート外のメディア。</exception>
        public PlayMedia(WMPLib.IWMPMedia media)
        {
            // Checked again here even when the caller already filtered, so direct construction
            // cannot bypass the rule.
            if (IsSupported(media))
            {
                this.Name = media.name;
                this.Path = media.sourceURL;
            }
            else
            {
                throw new System.NotSupportedException(media.sourceURL + " is not supported media.");
            }
        }

        /// <summary>
        /// インスタンスを生成します。
        /// </summary>
        /// <exception cref="System.NotSupportedException">サポート外のメディア。</exception>
        public PlayMedia(FileInfo media)
        {
            if (IsSupported(media))
            {
                this.Name = System.IO.Path.GetFileNameWithoutExtension(media.Name);
                this.Path = media.FullName;
            }
            else
            {
                throw new System.NotSupportedException(media.FullName + " is not supported media.");
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 指定のメディアがサポートされているメディアかチェックします。
        /// </summary>
        /// <param name="media">チェック対象。</param>
        /// <returns>サポートされている場合はtrue。</returns>
        public static bool IsSupported(WMPLib.IWMPMedia media)
        {
            string valType = media.getItemInfo(ATTRNAME_MEDIATYPE);
            return (valType != null && valType == MEDIATYPE_AUDIO);
        }

        /// <summary>
        /// 指定のメディアがサポートされているメディアかチェックします。
        /// </summary>
        /// <param name="media">チェック対象。</param>
        /// <returns>サポートされている場合はtrue。</returns>
        public static bool IsSupported(FileInfo media)
        {
            // A missing file is rejected before the extension is looked at.
            if (!media.Exists)
            {
                return false;
            }

            string[] supportMedias = new string[]
            {
                ".wma",
                ".mp3",
                ".wav",
            };

            // Lowercased, so "Song.MP3" matches ".mp3"; "a.mp3.bak" gives ".bak" and is rejected.
            string mediaExt = media.Extension.ToLower();

            foreach (string ext in supportMedias)
            {
                if (ext == mediaExt)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
