/*
 * Main window code-behind: Init fills the stack panel with the given controls, a left press drags
 * the window, and every move writes the window position into the shared configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace StartMenuDotWPF
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        // 背景色
        public Color BackgroundColor { set { this.mainPanelBorder.Background = new SolidColorBrush(value); } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds the controls in list order and returns this for chaining; WPF throws if a control
        /// already belongs to another panel.
        /// </summary>
        public MainWindow Init(List<Control> controls)
        {
            foreach(Control c in controls)
            {
                this.mainStackPanel.Children.Add(c);
            }

            return this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DragMove throws unless the left button is down, which holds inside
            // MouseLeftButtonDown.
            this.MouseLeftButtonDown += ((o, i) => { this.DragMove(); });
	    }

        public void Dispose() {
            this.Close();
            this.mainStackPanel.Children.Clear();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            Configuration config = ApplicationControler.Instance.ApplicationConfig;
            // Stores the position in the SmallWindow entry of the shared configuration on every
            // move.
            config.Windows[(int) ApplicationControler.WindowTypeIndex.SmallWindow].Location = new Point(this.Left, this.Top);
        }
    }
}
