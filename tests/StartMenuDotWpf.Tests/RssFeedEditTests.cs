/*
 * Checks RssFeedEditViewModel's change notifications. Changing the edited feed's ID to another key
 * already in RssFeeds must make CanSave false and raise "CanSave". Setting SelectedRefreshHours
 * must raise its own property name.
 */
using System.Collections.Generic;
using StartMenuDotWPF.Gui.Preference;
using StartMenuDotWPF.Gui.Preference.Types;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class RssFeedEditTests
    {
        [Fact]
        public void TypingAnotherFeedsIdDisablesSave()
        {
            RssModel feed = new RssModel { RssID = "news01", Title = "One", Url = "http://127.0.0.1/one.xml", Reload = new List<int> { 8 } };
            Dictionary<string, RssModel> feeds = new Dictionary<string, RssModel>
            {
                { "news01", feed },
                { "news02", new RssModel { RssID = "news02", Title = "Two", Url = "http://127.0.0.1/two.xml", Reload = new List<int> { 12 } } },
            };
            // CanSave starts true because "news01" is the key of the very feed being edited.
            RssFeedEditViewModel vm = new RssFeedEditViewModel { RssFeed = feed, RssFeeds = feeds };
            Assert.True(vm.CanSave);
            List<string> raised = new List<string>();
            // Recording names shows that the view was told of the change, not only that the value
            // moved.
            vm.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // "news02" belongs to a different feed in the dictionary, so saving must now be
            // blocked.
            vm.FeedID = "news02";

            Assert.Contains("CanSave", raised);
            Assert.False(vm.CanSave);
        }

        [Fact]
        public void ChoosingReloadHoursNotifiesTheSelection()
        {
            RssFeedEditViewModel vm = new RssFeedEditViewModel();
            List<string> raised = new List<string>();
            vm.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            vm.SelectedRefreshHours = new List<int> { 8 };

            Assert.Contains("SelectedRefreshHours", raised);
        }
    }
}
