/*
 * Backs a dialog that edits one RSS feed entry. The field properties read and write straight
 * through to the current RssModel and announce both their own change and CanSave. CanSave compares
 * the edited model with the snapshot taken when RssFeed was assigned and with the RssFeeds
 * dictionary to reject empty fields and ID clashes. The Save and Cancel commands only report the
 * outcome through CloseDialogAction, which the owner must assign first.
 */
using System;
using System.Collections.Generic;
using lorvoFen.mvvm;
using StartMenuDotWPF.Gui.Preference.Types;

namespace StartMenuDotWPF.Gui.Preference {
  public class RssFeedEditViewModel : ViewModelBase {
    private readonly string                               PROPERTY_FEED_ID        = "FeedID";
    private readonly string                               PROPERTY_TITLE          = "Title";
    private readonly string                               PROPERTY_URL            = "URL";
    private readonly string                               PROPERTY_REFRESH_HOURS  = "SelectedRefreshHours";
    private readonly string                               PROPERTY_VALID_SAVE     = "CanSave";
    /// <summary>
    /// Options shown to the user: minute 15 of each hour from 00 to 23, 24 entries.
    /// </summary>
    private readonly List<string>                         REFRESH_HOURS           = new List<string> { "00:15", "01:15", "02:15", "03:15", "04:15", "05:15", "06:15", "07:15", "08:15", "09:15", "10:15", "11:15", "12:15", "13:15", "14:15", "15:15", "16:15", "17:15", "18:15", "19:15", "20:15", "21:15", "22:15", "23:15" };

    private readonly string                               COMMAND_SAVE            = "Command.Save";
    private readonly string                               COMMAND_CANCEL          = "Command.Cancel";

    /// <summary>
    /// Existing feeds keyed by ID; CanSave reads it only when the ID has been changed.
    /// </summary>
    private Dictionary<string, RssModel>                  _rssFeeds;
    private RssModel                                      _rssFeed;
    /// <summary>
    /// Copy of the feed as it was assigned, so keeping the original ID does not count as a
    /// duplicate.
    /// </summary>
    private RssModel                                      _prevRssFeed;
    private int                                           _errorCount;

    public Dictionary<string, RssModel>                   RssFeeds                               {
      get { return _rssFeeds; }
      set { _rssFeeds = value; }
    }
    public RssModel                                       RssFeed {
      get {
        return _rssFeed;
      }
      // The value must not be null since it is cloned at once; every field property is raised so
      // bound controls show the new feed.
      set {
        _rssFeed = value;
        _prevRssFeed = (RssModel)value.Clone();
        RaisePropertyChanged( PROPERTY_FEED_ID );
        RaisePropertyChanged( PROPERTY_TITLE );
        RaisePropertyChanged( PROPERTY_URL );
        RaisePropertyChanged( PROPERTY_REFRESH_HOURS );
      }
    }
    public RssModel                                       PrevRssFeed                            {
      get {
        return _prevRssFeed;
      }
    }
    public string                                         FeedID {
      get {
        return _rssFeed.RssID;
      }
      set {
        _rssFeed.RssID = value;
        RaisePropertyChanged( PROPERTY_FEED_ID );
        RaisePropertyChanged( PROPERTY_VALID_SAVE );
      }
    }
    public string                                         Title {
      get {
        return _rssFeed.Title;
      }
      set {
        _rssFeed.Title = value;
        RaisePropertyChanged( PROPERTY_TITLE );
        RaisePropertyChanged( PROPERTY_VALID_SAVE );
      }
    }
    public string                                         URL {
      get {
        return _rssFeed.Url;
      }
      set {
        _rssFeed.Url = value;
        RaisePropertyChanged( PROPERTY_URL );
        RaisePropertyChanged( PROPERTY_VALID_SAVE );
      }
    }
    public List<int>                                      SelectedRefreshHours {
      get {
        return _rssFeed.Reload;
      }
      set {
        _rssFeed.Reload = value;
        RaisePropertyChanged( PROPERTY_REFRESH_HOURS );
        RaisePropertyChanged( PROPERTY_VALID_SAVE );
      }
    }
    public List<string>                                   RefreshHours                           {
      get {
        return REFRESH_HOURS;
      }
    }
    /// <summary>
    /// Any value above zero blocks saving; the setter raises CanSave so bindings on it update.
    /// </summary>
    public int                                            ErrorCount                             {
      get {
        return _errorCount;
      }
      set {
        _errorCount = value;
        RaisePropertyChanged( PROPERTY_VALID_SAVE );
      }
    }

    /// <summary>
    /// Checks in order: no errors, a non-empty ID, that a changed ID is not already a key in
    /// RssFeeds, then non-empty title, URL and at least one refresh hour. E.g. editing feed "a"
    /// with "a" and "b" present: keeping "a" passes, renaming to "b" fails.
    /// </summary>
    public bool                                           CanSave {
      get {
        if (0 < ErrorCount) {
          return false;
        }
        if (RssFeed.RssID == null || RssFeed.RssID.Length == 0)
          return false;
        if (RssFeed.RssID != PrevRssFeed.RssID && RssFeeds.ContainsKey( RssFeed.RssID ))
          return false;

        if (RssFeed.Title == null || RssFeed.Title.Length == 0)
          return false;
        if (RssFeed.Url == null || RssFeed.Url.Length == 0)
          return false;
        if (SelectedRefreshHours.Count == 0)
          return false;

        return true;
      }
    }
    /// <summary>
    /// Private getter: only the commands invoke it, passing true for save and false for cancel.
    /// </summary>
    public Action<bool>                                   CloseDialogAction {
      private get;
      set;
    }

    public DelegateCommand                                Save {
      get {
        return GetDelegateCommand( COMMAND_SAVE, new Action( this.SaveCommandImpl ) );
      }
    }

    public DelegateCommand                                Cancel {
      get {
        return GetDelegateCommand( COMMAND_CANCEL, new Action( this.CancelCommandImpl ) );
      }
    }

    /// <summary>
    /// Goes through the RssFeed setter so a snapshot exists before CanSave runs.
    /// </summary>
    public RssFeedEditViewModel() {
      RssFeed = new RssModel();
      CloseDialogAction = null;
    }

    /// <summary>
    /// Throws if no close callback is set; otherwise signals success without touching RssFeeds.
    /// </summary>
    private void SaveCommandImpl() {
      if (CloseDialogAction == null) {
        throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
      }
      CloseDialogAction( true );
    }

    private void CancelCommandImpl() {
      if (CloseDialogAction == null) {
        throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
      }
      CloseDialogAction( false );
    }
  }
}
