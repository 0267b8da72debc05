/*
 * Feed settings with a list of ints in Reload. Clone copies that list, so changing the clone's
 * Reload does not touch the original.
 */
using System;
using System.Collections.Generic;

namespace StartMenuDotWPF.Gui.Preference.Types {
  public class RssModel : ICloneable {
    public string    RssID  { get; set; }
    public string    Title  { get; set; }
    public string    Url    { get; set; }
    public List<int> Reload { get; set; }

    public RssModel() {
      Reload = new List<int>();
    }

    public object Clone() {
      return new RssModel {
        RssID  = this.RssID,
        Title  = this.Title,
        Url    = this.Url,
        Reload = new List<int>( this.Reload )
      };
    }
  }
}
