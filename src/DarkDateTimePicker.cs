/*
 * Lets the native picker paint, then in dark mode covers all but the rightmost 18 pixels with the
 * dark background and redraws Value as 12-hour time with seconds.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NoteAlarm2000
{
    public class DarkDateTimePicker : DateTimePicker
    {
        private static readonly Color DkBg   = Color.FromArgb(28,  28,  28);
        private static readonly Color DkText = Color.FromArgb(220, 220, 220);

        public bool IsDark { get; set; }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 0x000F && IsDark) // WM_PAINT
            {
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    // A 150-pixel-wide control gets a 132-pixel-wide fill.
                    var rect = new Rectangle(0, 0, Width - 18, Height);
                    using (SolidBrush b = new SolidBrush(DkBg)) g.FillRectangle(b, rect);
                    // The text always uses this pattern, whatever Format or CustomFormat holds.
                    TextRenderer.DrawText(g, Value.ToString("hh:mm:ss tt"), Font,
                        new Rectangle(rect.X + 2, rect.Y, rect.Width - 2, rect.Height),
                        DkText, TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
}
