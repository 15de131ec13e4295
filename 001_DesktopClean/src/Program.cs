/*
 * Runs a Form1 built from the command-line arguments as the program's main window.
 */
using System;
using System.Windows.Forms;
namespace DesktopClean
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.Run(new Form1(args));
		}
	}
}
