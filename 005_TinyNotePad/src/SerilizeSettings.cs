/*
 * Holds a note's saved state (a date-time flag, title and text background colours, and the RTF
 * note body) and reads and writes it through custom ISerializable keys; also defines a RichTextBox
 * that accepts a transparent background.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace TinyNotePad
{
    [Serializable]
    public class SerilizeSettings : ISerializable
    {
        public bool showdatetime;
        public Color bgtitle;
        public Color bgtext;
        public string note;

        public SerilizeSettings()
        {
            // A temporary RichTextBox turns empty text formatted as Arial 11 blue into RTF, so a
            // fresh note starts in that style.
            RichTextBox t = new RichTextBox();
            bgtext = Color.FromArgb(235, 235, 150);
            bgtitle = Color.FromArgb(107, 133, 220);
            showdatetime = true;
            t.Font = new Font("Arial", 11F, FontStyle.Regular);
            t.ForeColor = Color.Blue;
            t.Text = "";
            note = t.Rtf;
            t.Font.Dispose();
            t.Dispose();
        }

        public SerilizeSettings(SerializationInfo info, StreamingContext ctxt)
        {
            // These key names must match the ones GetObjectData writes, or the stored values
            // cannot be found.
            showdatetime = (bool)info.GetValue("ShowDateTime", typeof(bool));
            bgtext = (Color)info.GetValue("TextBgColor", typeof(Color));
            bgtitle = (Color)info.GetValue("TitleBgColor", typeof(Color));
            note = (string)info.GetValue("NoteText", typeof(string));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ShowDateTime", showdatetime);
            info.AddValue("TextBgColor", bgtext);
            info.AddValue("TitleBgColor", bgtitle);
            info.AddValue("NoteText", note);
        }
    }   // settings

    internal class RichTextBox1 : System.Windows.Forms.RichTextBox
    {
        public RichTextBox1()
        {
            // Without this style, setting a transparent BackColor on the box throws.
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
        }
    }
}
