/*
 * Builds a throwaway temp folder holding audio files, a text file and a .wpl playlist, then checks
 * what PlayList does with it. It expects the playlist title to be read, only existing audio
 * entries to be kept in file order, and relative sources to be resolved against the playlist's
 * folder. It also expects Next and Previous to step between the same instances and give null at
 * both ends. A second test points HOME at an empty folder and expects PlayListProc.LoadPlayLists
 * to still call back, with zero lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StartMenuDotWPF.Gui.Wmp;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class PlayListTests
    {
        [Fact]
        public void PlayListKeepsExistingAudioInOrderAndStepsThroughIt()
        {
            // The GUID in "N" form (32 hex digits, no dashes) gives each run its own folder, which
            // the finally block deletes recursively.
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "playlist-" + Guid.NewGuid().ToString("N")));
            try
            {
                Directory.CreateDirectory(Path.Combine(dir.FullName, "album"));
                // notes.txt exists on disk but is not audio, while missing.mp3 is listed in the
                // playlist but never written, so each filter is tested on its own.
                foreach (string name in new[] { "first.mp3", "album/second.wma", "third.wav", "notes.txt" })
                {
                    // Empty content is enough because only the files' existence matters here.
                    File.WriteAllText(Path.Combine(dir.FullName, name), "");
                }
                string wpl = Path.Combine(dir.FullName, "Favorites.wpl");
                File.WriteAllText(wpl,
                    "<?wpl version=\"1.0\"?><smil><head><title>Favorites</title></head><body><seq>" +
                    "<media src=\"first.mp3\"/><media src=\"missing.mp3\"/><media src=\"album/second.wma\"/>" +
                    "<media src=\"notes.txt\"/><media src=\"third.wav\"/></seq></body></smil>");

                PlayList playList = new PlayList(new FileInfo(wpl));

                Assert.Equal("Favorites", playList.Name);
                // Of the five media entries, missing.mp3 (no file) and notes.txt (not audio) are
                // dropped, leaving three names shown without extensions.
                Assert.Equal(new[] { "first", "second", "third" }, playList.MediaList.Select(m => m.Name));
                // The relative src "album/second.wma" is expected to resolve under the playlist's
                // own directory.
                Assert.Equal(Path.Combine(dir.FullName, "album", "second.wma"), playList.MediaList[1].Path);

                PlayMedia first = playList.MediaList[0];
                PlayMedia last = playList.MediaList[2];
                // Assert.Same requires Next and Previous to return the very objects held in
                // MediaList.
                Assert.Same(playList.MediaList[1], playList.Next(first));
                Assert.Same(playList.MediaList[1], playList.Previous(last));
                // At either end the list gives null instead of wrapping around.
                Assert.Null(playList.Next(last));
                Assert.Null(playList.Previous(first));
            }
            finally
            {
                dir.Delete(true);
            }
        }

        [Fact]
        public void LoadPlayListsEndsWhenTheMusicFolderCannotBeRead()
        {
            // on Linux the music folder is $HOME/Music; a home without one makes the scan fail
            string home = Environment.GetEnvironmentVariable("HOME");
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("HOME", dir.FullName);
            try
            {
                // The callback may run on another thread; the completion source hands its count
                // back, and TrySetResult does not throw if it fires twice.
                TaskCompletionSource<int> done = new TaskCompletionSource<int>();
                PlayListProc.LoadPlayLists(TaskScheduler.Default, playLists => done.TrySetResult(playLists.Count));
                // The 15-second limit turns a hang into a failure instead of a stuck run.
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)), "the play list scan did not end");
                Assert.Equal(0, done.Task.Result);
            }
            finally
            {
                // HOME is process-wide, so it is restored before the folder is removed.
                Environment.SetEnvironmentVariable("HOME", home);
                dir.Delete(true);
            }
        }
    }
}
