/*
 * Code-behind for a mail status control whose setters write the account name, a message and an
 * icon into labels defined in its XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using lorvoFen;
using lorvoFen.xml;

namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// MailCheckControlLarge.xaml の相互作用ロジック
    /// </summary>
    public partial class MailCheckControlLarge : UserControl
    {
        public string AccountName { set { lblAccountName.Content = value; } }
        /// <summary>
        /// Maps the count to text: 0 gives "no mail", 1 "Mail received.", 3 "3 mails received.",
        /// and any negative value "receive failed.". The icon shows mail only above 0. Both updates
        /// use Dispatcher.Invoke, so the setter may be called off the UI thread and waits until the
        /// labels are set.
        /// </summary>
        public int MailCount {
            set
            {
                lblMailReceived.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    lblMailReceived.Content = (value == 0 ? "no mail"
                        :
                        value == 1 ? "Mail received."
                            :
                            1 < value ? string.Format("{0} mails received.", value)
                                : "receive failed."
                        );
                }));

                lblMailIcon.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    lblMailIcon.Content = (value > 0 ? MailCheckerControl.ICON_MAILED : MailCheckerControl.ICON_NOMAIL);
                }));
            }
        }

        public MailCheckControlLarge()
        {
            InitializeComponent();
        }
    }
}
