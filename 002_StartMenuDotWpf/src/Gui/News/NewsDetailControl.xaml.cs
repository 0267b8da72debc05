/*
 * Code-behind for the article detail view shown inside a TransparentWindow; it loads its XAML and
 * exposes a settable ParentWindow for IChild.
 */
using System.Windows;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.News
{
    /// <summary>
    /// NewsDetailControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NewsDetailControl : UserControl, lorvoFen.gui.IChild
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NewsDetailControl()
        {
            InitializeComponent();
        }

        public void SetParent(lorvoFen.gui.IParentWindow parent) { }
        public lorvoFen.gui.IParentWindow ParentWindow { protected get; set; }
    }
}
