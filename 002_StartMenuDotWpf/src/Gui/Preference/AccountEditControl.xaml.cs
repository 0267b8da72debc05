/*
 * Code-behind for the account editor. It holds a parent window reference and keeps the view
 * model's ErrorCount in step with WPF validation errors.
 */
using System.Windows;
using System.Windows.Controls;
using lorvoFen.gui;

namespace StartMenuDotWPF.Gui.Preference
{
    /// <summary>
    /// AccountEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AccountEditControl : UserControl, IChild
    {
        private IParentWindow _parentWindow;

        /// <summary>
        /// Homeを問い合わせるための参照
        /// </summary>
        public IParentWindow ParentWindow
        {
            protected get { return _parentWindow; }
            set { _parentWindow = value; }
        }

        public AccountEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// バリデーションエラーの発生を、VMに知らせる。
        /// 個人的には、"やっつけ"仕事だと思うのですが、
        /// 多少の回り道はしても、このスタイルを崩さないことを優先しました。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            // DataContext must be an AccountEditViewModel, or this cast throws. Added raises the
            // count and the other action, Removed, lowers it, so the count follows the number of
            // bindings currently in error.
            AccountEditViewModel viewModel = (AccountEditViewModel)DataContext;
            if (e.Action == ValidationErrorEventAction.Added)
            {
                viewModel.ErrorCount += 1;
            }
            else
            {
                viewModel.ErrorCount -= 1;
            }
        }
    }
}
