/*
 * Menu button that adds a string Description dependency property, empty by default, on top of
 * MenuItemButton.
 */
using System.Windows;

namespace StartMenuDotWPF.Gui.MenuButton
{
    /// <summary>
    /// メール情報表示用ボタン
    /// </summary>
    public class MailSummaryButton : MenuItemButton
    {
        /// <summary>
        /// 説明欄の依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description", typeof(string), typeof(MailSummaryButton), new UIPropertyMetadata(""));

        /// <summary>
        /// 説明欄
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        static MailSummaryButton()
        {
            // Points the default style key at this type, so WPF looks up a theme style made for
            // this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MailSummaryButton),
                        new FrameworkPropertyMetadata(typeof(MailSummaryButton)));
        }
    }
}
