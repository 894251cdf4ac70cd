/*
 * Starts the WinForms app. It registers the .nal file type for the current user and creates the
 * main form. If the first command-line argument names an existing file, it passes that path to the
 * form. It then runs the message loop on the main form.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace NoteAlarm2000
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs at every start, so the registration is rewritten to point at the executable's
            // current path.
            RegisterFileAssociation();
            MainForm form = new MainForm();
            if (args.Length > 0 && File.Exists(args[0]))
                form.OpenFileOnStart(args[0]);
            Application.Run(form);
        }

        static void RegisterFileAssociation()
        {
            // Any registry failure is swallowed, so the app still starts, just without the file
            // association.
            try
            {
                string exePath = Application.ExecutablePath;

                Microsoft.Win32.RegistryKey extKey =
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\.nal");
                extKey.SetValue("", "NoteAlarm.File");
                extKey.Close();

                Microsoft.Win32.RegistryKey typeKey =
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\NoteAlarm.File");
                typeKey.SetValue("", "NoteAlarm 2000 File");
                typeKey.Close();

                Microsoft.Win32.RegistryKey iconKey =
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\NoteAlarm.File\DefaultIcon");
                // Uses icon index 0 from the executable itself.
                iconKey.SetValue("", "\"" + exePath + "\",0");
                iconKey.Close();

                Microsoft.Win32.RegistryKey cmdKey =
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\NoteAlarm.File\shell\open\command");
                // The shell replaces %1 with the opened file's path, which reaches Main as
                // args[0].
                cmdKey.SetValue("", "\"" + exePath + "\" \"%1\"");
                cmdKey.Close();
            }
            catch { }
        }

    }
}
