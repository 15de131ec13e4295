/*
 * Runs the tray form MenuItem and its Main in this process. The three trial files in the system
 * folder, the user's Run value and the Created Folders folder are reset by Dispose before and
 * after each test. Main is called by reflection with one clicked file, and Ui.Answering records
 * the dialogs and messages it opens while answer presses their buttons. The registry checks read
 * the shell command keys under classes root and the Run value. One test starts zFolder.exe as a
 * separate mono process, and EndTrial backdates the trial files so that Main takes the
 * registration path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExMenuItem;
using MenuItem = ExMenuItem.MenuItem;
using Microsoft.Win32;
using Xunit;

namespace DesktopSuite.Tests
{
    /// <summary>
    /// The tray program in this process, inside its trial. Nothing here enters the right activation
    /// code or writes the licence mark.
    /// </summary>
    public class ExMenuItemTests : IDisposable
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private static readonly string[] TrialFiles = { "A00256FF.cfg", "B012256FF.cfg", "ZZ12256FF.cfg" };
        /// <summary>
        /// This is the same folder that Confirmation_Create builds, beside the executable.
        /// </summary>
        private static readonly string CreatedFolders = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Created Folders");
        private readonly string clicked = Ui.TempDir();

        public ExMenuItemTests()
        {
            // Windows always has the Run key; Mono's registry has it once created.
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
            // Running the cleanup first clears whatever an earlier test or run left behind.
            Dispose();
            Directory.CreateDirectory(clicked);
        }

        public void Dispose()
        {
            foreach (string file in TrialFiles)
                File.Delete(LicenceFile(file));
            // With false, DeleteValue does not throw when the value is already absent.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.DeleteValue("ZFolder", false);
            License.licensedUser = false;
            // License keeps static state for the whole process, so it is reset here for the next
            // test.
            License.Activationcd = License.Productcd = null;
            if (Directory.Exists(CreatedFolders))
                Directory.Delete(CreatedFolders, true);
            if (Directory.Exists(clicked))
                Directory.Delete(clicked, true);
            // Checked on every cleanup: no test may leave the licence mark behind.
            Assert.False(File.Exists(LicenceFile("C253698CFG.cfg")));
        }

        private static string LicenceFile(string name)
        {
            // The path is built the same way RegistrationWizard builds the mark's path.
            return Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + name;
        }

        private string Clicked(string name)
        {
            string path = Path.Combine(clicked, name);
            File.WriteAllText(path, "");
            return path;
        }

        private static List<string> RunWithFile(string file, Action<Form> answer = null)
        {
            // The cast to object passes the string[] as Main's single argument instead of
            // spreading it as a params list.
            return Ui.Answering(() => Ui.Call(typeof(MenuItem), "Main", (object)new[] { file }), answer);
        }

        private static void EndTrial()
        {
            // RegistrationRefusesAWrongOrEmptyCode shows that the first line is what appears as
            // the request code.
            File.WriteAllLines(LicenceFile("A00256FF.cfg"), new[] { "REQUEST", "ACTIVATION" });
            // Both date files dated 30 days back are what the registration tests use to end the
            // trial.
            File.WriteAllText(LicenceFile("B012256FF.cfg"), DateTime.Today.AddDays(-30).ToShortDateString() + Environment.NewLine);
            File.WriteAllText(LicenceFile("ZZ12256FF.cfg"), DateTime.Today.AddDays(-30).ToShortDateString() + Environment.NewLine);
        }

        private static MenuItem StartTray()
        {
            MenuItem tray = new MenuItem();
            tray.Show();
            // One DoEvents pass lets the tray finish its start-up work before the checks run.
            Application.DoEvents();
            return tray;
        }

        private static string Command(string key)
        {
            // This reads the command key's default value, or null when the key is absent.
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(key + @"\shell\NewMenuOption\command"))
                return command == null ? null : (string)command.GetValue("");
        }

        private static object RunValue()
        {
            // Returns null when no ZFolder value is set.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                return run.GetValue("ZFolder");
        }

        [Fact]
        public void TrayStartWritesTheMenuKeysAndTheButtonsEditThem()
        {
            MenuItem tray = StartTray();
            // The shell command is the assembly path followed by " %1", the clicked file.
            string command = typeof(MenuItem).Assembly.Location + " %1";

            Assert.Equal(command, Command("lnkfile"));
            Assert.Equal(command, Command("*"));
            Assert.Equal("zFolder", Ui.Find<TextBox>(tray, "txtName").Text);
            Assert.Equal(Application.ExecutablePath, RunValue());
            // A non-zero hotkeyID means the hotkey is registered.
            Assert.NotEqual((short)0, Ui.Field<short>(tray, "hotkeyID"));

            // Removing the menu deletes both command keys and sets hotkeyID back to 0.
            Ui.Find<Button>(tray, "btnRemoveMenu").PerformClick();
            Assert.Null(Command("lnkfile"));
            Assert.Null(Command("*"));
            Assert.Equal((short)0, Ui.Field<short>(tray, "hotkeyID"));

            Ui.Find<Button>(tray, "btnAddMenu").PerformClick();
            Assert.Equal(command, Command("*"));

            Ui.Find<Button>(tray, "btnExit").PerformClick();
            // Exit removes the menu keys before the tray is disposed.
            Assert.Null(Command("lnkfile"));
            Assert.True(tray.IsDisposed);
        }

        [Fact]
        public void TrayMenuTogglesStartupAndHotkeyAndExitsAfterConfirming()
        {
            MenuItem tray = StartTray();
            ToolStripMenuItem startup = Ui.Field<ToolStripMenuItem>(tray, "loadAtStarupToolStripMenuItem");
            ToolStripMenuItem hotkey = Ui.Field<ToolStripMenuItem>(tray, "shiftZOnOffToolStripMenuItem");

            // The first click unchecks the item because startup is on after the tray starts.
            startup.PerformClick();
            Assert.False(startup.Checked);
            Assert.Null(RunValue());
            startup.PerformClick();
            Assert.Equal(Application.ExecutablePath, RunValue());

            hotkey.PerformClick();
            Assert.False(hotkey.Checked);
            Assert.Equal((short)0, Ui.Field<short>(tray, "hotkeyID"));
            hotkey.PerformClick();
            Assert.NotEqual((short)0, Ui.Field<short>(tray, "hotkeyID"));

            // toolStripMenuItem1 opens the registration window.
            Assert.Equal(new[] { "RegistrationWizard" }, Ui.Answering(() => Ui.Field<ToolStripMenuItem>(tray, "toolStripMenuItem1").PerformClick()));

            ToolStripMenuItem exit = Ui.Field<ToolStripMenuItem>(tray, "exitToolStripMenuItem");
            // Exit asks first; No keeps the tray alive and Yes removes the keys and disposes it.
            Ui.Answering(() => exit.PerformClick(), reply: DialogResult.No);
            Assert.False(tray.IsDisposed);
            Ui.Answering(() => exit.PerformClick(), reply: DialogResult.Yes);
            Assert.Null(Command("lnkfile"));
            Assert.True(tray.IsDisposed);
        }

        [Fact]
        public void FirstRunStartsTheTrialAndCreatesAMissingFolderWhenAsked()
        {
            // With no trial files present, this run starts the trial, and answer presses Yes on
            // the folder question.
            List<string> seen = RunWithFile(Clicked("Report.lnk"), dialog => Ui.Find<Button>(dialog, "btnYes").PerformClick());

            Assert.Equal(2, File.ReadAllLines(LicenceFile("A00256FF.cfg")).Length);
            // The first line of this file is today's date in short date format.
            Assert.Equal(DateTime.Today.ToShortDateString(), File.ReadAllLines(LicenceFile("B012256FF.cfg"))[0]);
            Assert.True(File.Exists(LicenceFile("ZZ12256FF.cfg")));
            Assert.Equal(new[] { "Confirmation_Create" }, seen);
            // The folder keeps the full file name, extension included.
            Assert.True(Directory.Exists(Path.Combine(CreatedFolders, "Report.lnk")));
        }

        [Fact]
        public void BracketNameAsksThroughConfirmation2AndNoCreatesNothing()
        {
            // A name with "[]" brings up Confirmation2; No leaves even Created Folders uncreated.
            List<string> seen = RunWithFile(Clicked("Plan[].lnk"), dialog => Ui.Find<Button>(dialog, "btnNo").PerformClick());

            Assert.Equal(new[] { "Confirmation2" }, seen);
            Assert.False(Directory.Exists(CreatedFolders));
        }

        [Fact]
        public void ExistingFoldersAreOpenedWithoutAsking()
        {
            // "Plan.lnk" is the folder that "Plan[].lnk" maps to once the brackets are removed.
            Directory.CreateDirectory(Path.Combine(CreatedFolders, "Report.lnk"));
            Directory.CreateDirectory(Path.Combine(CreatedFolders, "Plan.lnk"));

            List<string> seen = RunWithFile(Clicked("Report.lnk"));
            seen.AddRange(RunWithFile(Clicked("Plan[].lnk")));

            Assert.DoesNotContain("Confirmation_Create", seen);
            Assert.DoesNotContain("Confirmation2", seen);
        }

        [Fact]
        public void SweepShortcutStartsDesktopClean()
        {
            string folder = Path.GetDirectoryName(typeof(MenuItem).Assembly.Location);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "zFolder.exe") + "\" \"" + Clicked("Sweep.lnk") + "\"") { UseShellExecute = false };
            // The program is started with its own folder on the native library search path.
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = folder;
            Process tray = Process.Start(start);
            Assert.True(tray.WaitForExit(60000));

            // Assert.True on Ui.Pump's result fails if no DesktopClean process appears.
            Assert.True(Ui.Pump(() => DesktopCleanProcesses().Any()));
            foreach (Process process in DesktopCleanProcesses())
                process.Kill();
            // This removes the config that DesktopClean writes beside the programs.
            File.Delete(Path.Combine(folder, "DesktopClean.xml"));
        }

        /// <summary>Started by a path with backslashes, the program has no name of its own here.</summary>
        private static IEnumerable<Process> DesktopCleanProcesses()
        {
            // The check reads Linux's /proc/<id>/cmdline, whose arguments are NUL-separated, so
            // Contains matches the path anywhere in it.
            return Process.GetProcesses().Where(p => File.Exists("/proc/" + p.Id + "/cmdline") && File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("DesktopClean.exe"));
        }

        [Fact]
        public void EndedTrialShowsTheRegistrationWindowInstead()
        {
            EndTrial();

            List<string> seen = RunWithFile(Clicked("Report.lnk"));

            // An ended trial opens only the registration window and creates no folder.
            Assert.Equal(new[] { "RegistrationWizard" }, seen);
            Assert.False(Directory.Exists(CreatedFolders));
        }

        [Fact]
        public void RegistrationRefusesAWrongOrEmptyCode()
        {
            EndTrial();
            string requestCode = null;

            List<string> seen = RunWithFile(Clicked("Report.lnk"), wizard =>
            {
                requestCode = Ui.Find<TextBox>(wizard, "txtRequestCode").Text;
                // The wrong code comes first and the empty one second, which is the order of the
                // messages expected below.
                foreach (string code in new[] { "WRONG", "" })
                {
                    Ui.Find<TextBox>(wizard, "txtActivationCode").Text = code;
                    Ui.Find<Button>(wizard, "btnRegister").PerformClick();
                }
                // Register never closes the window on a failed code, so it is closed here.
                wizard.Close();
            });

            // The request code shown is the first line of A00256FF.cfg.
            Assert.Equal("REQUEST", requestCode);
            Assert.Equal(new[] { "RegistrationWizard", "The activation code is not valid.", "Please enter the activation code." }, seen);
            Assert.False(License.licensedUser);
        }
    }
}
