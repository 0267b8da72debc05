/*
 * Small mail view. Its write-only MailCount is applied to the count and icon labels through their
 * dispatcher, so any thread can set it. Each Invoke waits until the UI thread has run the update
 * at Background priority.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// MailCheckControlSmall.xaml の相互作用ロジック
    /// </summary>
    public partial class MailCheckControlSmall : UserControl
    {
        public int MailCount
        {
            set
            {
                lblMailCount.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // A negative count is the failure marker: -1 shows "receive failed.", 0 shows
                    // "0", and 3 shows "3".
                    lblMailCount.Content = (value < 0 ? "receive failed." : value.ToString());
                }));

                lblMailIcon.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The mailed icon appears only for counts above zero, so both a failure (-1)
                    // and 0 show the no-mail icon.
                    lblMailIcon.Content = (value > 0 ? MailCheckerControl.ICON_MAILED : MailCheckerControl.ICON_NOMAIL);
                }));
            }
        }

        public MailCheckControlSmall()
        {
            InitializeComponent();
        }
    }
}
