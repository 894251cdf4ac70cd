using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NoteAlarm2000.Tests
{
    /// <summary>
    /// Drives the real forms. Each test body runs on its own STA thread, which gets its own message
    /// queue, and a modal dialog is answered from a timer on that thread while the dialog pumps.
    /// </summary>
    static class Ui
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        [ThreadStatic] static Exception answerError;

        public static void Run(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); } catch (Exception e) { error = e; }
                error = answerError ?? error;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(60000))
                throw new TimeoutException("left open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
            if (error != null) throw new Exception(error.Message, error);
        }

        public static MainForm Show()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Answers every dialog titled <paramref name="title"/> that opens from now on, the topmost
        /// first, as a user can only answer the dialog on top.
        /// </summary>
        public static void Answer(string title, Action<Form> answer)
        {
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == title && f.Visible && !answered.Contains(f));
                if (dialog == null) return;
                answered.Add(dialog);
                try { answer(dialog); }
                catch (Exception e) { answerError = answerError ?? e; dialog.Close(); }
            };
            timer.Start();
        }

        /// <summary>Types <paramref name="path"/> as the file name of the next file dialog and accepts it.</summary>
        public static void ChooseFile(string title, string path)
        {
            Answer(title, dialog =>
            {
                All<ComboBox>(dialog).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Click(dialog, title == "Open" ? "Open" : "Save");
            });
        }

        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (T inner in All<T>(c)) yield return inner;
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        public static void Click(Control root, string text)
        {
            All<Button>(root).First(b => b.Text == text).PerformClick();
        }

        /// <summary>Clicks a menu item by its path of captions, without the '&amp;' and the shortcut text.</summary>
        public static void Menu(Form form, params string[] path)
        {
            Menu items = form.Menu;
            foreach (string caption in path)
                items = items.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "").Split('\t')[0] == caption);
            ((MenuItem)items).PerformClick();
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            try { return type.GetMethod(method, Members).Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Members).GetValue(target);
        }

        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Runs <paramref name="act"/> and returns the "Beep FREQ DURATION" lines that stubs/beep.c logged meanwhile.</summary>
        public static string[] Beeps(Action act)
        {
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("BEEP_LOG", log);
            try { act(); return File.ReadAllLines(log); }
            finally { Environment.SetEnvironmentVariable("BEEP_LOG", null); File.Delete(log); }
        }

        public static string TempFile(string name, string content = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "NoteAlarm2000.Tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            if (content != null) File.WriteAllText(path, content);
            else File.Delete(path);
            return path;
        }

        public static void DeleteKey(string key)
        {
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }
    }
}
