/*
 * Writes a default SerilizeSettings to a temp file with BinaryFormatter, reads it back and prints
 * four of its fields. Then it gives a RichTextBox1 a transparent background and prints the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TinyNotePad
{
    /// <summary>
    /// Saves the default settings with BinaryFormatter, reads them back and prints them, then gives
    /// a RichTextBox1 a transparent background.
    /// </summary>
    static class Example
    {
        /// <summary>
        /// Controls are created on this thread, so it runs as the single-threaded apartment that
        /// Windows Forms expects.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string file = Path.Combine(Path.GetTempPath(), "TinyNotePad.settings");
            BinaryFormatter formatter = new BinaryFormatter();
            // File.Create overwrites a settings file left by an earlier run.
            using (FileStream stream = File.Create(file))
            {
                formatter.Serialize(stream, new SerilizeSettings());
            }
            SerilizeSettings settings;
            using (FileStream stream = File.OpenRead(file))
            {
                // Deserialize returns object; the cast throws InvalidCastException if the file
                // holds a different type.
                settings = (SerilizeSettings)formatter.Deserialize(stream);
            }
            Console.WriteLine("showdatetime: " + settings.showdatetime);
            Console.WriteLine("bgtitle: " + settings.bgtitle);
            Console.WriteLine("bgtext: " + settings.bgtext);
            Console.WriteLine("note: " + settings.note);

            RichTextBox1 box = new RichTextBox1();
            // A Control throws ArgumentException on a transparent BackColor unless its style
            // supports one; this line needs RichTextBox1 to accept it.
            box.BackColor = Color.Transparent;
            Console.WriteLine("RichTextBox1.BackColor: " + box.BackColor);
        }
    }
}
