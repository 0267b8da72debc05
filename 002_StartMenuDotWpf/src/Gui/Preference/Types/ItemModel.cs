/*
 * Component type plus string attributes, compared by value. Clone gets its own dictionary, so
 * editing the copy's attributes leaves the original alone. Equals and GetHashCode look at the type
 * and the dictionary contents, not the dictionary instance.
 */
using System;
using System.Collections.Generic;

namespace StartMenuDotWPF.Gui.Preference.Types {
  public class ItemModel : ICloneable {
    public string                     ItemType   { get; set; }
    public Dictionary<string, string> Attributes { get; set; }

    public ItemModel() {
      Attributes = new Dictionary<string, string>();
    }

    public object Clone() {
      return new ItemModel {
        ItemType   = this.ItemType,
        Attributes = new Dictionary<string, string>( this.Attributes )
      };
    }

    public override bool Equals(object obj) {
      ItemModel other = obj as ItemModel;
      // A null or non-ItemModel argument, a different type, or a different attribute count is
      // unequal at once.
      if (other == null || other.ItemType != ItemType || other.Attributes.Count != Attributes.Count) {
        return false;
      }
      // With equal counts, finding every key of this object in the other with the same value means
      // both hold exactly the same pairs.
      foreach (string key in Attributes.Keys) {
        string value;
        if (!other.Attributes.TryGetValue( key, out value ) || value != Attributes[ key ]) {
          return false;
        }
      }
      return true;
    }

    public override int GetHashCode() {
      int hash = (ItemType == null) ? 0 : ItemType.GetHashCode();
      // Only key hashes are XORed, so order does not matter, and models that differ only in
      // attribute values share a hash. Equals still tells them apart.
      foreach (string key in Attributes.Keys) {
        hash ^= key.GetHashCode();
      }
      return hash;
    }
  }
}
