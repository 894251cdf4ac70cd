/*
 * Replaces the list view's native column header with a separate Panel that paints the column
 * titles itself in system or dark colors. The native header is hidden once the window handle
 * exists. Paint and notify messages to the list invalidate the panel so it follows the columns,
 * and ApplyTheme switches the palette. The panel is not added to any parent here; it is exposed
 * through HeaderPanel.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NoteAlarm2000
{
    public class DarkListView : ListView
    {
        const int LVM_FIRST = 0x1000;
        const int LVM_GETHEADER = LVM_FIRST + 31;
        [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        // Dark theme colors
        private static readonly Color DkPanel   = Color.FromArgb(42,  42,  42);
        private static readonly Color DkText    = Color.FromArgb(220, 220, 220);

        public bool IsDark { get; set; }
        public Panel HeaderPanel { get; private set; }

        public DarkListView()
        {
            HeaderPanel = new Panel();
            HeaderPanel.Height = 20;
            HeaderPanel.BackColor = SystemColors.Control;
            HeaderPanel.Paint += HeaderPanel_Paint;
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
            // LVM_GETHEADER returns the header control's window, and zero means there is no
            // header, so the style change is skipped.
            IntPtr hwndHdr = SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            if (hwndHdr != IntPtr.Zero)
            {
                // Hide native header
                const int GWL_STYLE = -16;
                const int HDS_HIDDEN = 0x0008;
                int s = GetWindowLong(hwndHdr, GWL_STYLE);
                // ORs in the hidden bit and keeps the header's other style bits.
                SetWindowLong(hwndHdr, GWL_STYLE, s | HDS_HIDDEN);
            }
        }

        void HeaderPanel_Paint(object sender, PaintEventArgs e)
        {
            Color panelBg = IsDark ? DkPanel : SystemColors.Control;
            Color panelFg = IsDark ? DkText : SystemColors.ControlText;

            using (SolidBrush b = new SolidBrush(panelBg)) e.Graphics.FillRectangle(b, HeaderPanel.ClientRectangle);

            // Cells are laid side by side from x = 0 in Columns order, each as wide as its column:
            // widths 100 and 80 give cells at 0 and 100 and leave x = 180.
            int x = 0;
            foreach (ColumnHeader ch in Columns)
            {
                var hr = new Rectangle(x, 0, ch.Width, HeaderPanel.Height);
                ControlPaint.DrawBorder3D(e.Graphics, hr, Border3DStyle.RaisedInner);
                TextRenderer.DrawText(e.Graphics, ch.Text, Font,
                    new Rectangle(hr.X + 3, hr.Y, hr.Width - 4, hr.Height),
                    panelFg, TextFormatFlags.VerticalCenter);
                x += ch.Width;
            }

            // Any width past the last column is refilled, so with x = 180 on a 250-wide panel a
            // 70-pixel strip is painted.
            if (x < HeaderPanel.Width)
            {
                using (SolidBrush b = new SolidBrush(panelBg))
                    e.Graphics.FillRectangle(b, new Rectangle(x, 0, HeaderPanel.Width - x, HeaderPanel.Height));
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Repaint header on paint or notify
            if (m.Msg == 0x000F || m.Msg == 0x004E) // WM_PAINT, WM_NOTIFY
                HeaderPanel.Invalidate();
        }

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")] static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public void ApplyTheme(bool dark)
        {
            IsDark = dark;
            // Only the panel's color changes here, followed by a queued repaint, and the list body
            // itself is not restyled.
            HeaderPanel.BackColor = dark ? DkPanel : SystemColors.Control;
            HeaderPanel.Invalidate();
        }
    }
}
