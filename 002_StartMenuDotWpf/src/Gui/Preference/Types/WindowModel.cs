/*
 * Stores one window's visibility, top-most flag, position and items, copied deeply by Clone.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace StartMenuDotWPF.Gui.Preference.Types {
  public class WindowModel : ICloneable {

    public bool               Visible  { get; set; }
    public bool               TopMost  { get; set; }
    public Point Position { get; set; }
    public List<ItemModel>    Items    { get; set; }

    public WindowModel() {
      Items = new List<ItemModel>();
    }

    /// <summary>
    /// Point is a value type, so assigning it copies it; items are cloned one by one.
    /// </summary>
    public object Clone() {
      WindowModel copied = new WindowModel {
        Visible  = this.Visible,
        TopMost  = this.TopMost,
        Position = this.Position,
      };
      foreach (ItemModel item in Items) {
        copied.Items.Add( (ItemModel)item.Clone() );
      }

      return copied;
    }
  }
}
