/*
 * These tests drive MainForm through its menus, toolbar buttons, key handlers and alarm list, one
 * test per user job, and check the result in the note, the alarm list, the window title, the
 * status bar, files on disk and the current user's registry. Every test runs its steps in a
 * callback given to Ui.Run. Registry values and temporary files that a test writes are removed in
 * finally blocks, so later tests start without them. Alarms are set twelve hours ahead unless a
 * test means them to ring. Helpers shared with RuleTests are internal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace NoteAlarm2000.Tests
{
    /// <summary>One test for each job of JOBS.md, numbered as there.</summary>
    public class JobTests
    {
        /// <summary>
        /// A NAL document with the note "hello" and one enabled alarm at 06:30 labelled Wake with
        /// the chime sound. Tests 1 and 5 open it, and RuleTests uses it as text in a .txt file and
        /// as the starting content of a file that closing the window saves over.
        /// </summary>
        internal const string Nal = "<NoteAlarm><Note>hello</Note><Alarms><Alarm><Time>06:30</Time>"
            + "<Label>Wake</Label><Sound>chime</Sound><Note /><Enabled>true</Enabled></Alarm></Alarms></NoteAlarm>";
        /// <summary>
        /// Both test classes write window position, size and splitter values under this key and
        /// delete it afterwards.
        /// </summary>
        internal const string WinStateKey = @"Software\NoteAlarm2000\WindowState";

        internal static List<Alarm> Alarms(MainForm form) { return Ui.Get<List<Alarm>>(form, "alarms"); }
        internal static RichTextBox Note(MainForm form) { return Ui.Find<RichTextBox>(form, "rtbNote"); }
        static string Status(MainForm form) { return Ui.Get<Label>(form, "pnlStatus").Text; }

        /// <summary>
        /// Reads a saved file back with XmlSerializer, so that tests check what was written to disk
        /// and not the form's in-memory state.
        /// </summary>
        static NalFile ReadNal(string path)
        {
            using (var reader = new StreamReader(path))
                return (NalFile)new XmlSerializer(typeof(NalFile)).Deserialize(reader);
        }

        /// <summary>
        /// Routes the key chord to the form's KeyDown handler with the form itself as sender, which
        /// is how the Ctrl+N, Ctrl+Shift+N and Ctrl+S shortcuts are exercised.
        /// </summary>
        static void Key(MainForm form, Keys keys)
        {
            Ui.Call(form, "MainForm_KeyDown", form, new KeyEventArgs(keys));
        }

        /// <summary>
        /// Clicks three pixels inside the cell's top-left corner so the click lands in that column.
        /// Test 18 shows that column 2 toggles an alarm on or off and column 3 deletes its row.
        /// </summary>
        static void ClickCell(MainForm form, ListView list, int row, int column)
        {
            Rectangle cell = list.Items[row].SubItems[column].Bounds;
            Ui.Call(form, "LvAlarms_MouseClick", list, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 3, cell.Y + 3, 0));
        }

        /// <summary>Keeps a test that compares HH:mm with now from straddling a minute.</summary>
        internal static void WaitForMinuteStart()
        {
            // Example: at second 57 it sleeps (61 - 57) * 1000 = 4000 ms, which lands just past
            // the next minute boundary, so an HH:mm string taken afterwards stays current for
            // close to a minute.
            if (DateTime.Now.Second > 55) System.Threading.Thread.Sleep((61 - DateTime.Now.Second) * 1000);
        }

        /// <summary>Adds an alarm twelve hours away, which cannot ring while a test runs.</summary>
        static Alarm AddAlarm(MainForm form, string label)
        {
            Ui.Find<DarkDateTimePicker>(form, "dtpTime").Value = DateTime.Now.AddHours(12);
            Ui.Find<TextBox>(form, "txtLabel").Text = label;
            Ui.Find<Button>(form, "btnAdd").PerformClick();
            // Relies on Add appending to the end of the alarms list, so the returned object is the
            // one just created.
            return Alarms(form).Last();
        }

        [Fact] // 1
        public void Start_registers_nal_restores_window_state_and_opens_the_argument()
        {
            // The window state is written to the registry before the program starts, so the
            // assertions show that startup read it back.
            string path = Ui.TempFile("start.nal", Nal);
            RegistryKey state = Registry.CurrentUser.CreateSubKey(WinStateKey);
            state.SetValue("Left", 40); state.SetValue("Top", 50); state.SetValue("Width", 720); state.SetValue("Height", 520);
            state.SetValue("Splitter", 350);
            state.Close();
            try
            {
                Ui.Run(() =>
                {
                    // The checks run in the callback for the window whose title carries the opened
                    // file's name, and the callback closes that window itself.
                    Ui.Answer("NoteAlarm 2000 - [start.nal]", form =>
                    {
                        Assert.Equal(new Rectangle(40, 50, 720, 520), form.Bounds);
                        Assert.Equal(350, Ui.Get<SplitContainer>(form, "split").SplitterDistance);
                        Assert.Equal("hello", Note((MainForm)form).Text);
                        Assert.Equal("Wake", Alarms((MainForm)form).Single().Label);
                        form.Close();
                    });
                    // Main receives the file path as its only command-line argument, as when a
                    // .nal file is opened from the shell.
                    Ui.Call(typeof(MainForm).Assembly.GetType("NoteAlarm2000.Program"), "Main", (object)new[] { path });
                });
                // The file association is checked after the window has closed. The default value
                // of .nal must name the NoteAlarm.File class, whose open command quotes both the
                // executable path and the %1 argument.
                using (RegistryKey ext = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.nal"))
                    Assert.Equal("NoteAlarm.File", ext.GetValue(""));
                using (RegistryKey command = Registry.CurrentUser.OpenSubKey(@"Software\Classes\NoteAlarm.File\shell\open\command"))
                    Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"", command.GetValue(""));
            }
            finally
            {
                // Removes the file association keys as well as the window state, so that no test
                // depends on what an earlier run registered.
                foreach (string key in new[] { @"Software\Classes\.nal", @"Software\Classes\NoteAlarm.File", WinStateKey })
                    Ui.DeleteKey(key);
            }
        }

        [Fact] // 2
        public void Edit_menu_cuts_pastes_undoes_and_selects_all()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                RichTextBox note = Note(form);
                note.SelectedText = "hello"; // as typing does at the caret
                Assert.Equal("hello", note.Text);
                // Select All then Copy must put the whole note on the clipboard. Cut must then
                // empty the note, and Undo must bring the text back.
                Ui.Menu(form, "Edit", "Select All");
                Ui.Menu(form, "Edit", "Copy");
                Assert.Equal("hello", Clipboard.GetText());
                Ui.Menu(form, "Edit", "Cut");
                Assert.Equal("", note.Text);
                Ui.Menu(form, "Edit", "Undo");
                Assert.Equal("hello", note.Text);
                // Moves the caret to the end of "hello" with nothing selected, so Paste inserts
                // the clipboard text after it instead of replacing it.
                note.Select(5, 0);
                Ui.Menu(form, "Edit", "Paste");
                Assert.Equal("hellohello", note.Text.TrimEnd()); // Mono's RTF paste adds a line end
                form.Dispose();
            });
        }

        [Fact] // 3
        public void Ctrl_N_clears_the_note_and_titles_it_untitled()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                // Opening a file first gives the form a current path and title. The typing that
                // follows makes the note dirty, so Ctrl+N has something to reset.
                Ui.Call(form, "OpenFileAtPath", Ui.TempFile("new.txt", "text"));
                Note(form).SelectedText = "more";
                Key(form, Keys.Control | Keys.N);
                Assert.Equal("", Note(form).Text);
                Assert.Equal("NoteAlarm 2000 - [Untitled]", form.Text);
                Assert.Null(Ui.Get<string>(form, "currentFilePath"));
                Assert.False(Ui.Get<bool>(form, "_noteIsDirty"));
                form.Dispose();
            });
        }

        [Fact] // 4
        public void New_window_is_a_second_independent_main_window()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Note(form).Text = "first";
                Key(form, Keys.Control | Keys.Shift | Keys.N);
                // Single fails unless Ctrl+Shift+N opened exactly one more MainForm.
                MainForm second = Application.OpenForms.OfType<MainForm>().Single(f => f != form);
                AddAlarm(second, "second");
                // The note text and the alarm stay in their own windows, which shows the two forms
                // share neither.
                Assert.Equal("first", Note(form).Text);
                Assert.Equal("", Note(second).Text);
                Assert.Empty(Alarms(form));
                second.Dispose();
                form.Dispose();
            });
        }

        [Fact] // 5
        public void Toolbar_open_loads_note_and_alarms_of_a_nal_file()
        {
            string path = Ui.TempFile("open.nal", Nal);
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Ui.ChooseFile("Open", path);
                // A successful open must set the note, the alarms, the title, the status text and
                // a clean dirty flag all at once.
                Ui.Find<Button>(form, "tb_Open").PerformClick();
                Assert.Equal("hello", Note(form).Text);
                Assert.Equal("06:30", Alarms(form).Single().Time);
                Assert.Equal("NoteAlarm 2000 - [open.nal]", form.Text);
                Assert.Equal("Opened: open.nal", Status(form));
                Assert.False(Ui.Get<bool>(form, "_noteIsDirty"));
                bool told = false;
                // The second open is expected to fail and show a message box. The callback records
                // that it appeared and dismisses it with OK.
                Ui.Answer("NoteAlarm 2000", box => { told = true; Ui.Click(box, "OK"); });
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) // as another program locks it
                    Ui.Find<Button>(form, "tb_Open").PerformClick();
                Assert.True(told);
                // After the failed open the note still holds the earlier file's text.
                Assert.Equal("hello", Note(form).Text);
                form.Dispose();
            });
        }

        [Fact] // 6
        public void Save_asks_for_a_path_once_then_saves_there()
        {
            string path = Ui.TempFile("saved.nal");
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Note(form).Text = "first";
                AddAlarm(form, "Tea");
                // The first save has no path yet, so it goes through Save As. After that the title
                // names the chosen file.
                Ui.ChooseFile("Save As", path);
                Ui.Find<Button>(form, "tb_Save").PerformClick();
                Assert.Equal("NoteAlarm 2000 - [saved.nal]", form.Text);
                Assert.Equal("first", ReadNal(path).Note);
                Note(form).Text = "second";
                // Ctrl+S now writes to the same path. The file shows the new note together with
                // the alarm added before the first save.
                Key(form, Keys.Control | Keys.S);
                NalFile saved = ReadNal(path);
                Assert.Equal("second", saved.Note);
                Assert.Equal("Tea", saved.Alarms.Single().Label);
                Assert.False(Ui.Get<bool>(form, "_noteIsDirty"));
                Note(form).Text = "third";
                bool told = false;
                Ui.Answer("NoteAlarm 2000", box => { told = true; Ui.Click(box, "OK"); });
                // With the file locked, this save fails and the error box is acknowledged. The
                // note stays dirty, since "third" never reached the disk.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    Key(form, Keys.Control | Keys.S);
                Assert.True(told);
                Assert.True(Ui.Get<bool>(form, "_noteIsDirty"));
                form.Dispose();
            });
        }

        [Fact] // 7
        public void Save_note_as_txt_writes_the_note_text()
        {
            string path = Ui.TempFile("note.txt");
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Note(form).Text = "plain words";
                Ui.ChooseFile("Save As", path);
                // Only the note's plain text is written: the file holds "plain words" exactly,
                // with no XML around it.
                Ui.Menu(form, "File", "Save Note as .txt");
                Assert.Equal("plain words", File.ReadAllText(path));
                form.Dispose();
            });
        }

        [Fact] // 8
        public void Save_alarms_writes_alarms_with_an_empty_note_and_keeps_the_current_file()
        {
            string path = Ui.TempFile("alarms.nal");
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Note(form).Text = "unsaved";
                AddAlarm(form, "Tea");
                Ui.ChooseFile("Save As", path);
                // Saving alarms writes an empty Note element but does not change the form's
                // current file or its dirty state, so the unsaved note is still pending.
                Ui.Menu(form, "File", "Save Alarms...");
                NalFile saved = ReadNal(path);
                Assert.Equal("", saved.Note);
                Assert.Equal("Tea", saved.Alarms.Single().Label);
                Assert.Null(Ui.Get<string>(form, "currentFilePath"));
                Assert.True(Ui.Get<bool>(form, "_noteIsDirty"));
                form.Dispose();
            });
        }

        [Fact] // 9
        public void Clear_all_alarms_clears_only_after_yes()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                AddAlarm(form, "Tea");
                // The callback reads answer through its closure each time the box appears, so
                // changing it between the two menu clicks gives No on the first and Yes on the
                // second.
                string answer = "No";
                Ui.Answer("NoteAlarm 2000", box => Ui.Click(box, answer));
                Ui.Menu(form, "File", "Clear All Alarms");
                Assert.Single(Alarms(form));
                answer = "Yes";
                Ui.Menu(form, "File", "Clear All Alarms");
                Assert.Empty(Alarms(form));
                // With no alarms left, the count label shows "No alarms" and not a 0/0 ratio.
                Assert.Equal("No alarms", Ui.Get<Label>(form, "pnlAlarmCount").Text);
                form.Dispose();
            });
        }

        [Fact] // 10
        public void Exit_asks_about_unsaved_changes_then_saves_window_state_and_closes()
        {
            Ui.DeleteKey(WinStateKey);
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.Show();
                    Ui.Menu(form, "File", "New Window");
                    Note(Application.OpenForms.OfType<MainForm>().Single(f => f != form)).Text = "unsaved too";
                    Note(form).Text = "unsaved";
                    // This window, then the other one, answers each Exit in turn.
                    var answers = new Queue<string>(new[] { "Cancel", "Yes", "No", "Cancel", "No", "No" });
                    Ui.Answer("NoteAlarm 2000", box => Ui.Click(box, answers.Dequeue()));
                    Ui.Answer("Save As", dialog => Ui.Click(dialog, "Cancel"));
                    for (int exits = 0; exits < 3; exits++)
                    {
                        Ui.Menu(form, "File", "Exit");
                        Assert.Equal(2, Application.OpenForms.OfType<MainForm>().Count());
                    }
                    Ui.Menu(form, "File", "Exit");
                    // An empty queue proves each window was asked exactly as often as the trace
                    // above expects.
                    Assert.Empty(answers);
                    Assert.Empty(Application.OpenForms.OfType<MainForm>());
                    // Closing writes the window state, so the stored Width equals the form's last
                    // width.
                    Assert.Equal(form.Width, Registry.CurrentUser.OpenSubKey(WinStateKey).GetValue("Width"));
                });
            }
            finally { Ui.DeleteKey(WinStateKey); }
        }

        [Fact] // 11
        public void Find_bar_highlights_a_match_on_enter_and_escape_clears_it()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                RichTextBox note = Note(form);
                note.Text = "one Two three";
                Ui.Find<Button>(form, "tb_Find").PerformClick();
                Assert.True(Ui.Find<Panel>(form, "pFind").Visible);
                TextBox query = Ui.Find<TextBox>(form, "txtFind");
                query.Text = "two";
                // Return runs the search. "two" matches "Two" at index 4, after "one ", so the
                // search ignores case, and the match is highlighted yellow.
                Ui.Call(form, "TxtFind_KeyDown", query, new KeyEventArgs(Keys.Return));
                Assert.Equal(4, note.SelectionStart);
                Assert.Equal(Color.Yellow, note.SelectionBackColor);
                Assert.Equal("Found", Ui.Find<Label>(form, "lblFindStatus").Text);
                Ui.Call(form, "TxtFind_KeyDown", query, new KeyEventArgs(Keys.Escape));
                Assert.False(Ui.Find<Panel>(form, "pFind").Visible);
                // After Escape the same range is selected again to read its colour. It must match
                // the note's background, which shows that the yellow highlight was removed and not
                // just hidden.
                note.Select(4, 3);
                Assert.Equal(note.BackColor, note.SelectionBackColor);
                form.Dispose();
            });
        }

        [Fact] // 12
        public void View_menu_toggles_toolbar_status_bar_and_word_wrap()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                // Each of these three View items starts on, so one click turns each off. A second
                // Toolbar click shows that the items toggle.
                Ui.Menu(form, "View", "Toolbar");
                Ui.Menu(form, "View", "Status Bar");
                Ui.Menu(form, "View", "Word Wrap");
                Assert.False(Ui.Find<Panel>(form, "pToolBar").Visible);
                Assert.False(Ui.Get<Panel>(form, "statusBar").Visible);
                Assert.False(Note(form).WordWrap);
                Ui.Menu(form, "View", "Toolbar");
                Assert.True(Ui.Find<Panel>(form, "pToolBar").Visible);
                form.Dispose();
            });
        }

        [Fact] // 13
        public void Font_size_menu_and_toolbar_dialog_set_the_note_font()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Ui.Menu(form, "View", "Font Size", "16px");
                Assert.Equal(16f, Note(form).Font.Size);
                Ui.Answer("Font Size", dialog =>
                {
                    ComboBox sizes = Ui.All<ComboBox>(dialog).Single();
                    // The toolbar's font dialog opens with the size that the menu set, written as
                    // "16 px", and its choice of "24 px" is applied to the note.
                    Assert.Equal("16 px", sizes.SelectedItem);
                    sizes.SelectedItem = "24 px";
                    Ui.Click(dialog, "OK");
                });
                Ui.Find<Button>(form, "tb_Font").PerformClick();
                Assert.Equal(24f, Note(form).Font.Size);
                form.Dispose();
            });
        }

        [Fact] // 14
        public void Theme_button_switches_the_whole_window_dark_and_back()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                // The dark theme uses 28,28,28 for the note, list and text box backgrounds and
                // 42,42,42 for the status bar. Switching back restores SystemColors.Window and the
                // light combo box.
                Color dark = Color.FromArgb(28, 28, 28);
                Ui.Find<Button>(form, "tb_Theme").PerformClick();
                Assert.Equal(dark, Note(form).BackColor);
                Assert.Equal(dark, Ui.Find<ListView>(form, "lvAlarms").BackColor);
                Assert.Equal(dark, Ui.Find<TextBox>(form, "txtLabel").BackColor);
                Assert.Equal(Color.FromArgb(42, 42, 42), Ui.Get<Panel>(form, "statusBar").BackColor);
                Assert.True(Ui.Find<DarkComboBox>(form, "cboSound").IsDark);
                Ui.Find<Button>(form, "tb_Theme").PerformClick();
                Assert.Equal(SystemColors.Window, Note(form).BackColor);
                Assert.False(Ui.Find<DarkComboBox>(form, "cboSound").IsDark);
                form.Dispose();
            });
        }

        [Fact] // 15
        public void Start_with_windows_adds_and_removes_the_run_value()
        {
            const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Records whether the Run key existed before the test, so that finally deletes the key
            // only when this test created it.
            bool hadKey = Registry.CurrentUser.OpenSubKey(runKey) != null;
            Registry.CurrentUser.CreateSubKey(runKey).Close(); // as Windows always has it
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.Show();
                    Ui.Menu(form, "View", "Start with Windows");
                    // The Run value quotes the executable path. A second click of the same item
                    // removes the value again.
                    Assert.Equal("\"" + Application.ExecutablePath + "\"", Registry.CurrentUser.OpenSubKey(runKey).GetValue("NoteAlarm2000"));
                    Ui.Menu(form, "View", "Start with Windows");
                    Assert.Null(Registry.CurrentUser.OpenSubKey(runKey).GetValue("NoteAlarm2000"));
                    form.Dispose();
                });
            }
            finally
            {
                // Passing false to DeleteValue means no exception is thrown if the value is
                // already gone, for example when an assertion failed before it was written.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runKey, true)) key.DeleteValue("NoteAlarm2000", false);
                if (!hadKey) Ui.DeleteKey(runKey);
            }
        }

        [Fact] // 16
        public void Help_shows_feedback_and_about_with_the_assembly_version()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Ui.Answer("Send Feedback", dialog =>
                {
                    Assert.Equal("feedback@mail.example", Ui.All<LinkLabel>(dialog).Single().Text);
                    Ui.Click(dialog, "OK");
                });
                Ui.Menu(form, "Help", "Send Feedback");
                Version version = typeof(MainForm).Assembly.GetName().Version;
                bool shown = false;
                Ui.Answer("About NoteAlarm 2000", dialog =>
                {
                    // The match is stored in shown and asserted after the menu call returns.
                    shown = Ui.All<Label>(dialog).Any(l => l.Text == "Version " + version.ToString(3));
                    Ui.Click(dialog, "OK");
                });
                Ui.Menu(form, "Help", "About NoteAlarm 2000");
                Assert.True(shown);
                form.Dispose();
            });
        }

        [Fact] // 17
        public void Add_alarm_takes_time_label_and_sound_and_preview_plays_the_sound()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                DateTime at = DateTime.Now.AddHours(12);
                Ui.Find<DarkDateTimePicker>(form, "dtpTime").Value = at;
                Ui.Find<DarkComboBox>(form, "cboSound").SelectedItem = "chime";
                // A label that is only whitespace becomes the default label "Alarm", both on the
                // alarm and in the list's label column.
                Ui.Find<TextBox>(form, "txtLabel").Text = "  ";
                Ui.Find<Button>(form, "btnAdd").PerformClick();
                Alarm alarm = Alarms(form).Single();
                Assert.Equal(at.ToString("HH:mm"), alarm.Time);
                Assert.Equal("Alarm", alarm.Label);
                Assert.Equal("chime", alarm.Sound);
                Assert.Equal("Alarm", Ui.Find<ListView>(form, "lvAlarms").Items[0].SubItems[1].Text);
                string[] beeps = Ui.Beeps(() =>
                {
                    Ui.Find<Button>(form, "btnPreview").PerformClick();
                    Ui.Pump(1000);
                });
                // Preview plays the chosen sound. Its first tone matches the first step of the
                // chime pattern in test 21.
                Assert.Equal("Beep 523 180", beeps.First());
                form.Dispose();
            });
        }

        [Fact] // 18
        public void Clicks_in_the_alarm_list_toggle_on_and_delete()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Alarm tea = AddAlarm(form, "Tea");
                Alarm walk = AddAlarm(form, "Walk");
                ListView list = Ui.Find<ListView>(form, "lvAlarms");
                Label count = Ui.Get<Label>(form, "pnlAlarmCount");
                // The count label shows enabled alarms over the total.
                Assert.Equal("2/2 on", count.Text);
                // Trace: switching Tea off gives 1/2. Deleting Walk in row 1 leaves only the
                // disabled Tea, so 0/1. Deleting Tea empties the list.
                ClickCell(form, list, 0, 2);
                Assert.False(tea.Enabled);
                Assert.Equal("1/2 on", count.Text);
                ClickCell(form, list, 1, 3);
                Assert.Equal(new[] { tea }, Alarms(form));
                Assert.Equal("0/1 on", count.Text);
                ClickCell(form, list, 0, 3);
                Assert.Equal("No alarms", count.Text);
                form.Dispose();
            });
        }

        [Fact] // 19
        public void Double_click_on_a_label_edits_the_alarm()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Alarm alarm = AddAlarm(form, "Tea");
                ListView list = Ui.Find<ListView>(form, "lvAlarms");
                list.Items[0].Selected = true;
                Rectangle cell = list.Items[0].SubItems[1].Bounds;
                // The pointer is placed over row 0's label cell, since the double-click call
                // carries no coordinates of its own.
                Cursor.Position = list.PointToScreen(new Point(cell.X + 5, cell.Y + cell.Height / 2));
                string[] beeps = null;
                Ui.Answer("Edit Alarm", dialog =>
                {
                    // The dialog's first text box holds the label and its last holds the note. The
                    // time is set to 06:05 today.
                    Ui.All<DateTimePicker>(dialog).Single().Value = DateTime.Today.AddHours(6).AddMinutes(5);
                    Ui.All<TextBox>(dialog).First().Text = "Coffee";
                    Ui.All<TextBox>(dialog).Last().Text = "grind beans";
                    beeps = Ui.Beeps(() =>
                    {
                        // Choosing a sound in the edit dialog plays it right away. The first tone
                        // matches the pulse pattern.
                        Ui.All<ComboBox>(dialog).Single().SelectedItem = "pulse";
                        Ui.Pump(300);
                    });
                    Ui.Click(dialog, "OK");
                });
                Ui.Call(form, "LvAlarms_DoubleClick", list, EventArgs.Empty);
                Assert.Equal(new[] { "06:05", "Coffee", "pulse", "grind beans" }, new[] { alarm.Time, alarm.Label, alarm.Sound, alarm.Note });
                // Once an alarm has a note, its list label gains the suffix " [N]".
                Assert.Equal("Coffee [N]", list.Items[0].SubItems[1].Text);
                Assert.Equal("Beep 660 100", beeps.First());
                form.Dispose();
            });
        }

        [Fact] // 20
        public void A_due_alarm_rings_shows_its_note_and_snoozes()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                // The alarm's time is set to the current minute after the wait, so that
                // CheckAlarms still sees it as due.
                WaitForMinuteStart();
                Alarm alarm = AddAlarm(form, "Tea");
                alarm.Time = DateTime.Now.ToString("HH:mm");
                alarm.Note = "green";
                string[] texts = null;
                string[] beeps = Ui.Beeps(() =>
                {
                    Ui.Answer("*** ALARM ***", dialog =>
                    {
                        // Leaves the alarm window open long enough for the looped sound to play
                        // its first three tones before the texts are read.
                        Ui.Pump(900);
                        texts = Ui.All<Control>(dialog).Select(c => c.Text).ToArray();
                        // The 10m button snoozes the alarm. It must set SnoozeUntil about ten
                        // minutes ahead (the 9.9 lower bound allows for elapsed time), leave Fired
                        // false and report the snooze in the status bar.
                        Ui.Click(dialog, "10m");
                    });
                    Ui.Call(form, "CheckAlarms");
                });
                Assert.Contains(alarm.Time, texts);
                Assert.Contains("Tea", texts);
                Assert.Contains("green", texts);
                Assert.Equal(new[] { "Beep 880 200", "Beep 880 200", "Beep 880 200" }, beeps.Take(3));
                Assert.InRange(alarm.SnoozeUntil.Value, DateTime.Now.AddMinutes(9.9), DateTime.Now.AddMinutes(10));
                Assert.False(alarm.Fired);
                Assert.Equal("Snoozed for 10 min", Status(form));
                form.Dispose();
            });
        }

        [Fact] // 21
        public void Each_sound_plays_its_own_pattern_and_stop_ends_a_loop()
        {
            // Each key maps to its expected tones, written as first/second pairs in play order. An
            // unrecognised name falls back to the beep pattern.
            var patterns = new Dictionary<string, string>
            {
                { "beep", "880/200 880/200 880/200" },
                { "chime", "523/180 659/180 784/180 1047/180" },
                { "pulse", "660/100 660/100 660/100 660/100 660/100 660/100" },
                { "digital", "400/150 800/150 400/150 400/150 800/150" },
                { "gentle", "330/220 392/220 494/220 392/220 330/220" },
                { "unknown", "880/200 880/200 880/200" },
            };
            foreach (var pattern in patterns)
            {
                string[] beeps = Ui.Beeps(() => Ui.Call(typeof(AlarmSoundPlayer), "Play", pattern.Key));
                // Example: "Beep 523 180".Substring(5) is "523 180", and replacing the space gives
                // "523/180".
                Assert.Equal(pattern.Value, string.Join(" ", beeps.Select(b => b.Substring(5).Replace(' ', '/'))));
            }
            // Stop is called 100 ms into the first round of the loop. Three tones mean that round
            // finished and no second round began.
            int played = Ui.Beeps(() =>
            {
                AlarmSoundPlayer.StartLoop("beep");
                System.Threading.Thread.Sleep(100);
                AlarmSoundPlayer.Stop();
                System.Threading.Thread.Sleep(2500); // a second round would start after 2260 ms
            }).Length;
            Assert.Equal(3, played);
        }

        [Fact] // 22
        public void Minimizing_hides_to_the_tray_and_the_tray_menu_brings_it_back()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                form.WindowState = FormWindowState.Minimized;
                Ui.Pump(500); // the window manager iconifies it
                Assert.False(form.Visible);
                // The first item of the tray menu restores the window: it is visible again and its
                // state is back to Normal.
                Ui.Get<ContextMenu>(form, "trayMenu").MenuItems[0].PerformClick();
                Ui.Pump(500);
                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                form.Dispose();
            });
        }

        [Fact] // 23
        public void Status_bar_clock_ticks_and_a_message_returns_to_ready()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Show();
                Ui.Menu(form, "File", "New");
                Assert.Equal("New file", Status(form));
                Ui.Pump(1200);
                // The clock label is parsed as a time of day and must lag the real time by no more
                // than 2.5 seconds, so it is ticking and not frozen.
                TimeSpan behind = DateTime.Now.TimeOfDay - TimeSpan.Parse(Ui.Get<Label>(form, "pnlClock").Text);
                Assert.InRange(behind, TimeSpan.Zero, TimeSpan.FromSeconds(2.5));
                // About 3.2 seconds after the "New file" message, the status text has reverted to
                // "Ready".
                Ui.Pump(2000);
                Assert.Equal("Ready", Status(form));
                form.Dispose();
            });
        }
    }
}
