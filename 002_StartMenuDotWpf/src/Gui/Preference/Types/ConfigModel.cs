/*
 * Root of the preference data, holding common settings, window layouts, accounts and RSS feeds,
 * with a deep Clone.
 */
using System;
using System.Collections.Generic;

namespace StartMenuDotWPF.Gui.Preference.Types {

  public class ConfigModel : ICloneable {
    public CommonConfigModel           Common   { get; set; }
    public List<WindowModel>           Windows  { get; set; }
    public Dictionary<string,AccountModel>    Accounts { get; set; }
    public Dictionary<string,RssModel>    RssFeeds { get; set; }

    public ConfigModel() {
      Common   = new CommonConfigModel();
      Windows  = new List<WindowModel>();
      Accounts = new Dictionary<string, AccountModel>();
      RssFeeds = new Dictionary<string,RssModel>();
    }

    /// <summary>
    /// Each part is copied through its own Clone, keeping dictionary keys, so editing the copy
    /// leaves this instance untouched; the copy's collections start empty from the constructor.
    /// </summary>
    public object Clone() {
      ConfigModel copied = new ConfigModel {
        Common   = (CommonConfigModel)this.Common.Clone()
      };
      foreach (WindowModel window in Windows) {
        copied.Windows.Add( (WindowModel)window.Clone() );
      }
      foreach (string key in Accounts.Keys) {
        copied.Accounts.Add( key, (AccountModel)Accounts[ key ].Clone() );
      }
      foreach (string key in RssFeeds.Keys) {
        copied.RssFeeds.Add( key, (RssModel)RssFeeds[ key ].Clone() );
      }

      return copied;
    }
  }
}
