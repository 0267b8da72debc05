/*
 * Keeps menu controls in named groups and flattens them for display. Add, AddRange and Insert
 * route each control to its group through FindItem, which creates missing groups on demand.
 * Controls yields the optional back item first, then every group in creation order. As a value
 * converter it maps a control back to the name of its group.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace StartMenuDotWPF.Gui {
  public class MenuItemList : IValueConverter {
    private class MenuGroupItems {
      public string GroupName { get; set; }
      public List<Control> MenuItems { get; set; }
    }

    /// <summary>
    /// Holds the unnamed group at index 0, set up by the constructor and restored by Clear, so
    /// ungrouped items always come first.
    /// </summary>
    private List<MenuGroupItems> _groups;
    private Control _backMenuItem;

    /// <summary>
    /// Builds a fresh list on each read; e.g. back item k, then Add(a,"X"), Add(b,null), Add(c,"X")
    /// gives [k, b, a, c].
    /// </summary>
    public List<Control> Controls {
      get {
        List<Control> controls = new List<Control>();

        if (this.BackMenuItem != null) {
          controls.Add( this.BackMenuItem );
        }
        foreach (MenuGroupItems groups in _groups) {
          foreach (Control menuItem in groups.MenuItems) {
            controls.Add( menuItem );
          }
        }

        return controls;
      }
    }
    public Control BackMenuItem {
      get { return _backMenuItem; }
      set { _backMenuItem = value; }
    }

    public MenuItemList() {
      _groups = new List<MenuGroupItems>();
      _groups.Add( new MenuGroupItems() {
        GroupName = "",
        MenuItems = new List<Control>()
      } );
    }

    /// <summary>
    /// Null matches the unnamed group; a name not yet seen appends a new group at the end, so group
    /// order follows first use.
    /// </summary>
    private MenuGroupItems FindItem(string groupName) {
      var findName = groupName == null ? "" : groupName;

      foreach (MenuGroupItems groups in _groups) {
        if (groups.GroupName == findName) {
          return groups;
        }
      }

      var createGroup = new MenuGroupItems() {
        GroupName = findName,
        MenuItems = new List<Control>()
      };
      _groups.Add( createGroup );

      return createGroup;
    }

    public void Add(Control target, string groupName) {
      FindItem( groupName ).MenuItems.Add( target );
    }

    public void AddRange(IEnumerable<Control> targets, string groupName) {
      FindItem( groupName ).MenuItems.AddRange( targets );
    }

    public void Insert(Control target, string groupName, int index) {
      FindItem( groupName ).MenuItems.Insert( index, target );
    }

    /// <summary>
    /// List.Remove drops the first match from each group, so a control added to two groups leaves
    /// both.
    /// </summary>
    public void Remove(Control target) {
      foreach (MenuGroupItems groups in _groups) {
        groups.MenuItems.Remove( target );
      }
    }

    /// <summary>
    /// BackMenuItem is kept; only the groups are reset.
    /// </summary>
    public void Clear() {
      _groups.Clear();
      _groups.Add( new MenuGroupItems() {
        GroupName = "",
        MenuItems = new List<Control>()
      } );
    }

    /// <summary>
    /// Returns the name of the first group holding value, or the empty string, which is also the
    /// unnamed group's name.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      foreach (var mg in this._groups) {
        if (mg.MenuItems.Contains( value )) {
          return mg.GroupName;
        }
      }
      return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
