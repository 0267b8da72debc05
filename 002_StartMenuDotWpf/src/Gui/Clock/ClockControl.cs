/*
 * Clock component built on AbstractComponentController. It creates a small and a large control,
 * both wired to the same right-click menu. On each Tick it writes the current time into whichever
 * of the base class's _small and _large controls exist. No settings are read from configuration.
 */
using System;
using System.Windows.Media;
using lorvoFen.gui;
using lorvoFen.xml;

namespace StartMenuDotWPF.Gui.Clock
{
    /// <summary>
    /// 時計コンポーネント。
    /// </summary>
    public class ClockControl : AbstractComponentController<ClockControlLarge, ClockControlSmall>
    {
        private static readonly string TYPE_ID = "clock";

        public override string ItemTypeKey
        {
            get { return TYPE_ID; }
        }

        /// <summary>
        /// The config node is ignored, and the same instance is returned so the call can be
        /// chained.
        /// </summary>
        public override IComponentController Init(XmlNode configNode)
        {
            return this;
        }

        protected override ClockControlLarge InitLargeControl(XmlNode key)
        {
            ClockControlLarge c = new ClockControlLarge();
            // A right-click release on either control opens the component menu at the cursor.
            c.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
            return c;
        }

        protected override ClockControlSmall InitSmallControl(XmlNode key)
        {
            ClockControlSmall c = new ClockControlSmall();
            c.MouseRightButtonUp += (sender, e) => OnShowMenu(sender);
            return c;
        }

        /// <summary>
        /// Either control may be null if it has not been created, so each one is checked on its
        /// own.
        /// </summary>
        public override void Tick(DateTime currentTime)
        {
            if (_small != null)
            {
                // Custom format HH:mm uses a 24-hour clock, so a quarter past two in the afternoon
                // shows as 14:15.
                _small.lblCurrentTime.Content = currentTime.ToString("HH:mm");
            }
            if (_large != null)
            {
                // In a custom format, "/" is replaced by the current culture's date separator, so
                // the separator shown can vary by culture.
                _large.lblCurrentTime.Content = currentTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        /// <summary>
        /// The sender must be a Visual, or the cast throws. The cursor's screen position is
        /// converted through Scaling.GetScaledPoint relative to that visual.
        /// </summary>
        public override void OnShowMenu(object sender)
        {
            // カーソル位置を取得する
            System.Drawing.Point pt = Scaling.GetScaledPoint((Visual)sender, System.Windows.Forms.Cursor.Position, false);

            // The menu gets no caption and no extra items.
            _controller.ShowMenu(pt.X, pt.Y, null, null);
        }
    }
}
