/*
 * Static holder for a shared file, a path and a file name.
 */
using System.Windows.Forms;
using System.IO;

namespace ExMenuItem
{
  internal  class app_data
    {
        public static  FileInfo file;
        public static FileInfo path;
        public static string filename = "";
    }
}
