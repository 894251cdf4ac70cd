/*
 * Renders a combo box in either system colors or a fixed dark palette. List items are owner-drawn
 * through DrawItem, and when IsDark is set the closed box is painted over after every native
 * paint, mouse move and mouse leave.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NoteAlarm2000
{
    public class DarkComboBox : ComboBox
    {
        // Dark theme colors
        private static readonly Color DkBg      = Color.FromArgb(28,  28,  28);
        private static readonly Color DkText    = Color.FromArgb(220, 220, 220);
        private static readonly Color DkBtn     = Color.FromArgb(60,  60,  60);
        private static readonly Color DkBorder  = Color.FromArgb(70,  70,  70);
        private static readonly Color DkHover   = Color.FromArgb(70,  70,  70);

        /// <summary>
        /// Read at each draw, and setting it does not repaint by itself, so the control must be
        /// invalidated for a change to show.
        /// </summary>
        public bool IsDark { get; set; }

        const int WM_PAINT = 0x000F;
        const int WM_MOUSEMOVE = 0x0200;
        const int WM_MOUSELEAVE = 0x02A3;

        public DarkComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DrawItem += DarkComboBox_DrawItem;
        }

        void DarkComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is negative when there is no item to draw, so nothing is painted.
            if (e.Index < 0) return;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            Color bg = IsDark ? (selected ? DkHover : DkBg) : (selected ? SystemColors.Highlight : SystemColors.Window);
            // In dark mode only the background marks the selection, and the text stays DkText.
            Color fg = IsDark ? DkText : (selected ? SystemColors.HighlightText : SystemColors.WindowText);
            using (SolidBrush b = new SolidBrush(bg)) e.Graphics.FillRectangle(b, e.Bounds);
            TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), e.Font, new Rectangle(e.Bounds.X + 2, e.Bounds.Y, e.Bounds.Width - 2, e.Bounds.Height), fg, TextFormatFlags.VerticalCenter);
        }

        protected override void WndProc(ref Message m)
        {
            // The native control paints first and the dark pass then draws over its result, so
            // this call must come before RepaintDark.
            base.WndProc(ref m);

            if (IsDark)
            {
                if (m.Msg == WM_PAINT || m.Msg == WM_MOUSEMOVE || m.Msg == WM_MOUSELEAVE)
                    RepaintDark();
            }
        }

        void RepaintDark()
        {
            using (Graphics g = Graphics.FromHwnd(Handle))
            {
                var rect = new Rectangle(0, 0, Width, Height);
                // The button is a fixed 20-pixel column on the right: a 120x24 box gets its text
                // in (2,2,98,20) and the arrow in (100,0,20,24).
                var textRect = new Rectangle(2, 2, Width - 22, Height - 4);
                var btnRect = new Rectangle(Width - 20, 0, 20, Height);

                using (SolidBrush b = new SolidBrush(DkBg)) g.FillRectangle(b, textRect);
                using (SolidBrush b = new SolidBrush(DkBtn)) g.FillRectangle(b, btnRect);

                string txt = SelectedItem != null ? SelectedItem.ToString() : "";
                TextRenderer.DrawText(g, txt, Font, textRect, DkText, TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(g, "▼", Font, btnRect, DkText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                ControlPaint.DrawBorder(g, rect, DkBorder, ButtonBorderStyle.Solid);
            }
        }
    }
}
