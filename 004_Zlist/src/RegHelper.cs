/*
 * Keeps the program's settings as string values under the local machine key
 * Software\Dorvivia\Zlist. CheckRegTreeExistance tests that both levels of that path exist, and
 * FirstTime, PutRegistryValue and GetRegValues each build on it, so reads and writes only reach
 * values once CreateRegistryTree has made the tree. Creation reports its failures to the user in a
 * message box, while the other methods turn a missing tree into false or null.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Zlist
{
    class RegHelper
    {


        #region Variables
        //this class is a helper class that centralizes all registry related activities


        const string RegLevel1 = "Dorvivia";
        /// <summary>
        /// Every method joins these two constants into the path Software\RegLevel1\RegLevel2 under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        const string RegLevel2 = "Zlist";
     

        #endregion



        #region funcions

        /// <summary>
        /// A tree with only the first level counts as first time, since the existence check needs
        /// both levels.
        /// </summary>
        public static bool  FirstTime() // return true if its first time
        {
            bool fpath = CheckRegTreeExistance();
            if (fpath) return false;            
            return true;
            
        }

        public static bool CreateRegistryTree()
        {
            try {
                RegistryKey k;
                RegistryKey kind;
                k = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1, true);
                if (k != null)
                {
                    k.Close();
                    // The second level is opened read-only just to test whether it exists; only
                    // when it is absent is the parent reopened writable to create it.
                    kind = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1 + "\\" + RegLevel2);
                    if (kind == null)
                    {
                        // Registry key names are case-insensitive, so "SOFTWARE" here names the
                        // same key as "Software" above.
                        kind = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + RegLevel1, true);
                        kind.CreateSubKey(RegLevel2).Close();
                    }
                    // In the creation branch this closes the reopened parent rather than the new
                    // subkey, which was already closed.
                    kind.Close();
                }
                else
                {
                    // Neither level exists, so the first level is created under SOFTWARE and the
                    // second under it.
                    k = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                    kind = k.CreateSubKey(RegLevel1);
                    k.Close();
                    kind.CreateSubKey(RegLevel2).Close();
                    kind.Close();
                }
                return true;
           }
            catch (Exception ex)
            {
                string ErrorMessage =string.Empty;
                // Exact type comparison means subclasses of these exceptions fall through to the
                // generic message.
                if (ex.GetType() == typeof(ArgumentNullException))
                    ErrorMessage = "An Error Occurred while performing a registry Operation \r\n";
                else if (ex.GetType() == typeof(ArgumentException))
                    ErrorMessage = "An Error Occurred while performing a registry Operation";
                else if (ex.GetType() == typeof(ObjectDisposedException))
                    ErrorMessage = "An Error Occurred while performing a registry Operation \r\n Object was disposed" + ((ObjectDisposedException)ex).Message + " "+ ((ObjectDisposedException)ex).ObjectName;
                else if (ex.GetType() == typeof(System.Security.SecurityException))
                    ErrorMessage = "An Error Occurred while performing a registry Operation Due to Security reasons \r\n" + ((System.Security.SecurityException)ex).Message;
                else if (ex.GetType() == typeof(UnauthorizedAccessException))
                    ErrorMessage = "An Error Occurred while Performing a registry Operation, As system does not have adequate permission to perform Operation";
                else
                    ErrorMessage = "An Unprecedented Error occurred while Performing Registry operations \r\n" + ex.GetType().ToString() + "\r\n" + ex.Message;
                // The caller only receives false; the details reach the user through this dialog.
                MessageBox.Show(ErrorMessage, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
        }

        

        public static bool PutRegistryValue(string Key, string value)
        {
            // A missing tree is not created here; the call returns false and writes nothing.
            if (CheckRegTreeExistance())
            {
                RegistryKey k = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1 + "\\" + RegLevel2,true);
                if (k != null)
                {
                    // A string value is stored as a registry string and replaces any value already
                    // under that name.
                    k.SetValue(Key, value);
                    k.Close();
                }
                return true;
            }
            else
                return false;
        }

        public static bool CheckRegTreeExistance()//true if the registry tree exists
        {
            try
            {               
                RegistryKey k = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1);
                if (k == null)
                {                    
                    return false;
                }
                k.Close();
                k = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1 + "\\" + RegLevel2);
                if (k == null)
                {                    
                    return false;
                }
                k.Close();
                return true;
            }
            catch
            {
                // Any error, such as lacking read access, reads as a missing tree, which FirstTime
                // then treats as a first run.
                return false;
            }
        }

        public static string GetRegValues(string Key)
        {
            try
            {

                if (CheckRegTreeExistance())
                {
                    RegistryKey k = Registry.LocalMachine.OpenSubKey("Software\\" + RegLevel1 + "\\" + RegLevel2);
                    if (k != null)
                    {
                        // An absent name yields the default "1", so GetRegValues("x") on a fresh
                        // tree returns "1"; null comes only from a missing tree or an error.
                        object o = k.GetValue(Key, "1");
                        k.Close();
                        return o.ToString();
                    }
                }
                return null;
            }
            catch (Exception )
            {
                return null;
            }
        }        



        #endregion







    }
}
