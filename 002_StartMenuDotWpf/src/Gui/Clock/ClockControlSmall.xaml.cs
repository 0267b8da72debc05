/*
 * Code-behind for a small clock user control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.Clock
{
    /// <summary>
    /// ClockControlSmall.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockControlSmall : UserControl
    {
        public ClockControlSmall()
        {
            InitializeComponent();
        }

    }
}
