/*
 * Combines a rich-text notepad and an alarm clock in one window, with a toolbar, a find bar, a
 * status bar, a tray icon and light and dark themes. The constructor builds every control in a
 * fixed order, and the later steps use fields that the earlier ones set. The shared alarms list,
 * the current file path and the dirty flag tie together the editing, file, alarm and closing code.
 * A 5-second Forms timer polls the alarms and shows a modal dialog for each one that is due, while
 * a 1-second timer drives the status-bar clock. Closing any window first asks every open MainForm
 * about unsaved notes, then saves the window layout to the registry and exits the application.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace NoteAlarm2000
{
    // =========================================================
    // MainForm  -  notepad + alarm clock
    // =========================================================
    public class MainForm : Form
    {
        /// <summary>
        /// Editor for the note text, which is what the dirty flag and the .nal and .txt saves
        /// track. Its Host control, not the box itself, is what goes into the splitter panel.
        /// </summary>
        private DarkRichTextBox rtbNote;
        /// <summary>
        /// Shows one row per entry in alarms. Each row's Tag holds that Alarm object, so the click
        /// handlers change the shared object and then rebuild the rows.
        /// </summary>
        private DarkListView lvAlarms;
        private Panel statusBar;
        private Label pnlStatus, pnlAlarmCount, pnlClock;
        private Timer clockTimer, alarmTimer;
        private Panel toolBar;
        private Panel findPanel;
        private TextBox txtFind;
        private Label lblFindStatus;
        private SplitContainer split;
        private Panel alarmFormPanel;
        private NotifyIcon trayIcon;
        private ContextMenu trayMenu;
        /// <summary>
        /// Null until a file is opened or saved under a name. While it is null, FileSave goes
        /// through Save As.
        /// </summary>
        private string currentFilePath = null;
        private bool isDark = false;
        /// <summary>
        /// Replaced as a whole when a .nal file loads. Every other change is made in place, by
        /// adding, editing, toggling, deleting or clearing entries, and each is followed by
        /// RefreshAlarmList.
        /// </summary>
        private List<Alarm> alarms = new List<Alarm>();
        /// <summary>
        /// Index where the next forward search starts. After a match it sits just past that match,
        /// and it goes back to 0 on a miss or when the find bar opens or closes.
        /// </summary>
        private int findStart = 0;
        /// <summary>
        /// Only note text changes set this flag. Alarm edits leave it as it is, and the open, new
        /// and save paths clear it.
        /// </summary>
        private bool _noteIsDirty = false; // true when note needs saving
        /// <summary>
        /// Once this is set, FormClosing lets the window close without asking anything. ForceExit,
        /// the closing handler and AskOtherWindows set it just before Application.Exit runs.
        /// </summary>
        private bool _forceExit = false; // bypass all checks, exit immediately
        /// <summary>
        /// Window state seen at the previous Resize, so the handler can tell a fresh minimise from
        /// a repeat of one.
        /// </summary>
        private FormWindowState _lastWindowState = FormWindowState.Normal;
        /// <summary>
        /// Per-user registry subkey where SaveWindowState writes the window bounds, the maximised
        /// flag and the splitter distance, and where RestoreWindowState reads them back.
        /// </summary>
        private const string WinStateKey = @"Software\NoteAlarm2000\WindowState";
        /// <summary>
        /// Per-user Windows Run key. A value named AppName that holds the quoted executable path
        /// makes the program start at logon.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AppName = "NoteAlarm2000";

        // -------------------------------------------------------
        // Dark colours
        // -------------------------------------------------------
        private static readonly Color DkBg = Color.FromArgb(28, 28, 28);
        /// <summary>
        /// Palette used while isDark is true. The light theme uses SystemColors in the same places.
        /// </summary>
        private static readonly Color DkPanel = Color.FromArgb(42, 42, 42);
        private static readonly Color DkBorder = Color.FromArgb(70, 70, 70);
        private static readonly Color DkText = Color.FromArgb(220, 220, 220);
        private static readonly Color DkSubText = Color.FromArgb(150, 150, 150);
        private static readonly Color DkBtn = Color.FromArgb(60, 60, 60);

        // -------------------------------------------------------
        // Constructor
        // -------------------------------------------------------
        public MainForm()
        {
            // The build order matters. BuildFindBar adds into split.Panel1, so BuildForm must run
            // first. RefreshAlarmList and SetStatus write to status labels that exist only after
            // BuildStatusBar has run.
            SuspendLayout();
            BuildForm();
            BuildMenus();
            BuildToolBar();
            BuildFindBar();
            BuildStatusBar();
            BuildTrayIcon();
            WireTimers();
            ResumeLayout();
            RefreshAlarmList();
            SetStatus("Ready");
        }

        private void BuildForm()
        {
            Text = "NoteAlarm 2000 - [Untitled]";
            Size = new Size(900, 650);
            MinimumSize = new Size(700, 500);
            Font = new Font("Courier New", 9f, FontStyle.Regular);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = true;

            FormClosing += MainForm_FormClosing;
            Resize += MainForm_Resize;

            split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            // Sizes the splitter once the form loads and the split control has its real width. For
            // example, a width of 884 gives 884 - 284 = 600 for the note, and Math.Max keeps that
            // at 300 or more. The saved layout, restored next, can override this.
            Load += (_, __) =>
            {
                split.SplitterWidth = 4;
                split.Panel1MinSize = 300;
                split.Panel2MinSize = 220;
                split.SplitterDistance = Math.Max(300, split.Width - 284);
                RestoreWindowState();
            };
            // Note panel
            // Manual section header for Panel1
            Label lblNoteHead = new Label();
            lblNoteHead.Name = "lblNoteHead";
            lblNoteHead.Text = "Notepad";
            lblNoteHead.Dock = DockStyle.Top;
            lblNoteHead.Font = new Font("Courier New", 9f, FontStyle.Bold);
            lblNoteHead.Height = 20;
            lblNoteHead.TextAlign = ContentAlignment.MiddleLeft;
            lblNoteHead.Padding = new Padding(4, 0, 0, 0);
            lblNoteHead.BackColor = SystemColors.ControlLight;
            lblNoteHead.BorderStyle = BorderStyle.Fixed3D;

            rtbNote = new DarkRichTextBox();
            rtbNote.Name = "rtbNote";
            rtbNote.Font = new Font("Courier New", 10f, FontStyle.Regular);
            rtbNote.WordWrap = true;
            rtbNote.AcceptsTab = true;
            // Any change to the text sets the flag, including changes made by code. Loaders that
            // set Text must therefore clear the flag afterwards.
            rtbNote.TextChanged += (_, __) => { _noteIsDirty = true; };
            split.Panel1.Controls.Add(rtbNote.Host);
            split.Panel1.Controls.Add(lblNoteHead);

            // Alarm panel
            // Manual section header for Panel2
            Label lblAlarmHead = new Label();
            lblAlarmHead.Name = "lblAlarmHead";
            lblAlarmHead.Text = "Alarms";
            lblAlarmHead.Dock = DockStyle.Top;
            lblAlarmHead.Font = new Font("Courier New", 9f, FontStyle.Bold);
            lblAlarmHead.Height = 20;
            lblAlarmHead.TextAlign = ContentAlignment.MiddleLeft;
            lblAlarmHead.Padding = new Padding(4, 0, 0, 0);
            lblAlarmHead.BackColor = SystemColors.ControlLight;
            lblAlarmHead.BorderStyle = BorderStyle.Fixed3D;

            lvAlarms = new DarkListView();
            lvAlarms.Name = "lvAlarms";
            lvAlarms.Dock = DockStyle.Fill;
            lvAlarms.HeaderPanel.Dock = DockStyle.Top;
            lvAlarms.View = View.Details;
            lvAlarms.FullRowSelect = true;
            lvAlarms.GridLines = true;
            lvAlarms.Font = new Font("Courier New", 9f, FontStyle.Regular);
            // The column order is relied on elsewhere. Index 2 (On) toggles an alarm and index 3
            // (Del) deletes it in LvAlarms_MouseClick, and LvAlarms_DoubleClick ignores both.
            lvAlarms.Columns.Add("Time", 56);
            lvAlarms.Columns.Add("Label", 100);
            lvAlarms.Columns.Add("On", 28);
            lvAlarms.Columns.Add("Del", 32);
            lvAlarms.DoubleClick += LvAlarms_DoubleClick;
            lvAlarms.MouseClick += LvAlarms_MouseClick;

            alarmFormPanel = BuildAlarmFormPanel();

            Label lblHint = new Label();
            lblHint.Name = "lblHint";
            lblHint.Text = "Dbl-click label to edit  |  Click [X] to delete";
            lblHint.Dock = DockStyle.Bottom;
            lblHint.Height = 18;
            lblHint.Font = new Font("Courier New", 7f, FontStyle.Regular);
            lblHint.ForeColor = SystemColors.GrayText;
            lblHint.TextAlign = ContentAlignment.MiddleLeft;
            lblHint.Padding = new Padding(4, 0, 0, 0);

            split.Panel2.Controls.Add(lvAlarms);
            split.Panel2.Controls.Add(lvAlarms.HeaderPanel);
            split.Panel2.Controls.Add(alarmFormPanel);
            split.Panel2.Controls.Add(lblHint);
            split.Panel2.Controls.Add(lblAlarmHead);

            // If the icon file is missing or cannot be loaded, the form keeps its default icon
            // without any error.
            try
            {
                string icoFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "icon.ico");
                if (File.Exists(icoFile))
                    Icon = new Icon(icoFile);
            }
            catch { }
            Controls.Add(split);
        }

        /// <summary>Alarm entry form panel</summary>
        private Panel BuildAlarmFormPanel()
        {
            // AddAlarmFromForm finds the picker, text box and combo by these Name values, so they
            // must stay in step. The rows are 24 px apart, at y = 4, 28 and 52, and the buttons
            // sit at y = 78 inside the 112 px panel.
            Panel p = new Panel();
            p.Name = "pAlarmForm";
            p.Dock = DockStyle.Top;
            p.Height = 112;
            p.Padding = new Padding(4);
            p.BackColor = SystemColors.Control;
            p.BorderStyle = BorderStyle.Fixed3D;

            int labelW = 48;
            int fieldW = 148;
            int x = 4;
            int fieldX = 55;
            int y = 4;

            AddFormLabel(p, "lblFTime", "Time:", x, y, labelW);
            DarkDateTimePicker dtp = new DarkDateTimePicker();
            dtp.Name = "dtpTime";
            dtp.Format = DateTimePickerFormat.Custom;
            // The picker shows a 12-hour time with seconds, but AddAlarmFromForm stores only the
            // 24-hour hour and minute.
            dtp.CustomFormat = "hh:mm:ss tt";
            dtp.ShowUpDown = true;
            dtp.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            p.Controls.Add(dtp);
            y += 24;

            AddFormLabel(p, "lblFLabel", "Label:", x, y, labelW);
            TextBox txt = new TextBox();
            txt.Name = "txtLabel";
            txt.Font = new Font("Courier New", 9f, FontStyle.Regular);
            txt.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            p.Controls.Add(txt);
            y += 24;

            AddFormLabel(p, "lblFSound", "Sound:", x, y, labelW);
            DarkComboBox cbo = new DarkComboBox();
            cbo.Name = "cboSound";
            cbo.Font = new Font("Courier New", 9f, FontStyle.Regular);
            cbo.Bounds = new Rectangle(fieldX, y, fieldW, 22);
            cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            cbo.Items.AddRange(new object[] { "beep", "chime", "pulse", "digital", "gentle" });
            // Starting with the first sound selected means SelectedItem is never null when Preview
            // or Add reads it.
            cbo.SelectedIndex = 0;
            p.Controls.Add(cbo);
            y += 26;

            // Preview button
            Button btnPrev = new Button();
            btnPrev.Name = "btnPreview";
            btnPrev.Text = "Preview";
            btnPrev.Font = new Font("Courier New", 8f);
            btnPrev.Bounds = new Rectangle(x, y, 68, 22);
            // Plays the sound currently picked in the combo, without creating an alarm.
            btnPrev.Click += (_, __) => AlarmSoundPlayer.Preview(cbo.SelectedItem.ToString());
            p.Controls.Add(btnPrev);

            Button btnAdd = new Button();
            btnAdd.Name = "btnAdd";
            btnAdd.Text = "+ Add";
            btnAdd.Font = new Font("Courier New", 8f, FontStyle.Bold);
            btnAdd.Bounds = new Rectangle(x + 72, y, 58, 22);
            btnAdd.Click += (_, __) => AddAlarmFromForm(p);
            p.Controls.Add(btnAdd);

            return p;
        }

        private void AddFormLabel(Panel p, string name, string text, int x, int y, int w)
        {
            Label l = new Label();
            l.Name = name;
            l.Text = text;
            l.Font = new Font("Courier New", 9f, FontStyle.Regular);
            // The 3 px offset lines up the middle of each 16 px label with the middle of its 22 px
            // field, since (22 - 16) / 2 = 3.
            l.Bounds = new Rectangle(x, y + 3, w, 16);
            p.Controls.Add(l);
        }

        // -------------------------------------------------------
        // Menus
        // -------------------------------------------------------
        private void BuildMenus()
        {
            MainMenu mm = new MainMenu();

            // File
            MenuItem fileMenu = mm.MenuItems.Add("&File");
            // The shortcut after the tab is display text only. MainForm_KeyDown is what acts on
            // the keys.
            fileMenu.MenuItems.Add("&New\tCtrl+N", (_, __) => FileNew());
            // Opens a separate MainForm with its own note, alarm list, timers and tray icon.
            // Closing any one window still exits all of them through FormClosing.
            fileMenu.MenuItems.Add("New &Window\tCtrl+Shift+N", (_, __) => new MainForm().Show());
            fileMenu.MenuItems.Add("-");
            fileMenu.MenuItems.Add("&Open...\tCtrl+O", (_, __) => FileOpen());
            fileMenu.MenuItems.Add("-");
            fileMenu.MenuItems.Add("&Save\tCtrl+S", (_, __) => FileSave());
            fileMenu.MenuItems.Add("Save &As...", (_, __) => FileSaveAs());
            fileMenu.MenuItems.Add("-");
            fileMenu.MenuItems.Add("Save Note as .&txt", (_, __) => FileSaveNoteTxt());
            fileMenu.MenuItems.Add("Save A&larms...", (_, __) => FileSaveAlarms());
            fileMenu.MenuItems.Add("-");
            fileMenu.MenuItems.Add("Clear All &Alarms", (_, __) => ClearAlarms());
            fileMenu.MenuItems.Add("-");
            // Goes through ForceExit, so the unsaved-changes prompts run before anything closes.
            fileMenu.MenuItems.Add("E&xit\tAlt+F4", (_, __) => ForceExit());

            // Edit
            MenuItem editMenu = mm.MenuItems.Add("&Edit");
            editMenu.MenuItems.Add("&Undo\tCtrl+Z", (_, __) => rtbNote.Undo());
            editMenu.MenuItems.Add("-");
            editMenu.MenuItems.Add("Cu&t\tCtrl+X", (_, __) => rtbNote.Cut());
            editMenu.MenuItems.Add("&Copy\tCtrl+C", (_, __) => rtbNote.Copy());
            editMenu.MenuItems.Add("&Paste\tCtrl+V", (_, __) => rtbNote.Paste());
            editMenu.MenuItems.Add("-");
            editMenu.MenuItems.Add("&Find...\tCtrl+F", (_, __) => OpenFind());
            editMenu.MenuItems.Add("-");
            editMenu.MenuItems.Add("Select &All\tCtrl+A", (_, __) => rtbNote.SelectAll());

            // View
            MenuItem viewMenu = mm.MenuItems.Add("&View");
            MenuItem miToolbar = new MenuItem("&Toolbar");
            miToolbar.Checked = true;
            miToolbar.Click += (_, __) => { miToolbar.Checked = !miToolbar.Checked; toolBar.Visible = miToolbar.Checked; };
            viewMenu.MenuItems.Add(miToolbar);
            MenuItem miStatus = new MenuItem("&Status Bar");
            miStatus.Checked = true;
            miStatus.Click += (_, __) => { miStatus.Checked = !miStatus.Checked; statusBar.Visible = miStatus.Checked; };
            viewMenu.MenuItems.Add(miStatus);
            viewMenu.MenuItems.Add("-");
            MenuItem miWrap = new MenuItem("&Word Wrap");
            miWrap.Checked = true;
            miWrap.Click += (_, __) => { miWrap.Checked = !miWrap.Checked; rtbNote.WordWrap = miWrap.Checked; }; viewMenu.MenuItems.Add(miWrap);
            viewMenu.MenuItems.Add("-");
            MenuItem fontMenu = new MenuItem("&Font Size");
            // These are the same sizes that PickFont lists, so the two ways of choosing a size
            // offer the same options.
            foreach (int sz in new[] { 8, 10, 11, 12, 13, 14, 15, 16, 18, 20, 24, 28, 32 })
            {
                // Each menu entry sets a fresh Courier New font of its size, which drops any style
                // the note font had.
                fontMenu.MenuItems.Add(sz.ToString() + "px", (_, __) => rtbNote.Font = new Font("Courier New", sz));
            }
            viewMenu.MenuItems.Add(fontMenu);
            viewMenu.MenuItems.Add("-");
            MenuItem miStartup = new MenuItem("&Start with Windows");
            // Reads the registry once, when the menu is built. Each later click flips the check
            // and writes the new choice through SetStartup.
            miStartup.Checked = GetStartupEnabled();
            miStartup.Click += (_, __) => { miStartup.Checked = !miStartup.Checked; SetStartup(miStartup.Checked); };
            viewMenu.MenuItems.Add(miStartup);

            // Help
            MenuItem helpMenu = mm.MenuItems.Add("&Help");
            helpMenu.MenuItems.Add("Help &Topics", (_, __) => System.Diagnostics.Process.Start("https://help.example/"));
            helpMenu.MenuItems.Add("Send &Feedback", (_, __) => ShowFeedback());
            helpMenu.MenuItems.Add("-");
            helpMenu.MenuItems.Add("&About NoteAlarm 2000", (_, __) => ShowAbout());

            Menu = mm;
            // KeyPreview lets the form see key presses before the focused control does, so the
            // shortcuts work while the note has focus.
            KeyPreview = true;
            KeyDown += MainForm_KeyDown;
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Each test runs on its own. Ctrl+N and Ctrl+S check Shift so they don't also fire for
            // Ctrl+Shift+N or Ctrl+Shift+S, while Ctrl+O and Ctrl+F fire with or without Shift.
            if (e.Control && !e.Shift && e.KeyCode == Keys.N) { FileNew(); e.Handled = true; }
            if (e.Control && e.Shift && e.KeyCode == Keys.N) { new MainForm().Show(); e.Handled = true; }
            if (e.Control && e.KeyCode == Keys.O) { FileOpen(); e.Handled = true; }
            if (e.Control && !e.Shift && e.KeyCode == Keys.S) { FileSave(); e.Handled = true; }
            if (e.Control && e.Shift && e.KeyCode == Keys.S) { FileSaveAs(); e.Handled = true; }
            if (e.Control && e.KeyCode == Keys.F) { OpenFind(); e.Handled = true; }
            // Alt+F4 goes to ForceExit, which asks about unsaved notes in every window before
            // exiting.
            if (e.Alt && e.KeyCode == Keys.F4) { ForceExit(); e.Handled = true; }
        }

        // -------------------------------------------------------
        // Toolbar
        // -------------------------------------------------------
        private void BuildToolBar()
        {
            toolBar = new Panel();
            toolBar.Name = "pToolBar";
            toolBar.Dock = DockStyle.Top;
            toolBar.Height = 30;
            toolBar.BackColor = SystemColors.Control;
            toolBar.BorderStyle = BorderStyle.Fixed3D;

            // name, width (px) — '-' entries are visual separators, not buttons
            object[,] btns = {
                {"New", 46}, {"Open", 46}, {"Save", 46}, {"-", 6},
                {"Find", 46}, {"Font", 46}, {"-", 6}, {"Theme", 52}
            };
            // The x position advances by the button width plus a 2 px gap, or by the full width
            // for a separator. So New sits at 4, Open at 52, Save at 100, the first separator at
            // 148, Find at 154, Font at 202, the second separator at 250 and Theme at 256.
            int bx = 4;
            for (int i = 0; i < btns.GetLength(0); i++)
            {
                // Declared inside the loop, so each click lambda captures its own button name.
                string btnName = btns[i, 0].ToString();
                int width = (int)btns[i, 1];
                // A separator is a thin 2 px dark panel, with the rest of its 6 px slot left as
                // spacing. It has no click handler.
                if (btnName == "-")
                {
                    Panel sep = new Panel();
                    sep.Name = "sep" + i.ToString();
                    sep.Width = 2; sep.Height = 20;
                    sep.Left = bx; sep.Top = 4;
                    sep.BackColor = SystemColors.ControlDark;
                    toolBar.Controls.Add(sep);
                    bx += width;
                }
                else
                {
                    Button btn = new Button();
                    btn.Name = "tb_" + btnName;
                    btn.Text = btnName;
                    btn.Font = new Font("Courier New", 8f, FontStyle.Regular);
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.FlatAppearance.BorderSize = 1;
                    btn.Size = new Size(width, 22);
                    btn.Left = bx; btn.Top = 3;
                    btn.Click += (_, __) => TbClick(btnName);
                    toolBar.Controls.Add(btn);
                    bx += width + 2;
                }
            }

            Controls.Add(toolBar);
        }

        /// <summary>
        /// Maps toolbar button text to its action. Any other name does nothing.
        /// </summary>
        private void TbClick(string name)
        {
            switch (name)
            {
                case "New": FileNew(); break;
                case "Open": FileOpen(); break;
                case "Save": FileSave(); break;
                case "Find": OpenFind(); break;
                case "Font": PickFont(); break;
                case "Theme": ToggleTheme(); break;
            }
        }

        /// <summary>Pop up a font size picker dialog.</summary>
        private void PickFont()
        {
            Form dlg = new Form();
            dlg.Text = "Font Size";
            dlg.Size = new Size(220, 150);
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MaximizeBox = false; dlg.MinimizeBox = false;
            dlg.Font = new Font("Courier New", 9f);
            dlg.BackColor = isDark ? DkPanel : SystemColors.Control;

            Label lbl = new Label();
            lbl.Text = "Select font size:";
            lbl.Bounds = new Rectangle(10, 10, 180, 18);
            lbl.ForeColor = isDark ? DkText : SystemColors.ControlText;
            lbl.BackColor = Color.Transparent;
            dlg.Controls.Add(lbl);

            ComboBox cbo = new ComboBox();
            cbo.Bounds = new Rectangle(10, 32, 180, 22);
            cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            cbo.Font = new Font("Courier New", 9f);
            cbo.BackColor = isDark ? DkBg : SystemColors.Window;
            cbo.ForeColor = isDark ? DkText : SystemColors.WindowText;
            foreach (int s in new[] { 8, 10, 11, 12, 13, 14, 15, 16, 18, 20, 24, 28, 32 })
                cbo.Items.Add(s.ToString() + " px");
            // The cast truncates the size, so 10.5 becomes 10. The loop then picks the entry that
            // begins with that number plus a space, and "11 px" stays selected when no entry
            // matches.
            int currentSize = (int)rtbNote.Font.Size;
            cbo.SelectedIndex = 2; // default 11px
            for (int i = 0; i < cbo.Items.Count; i++)
            {
                if (cbo.Items[i].ToString().StartsWith(currentSize.ToString() + " "))
                { cbo.SelectedIndex = i; break; }
            }
            dlg.Controls.Add(cbo);

            Button ok = new Button(); ok.Text = "OK";
            ok.Bounds = new Rectangle(20, 66, 70, 24);
            Button cancel = new Button(); cancel.Text = "Cancel";
            cancel.Bounds = new Rectangle(100, 66, 70, 24);

            foreach (Button b in new[] { ok, cancel })
            {
                b.Font = new Font("Courier New", 9f);
                b.BackColor = isDark ? DkBtn : SystemColors.Control;
                b.ForeColor = isDark ? DkText : SystemColors.ControlText;
                b.FlatStyle = FlatStyle.Flat;
                dlg.Controls.Add(b);
            }

            // Setting DialogResult on a modal form closes it. Closing from the title bar returns
            // Cancel, which leaves the font as it was.
            ok.Click += (_, __) => dlg.DialogResult = DialogResult.OK;
            cancel.Click += (_, __) => dlg.DialogResult = DialogResult.Cancel;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Turns an entry such as "14 px" back into 14 by removing the suffix.
                int newSize = int.Parse(cbo.SelectedItem.ToString().Replace(" px", ""));
                rtbNote.Font = new Font("Courier New", newSize);
                SetStatus("Font size: " + newSize.ToString() + "px");
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            dlg.Dispose();
        }

        // -------------------------------------------------------
        // Find bar
        // -------------------------------------------------------
        private void BuildFindBar()
        {
            // Hidden until OpenFind runs. It is docked to the bottom of the note panel only, not
            // the whole window.
            findPanel = new Panel();
            findPanel.Name = "pFind";
            findPanel.Dock = DockStyle.Bottom;
            findPanel.Height = 28;
            findPanel.Visible = false;
            findPanel.BackColor = SystemColors.Control;
            findPanel.BorderStyle = BorderStyle.Fixed3D;

            Label lbl = new Label();
            lbl.Text = "Find:";
            lbl.Font = new Font("Courier New", 9f);
            lbl.Bounds = new Rectangle(4, 5, 36, 18);
            findPanel.Controls.Add(lbl);

            txtFind = new TextBox();
            txtFind.Name = "txtFind";
            txtFind.Font = new Font("Courier New", 9f);
            txtFind.Bounds = new Rectangle(44, 4, 160, 20);
            txtFind.KeyDown += TxtFind_KeyDown;
            findPanel.Controls.Add(txtFind);

            AddFindBtn("Next", 210, () => FindNext());
            AddFindBtn("Prev", 260, () => FindPrev());

            lblFindStatus = new Label();
            lblFindStatus.Name = "lblFindStatus";
            lblFindStatus.Font = new Font("Courier New", 8f);
            lblFindStatus.Bounds = new Rectangle(312, 5, 100, 18);
            lblFindStatus.ForeColor = SystemColors.GrayText;
            findPanel.Controls.Add(lblFindStatus);

            AddFindBtn("X", 416, () => CloseFind());

            split.Panel1.Controls.Add(findPanel);
        }

        private void AddFindBtn(string text, int x, SimpleAction onClick)
        {
            Button b = new Button();
            b.Text = text;
            b.Font = new Font("Courier New", 8f);
            // The close button "X" is narrower, at 28 px, than Next and Prev, at 46 px.
            b.Bounds = new Rectangle(x, 3, text == "X" ? 28 : 46, 22);
            b.Click += (_, __) => onClick();
            findPanel.Controls.Add(b);
        }

        private void TxtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box searches forward, the same as Next, and Escape closes the
            // bar.
            if (e.KeyCode == Keys.Return) { e.Handled = true; DoFind(); }
            if (e.KeyCode == Keys.Escape) { e.Handled = true; CloseFind(); }
        }

        private void OpenFind()
        {
            findPanel.Visible = true;
            txtFind.Focus();
            // Resetting here makes the first search after opening start at the top of the note.
            findStart = 0;
        }

        private void CloseFind()
        {
            findPanel.Visible = false;
            lblFindStatus.Text = "";
            txtFind.Text = "";
            findStart = 0;
            // Removes any highlight by giving the whole text the box's own colours, then puts the
            // caret at the start with nothing selected.
            rtbNote.SelectAll();
            rtbNote.SelectionBackColor = rtbNote.BackColor;
            rtbNote.SelectionColor = rtbNote.ForeColor;
            rtbNote.Select(0, 0);
        }

        private void DoFind()
        {
            string q = txtFind.Text;
            string txt = rtbNote.Text;
            if (q.Length == 0) return;
            // The search ignores case and starts at findStart, or at the end of a note that has
            // since got shorter. A miss after a non-zero start retries once from 0, so searching
            // wraps round the end. A miss from 0 is a real miss.
            int idx = txt.IndexOf(q, Math.Min(findStart, txt.Length), StringComparison.OrdinalIgnoreCase);
            if (idx < 0 && findStart > 0)
            {
                findStart = 0;
                idx = txt.IndexOf(q, 0, StringComparison.OrdinalIgnoreCase);
            }
            if (idx >= 0)
            {
                // Recolours the whole text before highlighting, so only the newest match stays
                // yellow.
                rtbNote.SelectAll();
                rtbNote.SelectionBackColor = rtbNote.BackColor;
                rtbNote.SelectionColor = rtbNote.ForeColor;
                rtbNote.Select(idx, q.Length);
                rtbNote.SelectionBackColor = Color.Yellow;
                rtbNote.SelectionColor = Color.Black;
                rtbNote.ScrollToCaret();
                // The next forward search starts just past this match. A match at 10 of length 3
                // gives 13, so matches never overlap.
                findStart = idx + q.Length;
                lblFindStatus.Text = "Found";
                lblFindStatus.ForeColor = isDark ? DkText : SystemColors.ControlText;
            }
            else
            {
                lblFindStatus.Text = "Not found";
                lblFindStatus.ForeColor = Color.Red;
                // After a miss, the next search starts again from the top.
                findStart = 0;
            }
        }

        private void FindNext() { DoFind(); }

        private void FindPrev()
        {
            string q = txtFind.Text;
            string txt = rtbNote.Text;
            if (q.Length == 0) return;
            // findStart sits just past the current match, so this points one character before that
            // match. A match at 10 of length 3 gives findStart 13, and the search begins at 9.
            // Below 0, or past the end of a note that has since got shorter, the search starts at
            // the end of the text.
            int searchEnd = (findStart - q.Length) - 1;
            if (searchEnd < 0 || searchEnd >= txt.Length) searchEnd = txt.Length - 1;
            // Stays -1 unless the backward scan finds the query starting at or before searchEnd.
            int last = -1;
            for (int i = searchEnd; i >= 0; i--)
            {
                // Compares q.Length characters at position i, ignoring case. The first hit,
                // scanning down, is the nearest match before the current one.
                if (string.Compare(txt, i, q, 0, q.Length, true) == 0)
                { last = i; break; }
            }
            if (last >= 0)
            {
                rtbNote.SelectAll();
                rtbNote.SelectionBackColor = rtbNote.BackColor;
                rtbNote.SelectionColor = rtbNote.ForeColor;
                rtbNote.Select(last, q.Length);
                rtbNote.SelectionBackColor = Color.Yellow;
                rtbNote.SelectionColor = Color.Black;
                rtbNote.ScrollToCaret();
                // Uses the same rule as DoFind, so a following Next searches forward from just
                // past this match.
                findStart = last + q.Length;
                lblFindStatus.Text = "Found";
                lblFindStatus.ForeColor = isDark ? DkText : SystemColors.ControlText;
            }
            else
            {
                // Unlike DoFind, a miss here leaves findStart as it was.
                lblFindStatus.Text = "Not found";
                lblFindStatus.ForeColor = Color.Red;
            }
        }

        // -------------------------------------------------------
        // Status bar
        // -------------------------------------------------------
        private void BuildStatusBar()
        {
            statusBar = new Panel();
            statusBar.Dock = DockStyle.Bottom;
            statusBar.Height = 22;
            statusBar.BackColor = SystemColors.Control;
            statusBar.BorderStyle = BorderStyle.Fixed3D;

            // pnlStatus fills the space the two fixed-width right-docked labels don't take. The
            // clock shows its placeholder until the first tick, one second later.
            pnlStatus = MakeStatusLabel("Ready", DockStyle.Fill);
            pnlAlarmCount = MakeStatusLabel("No alarms", DockStyle.Right);
            pnlClock = MakeStatusLabel("00:00:00", DockStyle.Right);
            pnlClock.Width = 74;
            pnlAlarmCount.Width = 90;

            statusBar.Controls.Add(pnlClock);
            statusBar.Controls.Add(pnlAlarmCount);
            statusBar.Controls.Add(pnlStatus);
            Controls.Add(statusBar);
        }

        private Label MakeStatusLabel(string text, DockStyle dock)
        {
            return new Label
            {
                Text = text,
                Font = new Font("Courier New", 8f, FontStyle.Regular),
                Dock = dock,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(3, 0, 3, 0),
                BorderStyle = BorderStyle.Fixed3D,
                BackColor = SystemColors.Control,
                ForeColor = SystemColors.ControlText
            };
        }

        // -------------------------------------------------------
        // Timers
        // -------------------------------------------------------
        private void WireTimers()
        {
            // Forms timers tick on the UI thread, so these handlers can update controls and show
            // dialogs directly.
            clockTimer = new Timer();
            clockTimer.Interval = 1000;
            clockTimer.Tick += (_, __) =>
                pnlClock.Text = DateTime.Now.ToString("HH:mm:ss");
            clockTimer.Start();

            alarmTimer = new Timer();
            // Polls every 5 s, so each alarm minute gets about twelve checks. The Fired flag in
            // CheckAlarms keeps an alarm from ringing more than once in its minute.
            alarmTimer.Interval = 5000;
            alarmTimer.Tick += (_, __) => CheckAlarms();
            alarmTimer.Start();
        }

        // -------------------------------------------------------
        // File menu
        // -------------------------------------------------------
        /// <summary>Load file at startup before form is visible.</summary>
        public void OpenFileOnStart(string path)
        {
            // Waits for Load so that all controls exist. This handler is added after the one in
            // BuildForm, so the saved window state is restored before the file loads.
            Load += (_, __) => OpenFileAtPath(path);
        }

        /// <summary>Reads a .txt, .nal or alarms .nal file and populates the notepad and alarm list.</summary>
        private void OpenFileAtPath(string path)
        {
            try
            {
                string content = File.ReadAllText(path, System.Text.Encoding.UTF8);
                // ToLower makes the check ignore case, so ".NAL" also counts. Any other extension
                // loads as plain text and leaves the alarm list as it was.
                bool isNal = Path.GetExtension(path).ToLower() == ".nal";
                if (isNal)
                {
                    // Try full NalFile format first (Note + Alarms)
                    try
                    {
                        // Any exception while parsing, including non-XML content, lands in the
                        // fallback. The note then shows the raw file text and the current alarms
                        // stay.
                        XmlSerializer s = new XmlSerializer(typeof(NalFile));
                        NalFile nal;
                        using (StringReader sr = new StringReader(content))
                            nal = (NalFile)s.Deserialize(sr);
                        rtbNote.Text = nal.Note ?? "";
                        // A file without alarms replaces the current list with an empty one,
                        // rather than keeping the alarms that were there.
                        alarms = nal.Alarms ?? new List<Alarm>();
                        RefreshAlarmList();
                    }
                    catch
                    {
                        // Fall back to plain text
                        rtbNote.Text = content;
                    }
                }
                else
                {
                    rtbNote.Text = content;
                }
                currentFilePath = path;
                // Cleared after Text was set, because setting Text raises TextChanged and marks
                // the note dirty.
                _noteIsDirty = false;
                Text = "NoteAlarm 2000 - [" + Path.GetFileName(path) + "]";
            }
            catch (Exception ex) { ShowFileError(ex); }
        }

        private void FileNew()
        {
            // Clears only the note. The alarm list stays, and with the path now null the next Save
            // asks for a file name.
            rtbNote.Clear();
            currentFilePath = null;
            _noteIsDirty = false;
            Text = "NoteAlarm 2000 - [Untitled]";
            SetStatus("New file");
        }

        private void FileOpen()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "NoteAlarm & Text Files (*.nal;*.txt)|*.nal;*.txt|All Files (*.*)|*.*";
                if (dlg.ShowDialog() != DialogResult.OK) return;
                string content;
                // A read failure reports the error and leaves the note, the alarms, the path and
                // the title unchanged.
                try { content = File.ReadAllText(dlg.FileName, System.Text.Encoding.UTF8); }
                catch (Exception ex) { ShowFileError(ex); return; }
                // Follows the same .nal-then-plain-text rules as OpenFileAtPath, with the path
                // taken from the dialog.
                bool isNal = Path.GetExtension(dlg.FileName).ToLower() == ".nal";
                if (isNal)
                {
                    try
                    {
                        XmlSerializer s = new XmlSerializer(typeof(NalFile));
                        NalFile nal;
                        using (StringReader sr = new StringReader(content))
                            nal = (NalFile)s.Deserialize(sr);
                        rtbNote.Text = nal.Note ?? "";
                        alarms = nal.Alarms ?? new List<Alarm>();
                        RefreshAlarmList();
                    }
                    catch
                    {
                        rtbNote.Text = content;
                    }
                }
                else
                {
                    rtbNote.Text = content;
                }
                currentFilePath = dlg.FileName;
                // Reset after the Text assignment for the same reason as in OpenFileAtPath:
                // loading the text marks the note dirty.
                _noteIsDirty = false;
                Text = "NoteAlarm 2000 - [" + Path.GetFileName(dlg.FileName) + "]";
                SetStatus("Opened: " + Path.GetFileName(dlg.FileName));
            }
        }

        private void FileSave()
        {
            if (currentFilePath == null) { FileSaveAs(); return; }
            // Always writes the .nal XML format, even when the current path came from opening a
            // .txt file.
            SaveNal(currentFilePath);
        }

        private void FileSaveAs()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "NoteAlarm Files (*.nal)|*.nal|All Files (*.*)|*.*";
                dlg.FileName = "Untitled.nal";
                if (dlg.ShowDialog() != DialogResult.OK) return;
                // The path is stored before saving, so FileSave uses it from then on. Cancelling
                // the dialog changes neither the path nor the title.
                currentFilePath = dlg.FileName;
                SaveNal(currentFilePath);
                Text = "NoteAlarm 2000 - [" + Path.GetFileName(currentFilePath) + "]";
            }
        }

        private void FileSaveNoteTxt()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Text Files (*.txt)|*.txt";
                dlg.FileName = "note.txt";
                if (dlg.ShowDialog() != DialogResult.OK) return;
                // Writes only the note text as UTF-8. It leaves the current path and the dirty
                // flag alone, so the note still counts as unsaved if it was.
                try { File.WriteAllText(dlg.FileName, rtbNote.Text, System.Text.Encoding.UTF8); }
                catch (Exception ex) { ShowFileError(ex); return; }
                SetStatus("Note saved as .txt");
            }
        }

        private void FileSaveAlarms()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "NoteAlarm Files (*.nal)|*.nal|All Files (*.*)|*.*";
                dlg.FileName = "alarms.nal";
                if (dlg.ShowDialog() != DialogResult.OK) return;
                // Same format as SaveNal but with an empty note. Opening this file later gives an
                // empty note along with the alarms, and the current path and dirty flag don't
                // change.
                NalFile nal = new NalFile { Note = "", Alarms = alarms };
                XmlSerializer s = new XmlSerializer(typeof(NalFile));
                try
                {
                    using (StreamWriter sw = new StreamWriter(dlg.FileName, false, System.Text.Encoding.UTF8))
                        s.Serialize(sw, nal);
                }
                catch (Exception ex) { ShowFileError(ex); return; }
                SetStatus("Alarms saved");
            }
        }

        private void SaveNal(string path)
        {
            NalFile nal = new NalFile { Note = rtbNote.Text, Alarms = alarms };
            XmlSerializer s = new XmlSerializer(typeof(NalFile));
            // false means the file is overwritten, not appended to. A write that fails leaves the
            // note dirty.
            try
            {
                using (StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                    s.Serialize(sw, nal);
            }
            catch (Exception ex) { ShowFileError(ex); return; }
            _noteIsDirty = false;
            SetStatus("Saved");
        }

        // -------------------------------------------------------
        // Alarms
        // -------------------------------------------------------
        private void AddAlarmFromForm(Panel p)
        {
            // Looks up controls by the Names set in BuildAlarmFormPanel. A renamed control would
            // come back null here.
            DarkDateTimePicker dtp = (DarkDateTimePicker)p.Controls["dtpTime"];
            TextBox txt = (TextBox)p.Controls["txtLabel"];
            DarkComboBox cbo = (DarkComboBox)p.Controls["cboSound"];

            Alarm a = new Alarm();
            // The picker's 12-hour value with seconds is stored as 24-hour "HH:mm". For example,
            // 07:30:45 PM becomes "19:30", the same form CheckAlarms compares against.
            a.Time = dtp.Value.ToString("HH:mm");
            // A blank or whitespace-only label becomes "Alarm". Any other label is stored trimmed.
            a.Label = txt.Text.Trim().Length > 0 ? txt.Text.Trim() : "Alarm";
            a.Sound = cbo.SelectedItem.ToString();
            alarms.Add(a);
            txt.Clear();
            RefreshAlarmList();
            SetStatus("Alarm added: " + a.Label);
        }

        private void RefreshAlarmList()
        {
            // Rebuilds every row from alarms, so the list always matches the data after any
            // change.
            lvAlarms.Items.Clear();
            foreach (Alarm a in alarms)
            {
                ListViewItem item = new ListViewItem(a.Time);
                // Adds " [N]" to the label when the alarm has a note that isn't just whitespace.
                item.SubItems.Add(a.Label + (a.Note.Trim().Length > 0 ? " [N]" : ""));
                item.SubItems.Add(a.Enabled ? "X" : "");
                item.SubItems.Add("[X]");
                item.Tag = a;
                lvAlarms.Items.Add(item);
            }
            int on = 0;
            foreach (Alarm a in alarms) { if (a.Enabled) on++; }
            // Shows enabled over total, so 2 of 5 enabled reads "2/5 on". An empty list reads "No
            // alarms".
            pnlAlarmCount.Text = alarms.Count > 0
                ? on.ToString() + "/" + alarms.Count.ToString() + " on"
                : "No alarms";
        }

        private void LvAlarms_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicks outside a row or cell are ignored. The hit cell's index in the row decides
            // what happens.
            ListViewHitTestInfo hit = lvAlarms.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null) return;
            Alarm a = (Alarm)hit.Item.Tag;
            int col = hit.Item.SubItems.IndexOf(hit.SubItem);
            if (col == 2)
            {
                // A single click on the On cell flips the alarm at once, and one on the Del cell
                // deletes it without asking.
                a.Enabled = !a.Enabled;
                RefreshAlarmList();
                SetStatus(a.Enabled ? "Alarm enabled" : "Alarm disabled");
            }
            else if (col == 3)
            {
                alarms.Remove(a);
                RefreshAlarmList();
                SetStatus("Deleted: " + a.Label);
            }
        }

        private void LvAlarms_DoubleClick(object sender, EventArgs e)
        {
            if (lvAlarms.SelectedItems.Count == 0)
                return;
            // EventArgs carries no position here, so the cursor position is turned into list
            // coordinates to find the cell.
            ListViewHitTestInfo hit = lvAlarms.HitTest(lvAlarms.PointToClient(Cursor.Position));
            if (hit.SubItem == null)
                return;
            int col = hit.Item.SubItems.IndexOf(hit.SubItem);
            // A double click on On or Del is ignored, because its first click has already toggled
            // or deleted the alarm.
            if (col == 2 || col == 3)
                return;
            Alarm a = (Alarm)lvAlarms.SelectedItems[0].Tag;
            // Values are copied back only when the user presses OK. Enabled stays as it was.
            using (EditAlarmDialog dlg = new EditAlarmDialog(a))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                a.Time = dlg.AlarmTime;
                a.Label = dlg.AlarmLabel;
                a.Sound = dlg.AlarmSound;
                a.Note = dlg.AlarmNote;
                RefreshAlarmList();
                SetStatus("Alarm updated: " + a.Label);
            }
        }

        private void ClearAlarms()
        {
            // Any answer other than Yes leaves the alarms untouched.
            if (MessageBox.Show("Clear all alarms?", "NoteAlarm 2000",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            alarms.Clear();
            RefreshAlarmList();
            SetStatus("All alarms cleared");
        }

        /// <summary>Polled every 5s. Fires any enabled alarm whose time matches HH:mm, once per minute.</summary>
        private void CheckAlarms()
        {
            // Compared as "HH:mm" text, so an alarm matches for the whole minute. The 5 s polling
            // can therefore never skip the minute.
            string now = DateTime.Now.ToString("HH:mm");
            foreach (Alarm a in alarms)
            {
                if (!a.Enabled) continue;
                // A snoozed alarm stays silent until its snooze time passes. After that, the
                // snooze minute replaces the set time in the comparison until FireAlarm clears
                // SnoozeUntil on dismiss.
                if (a.SnoozeUntil.HasValue && DateTime.Now < a.SnoozeUntil.Value) continue;
                string t = a.SnoozeUntil.HasValue ? a.SnoozeUntil.Value.ToString("HH:mm") : a.Time;
                if (t == now && !a.Fired)
                {
                    // Set before FireAlarm because the modal dialog keeps the message loop
                    // running. Polls during the dialog then see Fired and don't ring this alarm
                    // again.
                    a.Fired = true;
                    FireAlarm(a);
                    // After 60 s the flag clears, so the same time can ring again on a later day.
                    // A Forms timer stays referenced while it runs and ticks on the UI thread.
                    Timer tmr = new Timer();
                    // The timer starts only after the dialog closes, so the flag clears at least
                    // 60 s after the alarm rang. For example, an alarm that rings at 07:30:02 and
                    // is dismissed at 07:30:10 clears at 07:31:10, when the minute no longer
                    // matches.
                    tmr.Interval = 60000;
                    tmr.Tick += (_, __) => { a.Fired = false; tmr.Stop(); tmr.Dispose(); };
                    tmr.Start();
                }
            }
        }

        /// <summary>Shows the alarm fire popup. Handles snooze (re-fires after snoozeMinutes) or dismiss.</summary>
        private void FireAlarm(Alarm a)
        {
            // The sound loops for the whole time the dialog is open and stops as soon as it
            // closes.
            AlarmSoundPlayer.StartLoop(a.Sound);
            using (AlarmFireDialog dlg = new AlarmFireDialog(a))
            {
                dlg.ShowDialog();
                AlarmSoundPlayer.Stop();
                // A positive snooze sets a new ring time and clears Fired. Any other result counts
                // as a dismiss and removes an earlier snooze, so the alarm returns to its set
                // time.
                if (dlg.SnoozeMinutes > 0)
                {
                    a.SnoozeUntil = DateTime.Now.AddMinutes(dlg.SnoozeMinutes);
                    a.Fired = false;
                    SetStatus("Snoozed for " + dlg.SnoozeMinutes.ToString() + " min");
                }
                else
                    a.SnoozeUntil = null;
            }
            RefreshAlarmList();
        }

        // -------------------------------------------------------
        // Theme  -  full dark mode / light mode toggle
        // -------------------------------------------------------

        private void ToggleTheme()
        {
            // Flipped first because everything below, and any dialog opened later, reads isDark
            // for its colours.
            isDark = !isDark;

            Color inputBg = isDark ? DkBg : SystemColors.Window;
            Color panelBg = isDark ? DkPanel : SystemColors.Control;
            Color headerBg = isDark ? DkPanel : SystemColors.ControlLight;
            Color formFg = isDark ? DkText : SystemColors.ControlText;
            Color inputFg = isDark ? DkText : SystemColors.WindowText;
            Color btnBg = isDark ? DkBtn : SystemColors.Control;
            Color btnBorder = isDark ? DkBorder : SystemColors.ControlDark;

            // Form background
            this.BackColor = isDark ? DkBg : SystemColors.Control;

            // Notepad
            rtbNote.ApplyTheme(isDark);

            // Alarm list
            lvAlarms.ApplyTheme(isDark);
            // Set after the list's own ApplyTheme, so these two colours are what the list ends up
            // with.
            lvAlarms.BackColor = inputBg;
            lvAlarms.ForeColor = inputFg;
            lvAlarms.Invalidate();

            // Alarm form panel theme
            ApplyThemeToPanel(alarmFormPanel, panelBg, inputBg, inputFg, btnBg);

            // Panels
            split.Panel1.BackColor = isDark ? DkBg : SystemColors.Control;
            split.Panel2.BackColor = isDark ? DkBg : SystemColors.Control;
            // The split's own colour shows in the gap between the two panels and serves as the
            // divider line.
            split.BackColor = btnBorder;

            // Toolbar
            toolBar.BackColor = panelBg;
            foreach (Control c in toolBar.Controls)
            {
                if (c is Button)
                {
                    Button b = (Button)c;
                    b.BackColor = btnBg;
                    b.ForeColor = formFg;
                    b.FlatAppearance.BorderColor = btnBorder;
                }
                else
                    c.BackColor = btnBorder;
            }

            // Find bar
            findPanel.BackColor = panelBg;
            foreach (Control c in findPanel.Controls)
            {
                // Sets a default text colour first. The type checks below then override it for
                // text boxes.
                c.ForeColor = formFg;
                if (c is TextBox) { c.BackColor = inputBg; c.ForeColor = inputFg; }
                if (c is Button) c.BackColor = btnBg;
                if (c is Label) c.BackColor = panelBg;
            }

            // Section-header labels need manual updates
            SetLabelTheme("lblNoteHead", split.Panel1.Controls, headerBg, formFg);
            SetLabelTheme("lblAlarmHead", split.Panel2.Controls, headerBg, formFg);
            SetLabelTheme("lblHint", split.Panel2.Controls, panelBg, isDark ? DkSubText : SystemColors.GrayText);

            // Status bar
            statusBar.BackColor = panelBg;
            pnlStatus.BackColor = panelBg; pnlStatus.ForeColor = formFg;
            pnlAlarmCount.BackColor = panelBg; pnlAlarmCount.ForeColor = formFg;
            pnlClock.BackColor = panelBg; pnlClock.ForeColor = formFg;

            SetStatus("Theme: " + (isDark ? "Dark" : "Light"));
        }

        private void ApplyThemeToPanel(Panel p, Color panelBg, Color inputBg, Color inputFg, Color btnBg)
        {
            p.BackColor = panelBg;
            foreach (Control c in p.Controls)
            {
                // Sets a default text colour for every control. Inputs and buttons get their own
                // colours below.
                c.ForeColor = isDark ? DkText : SystemColors.ControlText;
                // The else keeps a DarkComboBox out of the plain ComboBox branch, so it is styled
                // through its IsDark flag.
                if (c is DarkComboBox)
                {
                    DarkComboBox dcb = (DarkComboBox)c;
                    dcb.IsDark = isDark;
                    dcb.BackColor = inputBg;
                    dcb.ForeColor = inputFg;
                    dcb.Invalidate();
                }
                else if (c is ComboBox)
                {
                    c.BackColor = inputBg; c.ForeColor = inputFg;
                }
                if (c is TextBox)
                {
                    c.BackColor = inputBg; c.ForeColor = inputFg;
                }
                if (c is DarkDateTimePicker)
                {
                    DarkDateTimePicker dtp = (DarkDateTimePicker)c;
                    dtp.IsDark = isDark;
                    dtp.BackColor = inputBg;
                    dtp.ForeColor = inputFg;
                    dtp.Invalidate();
                }
                if (c is Button) { c.BackColor = btnBg; c.ForeColor = isDark ? DkText : SystemColors.ControlText; }
                if (c is Label) { c.BackColor = panelBg; }
            }
        }

        private void SetLabelTheme(string name, Control.ControlCollection coll, Color bg, Color fg)
        {
            // Styles every Label in the collection whose Name matches. Controls of other types
            // with that name are skipped.
            foreach (Control c in coll)
            {
                if (c.Name == name && c is Label)
                {
                    c.BackColor = bg;
                    c.ForeColor = fg;
                }
            }
        }

        // -------------------------------------------------------
        // Tray icon
        // -------------------------------------------------------
        private void BuildTrayIcon()
        {
            trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add("Open NoteAlarm 2000",
                (_, __) => RestoreFromTray());
            trayMenu.MenuItems.Add("-");
            trayMenu.MenuItems.Add("Exit",
                (_, __) => ForceExit());

            // Each MainForm, including windows opened with New Window, creates its own tray icon
            // and shows it at once.
            trayIcon = new NotifyIcon();
            trayIcon.Text = "NoteAlarm 2000";
            trayIcon.ContextMenu = trayMenu;
            trayIcon.Visible = true;

            // Tries icon.ico beside the executable, then the executable's own icon. Any error
            // falls back to the standard application icon.
            try
            {
                string icoFile = Path.Combine(
                    Path.GetDirectoryName(Application.ExecutablePath), "icon.ico");
                if (File.Exists(icoFile))
                    trayIcon.Icon = new Icon(icoFile);
                else
                    trayIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch { trayIcon.Icon = SystemIcons.Application; }

            trayIcon.DoubleClick += (_, __) => RestoreFromTray();
            // Hides the icon on exit so it doesn't stay in the notification area.
            Application.ApplicationExit += (_, __) => trayIcon.Visible = false;
        }

        /// <summary>On user close, asks about unsaved changes, saves window state and exits.</summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ForceExit and AskOtherWindows set this flag, so the closes that Application.Exit
            // triggers pass straight through here.
            if (_forceExit)
            {
                // Exit already confirmed — just exit silently.
                AlarmSoundPlayer.Stop();
                return;
            }
            // A user close prompts, and so does another window's exit, which asks every window
            // before any closes. Closes for other reasons, such as Windows shutting down, skip the
            // prompt and the window-state save.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.ApplicationExitCall)
            {
                if (IsNoteUnsaved())
                {
                    DialogResult r = MessageBox.Show(
                        "You have unsaved changes.\n\nWouldn't you like to save before closing?",
                        "NoteAlarm 2000",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                    // Cancel keeps this window open, and no other window is asked.
                    if (r == DialogResult.Cancel) { e.Cancel = true; return; }
                    if (r == DialogResult.Yes) FileSave();
                    // A cancelled Save As or a failed save leaves the note dirty, and the window
                    // stays.
                    if (r == DialogResult.Yes && IsNoteUnsaved()) { e.Cancel = true; return; }
                }
                // Asked for another window's exit, this window only answers. The window the user
                // closed saves the state and exits.
                if (e.CloseReason == CloseReason.ApplicationExitCall) return;
                if (!AskOtherWindows()) { e.Cancel = true; return; }
                // Only the window that started the exit saves its layout, so the registry holds
                // that window's position.
                SaveWindowState();
                _forceExit = true;
                // Closing any window exits the whole application, including other windows opened
                // with New Window, which have answered already.
                Application.Exit();
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Only a change to Minimized hides: Mono raises Resize again, still minimized, when
            // RestoreFromTray calls Show().
            if (WindowState == FormWindowState.Minimized && _lastWindowState != FormWindowState.Minimized) Hide();
            // Recorded on every resize, so the next call can tell a new minimise from a repeated
            // one.
            _lastWindowState = WindowState;
        }

        /// <summary>Restore from tray.</summary>
        private void RestoreFromTray()
        {
            Show();
            // Always returns to the normal size, even if the window was maximised before it was
            // minimised.
            WindowState = FormWindowState.Normal;
            Activate();
            this.BringToFront();
        }

        /// <summary>Force exit — asks user first, then sets _forceExit.</summary>
        private void ForceExit()
        {
            // Ask about unsaved changes first
            if (IsNoteUnsaved())
            {
                DialogResult r = MessageBox.Show(
                    "You have unsaved changes.\n\nWouldn't you like to save before closing?",
                    "NoteAlarm 2000",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                if (r == DialogResult.Cancel) return;
                if (r == DialogResult.Yes) FileSave();
                // A cancelled Save As or a failed save leaves the note dirty, and nothing exits.
                if (r == DialogResult.Yes && IsNoteUnsaved()) return;
            }
            // Runs only after this window's own note is settled, so a cancel in any other window
            // stops the exit.
            if (!AskOtherWindows()) return;
            SaveWindowState();
            _forceExit = true;
            Application.Exit();
        }

        /// <summary>
        /// Asks every other window about its unsaved note before any window closes, as Mono's
        /// Application.Exit closes each window before it asks the next. False when one of them is
        /// cancelled; else they close later without asking again.
        /// </summary>
        private bool AskOtherWindows()
        {
            // Collects every other MainForm. This window is left out because its caller has
            // already asked about it.
            List<MainForm> others = new List<MainForm>();
            foreach (Form f in Application.OpenForms)
                if (f is MainForm && f != this) others.Add((MainForm)f);
            foreach (MainForm m in others)
            {
                // Passing ApplicationExitCall makes the handler only prompt and then return,
                // without starting its own round of asking or exiting.
                FormClosingEventArgs ask = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                m.MainForm_FormClosing(m, ask);
                if (ask.Cancel) return false;
            }
            // Marks the windows only after all of them have agreed, so a cancel part way through
            // leaves none marked. A window that saved earlier in the loop stays saved.
            foreach (MainForm m in others) m._forceExit = true;
            return true;
        }

        /// <summary>True if note has unsaved changes.</summary>
        private bool IsNoteUnsaved()
        {
            return _noteIsDirty;
        }

        // ---------- Window state persistence ----------

        /// <summary>Save position, size, maximised state and splitter to HKCU.</summary>
        private void SaveWindowState()
        {
            try
            {
                RegistryKey k = Registry.CurrentUser.CreateSubKey(WinStateKey);
                if (k == null) return;
                // Bounds are saved only in the normal state, so a maximised or minimised window
                // keeps the bounds saved last time.
                if (WindowState == FormWindowState.Normal)
                {
                    k.SetValue("Left", Left);
                    k.SetValue("Top", Top);
                    k.SetValue("Width", Width);
                    k.SetValue("Height", Height);
                }
                // Stored as 1 or 0. RestoreWindowState maximises only on 1.
                k.SetValue("Maximized", WindowState == FormWindowState.Maximized ? 1 : 0);
                k.SetValue("Splitter", split.SplitterDistance);
                k.Close();
            }
            catch { }
        }

        /// <summary>Restore window position, size, maximised state and splitter from registry.</summary>
        private void RestoreWindowState()
        {
            try
            {
                RegistryKey k = Registry.CurrentUser.OpenSubKey(WinStateKey);
                if (k == null) return;
                object oL = k.GetValue("Left");
                object oT = k.GetValue("Top");
                object oW = k.GetValue("Width");
                object oH = k.GetValue("Height");
                object oM = k.GetValue("Maximized");
                object oS = k.GetValue("Splitter");
                // Closed straight after reading. The values are checked and applied afterwards.
                k.Close();

                // Restore position — strict bounds clamping
                if (oL != null && oT != null && oW != null && oH != null)
                {
                    // The casts expect integer values. Any other type throws, and the catch skips
                    // the rest of the restore.
                    int l = (int)oL, t = (int)oT;
                    int w = (int)oW, h = (int)oH;
                    Rectangle wa = Screen.PrimaryScreen.WorkingArea;
                    // Enforce sane minimums
                    if (w < MinimumSize.Width) w = MinimumSize.Width;
                    if (h < MinimumSize.Height) h = MinimumSize.Height;
                    // Clamp into visible screen rectangle
                    if (l < wa.Left) l = wa.Left;
                    if (t < wa.Top) t = wa.Top;
                    if (l + w > wa.Right) l = wa.Right - w;
                    if (t + h > wa.Bottom) t = wa.Bottom - h;
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(l, t);
                    Size = new Size(w, h);
                }
                if (oM != null && (int)oM == 1) WindowState = FormWindowState.Maximized;
                if (oS != null)
                {
                    int s = (int)oS;
                    // Uses the saved distance only if both panes keep their minimum widths. For a
                    // split 884 px wide, that means 300 to 664.
                    if (s >= split.Panel1MinSize && s <= split.Width - split.Panel2MinSize)
                        split.SplitterDistance = s;
                }
            }
            catch { }
        }

        // ---------- Startup (run on Windows startup) ----------

        /// <summary>Returns true if NoteAlarm is registered to start with Windows.</summary>
        private bool GetStartupEnabled()
        {
            try
            {
                RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey, false);
                if (k == null) return false;
                object v = k.GetValue(AppName);
                k.Close();
                // Only checks that the value exists. It doesn't check which path the value points
                // to.
                return v != null;
            }
            catch { return false; }
        }

        /// <summary>Registers or unregisters NoteAlarm to start with Windows.</summary>
        private void SetStartup(bool enable)
        {
            try
            {
                RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey, true);
                if (k == null) return;
                if (enable)
                    k.SetValue(AppName, "\"" + Application.ExecutablePath + "\"");
                else
                    k.DeleteValue(AppName, false);
                k.Close();
                SetStatus(enable ? "Added to startup" : "Removed from startup");
            }
            catch { SetStatus("Could not modify startup registry"); }
        }

        // ---------- About ----------

        /// <summary>Shows the Send Feedback dialog.</summary>
        private void ShowFeedback()
        {
            Form dlg = new Form();
            dlg.Text = "Send Feedback";
            dlg.Size = new Size(320, 180);
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MaximizeBox = false; dlg.MinimizeBox = false;
            dlg.Font = new Font("Courier New", 9f);
            dlg.BackColor = isDark ? DkPanel : SystemColors.Control;

            // Each label moves y down by 18. Here y runs 14, 32, then 36, 54 and 72, and with the
            // added gaps it reaches 78 for the link and 106 for the button. The client area is
            // therefore 142 px tall.
            int y = 14;
            AddAboutLabel(dlg, "Contact me", ref y, true);

            y += 4;
            AddAboutLabel(dlg, "Please send your feedback via email.", ref y, false);
            AddAboutLabel(dlg, "Thx :-]", ref y, false);
            y += 6;

            LinkLabel link = new LinkLabel();
            link.Text = "feedback@mail.example";
            link.Font = new Font("Courier New", 9f);
            link.Bounds = new Rectangle(14, y, 270, 18);
            link.BackColor = Color.Transparent;
            link.ForeColor = isDark ? Color.FromArgb(100, 180, 255) : Color.Blue;
            link.LinkColor = isDark ? Color.FromArgb(100, 180, 255) : Color.Blue;
            // Opens the mail link with the system's default handler. Any failure is ignored.
            link.LinkClicked += (_, __) =>
            {
                try { System.Diagnostics.Process.Start("mailto:feedback@mail.example"); }
                catch { }
            };
            dlg.Controls.Add(link);
            y += 28;

            Button ok = new Button();
            ok.Text = "OK";
            ok.Font = new Font("Courier New", 9f);
            ok.Bounds = new Rectangle(110, y, 80, 26);
            ok.BackColor = isDark ? DkBtn : SystemColors.Control;
            ok.ForeColor = isDark ? DkText : SystemColors.ControlText;
            ok.FlatStyle = FlatStyle.Flat;
            ok.Click += (_, __) => dlg.Close();
            dlg.Controls.Add(ok);

            dlg.ClientSize = new Size(300, y + 36);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void ShowAbout()
        {
            // The assembly version shows as major.minor.build, without the revision number.
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Form dlg = new Form();
            dlg.Text = "About NoteAlarm 2000";
            dlg.Size = new Size(320, 280);
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MaximizeBox = false; dlg.MinimizeBox = false;
            dlg.Font = new Font("Courier New", 9f);
            dlg.BackColor = isDark ? DkPanel : SystemColors.Control;

            int y = 14;
            AddAboutLabel(dlg, "NoteAlarm 2000", ref y, true);
            AddAboutLabel(dlg, "Version " + v.Major.ToString() + "." + v.Minor.ToString()
                + "." + v.Build.ToString(), ref y, false);
            y += 6;
            AddAboutLabel(dlg, "A simple notepad and alarm clock.", ref y, false);
            AddAboutLabel(dlg, "Write notes, set alarms, attach reminders.", ref y, false);
            y += 6;
            AddAboutLabel(dlg, "Written by J. Doe", ref y, false);
            AddAboutLabel(dlg, "With help from R. Roe", ref y, false);
            y += 6;
            AddAboutLabel(dlg, "License: MIT", ref y, false);
            AddAboutLabel(dlg, "Copyright (c) 2007 J. Doe & R. Roe", ref y, false);
            y += 6;

            Button ok = new Button();
            ok.Text = "OK";
            ok.Font = new Font("Courier New", 9f);
            ok.Bounds = new Rectangle(110, y, 80, 26);
            ok.BackColor = isDark ? DkBtn : SystemColors.Control;
            ok.ForeColor = isDark ? DkText : SystemColors.ControlText;
            ok.FlatStyle = FlatStyle.Flat;
            ok.Click += (_, __) => dlg.Close();
            dlg.Controls.Add(ok);

            dlg.ClientSize = new Size(300, y + 36);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Adds an 18 px row at y and moves y down by the same amount, so callers can stack rows
        /// and add extra gaps as they go.
        /// </summary>
        private void AddAboutLabel(Form f, string text, ref int y, bool bold)
        {
            Label l = new Label();
            l.Text = text;
            l.Font = new Font("Courier New", 9f, bold ? FontStyle.Bold : FontStyle.Regular);
            l.Bounds = new Rectangle(14, y, 280, 18);
            l.BackColor = Color.Transparent;
            l.ForeColor = isDark ? DkText : SystemColors.ControlText;
            f.Controls.Add(l);
            y += 18;
        }

        /// <summary>Tells the user that a file could not be read or written.</summary>
        private void ShowFileError(Exception ex)
        {
            // Shows only the exception message in a modal error box.
            MessageBox.Show(ex.Message, "NoteAlarm 2000", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void SetStatus(string msg)
        {
            pnlStatus.Text = msg;
            // Each call starts its own 3 s timer, which sets the text back to "Ready" on its first
            // tick and then disposes itself.
            Timer t = new Timer();
            t.Interval = 3000;
            t.Tick += (_, __) => { pnlStatus.Text = "Ready"; t.Stop(); t.Dispose(); };
            t.Start();
        }

        /// <summary>
        /// Parameterless callback type that AddFindBtn takes for each find-bar button.
        /// </summary>
        private delegate void SimpleAction();
    }
}
