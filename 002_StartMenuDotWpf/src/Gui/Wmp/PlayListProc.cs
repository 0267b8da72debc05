/*
 * Finds every .wpl file under the user's My Music folder and its subfolders, then builds a
 * PlayList for each on the given task scheduler. The result is handed to a callback once loading
 * ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace StartMenuDotWPF.Gui.Wmp
{
    /// <summary>
    /// プレイリストの検索及び読み込みを行うクラスです。
    /// </summary>
    public static class PlayListProc
    {
        static Func<List<PlayList>> _action;

        /// <summary>
        /// プレイリストを非同期読み込みし、処理が終わったら終了処理を行います。
        /// </summary>
        /// <param name="endAction"></param>
        /// <param name="taskScheduler"></param>
        public static void LoadPlayLists(TaskScheduler taskScheduler, Action<List<PlayList>> endAction)
        {
            // Files that the PlayList constructor rejects with NotSupportedException are skipped.
            // Any other exception, including one from the search, faults the task, and the
            // continuation then passes an empty list instead of a partial one.
            Task<List<PlayList>>.Factory.StartNew(() =>
                {
                    List<FileInfo> fileInfos = FindPlayListFiles();
                    List<PlayList> playLists = new List<PlayList>();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        try
                        {
                            playLists.Add(new PlayList(fileInfo));
                        }
                        catch (NotSupportedException)
                        {
                            continue;
                        }
                    }
                    return playLists;
                }, CancellationToken.None, TaskCreationOptions.None, taskScheduler).ContinueWith(result => endAction(result.Exception == null ? result.Result : new List<PlayList>()));
        }

        /// <summary>
        /// マイミュージック配下のプレイリストファイルを返す。
        /// </summary>
        /// <returns></returns>
        /// <exception cref="IOException">入出力エラー</exception>
        private static List<FileInfo> FindPlayListFiles()
        {
            // マイミュージック配下のplファイルを検索する。
            DirectoryInfo rootDirInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));

            // Linq はつかいたくない。
            return new List<FileInfo>(rootDirInfo.GetFiles("*.wpl", SearchOption.AllDirectories));
        }
    }
}
