/*
 * These tests check the branches behind the jobs: find wrap-around and misses, plain-text fallback
 * when loading, which alarms CheckAlarms rings, clamping of restored window bounds, and closing
 * with a save that fails. They reuse JobTests' helpers, sample file and registry key, and likewise
 * delete the window-state key in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace NoteAlarm2000.Tests
{
    /// <summary>The rules and branches that the jobs rest on.</summary>
    public class RuleTests
    {
        const string WinStateKey = JobTests.WinStateKey;

        [Fact]
        public void Find_next_wraps_prev_steps_back_and_a_miss_says_not_found()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                RichTextBox note = JobTests.Note(form);
                // "aa" matches at 0, 6 ("AA", as the search ignores case) and 9. Next steps
                // through 0, 6, 9 and wraps to 0. Prev from 0 wraps to 9, then goes to 6 and 0.
                note.Text = "aa xx AA aa";
                Ui.Menu(form, "Edit", "Find...");
                Ui.Find<TextBox>(form, "txtFind").Text = "aa";
                var starts = new List<int>();
                foreach (string button in new[] { "Next", "Next", "Next", "Next", "Prev", "Prev", "Prev" })
                {
                    Ui.Click(form, button);
                    starts.Add(note.SelectionStart);
                }
                Assert.Equal(new[] { 0, 6, 9, 0, 9, 6, 0 }, starts);
                Ui.Find<TextBox>(form, "txtFind").Text = "zz";
                Ui.Click(form, "Next");
                Label status = Ui.Find<Label>(form, "lblFindStatus");
                Assert.Equal("Not found", status.Text);
                Assert.Equal(Color.Red, status.ForeColor);
                // A miss shows a red "Not found" and resets findStart to 0, so the next search
                // starts at the top.
                Assert.Equal(0, Ui.Get<int>(form, "findStart"));
                // A note cut shorter than the last match's end: Next wraps to the top, Prev starts at the end.
                Ui.Find<TextBox>(form, "txtFind").Text = "aa";
                foreach (string button in new[] { "Next", "Prev" })
                {
                    note.Text = "aa xx AA aa";
                    // Prev from findStart 0 wraps to the match at 9. The note is then cut to two
                    // characters, shorter than that match's end.
                    Ui.Click(form, "Prev");
                    note.Text = "aa";
                    Ui.Click(form, button);
                    Assert.Equal(new object[] { 0, "Found" }, new object[] { note.SelectionStart, status.Text });
                }
                form.Dispose();
            });
        }

        [Fact]
        public void A_txt_and_a_nal_that_does_not_parse_load_as_plain_text()
        {
            // A .txt file holding valid NAL XML is still loaded as raw text with no alarms. A
            // truncated .nal file falls back to the same plain-text load, yet still sets the title
            // and leaves the note clean.
            string text = Ui.TempFile("notes.txt", JobTests.Nal);
            string broken = Ui.TempFile("broken.nal", "<NoteAlarm><Note>cut off");
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Ui.Call(form, "OpenFileAtPath", text);
                Assert.Equal(JobTests.Nal, JobTests.Note(form).Text);
                Assert.Empty(JobTests.Alarms(form));
                Ui.Call(form, "OpenFileAtPath", broken);
                Assert.Equal("<NoteAlarm><Note>cut off", JobTests.Note(form).Text);
                Assert.Equal("NoteAlarm 2000 - [broken.nal]", form.Text);
                Assert.False(Ui.Get<bool>(form, "_noteIsDirty"));
                form.Dispose();
            });
        }

        [Fact]
        public void Check_alarms_rings_due_and_snooze_due_alarms_once_and_skips_disabled_and_snoozed()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                // The timer is stopped so that only the two explicit CheckAlarms calls poll, and
                // the count of rung alarms is exact.
                Ui.Get<Timer>(form, "alarmTimer").Stop(); // the test polls by itself
                JobTests.WaitForMinuteStart();
                string now = DateTime.Now.ToString("HH:mm");
                var due = new Alarm { Time = now, Label = "due" };
                var off = new Alarm { Time = now, Label = "off", Enabled = false };
                var later = new Alarm { Time = now, Label = "later", SnoozeUntil = DateTime.Now.AddMinutes(5) };
                // This alarm's time is an hour off, but its snooze has passed, so it rings through
                // the snooze branch. After that SnoozeUntil is cleared to null.
                var snoozed = new Alarm { Time = DateTime.Now.AddHours(1).ToString("HH:mm"), Label = "snoozed", SnoozeUntil = DateTime.Now.AddSeconds(-1) };
                JobTests.Alarms(form).AddRange(new[] { due, off, later, snoozed });
                var rung = new List<string>();
                Ui.Answer("*** ALARM ***", dialog =>
                {
                    rung.Add(Ui.All<Label>(dialog).ElementAt(1).Text);
                    Ui.Click(dialog, "Dismiss");
                });
                Ui.Call(form, "CheckAlarms");
                Ui.Call(form, "CheckAlarms");
                // "off" is disabled and "later" is snoozed into the future, so neither rings. The
                // second call rings nothing, so due alarms ring only once.
                Assert.Equal(new[] { "due", "snoozed" }, rung);
                Assert.Null(snoozed.SnoozeUntil);
                form.Dispose();
            });
        }

        [Fact]
        public void Restore_window_state_clamps_bounds_into_the_screen_and_ignores_an_out_of_range_splitter()
        {
            RegistryKey state = Registry.CurrentUser.CreateSubKey(WinStateKey);
            // With Left 5000, Top -50 and a 100 by 100 size, the window must come out 700 by 500,
            // pushed against the working area's right edge and top edge.
            state.SetValue("Left", 5000); state.SetValue("Top", -50); state.SetValue("Width", 100); state.SetValue("Height", 100);
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.Show();
                    // The first window runs without a Splitter value and records the default
                    // distance. The later value of 5000 is out of range, so the second window must
                    // keep that default.
                    int loadDistance = Ui.Get<SplitContainer>(form, "split").SplitterDistance;
                    form.Dispose();
                    state.SetValue("Splitter", 5000);
                    form = Ui.Show();
                    Rectangle screen = Screen.PrimaryScreen.WorkingArea;
                    Assert.Equal(new Rectangle(screen.Right - 700, screen.Top, 700, 500), form.Bounds);
                    Assert.Equal(loadDistance, Ui.Get<SplitContainer>(form, "split").SplitterDistance);
                    form.Dispose();
                });
            }
            finally { state.Close(); Ui.DeleteKey(WinStateKey); }
        }

        [Fact]
        public void Closing_the_window_with_yes_saves_the_note_to_its_file_and_a_failed_save_keeps_it_open()
        {
            string path = Ui.TempFile("close.nal", JobTests.Nal);
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.Show();
                    Ui.Call(form, "OpenFileAtPath", path);
                    JobTests.Note(form).Text = "changed";
                    // The callback answers Yes to the save prompt and OK to the error box. The
                    // first close, with the file locked, fails to save and keeps the form open.
                    // The second close saves and disposes it.
                    Ui.Answer("NoteAlarm 2000", box => Ui.Click(box, Ui.All<Button>(box).Any(b => b.Text == "Yes") ? "Yes" : "OK"));
                    using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                        form.Close();
                    Assert.False(form.IsDisposed);
                    form.Close();
                    Assert.True(form.IsDisposed);
                });
                // The finally block removes the window-state key, which closing the form writes.
                Assert.Contains("<Note>changed</Note>", File.ReadAllText(path));
            }
            finally { Ui.DeleteKey(WinStateKey); }
        }
    }
}
