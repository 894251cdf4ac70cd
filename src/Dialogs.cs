/*
 * Builds the app's WinForms dialogs in code with absolute pixel layout. The first is a rich text
 * box that can wrap itself in a fill-docked panel and switch between light and dark colours. The
 * others are a topmost dialog shown when an alarm goes off and an add/edit dialog for one alarm.
 * The fire dialog reports the user's choice through DialogResult plus SnoozeMinutes or Dismissed.
 * The edit dialog exposes its fields as read-only properties that the caller reads after it
 * closes. Both dialogs stack their controls with a running y offset and size the client area from
 * the final y.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NoteAlarm2000
{
    public class DarkRichTextBox : RichTextBox
    {
        private Panel _host;
        public bool IsDark { get; set; }

        /// <summary>
        /// Built on first read. Building it docks this box to fill and adds it to the panel, so a
        /// form should add Host rather than this control.
        /// </summary>
        public Panel Host
        {
            get
            {
                if (_host == null) BuildHost();
                return _host;
            }
        }

        private void BuildHost()
        {
            _host = new Panel();
            _host.Dock = DockStyle.Fill;
            this.Dock = DockStyle.Fill;
            this.ScrollBars = RichTextBoxScrollBars.Both;
            this.BorderStyle = BorderStyle.Fixed3D;
            _host.Controls.Add(this);
        }

        public void ApplyTheme(bool dark)
        {
            IsDark = dark;
            this.BackColor = dark ? Color.FromArgb(28, 28, 28) : SystemColors.Window;
            this.ForeColor = dark ? Color.FromArgb(220, 220, 220) : SystemColors.WindowText;
            // The panel's colour changes only if Host has already been read; a panel built later
            // does not pick up a theme that was set earlier.
            if (_host != null)
                _host.BackColor = dark ? Color.FromArgb(28, 28, 28) : SystemColors.Window;
        }
    }

    public class AlarmFireDialog : Form
    {
        public int SnoozeMinutes { get; private set; }
        public bool Dismissed { get; private set; }

        public AlarmFireDialog(Alarm alarm)
        {
            this.Text = "*** ALARM ***";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            // The starting height is 340 with a note and 240 without; the ClientSize set at the
            // end of the constructor replaces it.
            this.Size = new Size(320, alarm.Note.Trim().Length > 0 ? 340 : 240);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.TopMost = true;
            this.Font = new Font("Courier New", 9f);
            this.BackColor = SystemColors.Control;

            int y = 12;

            Label lblTime = new Label();
            lblTime.Text = alarm.Time;
            lblTime.Font = new Font("Courier New", 24f, FontStyle.Bold);
            lblTime.TextAlign = ContentAlignment.MiddleCenter;
            lblTime.Bounds = new Rectangle(10, y, 280, 46);
            Controls.Add(lblTime);
            y += 50;

            Label lblLabel = new Label();
            lblLabel.Text = alarm.Label;
            lblLabel.Font = new Font("Courier New", 11f);
            lblLabel.TextAlign = ContentAlignment.MiddleCenter;
            lblLabel.Bounds = new Rectangle(10, y, 280, 24);
            Controls.Add(lblLabel);
            y += 28;

            // A note of only whitespace counts as empty, so no note area is shown for it.
            if (alarm.Note.Trim().Length > 0)
            {
                Label lblNoteHdr = new Label();
                lblNoteHdr.Text = "Attached note:";
                lblNoteHdr.Font = new Font("Courier New", 8f, FontStyle.Bold);
                lblNoteHdr.Bounds = new Rectangle(10, y, 280, 16);
                Controls.Add(lblNoteHdr);
                y += 18;

                RichTextBox noteBox = new RichTextBox();
                noteBox.Text = alarm.Note;
                noteBox.ReadOnly = true;
                noteBox.BackColor = Color.LightYellow;
                noteBox.Font = new Font("Courier New", 9f);
                noteBox.Bounds = new Rectangle(10, y, 280, 72);
                noteBox.ScrollBars = RichTextBoxScrollBars.Vertical;
                Controls.Add(noteBox);
                y += 78;
            }

            Label lblSnooze = new Label();
            lblSnooze.Text = "Snooze:";
            lblSnooze.Font = new Font("Courier New", 8f);
            lblSnooze.Bounds = new Rectangle(10, y, 55, 22);
            Controls.Add(lblSnooze);

            int[] snoozeMinutes = { 5, 10, 15, 30 };
            int x = 68;
            // In C# 5 and later each iteration captures its own minutes. Buttons sit at x 68, 116,
            // 164 and 212, and the last one ends at 256.
            foreach (int minutes in snoozeMinutes)
            {
                Button btnSnooze = new Button();
                btnSnooze.Text = minutes + "m";
                btnSnooze.Font = new Font("Courier New", 8f);
                btnSnooze.Bounds = new Rectangle(x, y, 44, 22);
                btnSnooze.Click += delegate
                {
                    SnoozeMinutes = minutes;
                    // Setting DialogResult closes the modal form; OK means snooze, with
                    // SnoozeMinutes holding the chosen value.
                    DialogResult = DialogResult.OK;
                };
                Controls.Add(btnSnooze);
                x += 48;
            }
            y += 28;

            Button btnDismiss = new Button();
            btnDismiss.Text = "Dismiss";
            btnDismiss.Font = new Font("Courier New", 9f, FontStyle.Bold);
            btnDismiss.Bounds = new Rectangle(95, y, 120, 26);
            btnDismiss.Click += delegate
            {
                Dismissed = true;
                // Closing the window any other way also returns Cancel, but Dismissed stays false
                // and SnoozeMinutes stays 0.
                DialogResult = DialogResult.Cancel;
            };
            Controls.Add(btnDismiss);

            // Without a note, y reaches 12+50+28+28 = 118, giving a 300×154 client area. With a
            // note, the extra 96 px give 300×250.
            this.ClientSize = new Size(300, y + 36);
        }
    }

    public class EditAlarmDialog : Form
    {
        private DateTimePicker timePicker;
        private TextBox txtLabel;
        private ComboBox cboSound;
        private TextBox txtNote;

        public string AlarmTime
        {
            // Formats the picker value as HH:mm in 24-hour form, so seconds and the date part are
            // dropped.
            get { return timePicker.Value.ToString("HH:mm"); }
        }
        public string AlarmLabel
        {
            // Blank or whitespace input falls back to "Alarm", the same default the Alarm
            // constructor uses; otherwise the trimmed text is returned.
            get { return txtLabel.Text.Trim().Length > 0 ? txtLabel.Text.Trim() : "Alarm"; }
        }
        public string AlarmSound
        {
            get { return cboSound.SelectedItem.ToString(); }
        }
        public string AlarmNote
        {
            get { return txtNote.Text; }
        }

        public EditAlarmDialog(Alarm alarm = null)
        {
            this.Text = alarm == null ? "Add Alarm" : "Edit Alarm";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new Size(320, 270);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Font = new Font("Courier New", 9f);
            this.BackColor = SystemColors.Control;

            int y = 12;
            int labelW = 60;
            int x = 10;
            int fieldW = 220;
            int fieldX = 74;

            AddLabel("Time:", x, y, labelW);
            timePicker = new DateTimePicker();
            timePicker.Format = DateTimePickerFormat.Custom;
            timePicker.CustomFormat = "hh:mm:ss tt";
            timePicker.ShowUpDown = true;
            timePicker.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            // parse stored HH:mm back into the picker
            DateTime parsed;
            // Only a stored time that matches HH:mm exactly is loaded; otherwise, and for a new
            // alarm, the picker keeps its default value, the current time.
            if (alarm != null && DateTime.TryParseExact(alarm.Time, "HH:mm",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out parsed))
                timePicker.Value = parsed;
            Controls.Add(timePicker);
            y += 28;

            AddLabel("Label:", x, y, labelW);
            txtLabel = new TextBox();
            txtLabel.Font = new Font("Courier New", 9f);
            txtLabel.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            txtLabel.Text = alarm != null ? alarm.Label : "";
            Controls.Add(txtLabel);
            y += 28;

            AddLabel("Sound:", x, y, labelW);
            cboSound = new ComboBox();
            cboSound.Font = new Font("Courier New", 9f);
            cboSound.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            cboSound.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSound.Items.AddRange(new object[] { "beep", "chime", "pulse", "digital", "gentle" });
            // The selection is set before the change handler is attached, so loading an existing
            // alarm's sound does not start a preview.
            cboSound.SelectedIndex = 0;
            if (alarm != null) cboSound.SelectedItem = alarm.Sound;
            // Every change of selection plays the new sound once.
            cboSound.SelectedIndexChanged += delegate { AlarmSound_Preview(); };
            Controls.Add(cboSound);

            Button btnPreview = new Button();
            btnPreview.Text = "Preview";
            btnPreview.Font = new Font("Courier New", 8f);
            btnPreview.Bounds = new Rectangle(x, y + 26, 68, 22);
            btnPreview.Click += delegate { AlarmSound_Preview(); };
            Controls.Add(btnPreview);
            y += 52;

            AddLabel("Note:", x, y, labelW);
            txtNote = new TextBox();
            txtNote.Font = new Font("Courier New", 9f);
            txtNote.Multiline = true;
            txtNote.ScrollBars = ScrollBars.Vertical;
            txtNote.BackColor = Color.LightYellow;
            txtNote.Bounds = new Rectangle(x, y + 18, 284, 56);
            txtNote.Text = alarm != null ? alarm.Note : "";
            Controls.Add(txtNote);
            y += 80;

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.Font = new Font("Courier New", 9f, FontStyle.Bold);
            btnOK.Bounds = new Rectangle(110, y, 72, 26);
            btnOK.Click += delegate { this.DialogResult = DialogResult.OK; };
            Controls.Add(btnOK);
            // Enter presses OK and Escape presses Cancel; the caller reads the properties only
            // after an OK result.
            this.AcceptButton = btnOK;

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Font = new Font("Courier New", 9f);
            btnCancel.Bounds = new Rectangle(190, y, 72, 26);
            btnCancel.Click += delegate { this.DialogResult = DialogResult.Cancel; };
            Controls.Add(btnCancel);
            this.CancelButton = btnCancel;

            // y ends at 12+28+28+52+80 = 200, so the buttons sit at y 200 and the client area is
            // 300×236.
            this.ClientSize = new Size(300, y + 36);
        }

        private void AlarmSound_Preview()
        {
            // Preview stops any alarm loop that is sounding before it plays.
            AlarmSoundPlayer.Preview(cboSound.SelectedItem.ToString());
        }

        /// <summary>
        /// The label is placed 3 px below the row's y so its 16 px text lines up with the 22 px
        /// field beside it.
        /// </summary>
        private void AddLabel(string text, int x, int y, int w)
        {
            Label lbl = new Label();
            lbl.Text = text;
            lbl.Font = new Font("Courier New", 9f);
            lbl.Bounds = new Rectangle(x, y + 3, w, 16);
            Controls.Add(lbl);
        }
    }
}
