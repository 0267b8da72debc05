using System.Drawing;
using System.Windows;
using System.Windows.Media;

namespace lorvoFen.gui {
    /// <summary>
    /// OS method to obtain the scalable DPI setting.
    /// It is possible for a user to easily respond to an environment that can deal with it.
    /// </summary>
    public static class Scaling {
        /// <summary>
        /// Convert the start point to the user's desktop point.
        /// </summary>
        /// <param name="visual">Source window</param>
        /// <param name="sourcePos">Convert point</param>
        /// <param name="toWin32">true:Independent pixels to desktop pixels/false:Desktop pixels to independent pixels</param>
        /// <returns>Point on the desktop</returns>
        public static System.Drawing.Point GetScaledPoint(Visual visual, System.Drawing.Point sourcePos, bool toWin32 = false) {
            var source = PresentationSource.FromVisual(visual);
            // Factor is the device transform's scale per axis. It stays 1 when the visual has no
            // presentation source, for example before the window is shown.
            var factor = (source != null && source.CompositionTarget != null)
                             ? new PointF((float)source.CompositionTarget.TransformToDevice.M11, (float)source.CompositionTarget.TransformToDevice.M22)
                             : new PointF(1.0f, 1.0f);
            if (toWin32) {
                // At factor 1.5, (100, 200) becomes (150, 300). The int cast drops any fraction.
                return new System.Drawing.Point((int)(sourcePos.X * factor.X), (int)(sourcePos.Y * factor.Y));
            } else {
                // Inverse direction: at factor 1.5, (150, 301) becomes (100, 200).
                return new System.Drawing.Point((int)(sourcePos.X / factor.X), (int)(sourcePos.Y / factor.Y));
            }
        }
    }
}
