/*
 * Keeps a file-based trial license in the system folder: GenerateActivationCode writes a
 * request/activation code file and two dated files, and the other License methods read them back
 * to report codes, trial state and remaining days. GenerateActivationCode has to run first. The
 * code readers call it again with zero trial days whenever the code file is missing or malformed,
 * and that also rewrites both date files to today. Day counting uses the first and last lines of
 * the date-history file, and UpdateNumberOfDaysLeft appends lines to it. All license state lives
 * in these files and in static fields.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Resources;
namespace ExMenuItem
{
    internal class License
    {
        public static bool licensedUser= false;
       public static bool GenerateActivationCode(int trialdays)
        {
            try
            {
                // Builds the TrialMaker from a registry file beside the executable and a file in
                // the system folder. Only its two code getters are used here. Any exception from
                // them or from the file writes below reaches the catch and yields false.
                SoftwareLocker.TrialMaker tm = new SoftwareLocker.TrialMaker("FileTest", Application.StartupPath + @"\RegFile.reg", Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\TMSetp.dbf", "Test", trialdays, 25000000, @"745");
                //get Request code
                string RequestCode = tm.getRequestCode();
                //get Activation Code
                string ActivationCode = tm.getActivationCode();
                //save both activation code and request code in external file 
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg");
                }
                // Deleting and then calling CreateText leaves the code file with exactly two
                // lines, request then activation, which both readers require through their Length
                // == 2 check.
                StreamWriter s = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg");
                s.WriteLine(RequestCode);
                s.WriteLine(ActivationCode);
                s.Close();
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
                }
                // The date-history file starts with a single line holding today's date.
                // GetNumberofdaysLeft counts from this first line, so every regeneration restarts
                // the trial from today.
                StreamWriter s1= File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
                s1.WriteLine(DateTime.Today.ToShortDateString());
                s1.Close();
                // create a file with date of access.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\ZZ12256FF.cfg"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\ZZ12256FF.cfg");
                }
                // The access file gets the same date. UpdateNumberOfDaysLeft later compares its
                // creation and last-write dates.
                StreamWriter s2 = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\ZZ12256FF.cfg");
                s2.WriteLine(DateTime.Today.ToShortDateString());
                s2.Close();
                return true;
            }
            catch(Exception)
            {
                MessageBox.Show("Error Occured While Generating License.This May Happen because you have been attempt to modify registry to gain fraud license.please contact your software provider", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
           

        }
        /// <summary>
        /// Returns line one of the code file. If the file is missing or does not hold exactly two
        /// lines, it regenerates all files and returns null, so a caller has to call again to get a
        /// value.
        /// </summary>
        public static string GetRequestCode()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg"))
            {
                string[] str = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg");
                if (str.Length == 2)
                {
                    return str[0].ToString();
                }
                else
                {
                    License.GenerateActivationCode(0);

                    return null;
                }
               
            }
            else
            {
                License.GenerateActivationCode(0);
                return null;
            }
        }
        /// <summary>
        /// Works like GetRequestCode but returns line two, the activation code, with the same
        /// regenerate-and-return-null path.
        /// </summary>
        public static string GetActivationCode()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg"))
            {
                string[] str = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg");
                if (str.Length == 2)
                {
                    return str[1].ToString();
                }
                else
                {
                    License.GenerateActivationCode(0);
                    return null;
                }

            }
            else
            {
                License.GenerateActivationCode(0);
                return null;
            }
        }
        public static string Activationcd;
        public static string Productcd;

        /// <summary>
        /// True only when both the code file and the date-history file exist; the access file is
        /// not checked.
        /// </summary>
        public static bool CheckActivationCodeGenerated()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\A00256FF.cfg"))
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Counts a fixed 14 days from the first line, whatever trialdays was passed at generation.
        /// For example, a first line ten days ago and a last line not in the future give 14 - 10 =
        /// 4; after the trial ends the result goes negative. It returns 0 when the last line is
        /// later than today, when the file is missing, or when a line does not parse (after showing
        /// the exception).
        /// </summary>
        public static int GetNumberofdaysLeft()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg"))
            {
                string[] accesstimes = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
               
                try
                {
                    DateTime dt1 = Convert.ToDateTime(accesstimes[0]);// to get date of the first access.
                    DateTime accesst = Convert.ToDateTime(accesstimes[accesstimes.Length - 1]);//to get last access by this program
                    // A negative gap means the clock now reads earlier than the last recorded
                    // access.
                    if ((DateTime.Today.Date - accesst.Date).Days < 0)
                    {
                        //this happen when some user has deliberately changed the system time.
                        return 0;
                    }
                    else
                    {
                        return ((dt1.AddDays(14) - DateTime.Today.Date).Days);
                    }
                    
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return 0;
                }
            }
            else
            {

                return 0;
            }
        }
        public static int daysleft;
        /// <summary>
        /// Appends to the date-history file and returns true when it wrote a line or when the last
        /// entry lies in the future. It returns false when the last entry is today, when the file
        /// is missing, or when anything throws.
        /// </summary>
        public static bool UpdateNumberOfDaysLeft()
        {
           
            try
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg"))
                {
                    
                    string[] accesstimes = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
                   
                    DateTime accesst = Convert.ToDateTime(accesstimes[accesstimes.Length - 1]);
                    // check whether the access file has been modified since it was created.
                    FileInfo s = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\ZZ12256FF.cfg");
                    // Compares date parts only. If the access file was last written on a different
                    // day than it was created, a date 14 days past the last entry is appended.
                    // That future last line makes GetNumberofdaysLeft return 0 until today catches
                    // up.
                    if(s.CreationTime.ToShortDateString()!=s.LastWriteTime.ToShortDateString())
                    {
                        StreamWriter s1 = File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
                        s1.WriteLine(accesst.AddDays(14).ToShortDateString());
                        s1.Close();
                        return true;

                    }

                    // Compares short-date strings; when they differ, the DateTime comparison below
                    // decides whether the last entry is in the past or the future.
                    if (accesst.Date.ToShortDateString() != DateTime.Today.Date.ToShortDateString())
                    {
                        if (accesst.Date.Date < DateTime.Today.Date)
                        {
                            // Today becomes the new last line and the reference for the next clock
                            // check.
                            StreamWriter s1 = File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\B012256FF.cfg");
                            s1.WriteLine(DateTime.Today.ToShortDateString());
                            s1.Close();
                            return true;

                        }
                        else
                        {
                            return true;
                        }
                        
                    }
             
                    

                }
                else
                {
                    return false;
                }
                // Reached when the last entry equals today, so nothing is appended.
                return false;
               
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Licensed status depends only on whether this file exists in the system folder; the
        /// result is also stored in licensedUser.
        /// </summary>
        public static bool CheckLicensedUser()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\C253698CFG.cfg"))
            {

                licensedUser = true;
                return true;
               
            }
            else
            {
                licensedUser = false;
                return false;
            }
        }

      
    }
    /// <summary>
    /// Static trial flag that starts true, and a day count that starts at zero.
    /// </summary>
    internal class Version
    {
        public static bool Istrial=true;
        public static int leftdays;

    }

   
}
