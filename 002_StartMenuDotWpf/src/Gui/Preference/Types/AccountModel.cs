/*
 * Editable mail account settings. Clone is a MemberwiseClone, and since every property is a string
 * or an int, the copy shares nothing that can be changed in place.
 */
using System;

namespace StartMenuDotWPF.Gui.Preference.Types {
  public class AccountModel : ICloneable {
    public string AccountID { get; set; }
    public string Name      { get; set; }
    public string Host      { get; set; }
    public string UserId    { get; set; }
    public string Password  { get; set; }
    public int    Port      { get; set; }
    public int    Interval  { get; set; }

    public object Clone() {
      return this.MemberwiseClone();
    }
  }
}
