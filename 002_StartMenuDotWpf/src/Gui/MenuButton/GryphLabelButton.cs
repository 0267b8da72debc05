/*
 * Menu button that adds a label string and a label font as dependency properties, so a style or
 * template can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StartMenuDotWPF.Gui.MenuButton
{
    public class GryphLabelButton : MenuItemButton
    {
        public static readonly DependencyProperty LabelFontProperty = DependencyProperty.Register( "LabelFont", typeof(FontFamily), typeof(GryphLabelButton));

        /// <summary>
        /// LabelString defaults to an empty string, while LabelFont has no default metadata and
        /// stays null until set.
        /// </summary>
        public static readonly DependencyProperty LabelStringProperty = DependencyProperty.Register("LabelString", typeof(string), typeof(GryphLabelButton),new UIPropertyMetadata(""));

        public string LabelString
        {
            get { return (string)this.GetValue(GryphLabelButton.LabelStringProperty); }
            set { this.SetValue(GryphLabelButton.LabelStringProperty, value); }
        }

        public FontFamily LabelFont
        {
            get { return (FontFamily)this.GetValue(GryphLabelButton.LabelFontProperty); }
            set { this.SetValue(GryphLabelButton.LabelFontProperty, value); }
        }

        // コンストラクタ
        static GryphLabelButton()
        {
            // Overriding the default style key makes WPF look for a style keyed by
            // GryphLabelButton itself instead of using the base button's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GryphLabelButton), new FrameworkPropertyMetadata(typeof(GryphLabelButton)));
        }
    }
}
