/*
 * Small media player view. Setting PlayingMedia shows the track name, or "Media Player" when it is
 * null, and the update goes through the caption label's dispatcher so any thread can set it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StartMenuDotWPF.Gui.Wmp
{
	/// <summary>
	/// WmpControlSmall.xaml の相互作用ロジック
	/// </summary>
	public partial class WmpControlSmall : UserControl
	{
		public PlayMedia PlayingMedia
		{
			set
			{
				this.lblCaption.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
				{
					this.lblCaption.Content = (value != null ? value.Name : "Media Player");
				}));
			}
		}

		public WmpControlSmall()
		{
			this.InitializeComponent();
		}
	}
}
