/*
 * Tests the registry setup, the note settings and the transparent-capable text box. Each RegHelper
 * test starts and ends without the vendor branch under the local machine key, so the first-run
 * state is the same every time. The Ui helper's assembly attribute turns off test parallelization,
 * so these tests never touch that shared branch at the same time. The error-path test uses
 * Ui.Answering to capture and dismiss the message box that would otherwise block the test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Microsoft.Win32;
using TinyNotePad;
using Zlist;
using Xunit;

namespace DesktopSuite.Tests
{
    /// <summary>RegHelper on the local-machine branch Dorvivia\Zlist, removed after each test.</summary>
    public class RegHelperTests : IDisposable
    {
        /// <summary>
        /// Clearing here as well means a branch left by an interrupted earlier run cannot make
        /// FirstTime report false.
        /// </summary>
        public RegHelperTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The false argument stops the call from throwing when the branch is already gone,
            // which is the usual case in the constructor.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dorvivia", false);
        }

        [Fact]
        public void WithoutTheTreeItIsAFirstRunAndNothingIsReadOrWritten()
        {
            Assert.True(RegHelper.FirstTime());
            Assert.False(RegHelper.PutRegistryValue("List", "Groceries"));
            // Without the tree, reads give null. Once the tree exists, a value that was never set
            // reads as "1" instead.
            Assert.Null(RegHelper.GetRegValues("List"));
        }

        [Fact]
        public void CreatedTreeTakesValuesAndAnswersOneForAMissingValue()
        {
            Assert.True(RegHelper.CreateRegistryTree());
            Assert.False(RegHelper.FirstTime());

            Assert.True(RegHelper.PutRegistryValue("List", "Groceries"));
            Assert.Equal("Groceries", RegHelper.GetRegValues("List"));
            Assert.Equal("1", RegHelper.GetRegValues("NeverSet"));
        }

        [Fact]
        public void AnExistingVendorBranchGetsOnlyTheProductBranch()
        {
            // A value already stored on the vendor key shows that FirstTime checks the product
            // branch, not just the vendor key. It also shows that CreateRegistryTree keeps the
            // values already on that key.
            Registry.LocalMachine.CreateSubKey(@"Software\Dorvivia").SetValue("Kept", "yes");
            Assert.True(RegHelper.FirstTime());

            Assert.True(RegHelper.CreateRegistryTree());

            Assert.True(RegHelper.CheckRegTreeExistance());
            Assert.Equal("yes", Registry.LocalMachine.OpenSubKey(@"Software\Dorvivia").GetValue("Kept"));
        }

        [Fact]
        public void AFailingRegistryOperationShowsTheErrorBoxAndAnswersFalse()
        {
            // A plain file where Mono's machine store keeps the vendor key's folder makes CreateSubKey fail.
            string blocker = Path.Combine(Path.GetDirectoryName(RuntimeEnvironment.SystemConfigurationFile), "..", "registry", "LocalMachine", "software", "dorvivia");
            File.WriteAllText(blocker, "");
            try
            {
                // Starting at true means the assertion can only pass if CreateRegistryTree
                // actually returned false.
                bool created = true;
                // The message box is recorded by its text and answered with Cancel, so the modal
                // window cannot hang the test.
                List<string> messages = Ui.Answering(() => created = RegHelper.CreateRegistryTree());

                Assert.False(created);
                Assert.StartsWith("An Unprecedented Error occurred while Performing Registry operations", Assert.Single(messages));
            }
            finally
            {
                // Removing the file in finally lets Dispose and later tests create the branch
                // again.
                File.Delete(blocker);
            }
        }
    }

    public class TinyNotePadTests
    {
        [Fact]
        public void DefaultSettingsHoldTheColoursAndAnEmpty11PointNote()
        {
            SerilizeSettings settings = new SerilizeSettings();

            Assert.True(settings.showdatetime);
            Assert.Equal(Color.FromArgb(107, 133, 220), settings.bgtitle);
            Assert.Equal(Color.FromArgb(235, 235, 150), settings.bgtext);
            Assert.StartsWith(@"{\rtf1", settings.note);
            // RTF gives font size in half-points, so \fs22 is an 11-point note.
            Assert.Contains(@"\fs22", settings.note);
        }

        [Fact]
        public void SettingsSurviveSerializationUnderTheirNamedKeys()
        {
            SerilizeSettings settings = new SerilizeSettings { showdatetime = false, bgtitle = Color.Red, note = "note" };
            SerializationInfo info = new SerializationInfo(typeof(SerilizeSettings), new FormatterConverter());
            // Reading the SerializationInfo directly checks the stored key names apart from the
            // formatter round trip.
            settings.GetObjectData(info, new StreamingContext());
            Assert.Equal(false, info.GetValue("ShowDateTime", typeof(bool)));
            Assert.Equal(Color.Red, info.GetValue("TitleBgColor", typeof(Color)));

            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, settings);
            stream.Position = 0;
            SerilizeSettings restored = (SerilizeSettings)new BinaryFormatter().Deserialize(stream);

            Assert.False(restored.showdatetime);
            Assert.Equal(Color.Red, restored.bgtitle);
            // bgtext was left at its default, so this checks that default values also survive the
            // round trip.
            Assert.Equal(settings.bgtext, restored.bgtext);
            Assert.Equal("note", restored.note);
        }

        [Fact]
        public void RichTextBox1TakesATransparentBackColor()
        {
            // The stock control rejects a transparent back colour, so the next assignment only
            // succeeds because of RichTextBox1 itself.
            Assert.Throws<ArgumentException>(() => new RichTextBox().BackColor = Color.Transparent);

            RichTextBox1 box = new RichTextBox1 { BackColor = Color.Transparent };

            Assert.Equal(Color.Transparent, box.BackColor);
        }
    }
}
