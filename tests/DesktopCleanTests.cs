/*
 * Drives Form1 in this process on two temporary folders, with the config written beside the
 * running program, and checks both what the window shows and what it saves back to that XML. A
 * test builds desktop files with Item, writes a config with WriteConfig and opens the form through
 * Open. It then presses buttons through Click and reads the results from disk and through Saved.
 * The constructor removes a leftover config, and Dispose removes the forms, the config and both
 * folders, so tests do not see each other's state. FastSweep's Main, loaded by name, and a
 * separate "silent" process are checked against the same kind of config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using DesktopClean;
using Xunit;

namespace DesktopSuite.Tests
{
    /// <summary>
    /// DesktopSweeper (Form1) on a temporary desktop and destination, with its DesktopClean.xml
    /// beside the running program as in an install folder.
    /// </summary>
    public class DesktopCleanTests : IDisposable
    {
        /// <summary>
        /// One file is shared by every test and by FastSweep, so each test starts by deleting it.
        /// </summary>
        internal static readonly string ConfigPath = Path.Combine(Application.StartupPath, "DesktopClean.xml");
        internal readonly string desktop = Ui.TempDir();
        internal readonly string destination = Ui.TempDir();
        /// <summary>
        /// Every Form1 that Open creates, including a second one in the same test, is kept so that
        /// Dispose can dispose it.
        /// </summary>
        private readonly List<Form> forms = new List<Form>();

        public DesktopCleanTests()
        {
            // With no config present, Form1 takes its first-run path unless the test writes one.
            File.Delete(ConfigPath);
        }

        public void Dispose()
        {
            // Directory.Delete with true also removes the contents; it throws if a folder is
            // already gone.
            forms.ForEach(f => f.Dispose());
            File.Delete(ConfigPath);
            Directory.Delete(desktop, true);
            Directory.Delete(destination, true);
        }

        /// <summary>
        /// Writes a file whose content is its own name and returns the full path, the form in which
        /// the keep and fix lists hold items. A nested name such as "photos/a/b" needs its folders
        /// created first.
        /// </summary>
        internal string Item(string name)
        {
            string path = Path.Combine(desktop, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Lists left null are written as empty elements, not left out. keep and fix take full
        /// paths, while lastMove takes bare names such as "old.txt".
        /// </summary>
        internal void WriteConfig(string[] keeps, string[] fixes = null, string[] moves = null)
        {
            new XElement("root", new XElement("desktopPath", desktop), new XElement("destinationPath", destination),
                Numbered("keep", "keep", keeps), Numbered("fix", "fix", fixes), Numbered("lastMove", "move", moves)).Save(ConfigPath);
        }

        private static XElement Numbered(string list, string item, string[] values)
        {
            // Select's index is 0-based, hence i + 1. Example: keeps {x, y} gives
            // <keep><keep1>x</keep1><keep2>y</keep2></keep>.
            return new XElement(list, (values ?? new string[0]).Select((v, i) => new XElement(item + (i + 1), v)));
        }

        /// <summary>The keep, fix or lastMove list of the saved config, in order.</summary>
        internal static string[] Saved(string list)
        {
            // If the list element is missing, Element returns null and Elements throws
            // NullReferenceException, failing the test.
            return XElement.Load(ConfigPath).Element(list).Elements().Select(e => e.Value).ToArray();
        }

        private Form1 Open(params string[] args)
        {
            Form1 form = new Form1(args);
            forms.Add(form);
            form.Show();
            // One DoEvents pass handles the messages queued by Show, so work done on showing has
            // run before the test reads the controls.
            Application.DoEvents();
            return form;
        }

        private static Dictionary<string, ListViewItem> Items(Form1 form)
        {
            // Keys are item texts, the bare file names; ToDictionary throws if two items share a
            // text.
            return Ui.Find<ListView>(form, "listViewFiles").Items.Cast<ListViewItem>().ToDictionary(i => i.Text);
        }

        private static List<string> Click(Form1 form, string button, Action<Form> answer = null)
        {
            // The click runs inside Ui.Answering, so message boxes and dialogs it opens are
            // answered and recorded instead of blocking. answer, if given, works the dialog.
            return Ui.Answering(() => Ui.Find<Button>(form, button).PerformClick(), answer);
        }

        [Fact]
        public void StartLoadsTheConfigAndListsTheDesktop()
        {
            string kept = Item("kept.txt"), pinned = Item("pinned.txt");
            Item("new.txt");
            // kept.txt is remembered, pinned.txt is fixed, new.txt is in neither, and lastMove
            // names one earlier swept item.
            WriteConfig(new[] { kept }, new[] { pinned }, new[] { "old.txt" });

            Form1 form = Open();

            Assert.Equal(desktop, Ui.Find<TextBox>(form, "desktopPath").Text);
            Assert.Equal(destination, Ui.Find<TextBox>(form, "destinationPath").Text);
            // pinned.txt is missing from the list because fixed items stay hidden while the hide
            // box is checked.
            Assert.Equal(new[] { "kept.txt", "new.txt" }, Items(form).Keys.OrderBy(k => k));
            // A non-empty lastMove is enough to enable restore.
            Assert.True(Ui.Find<Button>(form, "buttonRestoreLastMove").Enabled);
        }

        [Fact]
        public void FirstRunWritesADefaultConfigKeepingEveryDesktopItem()
        {
            // This test uses the real user desktop, since no config yet points elsewhere; the
            // folder may not exist on a bare test machine.
            string userDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Directory.CreateDirectory(userDesktop);
            // The "N" format gives 32 hex digits without dashes, so the name cannot clash with a
            // real desktop item.
            string item = Path.Combine(userDesktop, "suite-test-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(item, "");
            try
            {
                Form1 form = Open();

                XElement config = XElement.Load(ConfigPath);
                Assert.Equal(userDesktop, config.Element("desktopPath").Value);
                // With no config, the destination is this fixed path.
                Assert.Equal("C:\\Program Files\\zFolder\\Created Folders\\zFolder", config.Element("destinationPath").Value);
                // Every entry on the desktop at first start is kept, in GetFileSystemInfos order,
                // so nothing there is offered for sweeping.
                Assert.Equal(new DirectoryInfo(userDesktop).GetFileSystemInfos().Select(i => i.FullName), Saved("keep"));
                Assert.Contains(item, Saved("keep"));
                Assert.Empty(Saved("lastMove"));
                Assert.False(Items(form)[Path.GetFileName(item)].Selected);
            }
            finally
            {
                // The finally block removes the file from the real desktop even when an assert
                // fails.
                File.Delete(item);
            }
        }

        [Fact]
        public void ItemsNeitherKeptNorFixedArePreselectedAndActivationRefreshes()
        {
            string kept = Item("kept.txt");
            Item("new.txt");
            WriteConfig(new[] { kept });
            Form1 form = Open();
            Assert.False(Items(form)["kept.txt"].Selected);
            // Preselection marks what is neither kept nor fixed as the candidate to sweep.
            Assert.True(Items(form)["new.txt"].Selected);

            Item("later.txt");
            // Calling OnActivated stands in for the window being activated; the rebuilt list holds
            // later.txt, preselected as new.
            Ui.Call(form, "OnActivated", EventArgs.Empty);

            Assert.True(Items(form)["later.txt"].Selected);
        }

        [Fact]
        public void ActivationMaximizesAndShowsRestoreHideBoxAndHint()
        {
            WriteConfig(new string[0]);
            Form1 form = Open();
            form.Activate();

            // The window manager (openbox with stubs/openbox.xml) maximizes the window.
            Assert.True(Ui.Pump(() => form.WindowState == FormWindowState.Maximized && Ui.Find<Panel>(form, "panelRestore").Visible));
            // panelLock and label4 appear along with panelRestore once the window is maximized.
            Assert.True(Ui.Find<Panel>(form, "panelLock").Visible);
            Assert.True(Ui.Find<Label>(form, "label4").Visible);
        }

        [Fact]
        public void NothingIsPreselectedWhileNothingIsRemembered()
        {
            Item("a.txt");
            WriteConfig(new string[0]);

            // With an empty keep list, a.txt is not preselected even though it is not kept.
            Assert.False(Items(Open())["a.txt"].Selected);
        }

        [Fact]
        public void SweepMovesTheSelectionAndKeepsTheRest()
        {
            string kept = Item("kept.txt"), left = Item("left & right.txt");
            Item("gone.txt");
            WriteConfig(new[] { kept });
            Form1 form = Open();
            // With this item deselected only gone.txt is moved; its "&" must survive being saved
            // to the XML.
            Items(form)["left & right.txt"].Selected = false;
            // An activation while the sweep runs does not rebuild the list under it.
            form.BeginInvoke(new Action(() => Ui.Call(form, "OnActivated", EventArgs.Empty)));

            // The queued activation runs while the result message box pumps messages, which is
            // during the sweep.
            List<string> messages = Click(form, "buttonMove");

            // The message ends with "\n", and its count covers only what was actually moved.
            Assert.Equal(new[] { "1 items were moved!\n" }, messages);
            Assert.True(File.Exists(Path.Combine(destination, "gone.txt")));
            Assert.True(File.Exists(left));
            Assert.Equal(new[] { "gone.txt" }, Saved("lastMove"));
            // The item kept before and the one the user left unselected both end up in keep as
            // full paths; OrderBy removes dependence on save order.
            Assert.Equal(new[] { kept, left }, Saved("keep").OrderBy(k => k));
            // What the user left unselected is not offered again.
            Assert.False(Items(Open())["left & right.txt"].Selected);
        }

        [Fact]
        public void RestoreMovesBackAndCountsOnlyWhatCameBack()
        {
            string kept = Item("kept.txt");
            Item("one.txt");
            Item("two.txt");
            Item("three.txt");
            WriteConfig(new[] { kept });
            Form1 form = Open();
            // one.txt, two.txt and three.txt are all moved to the destination.
            Click(form, "buttonMove");
            // Deleting two.txt from the destination means it cannot be brought back.
            File.Delete(Path.Combine(destination, "two.txt"));
            // A new item on the desktop under a swept name stays where it is; the rest comes back.
            Item("three.txt");
            // The restore button shows in a maximized window; the window manager is not waited for here.
            Ui.Find<Panel>(form, "panelRestore").Visible = true;

            List<string> messages = Click(form, "buttonRestoreLastMove");

            // Of three swept items only one.txt returns: two.txt is gone and the name three.txt is
            // taken on the desktop, so the count is 1.
            Assert.Equal("1 items were moved back to Desktop!", messages.Last());
            // One other message is shown before the count.
            Assert.Equal(2, messages.Count);
            Assert.True(File.Exists(Path.Combine(desktop, "one.txt")));
            Assert.True(File.Exists(Path.Combine(destination, "three.txt")));
            // lastMove is emptied even though two items did not come back, and the restore button
            // is disabled with it.
            Assert.Empty(Saved("lastMove"));
            Assert.False(Ui.Find<Button>(form, "buttonRestoreLastMove").Enabled);
        }

        [Fact]
        public void SelectAllLeavesPinnedItemsAlone()
        {
            string kept = Item("kept.txt"), pinned = Item("pinned.txt");
            WriteConfig(new[] { kept }, new[] { pinned });
            Form1 form = Open();
            // Unchecking hide lists the fixed item with its box checked; Answering takes whatever
            // message the toggle shows.
            Ui.Answering(() => Ui.Find<CheckBox>(form, "checkBoxHide").Checked = false);

            Ui.Find<Button>(form, "buttonSelectAll").PerformClick();

            // Select all selects even kept items but leaves checked (fixed) ones unselected.
            Assert.True(Items(form)["kept.txt"].Selected);
            Assert.True(Items(form)["pinned.txt"].Checked);
            Assert.False(Items(form)["pinned.txt"].Selected);
        }

        [Fact]
        public void SettingsBoxEnablesBrowseAndNewPathsResetTheLists()
        {
            string kept = Item("kept.txt");
            WriteConfig(new[] { kept }, null, new[] { "moved.txt" });
            Form1 form = Open();
            Button browseDesktop = Ui.Find<Button>(form, "buttonDesktopPath");
            // The browse buttons stay disabled until the settings box is checked.
            Assert.False(browseDesktop.Enabled);
            Ui.Find<CheckBox>(form, "checkBoxSetting").Checked = true;
            Assert.True(browseDesktop.Enabled);
            Assert.True(Ui.Find<Button>(form, "buttonDestinationPath").Enabled);

            string newDestination = Ui.TempDir();
            Click(form, "buttonDestinationPath", Choose(newDestination));
            // keep holds desktop paths, which a new destination leaves alone, while lastMove named
            // items in the old destination and is cleared.
            Assert.Equal(new[] { kept }, Saved("keep"));
            Assert.Empty(Saved("lastMove"));

            string newDesktop = Ui.TempDir();
            Click(form, "buttonDesktopPath", Choose(newDesktop));
            Assert.Equal(newDesktop, XElement.Load(ConfigPath).Element("desktopPath").Value);
            // After the desktop changes, kept.txt from the old desktop is no longer in keep.
            Assert.Empty(Saved("keep"));
            Directory.Delete(newDestination);
            Directory.Delete(newDesktop);
        }

        /// <summary>Answers a folder browser with the given folder.</summary>
        private static Action<Form> Choose(string folder)
        {
            // The form shown for the folder browser holds its FolderBrowserDialog in a field named
            // owner. SelectedPath is set there, and DialogResult OK closes the form as though the
            // user had chosen the folder.
            return dialog =>
            {
                Ui.Field<FolderBrowserDialog>(dialog, "owner").SelectedPath = folder;
                dialog.DialogResult = DialogResult.OK;
            };
        }

        [Fact]
        public void PinnedItemsAreHiddenAndNeverSwept()
        {
            string kept = Item("kept.txt"), pin = Item("pin.txt");
            // pin.txt starts out in keep, not in fix.
            WriteConfig(new[] { kept, pin });
            Form1 form = Open();
            CheckBox hide = Ui.Find<CheckBox>(form, "checkBoxHide");
            Ui.Answering(() => hide.Checked = false);
            // With hide unchecked the list shows checkboxes, and a checked item is one to pin.
            Assert.True(Ui.Find<ListView>(form, "listViewFiles").CheckBoxes);
            Items(form)["pin.txt"].Checked = true;

            // Turning hide back on moves checked items from keep to fix and drops them from the
            // list; the message counts the items newly hidden.
            Assert.Equal(new[] { "1 unhidden items were hidden!\n" }, Ui.Answering(() => hide.Checked = true));
            Assert.Equal(new[] { pin }, Saved("fix"));
            Assert.DoesNotContain(pin, Saved("keep"));
            Assert.False(Items(form).ContainsKey("pin.txt"));

            Ui.Find<Button>(form, "buttonSelectAll").PerformClick();
            Click(form, "buttonMove");
            // A fixed item stays on the desktop even with everything selected and swept.
            Assert.True(File.Exists(pin));

            Ui.Answering(() => hide.Checked = false);
            Assert.True(Items(form)["pin.txt"].Checked);
            Items(form)["pin.txt"].Checked = false;
            // An unchecked item that was hidden goes back from fix to keep when hide is turned on
            // again.
            Assert.Equal(new[] { "1 hidden items were unhidden!\n" }, Ui.Answering(() => hide.Checked = true));
            Assert.Empty(Saved("fix"));
            Assert.Contains(pin, Saved("keep"));
        }

        [Fact]
        public void SilentStartCreatesTheConfigAndExits()
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // The config sits beside the program's assembly, which is where the separate process
            // looks for it.
            string program = typeof(Form1).Assembly.Location, config = Path.Combine(Path.GetDirectoryName(program), "DesktopClean.xml");
            File.Delete(config);
            // UseShellExecute false starts mono directly, with the quoted program path and the
            // "silent" argument.
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" silent") { UseShellExecute = false });

            // WaitForExit returns false if the process is still running after 60 seconds, so a
            // start that never exits fails here.
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), XElement.Load(config).Element("desktopPath").Value);
            File.Delete(config);
        }

        [Fact]
        public void CopyDataMessageSweepsToTheGivenDestination()
        {
            WriteConfig(new[] { Item("kept.txt") });
            Item("new.txt");
            Form1 form = Open();
            string target = Ui.TempDir();

            // Without a sender window there is nobody to reply to, and nothing is swept.
            Assert.Empty(Ui.Answering(() => Deliver(form, IntPtr.Zero, target)));
            // new.txt is still on the desktop after the first delivery.
            Assert.True(File.Exists(Path.Combine(desktop, "new.txt")));

            // Any non-zero dwData counts as a sender window to reply to.
            List<string> messages = Ui.Answering(() => Deliver(form, (IntPtr)1, target));

            Assert.Equal(new[] { "1 items were moved!\n" }, messages);
            // The sweep target from the message is copied into the destination box.
            Assert.Equal(target, Ui.Find<TextBox>(form, "destinationPath").Text);
            Assert.True(File.Exists(Path.Combine(target, "new.txt")));
            Directory.Delete(target, true);
        }

        private static void Deliver(Form1 form, IntPtr sender, string destinationFolder)
        {
            // cbData is the string length plus one; for a target "/tmp/abc" that is 9.
            Form1.CopyDataStruct data = new Form1.CopyDataStruct { dwData = sender, lpData = destinationFolder, cbData = destinationFolder.Length + 1 };
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            try
            {
                // The memory is fresh, so there is no old structure to free (false).
                Marshal.StructureToPtr(data, pointer, false);
                Message message = Message.Create(form.Handle, Form1.WM_COPYDATA, IntPtr.Zero, pointer);
                // WndProc is called directly and synchronously, so the pointer is still valid
                // while it runs; the finally block frees it afterwards.
                Ui.Call(form, "WndProc", message);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }
    
        private static List<string> RunFastSweep()
        {
            // Type.GetType loads FastSweep's Program by assembly-qualified name and Ui.Call runs
            // its Main, recording the messages; GetType returns null if that assembly cannot be
            // loaded.
            return Ui.Answering(() => Ui.Call(Type.GetType("FastSweep.Program, FastSweep"), "Main"));
        }

        [Fact]
        public void FastSweepMovesUnkeptItemsAndRestoreUndoesIt()
        {
            string kept = Item("kept.txt"), pinned = Item("pinned.txt");
            Item("new.txt");
            WriteConfig(new[] { kept }, new[] { pinned });

            // Only new.txt moves, because kept.txt is in keep and pinned.txt is in fix.
            Assert.Equal(new[] { "1 items were moved!\n" }, RunFastSweep());
            Assert.True(File.Exists(Path.Combine(destination, "new.txt")));
            Assert.True(File.Exists(pinned));
            Assert.Equal(new[] { kept }, Saved("keep"));
            // FastSweep leaves keep as it was and records the moved name in lastMove.
            Assert.Equal(new[] { "new.txt" }, Saved("lastMove"));

            Form1 form = Open();
            Ui.Find<Panel>(form, "panelRestore").Visible = true;
            // A Form1 opened afterwards restores what FastSweep moved, through the shared config.
            Assert.Equal(new[] { "1 items were moved back to Desktop!" }, Click(form, "buttonRestoreLastMove"));
        }

        [Fact]
        public void ItemsThatCollideInTheDestinationStayWholeOnTheDesktop()
        {
            // The destination already holds "same.txt" and a folder "photos" with a file "a" in it,
            // where the desktop's "photos" has a folder "a".
            Directory.CreateDirectory(Path.Combine(destination, "photos"));
            // The destination's photos/a is a file, while the desktop's photos/a is a folder.
            File.WriteAllText(Path.Combine(destination, "photos", "a"), "");
            File.WriteAllText(Path.Combine(destination, "same.txt"), "");
            Directory.CreateDirectory(Path.Combine(desktop, "photos", "a"));
            // photos/a/b is written only after its folders exist on the desktop.
            string photo = Item(Path.Combine("photos", "a", "b")), same = Item("same.txt"), kept = Item("kept.txt");
            Item("new.txt");
            WriteConfig(new[] { kept });

            List<string> messages = RunFastSweep();

            // The first two messages concern the two colliding items, photos and same.txt; only
            // new.txt moves.
            Assert.Equal(new[] { "1 items were moved!\n" }, messages.Skip(2));
            // photos/a/b stays on the desktop, so the colliding folder is not partly moved.
            Assert.True(File.Exists(photo));
            Assert.True(File.Exists(same));
            Assert.Equal(new[] { "new.txt" }, Saved("lastMove"));

            Click(Open(), "buttonMove");
            // Form1's own sweep leaves the colliding folder whole as well.
            Assert.True(File.Exists(photo));
        }

        [Fact]
        public void FastSweepReportsABrokenConfigAndMovesNothing()
        {
            Item("new.txt");
            // The root element is never closed, so the XML cannot be parsed.
            File.WriteAllText(ConfigPath, "<root><desktopPath>" + desktop + "</desktopPath>");

            Assert.Single(RunFastSweep());
            // A single message is shown and new.txt stays on the desktop.
            Assert.True(File.Exists(Path.Combine(desktop, "new.txt")));
        }
    }
}
