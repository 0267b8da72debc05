/*
 * Code-behind for the large clock view. InitializeComponent loads the XAML that creates
 * lblCurrentTime, which ClockControl fills in.
 */
using System.Windows;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.Clock
{
    /// <summary>
    /// ClockControlLarge.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockControlLarge : UserControl
    {
        public ClockControlLarge()
        {
            InitializeComponent();
        }

    }
}
