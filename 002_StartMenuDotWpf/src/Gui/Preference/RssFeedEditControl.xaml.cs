/*
 * Keeps the refresh-hour list box and the view model's selected indexes in step. When the
 * DataContext changes, the list is rebuilt from RefreshHours and the saved indexes are reselected;
 * each selection change writes the current indexes back. Validation errors raised in the control
 * adjust the view model's ErrorCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.Preference
{
    /// <summary>
    /// RssFeedEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class RssFeedEditControl : UserControl, lorvoFen.gui.IChild
    {
        #region IChild メンバ

        /// <summary>
        /// Public setter and protected getter: the parent window can assign itself, but only this
        /// control and its subclasses can read it.
        /// </summary>
        public lorvoFen.gui.IParentWindow ParentWindow
        {
            protected get ;
            set ;
        }

        #endregion

        public RssFeedEditControl()
        {
            InitializeComponent();

            lstRefreshHour.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
            lstRefreshHour.DataContextChanged += OnDataContextChanged;
        }

        private void SetSelectedItems()
        {
            RssFeedEditViewModel vm = this.DataContext as RssFeedEditViewModel;
            if (vm != null)
            {
                // 消去で選択変更が起きて上書きされる前に、選択を控えておく
                List<int> selected = vm.SelectedRefreshHours;
                lstRefreshHour.SelectedItems.Clear();
                lstRefreshHour.Items.Clear();
                foreach (string src in vm.RefreshHours)
                {
                    lstRefreshHour.Items.Add(src);
                }
                // Indexes past the end of the rebuilt list are dropped. Each Add raises
                // SelectionChanged, so the view model is rewritten step by step and ends with the
                // restored set.
                foreach (int idx in selected)
                {
                    if (idx < lstRefreshHour.Items.Count)
                    {
                        lstRefreshHour.SelectedItems.Add(lstRefreshHour.Items[idx]);
                    }
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetSelectedItems();
        }

        /// <summary>
        /// IndexOf returns the first match, so if two entries have the same text, both map to the
        /// lower index.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<int> indexes = new List<int>();
            foreach (var item in lstRefreshHour.SelectedItems)
            {
                indexes.Add(lstRefreshHour.Items.IndexOf(item));
            }
            RssFeedEditViewModel vm = (this.DataContext as RssFeedEditViewModel);
            if (vm != null)
            {
                vm.SelectedRefreshHours = indexes;
            }
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Casts directly instead of using as, so a DataContext of another type throws here.
            // Each Added action raises the count and every other action lowers it.
            RssFeedEditViewModel vm = (RssFeedEditViewModel)this.DataContext;
            // エラーの追加・削除を行う
            // エラーの時は ++ する。
            if (e.Action == ValidationErrorEventAction.Added)
            {
                vm.ErrorCount += 1;
            }
            else
            {
                vm.ErrorCount -= 1;
            }
        }
    }
}
