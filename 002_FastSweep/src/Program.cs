/*
 * Reads DesktopClean.xml from the startup folder and moves every entry of the configured desktop
 * folder that is not listed under keep or fix into the destination folder. Main builds the keep
 * and fix lists from numbered child elements, then calls MoveFileOrDirectory for each remaining
 * entry; that method falls back to copyDirectory plus a delete when a directory move throws. A
 * failure on one entry shows a message box and the loop goes on. The XML is rewritten only when at
 * least one item was moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using System.IO;
namespace FastSweep
{
    static class Program
    {
        /// <summary>
        /// Copies Src into Dst recursively, overwriting existing files. A separator is appended so
        /// entry names can be joined directly: Dst "D:\Out" becomes "D:\Out\", and Src file a.txt
        /// lands at "D:\Out\a.txt".
        /// </summary>
        public static void copyDirectory(string Src, string Dst)
        {
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar) Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            String[] Files = Directory.GetFileSystemEntries(Src);
            try
            {
                foreach (string Element in Files)
                {
                    // Sub directories

                    if (Directory.Exists(Element))
                        copyDirectory(Element, Dst + Path.GetFileName(Element));
                    // Files in directory
                    else
                        File.Copy(Element, Dst + Path.GetFileName(Element), true);
                }
            }catch(Exception er){
                // An exception stops copying the remaining entries of this folder; it is passed
                // on, so the caller does not delete the source tree.
                Console.WriteLine(er.ToString());
                throw;
            }
           
        }
        /// <summary>
        /// Returns 1 when Src existed as a file or directory and the move or fallback finished
        /// without throwing, and 0 when Src is neither; Main counts only the 1 results.
        /// </summary>
        public static int MoveFileOrDirectory(string Src, string Dst)
        {
            if (File.Exists(Src))
            {
                // File.Move throws if Dst already exists; Main reports it and goes on.
                File.Move(Src, Dst);
            }
            else if (Directory.Exists(Src))
            {
                try {
                    Directory.Move(Src, Dst);
                }catch(Exception er){
                    // Directory.Move fails across volumes, so the fallback copies the tree
                    // recursively and then, once all of it is copied, deletes the source.
                    copyDirectory(Src, Dst);
                    Directory.Delete(Src,true);
                    // The original move exception is only logged, and only after the fallback copy
                    // and delete both succeed.
                    Console.WriteLine(er.ToString());
                }
               
            }
            else
            {
                return 0;
            }
            return 1;
        }
        [STAThread]
        static void Main()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities named in
                // the settings file.
                doc.XmlResolver = null;
                string docfile = Application.StartupPath + "\\DesktopClean.xml";
                doc.Load(docfile);
                string Desktop = doc.SelectSingleNode("root").SelectSingleNode("desktopPath").InnerText;
                string destination = doc.SelectSingleNode("root").SelectSingleNode("destinationPath").InnerText;
                XmlNode nodekeeps = doc.SelectSingleNode("root").SelectSingleNode("keep");
                List<string> keeplist = new List<string>();
                List<string> fixlist = new List<string>();
                List<string> movedlist = new List<string>();
                int i;
                // Reads keep1, keep2, … until a lookup returns null and InnerText throws, which
                // ends the loop. Numbering must therefore be contiguous: keep1 and keep3 yields
                // only keep1. A missing keep element leaves the list empty.
                for (i = 1; i > 0; i++)
                {
                    try
                    {
                        keeplist.Add(nodekeeps.SelectSingleNode("keep" + Convert.ToString(i)).InnerText);

                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
                nodekeeps = doc.SelectSingleNode("root").SelectSingleNode("fix");
                int j;
                // Same numbered scan for fix1, fix2, …, stopping at the first gap.
                for (j = 1; j > 0; j++)
                {
                    try
                    {
                        fixlist.Add(nodekeeps.SelectSingleNode("fix" + Convert.ToString(j)).InnerText);

                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
                DirectoryInfo theFolder = new DirectoryInfo(Desktop);
                FileSystemInfo[] theSubItems = theFolder.GetFileSystemInfos();
                int moved_file = 0;
                for (int k = 0; k < theSubItems.Length; k++) //Loop through the subItems
                {
                    // Matching is an exact, case-sensitive string compare against FullName, so
                    // listed entries must be full paths written exactly as the directory listing
                    // reports them.
                    if (!keeplist.Contains(theSubItems[k].FullName) && !fixlist.Contains(theSubItems[k].FullName))
                    {
                        int x = 0;
                        try
                        {
                            // The destination path is built by joining with a backslash and the
                            // entry's last path component.
                            x = MoveFileOrDirectory(theSubItems[k].FullName, destination + "\\" + theSubItems[k].Name);
                        }
                        catch (Exception er)
                        {
                            MessageBox.Show(er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // x stays 0 when the move threw, so failed entries are neither counted nor
                        // recorded in lastMove.
                        if (x == 1)
                        {
                            movedlist.Add(theSubItems[k].Name);
                            moved_file++;
                        }


                    }
                }
                if (moved_file>0)
                {
                    MessageBox.Show(moved_file.ToString() + " items were moved!\n", "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Rebuilds the whole document as a string with every value escaped. The keep
                    // and fix entries are renumbered from 1, and lastMove holds only this run's
                    // names; for example, two moved items become move1 and move2.
                    string setNode = "<root><desktopPath>" + SecurityElement.Escape(Desktop) + "</desktopPath><destinationPath>" + SecurityElement.Escape(destination) + "</destinationPath><keep>";
                    int l;
                    for (l = 0; l < keeplist.Count; l++)
                    {
                        setNode += "<keep" + Convert.ToString(l + 1) + ">" + SecurityElement.Escape(keeplist[l]) + "</keep" + Convert.ToString(l + 1) + ">";
                    }
                    setNode += "</keep><fix>";
                    for (l = 0; l < fixlist.Count; l++)
                    {
                        setNode += "<fix" + Convert.ToString(l + 1) + ">" + SecurityElement.Escape(fixlist[l]) + "</fix" + Convert.ToString(l + 1) + ">";
                    }
                    setNode += "</fix><lastMove>";
                    for (l = 0; l < movedlist.Count; l++)
                    {
                        setNode += "<move" + Convert.ToString(l + 1) + ">" + SecurityElement.Escape(movedlist[l]) + "</move" + Convert.ToString(l + 1) + ">";
                    }
                    setNode += "</lastMove></root>";
                    // LoadXml replaces the loaded settings with the rebuilt text, and Save
                    // overwrites the original settings file.
                    doc.LoadXml(setNode);
                    doc.Save(docfile);
                }

            }
            catch(Exception er)
            {
                MessageBox.Show(er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
