/*
 * Larger window that stacks the controls ApplicationControler passes to Init, moves when dragged
 * by its body, and writes each new position back into the shared configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StartMenuDotWPF.Gui;

namespace StartMenuDotWPF
{
	/// <summary>
	/// LargeWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class LargeWindow : Window, IDisposable
	{
		/// <summary>
		/// 背景色
		/// </summary>
		public Color BackgroundColor
		{
			// Write-only; paints the border brush directly.
			set
			{
				mainPanelBorder.Background = new SolidColorBrush(value);
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public LargeWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public LargeWindow Init(List<Control> controls)
		{
			foreach (Control c in controls)
			{
				mainStackPanel.Children.Add(c);
			}
			return this;
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// ウィンドウ上をドラッグしたらドラッグ動作

			this.MouseLeftButtonDown += (o, i) =>
			{
				DragMove();
			};
		}

		public void Dispose()
		{
			Close();
			// Clearing the panel detaches the controls, which a WPF element needs before another
			// panel can take it as a child.
			mainStackPanel.Children.Clear();
		}

		/// <summary>
		/// ウィンドウが移動された
		/// </summary>
		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// 設定に保存
			Configuration c = ApplicationControler.Instance.ApplicationConfig;
			// Index 1 is the large-window entry; the position reaches the file only when the
			// controller's Dispose runs with SaveWhenFinish set.
			c.Windows[(int) ApplicationControler.WindowTypeIndex.LargeWindow].Location = new Point(this.Left, this.Top);
		}
	}
}
