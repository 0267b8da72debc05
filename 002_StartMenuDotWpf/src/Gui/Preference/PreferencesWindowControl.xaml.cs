/*
 * Preferences user control that loads its XAML and holds an IParentWindow reference, which anyone
 * can set but only this class and subclasses can read.
 */
using System.Windows;
using System.Windows.Controls;
using lorvoFen.gui;

namespace StartMenuDotWPF.Gui.Preference
{
    /// <summary>
    /// PreferencesWindowControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PreferencesWindowControl : UserControl, IChild
    {
        private IParentWindow _parentWindow;

        public PreferencesWindowControl()
        {
            InitializeComponent();
        }

        #region IChild メンバ

        public IParentWindow ParentWindow
        {
            protected get { return _parentWindow; }
            set { _parentWindow = value; }
        }

        #endregion
    }
}
