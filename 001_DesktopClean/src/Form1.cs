/*
 * A Windows Forms window that moves chosen entries out of a desktop folder into a destination
 * folder, and can move the last batch back. Three lists are kept in an XML file next to the
 * executable: full paths to keep, full paths pinned ("fixed"), and the bare names moved by the
 * last sweep. The constructor loads these lists, or on failure builds defaults from the folder's
 * current contents. UpdateList rebuilds the list view from the folder and the lists, and the
 * sweep, restore and hide handlers change the lists and then call saveConfig and UpdateList in
 * that order. Another process can start a sweep by sending WM_COPYDATA with a destination path,
 * and it is answered with "refresh".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace DesktopClean
{
	public class Form1 : Form
	{
		/// <summary>
		/// Message number that WndProc handles and SendArgs sends.
		/// </summary>
		public const int WM_COPYDATA = 74;

		/// <summary>
		/// With SHGFI_SYSICONINDEX set, the return value is a handle to the system image list and
		/// psfi.iIcon receives the file's index in it.
		/// </summary>
		[DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo")]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbfileInfo, uint uFlags);

		[DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
		public static extern int SetForegroundWindow(int hWnd);

		[DllImport("User32.DLL", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Second binding of SendMessage that passes a CopyDataStruct by reference, so the
		/// marshaller lays it out in unmanaged memory for the call.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage2(int hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

		/// <summary>
		/// Flag values for the uFlags argument of SHGetFileInfo. ListViewSysImages and
		/// FileIconIndex combine SYSICONINDEX with the size flags.
		/// </summary>
		public static uint SHGFI_ICON = 256u;

		public static uint SHGFI_DISPLAYNAME = 512u;

		public static uint SHGFI_TYPENAME = 1024u;

		public static uint SHGFI_ATTRIBUTES = 2048u;

		public static uint SHGFI_ICONLOCATION = 4096u;

		public static uint SHGFI_EXETYPE = 8192u;

		public static uint SHGFI_SYSICONINDEX = 16384u;

		public static uint SHGFI_LINKOVERLAY = 32768u;

		public static uint SHGFI_SELECTED = 65536u;

		public static uint SHGFI_LARGEICON = 0u;

		public static uint SHGFI_SMALLICON = 1u;

		public static uint SHGFI_OPENICON = 2u;

		public static uint SHGFI_SHELLICONSIZE = 4u;

		public static uint SHGFI_PIDL = 8u;

		public static uint SHGFI_USEFILEATTRIBUTES = 16u;

		public static uint FILE_ATTRIBUTE_NORMAL = 128u;

		public static uint LVM_FIRST = 4096u;

		/// <summary>
		/// LVM_FIRST + 3 = 4099. LVSIL_NORMAL and LVSIL_SMALL choose which image list slot of the
		/// list view receives the handle.
		/// </summary>
		public static uint LVM_SETIMAGELIST = LVM_FIRST + 3;

		public static uint LVSIL_NORMAL = 0u;

		public static uint LVSIL_SMALL = 1u;

		private IContainer components;

		private GroupBox groupBox1;

		private Button buttonDestinationPath;

		private TextBox destinationPath;

		private Label label2;

		private Button buttonDesktopPath;

		private TextBox desktopPath;

		private Label label1;

		private Button buttonMove;

		private ListView listViewFiles;

		private GroupBox groupBox2;

		private Label label3;

		private Panel panel1;

		private Panel panel2;

		private Button buttonSelectAll;

		private Button buttonRestoreLastMove;

		private Panel panelRestore;

		private Panel panelLock;

		private CheckBox checkBoxHide;

		private CheckBox checkBoxSetting;

		private Timer timer1;

		private Label label4;

		/// <summary>
		/// Holds the most recently loaded or saved XML. saveConfig replaces its whole content.
		/// </summary>
		private XmlDocument _config = new XmlDocument();

		private string _configPath = Application.StartupPath + "\\DesktopClean.xml";

		/// <summary>
		/// Full paths of entries the user left in place. UpdateList does not preselect them.
		/// </summary>
		private List<string> _keeps = new List<string>();

		/// <summary>
		/// Full paths of pinned entries. They are left out of the list while checkBoxHide is
		/// checked, and are shown checked otherwise.
		/// </summary>
		private List<string> _fixes = new List<string>();

		/// <summary>
		/// Bare names, not paths. Restore rebuilds the paths from whatever desktopPath and
		/// destinationPath hold at that time.
		/// </summary>
		private List<string> _lastMoves = new List<string>();

		/// <summary>
		/// True only for the duration of buttonMove_Click's loop, and checked first thing in
		/// UpdateList.
		/// </summary>
		private bool _sweeping;

		/// <summary>
		/// Defaults to one empty string, so the argv[0] test in WndProc has an element when the
		/// constructor gets null.
		/// </summary>
		public string[] argv = new string[1] { "" };

		public Form1(string[] args)
		{
			InitializeComponent();
			// The image lists are attached before any item is added, so icon indexes passed to
			// Items.Add resolve.
			ListViewSysImages(listViewFiles);
			try
			{
				if (args != null)
				{
					argv = args;
				}
				// A missing file, bad XML or a missing root, desktopPath or destinationPath node
				// all throw (SelectSingleNode gives null) and land in the catch, which rebuilds
				// defaults.
				_config.Load(_configPath);
				desktopPath.Text = _config.SelectSingleNode("root").SelectSingleNode("desktopPath").InnerText;
				destinationPath.Text = _config.SelectSingleNode("root").SelectSingleNode("destinationPath").InnerText;
				XmlNode xmlNode = _config.SelectSingleNode("root").SelectSingleNode("keep");
				// Reads keep1, keep2, … until one is absent: SelectSingleNode returns null,
				// InnerText throws, and the catch breaks. With keep1 and keep2 present, two paths
				// are read and keep3 stops the loop. The fix and move loops below work the same
				// way.
				int keepNumber = 1;
				while (keepNumber > 0)
				{
					try
					{
						_keeps.Add(xmlNode.SelectSingleNode("keep" + Convert.ToString(keepNumber)).InnerText);
					}
					catch (Exception)
					{
						break;
					}
					keepNumber++;
				}
				xmlNode = _config.SelectSingleNode("root").SelectSingleNode("fix");
				int fixNumber = 1;
				while (fixNumber > 0)
				{
					try
					{
						_fixes.Add(xmlNode.SelectSingleNode("fix" + Convert.ToString(fixNumber)).InnerText);
					}
					catch (Exception)
					{
						break;
					}
					fixNumber++;
				}
				xmlNode = _config.SelectSingleNode("root").SelectSingleNode("lastMove");
				int moveNumber = 1;
				while (moveNumber > 0)
				{
					try
					{
						_lastMoves.Add(xmlNode.SelectSingleNode("move" + Convert.ToString(moveNumber)).InnerText);
					}
					catch (Exception)
					{
						break;
					}
					moveNumber++;
				}
				// With "silent" as the first argument the application is asked to exit once the
				// config is read.
				if (args != null && args.Length != 0 && args[0] == "silent")
				{
					Application.Exit();
				}
				// InitializeComponent leaves this box checked, so setting it false fires
				// checkBoxSetting_CheckedChanged, which disables the path controls.
				checkBoxSetting.Checked = false;
				if (_lastMoves.Count > 0)
				{
					buttonRestoreLastMove.Enabled = true;
				}
				else
				{
					buttonRestoreLastMove.Enabled = false;
				}
				// The box starts unchecked, so this fires checkBoxHide_CheckedChanged. With the
				// list still empty, its loop does nothing, and it then saves the config and fills
				// the list through UpdateList.
				checkBoxHide.Checked = true;
			}
			catch (Exception)
			{
				if (args != null && args.Length != 0 && args[0] == "silent")
				{
					Application.Exit();
				}
				// Defaults: empty lists, the current user's desktop, and a fixed destination path.
				_config = new XmlDocument();
				_keeps = new List<string>();
				_lastMoves = new List<string>();
				_fixes = new List<string>();
				desktopPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				destinationPath.Text = "C:\\Program Files\\zFolder\\Created Folders\\zFolder";
				checkBoxSetting.Checked = false;
				buttonRestoreLastMove.Enabled = false;
				// Every entry already in the folder becomes a keep, so nothing is preselected now.
				// Only entries that appear later are preselected.
				DirectoryInfo directoryInfo = new DirectoryInfo(desktopPath.Text);
				FileSystemInfo[] fileSystemInfos = directoryInfo.GetFileSystemInfos();
				for (int i = 0; i < fileSystemInfos.Length; i++)
				{
					_keeps.Add(fileSystemInfos[i].FullName);
				}
				// Writing the file here means the next start takes the load path instead of this
				// one.
				saveConfig();
				UpdateList();
			}
			listViewFiles.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls. panelLock, panelRestore and label4 start hidden, and Form1_Resize
		/// shows them when the window is maximized.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			groupBox1 = new System.Windows.Forms.GroupBox();
			checkBoxSetting = new System.Windows.Forms.CheckBox();
			buttonDestinationPath = new System.Windows.Forms.Button();
			destinationPath = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			buttonDesktopPath = new System.Windows.Forms.Button();
			desktopPath = new System.Windows.Forms.TextBox();
			label1 = new System.Windows.Forms.Label();
			buttonMove = new System.Windows.Forms.Button();
			listViewFiles = new System.Windows.Forms.ListView();
			groupBox2 = new System.Windows.Forms.GroupBox();
			panel2 = new System.Windows.Forms.Panel();
			buttonSelectAll = new System.Windows.Forms.Button();
			label3 = new System.Windows.Forms.Label();
			panelLock = new System.Windows.Forms.Panel();
			checkBoxHide = new System.Windows.Forms.CheckBox();
			panel1 = new System.Windows.Forms.Panel();
			label4 = new System.Windows.Forms.Label();
			panelRestore = new System.Windows.Forms.Panel();
			buttonRestoreLastMove = new System.Windows.Forms.Button();
			timer1 = new System.Windows.Forms.Timer(components);
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			panel2.SuspendLayout();
			panelLock.SuspendLayout();
			panel1.SuspendLayout();
			panelRestore.SuspendLayout();
			base.SuspendLayout();
			groupBox1.Controls.Add(checkBoxSetting);
			groupBox1.Controls.Add(buttonDestinationPath);
			groupBox1.Controls.Add(destinationPath);
			groupBox1.Controls.Add(label2);
			groupBox1.Controls.Add(buttonDesktopPath);
			groupBox1.Controls.Add(desktopPath);
			groupBox1.Controls.Add(label1);
			groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
			groupBox1.Location = new System.Drawing.Point(0, 0);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(471, 87);
			groupBox1.TabIndex = 9;
			groupBox1.TabStop = false;
			groupBox1.Text = "Step 1";
			checkBoxSetting.AutoSize = true;
			checkBoxSetting.Checked = true;
			checkBoxSetting.CheckState = System.Windows.Forms.CheckState.Checked;
			checkBoxSetting.Location = new System.Drawing.Point(453, 67);
			checkBoxSetting.Name = "checkBoxSetting";
			checkBoxSetting.Size = new System.Drawing.Size(15, 14);
			checkBoxSetting.TabIndex = 6;
			checkBoxSetting.UseVisualStyleBackColor = true;
			checkBoxSetting.CheckedChanged += new System.EventHandler(checkBoxSetting_CheckedChanged);
			buttonDestinationPath.Location = new System.Drawing.Point(385, 53);
			buttonDestinationPath.Name = "buttonDestinationPath";
			buttonDestinationPath.Size = new System.Drawing.Size(53, 21);
			buttonDestinationPath.TabIndex = 5;
			buttonDestinationPath.Text = "Browse";
			buttonDestinationPath.UseVisualStyleBackColor = true;
			buttonDestinationPath.Click += new System.EventHandler(buttonDestinationPath_Click);
			destinationPath.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			destinationPath.Location = new System.Drawing.Point(110, 53);
			destinationPath.Name = "destinationPath";
			destinationPath.ReadOnly = true;
			destinationPath.Size = new System.Drawing.Size(269, 21);
			destinationPath.TabIndex = 4;
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(6, 56);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(107, 12);
			label2.TabIndex = 3;
			label2.Text = "Destination Path:";
			buttonDesktopPath.Location = new System.Drawing.Point(385, 20);
			buttonDesktopPath.Name = "buttonDesktopPath";
			buttonDesktopPath.Size = new System.Drawing.Size(53, 23);
			buttonDesktopPath.TabIndex = 2;
			buttonDesktopPath.Text = "Browse";
			buttonDesktopPath.UseVisualStyleBackColor = true;
			buttonDesktopPath.Click += new System.EventHandler(buttonDesktopPath_Click);
			desktopPath.BackColor = System.Drawing.SystemColors.ControlLightLight;
			desktopPath.Location = new System.Drawing.Point(110, 22);
			desktopPath.Name = "desktopPath";
			desktopPath.ReadOnly = true;
			desktopPath.Size = new System.Drawing.Size(269, 21);
			desktopPath.TabIndex = 1;
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(6, 24);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(83, 12);
			label1.TabIndex = 0;
			label1.Text = "Desktop Path:";
			buttonMove.Location = new System.Drawing.Point(190, 6);
			buttonMove.Name = "buttonMove";
			buttonMove.Size = new System.Drawing.Size(93, 22);
			buttonMove.TabIndex = 10;
			buttonMove.Text = "Sweep";
			buttonMove.UseVisualStyleBackColor = true;
			buttonMove.Click += new System.EventHandler(buttonMove_Click);
			listViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			listViewFiles.HideSelection = false;
			listViewFiles.Location = new System.Drawing.Point(3, 47);
			listViewFiles.Name = "listViewFiles";
			listViewFiles.Size = new System.Drawing.Size(465, 253);
			listViewFiles.TabIndex = 11;
			listViewFiles.UseCompatibleStateImageBehavior = false;
			listViewFiles.View = System.Windows.Forms.View.List;
			listViewFiles.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(listViewFiles_ItemChecked);
			listViewFiles.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(listViewFiles_ItemSelectionChanged);
			groupBox2.Controls.Add(listViewFiles);
			groupBox2.Controls.Add(panel2);
			groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			groupBox2.Location = new System.Drawing.Point(0, 87);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new System.Drawing.Size(471, 303);
			groupBox2.TabIndex = 12;
			groupBox2.TabStop = false;
			groupBox2.Text = "Step 2";
			panel2.Controls.Add(buttonSelectAll);
			panel2.Controls.Add(label3);
			panel2.Controls.Add(panelLock);
			panel2.Dock = System.Windows.Forms.DockStyle.Top;
			panel2.Location = new System.Drawing.Point(3, 17);
			panel2.Name = "panel2";
			panel2.Size = new System.Drawing.Size(465, 30);
			panel2.TabIndex = 12;
			buttonSelectAll.Location = new System.Drawing.Point(227, 3);
			buttonSelectAll.Name = "buttonSelectAll";
			buttonSelectAll.Size = new System.Drawing.Size(100, 21);
			buttonSelectAll.TabIndex = 1;
			buttonSelectAll.Text = "Select All";
			buttonSelectAll.UseVisualStyleBackColor = true;
			buttonSelectAll.Click += new System.EventHandler(buttonSelectAll_Click);
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(6, 7);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(215, 12);
			label3.TabIndex = 0;
			label3.Text = "Select/Unselect some items to move:";
			panelLock.Controls.Add(checkBoxHide);
			panelLock.Dock = System.Windows.Forms.DockStyle.Right;
			panelLock.Location = new System.Drawing.Point(333, 0);
			panelLock.Name = "panelLock";
			panelLock.Size = new System.Drawing.Size(132, 30);
			panelLock.TabIndex = 7;
			panelLock.Visible = false;
			checkBoxHide.AutoSize = true;
			checkBoxHide.Location = new System.Drawing.Point(19, 6);
			checkBoxHide.Name = "checkBoxHide";
			checkBoxHide.Size = new System.Drawing.Size(120, 16);
			checkBoxHide.TabIndex = 0;
			checkBoxHide.Text = "Hide Fixed Items";
			checkBoxHide.UseVisualStyleBackColor = true;
			checkBoxHide.CheckedChanged += new System.EventHandler(checkBoxHide_CheckedChanged);
			panel1.Controls.Add(label4);
			panel1.Controls.Add(panelRestore);
			panel1.Controls.Add(buttonMove);
			panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			panel1.Location = new System.Drawing.Point(0, 390);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(471, 33);
			panel1.TabIndex = 13;
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(43, 3);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(317, 12);
			label4.TabIndex = 13;
			label4.Text = "Use CTRL key to select or un-select individual items";
			label4.Visible = false;
			panelRestore.Controls.Add(buttonRestoreLastMove);
			panelRestore.Dock = System.Windows.Forms.DockStyle.Right;
			panelRestore.Location = new System.Drawing.Point(289, 0);
			panelRestore.Name = "panelRestore";
			panelRestore.Size = new System.Drawing.Size(182, 33);
			panelRestore.TabIndex = 12;
			panelRestore.Visible = false;
			buttonRestoreLastMove.Location = new System.Drawing.Point(15, 6);
			buttonRestoreLastMove.Name = "buttonRestoreLastMove";
			buttonRestoreLastMove.Size = new System.Drawing.Size(134, 22);
			buttonRestoreLastMove.TabIndex = 11;
			buttonRestoreLastMove.Text = "Restore Last Sweep";
			buttonRestoreLastMove.UseVisualStyleBackColor = true;
			buttonRestoreLastMove.Click += new System.EventHandler(buttonRestoreLastMove_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(471, 423);
			base.Controls.Add(groupBox2);
			base.Controls.Add(panel1);
			base.Controls.Add(groupBox1);
			base.Name = "Form1";
			Text = "DesktopSweeper";
			base.Activated += new System.EventHandler(Form1_Activated);
			base.Resize += new System.EventHandler(Form1_Resize);
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			panel2.ResumeLayout(false);
			panel2.PerformLayout();
			panelLock.ResumeLayout(false);
			panelLock.PerformLayout();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			panelRestore.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Asks for the system image lists with an empty path and hands the large and small handles
		/// to the list view. Item image indexes are therefore system icon indexes.
		/// </summary>
		public void ListViewSysImages(ListView AListView)
		{
			SHFILEINFO psfi = default(SHFILEINFO);
			IntPtr imageList = SHGetFileInfo("", 0u, ref psfi, Marshal.SizeOf(psfi), SHGFI_SHELLICONSIZE | SHGFI_SYSICONINDEX | SHGFI_LARGEICON);
			SendMessage(AListView.Handle, LVM_SETIMAGELIST, (IntPtr)LVSIL_NORMAL, imageList);
			imageList = SHGetFileInfo("", 0u, ref psfi, Marshal.SizeOf(psfi), SHGFI_SHELLICONSIZE | SHGFI_SYSICONINDEX | SHGFI_SMALLICON);
			SendMessage(AListView.Handle, LVM_SETIMAGELIST, (IntPtr)LVSIL_SMALL, imageList);
		}

		/// <summary>
		/// Returns the file's index in the same system image list that ListViewSysImages attached.
		/// </summary>
		public int FileIconIndex(string AFileName)
		{
			SHFILEINFO psfi = default(SHFILEINFO);
			SHGetFileInfo(AFileName, 0u, ref psfi, Marshal.SizeOf(psfi), SHGFI_SYSICONINDEX);
			return psfi.iIcon;
		}

		private void UpdateList()
		{
			if (_sweeping)
			{
				return;
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(desktopPath.Text);
			FileSystemInfo[] fileSystemInfos = directoryInfo.GetFileSystemInfos();
			listViewFiles.Items.Clear();
			// Check boxes appear only when pinned entries are shown, and a check mark there means
			// "pinned".
			listViewFiles.CheckBoxes = !checkBoxHide.Checked;
			// The image lists are attached again on every rebuild.
			ListViewSysImages(listViewFiles);
			// itemIndex indexes the items actually added, since hidden pinned entries are skipped and i
			// and itemIndex can differ.
			int itemIndex = 0;
			for (int i = 0; i < fileSystemInfos.Length; i++)
			{
				if (checkBoxHide.Checked && _fixes.Contains(fileSystemInfos[i].FullName))
				{
					continue;
				}
				listViewFiles.Items.Add(fileSystemInfos[i].Name, FileIconIndex(fileSystemInfos[i].FullName));
				// An entry is preselected when it is neither kept nor pinned, but only if at least
				// one list is non-empty. Example: _keeps={A}, _fixes={}, folder holds A and B, so
				// only B is selected. With both lists empty, nothing is selected.
				if (_keeps.Count + _fixes.Count > 0 && !_keeps.Contains(fileSystemInfos[i].FullName) && !_fixes.Contains(fileSystemInfos[i].FullName))
				{
					listViewFiles.Items[itemIndex].Selected = true;
				}
				if (!checkBoxHide.Checked && _fixes.Contains(fileSystemInfos[i].FullName))
				{
					listViewFiles.Items[itemIndex].Checked = true;
				}
				itemIndex++;
			}
			listViewFiles.Focus();
		}

		/// <summary>
		/// A new desktop folder clears all three lists, since their entries belong to the old
		/// folder.
		/// </summary>
		private void buttonDesktopPath_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.SelectedPath = desktopPath.Text;
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK && desktopPath.Text != folderBrowserDialog.SelectedPath)
			{
				desktopPath.Text = folderBrowserDialog.SelectedPath;
				_lastMoves.Clear();
				_keeps.Clear();
				_fixes.Clear();
				buttonRestoreLastMove.Enabled = false;
				saveConfig();
				UpdateList();
			}
			listViewFiles.Focus();
		}

		/// <summary>
		/// A new destination clears only _lastMoves, because restore reads its sources from
		/// destinationPath. Keeps and fixes stay.
		/// </summary>
		private void buttonDestinationPath_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK && destinationPath.Text != folderBrowserDialog.SelectedPath)
			{
				destinationPath.Text = folderBrowserDialog.SelectedPath;
				_lastMoves.Clear();
				buttonRestoreLastMove.Enabled = false;
				saveConfig();
				buttonMove.Enabled = true;
			}
			listViewFiles.Focus();
		}

		/// <summary>
		/// Builds numbered elements keep1..N, fix1..N and move1..N, which the constructor's loops
		/// read back, escaping each value with SecurityElement.Escape. LoadXml parses the text
		/// before Save, so text that fails to parse throws before the file is written.
		/// </summary>
		private void saveConfig()
		{
			string text = "<root><desktopPath>" + SecurityElement.Escape(desktopPath.Text) + "</desktopPath><destinationPath>" + SecurityElement.Escape(destinationPath.Text) + "</destinationPath><keep>";
			for (int i = 0; i < _keeps.Count; i++)
			{
				text += "<keep" + Convert.ToString(i + 1) + ">" + SecurityElement.Escape(_keeps[i]) + "</keep" + Convert.ToString(i + 1) + ">";
			}
			text += "</keep><fix>";
			for (int j = 0; j < _fixes.Count; j++)
			{
				text += "<fix" + Convert.ToString(j + 1) + ">" + SecurityElement.Escape(_fixes[j]) + "</fix" + Convert.ToString(j + 1) + ">";
			}
			text += "</fix><lastMove>";
			for (int k = 0; k < _lastMoves.Count; k++)
			{
				text += "<move" + Convert.ToString(k + 1) + ">" + SecurityElement.Escape(_lastMoves[k]) + "</move" + Convert.ToString(k + 1) + ">";
			}
			text += "</lastMove></root>";
			_config.LoadXml(text);
			_config.Save(_configPath);
		}

		public static void copyDirectory(string Src, string Dst)
		{
			// A trailing separator is added so that later concatenations form child paths: Dst
			// "D:\x" becomes "D:\x\", and child "a.txt" maps to "D:\x\a.txt".
			if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
			{
				Dst += Path.DirectorySeparatorChar;
			}
			if (!Directory.Exists(Dst))
			{
				Directory.CreateDirectory(Dst);
			}
			string[] fileSystemEntries = Directory.GetFileSystemEntries(Src);
			try
			{
				foreach (string text in fileSystemEntries)
				{
					if (Directory.Exists(text))
					{
						copyDirectory(text, Dst + Path.GetFileName(text));
					}
					else
					{
						// Files that already exist are overwritten. Any exception stops copying
						// the remaining entries of this folder; it is logged and passed on, so
						// the caller does not delete the source.
						File.Copy(text, Dst + Path.GetFileName(text), overwrite: true);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Returns 1 after moving a file or folder and 0 when Src does not exist. Exceptions from
		/// File.Move or the copy fallback reach the caller.
		/// </summary>
		private int MoveFileOrDirectory(string Src, string Dst)
		{
			if (File.Exists(Src))
			{
				// File.Move with two arguments throws if Dst already exists.
				File.Move(Src, Dst);
			}
			else
			{
				if (!Directory.Exists(Src))
				{
					return 0;
				}
				try
				{
					// Directory.Move cannot cross volumes. The fallback copies the tree and then
					// deletes the source recursively, once the whole tree is copied.
					Directory.Move(Src, Dst);
				}
				catch (Exception ex)
				{
					copyDirectory(Src, Dst);
					Directory.Delete(Src, recursive: true);
					// The error from Directory.Move is only logged, and only after the copy and
					// delete have succeeded.
					Console.WriteLine(ex.ToString());
				}
			}
			return 1;
		}

		/// <summary>
		/// Moves selected items. Unselected items are recorded as keeps or fixes according to the
		/// hide mode and their check marks.
		/// </summary>
		private void buttonMove_Click(object sender, EventArgs e)
		{
			buttonMove.Enabled = false;
			// Cleared before moving, so restore covers only this sweep.
			_lastMoves.Clear();
			buttonRestoreLastMove.Enabled = false;
			int moved = 0;
			int hidden = 0;
			int unhidden = 0;
			_sweeping = true;
			try
			{
				// Walks the list from the last item back to the first. Application.DoEvents can
				// run other handlers in between; UpdateList leaves the list alone until the loop
				// ends.
				int index = listViewFiles.Items.Count;
				while (index-- > 0)
				{
					Application.DoEvents();
					if (listViewFiles.Items[index] == null)
					{
						continue;
					}
					if (listViewFiles.Items[index].Selected)
					{
						Console.WriteLine(listViewFiles.Items[index].ToString());
						// Paths are rebuilt as desktopPath + Path.DirectorySeparatorChar + item text, so they must match
						// the FullName strings stored in _keeps and _fixes exactly, including case
						// and separators.
						if (_keeps.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
						{
							// A moved entry no longer belongs on the keep list.
							_keeps.Remove(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
						}
						// A selected pinned entry (possible only in shown mode) is unpinned and
						// counted as unhidden.
						if (!checkBoxHide.Checked && _fixes.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
						{
							_fixes.Remove(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
							unhidden++;
						}
						try
						{
							// The source is joined with Path.DirectorySeparatorChar and the
							// destination with a literal backslash. Only the item text is recorded
							// for restore.
							if (MoveFileOrDirectory(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text, destinationPath.Text + "\\" + listViewFiles.Items[index].Text) == 1)
							{
								_lastMoves.Add(listViewFiles.Items[index].Text);
								buttonRestoreLastMove.Enabled = true;
								moved++;
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.ToString());
							MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						continue;
					}
					// In hide mode pinned entries are not in the list, so every unselected visible
					// entry becomes a keep.
					if (checkBoxHide.Checked && !_keeps.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
					{
						_keeps.Add(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
					}
					// In shown mode the check mark decides. An unchecked entry C not yet kept is
					// added to _keeps. A checked entry D not yet pinned is added to _fixes
					// (hidden++). An unchecked entry that was pinned is unpinned (unhidden++).
					if (!checkBoxHide.Checked)
					{
						if (!listViewFiles.Items[index].Checked && !_keeps.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
						{
							_keeps.Add(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
						}
						if (listViewFiles.Items[index].Checked && !_fixes.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
						{
							_fixes.Add(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
							hidden++;
						}
						if (!listViewFiles.Items[index].Checked && _fixes.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text))
						{
							_fixes.Remove(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[index].Text);
							unhidden++;
						}
					}
				}
			}
			catch (Exception ex2)
			{
				MessageBox.Show(ex2.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// Cleared before UpdateList so that the rebuild actually runs.
			_sweeping = false;
			saveConfig();
			UpdateList();
			// Shows a summary only if something changed. For example, 2 moved and 1 hidden gives
			// two lines.
			if (moved + unhidden + hidden > 0)
			{
				string text = "";
				if (moved > 0)
				{
					text = text + moved + " items were moved!\n";
				}
				if (unhidden > 0)
				{
					text = text + unhidden + " hidden items were unhidden!\n";
				}
				if (hidden > 0)
				{
					text = text + hidden + " unhidden items were hidden!\n";
				}
				MessageBox.Show(text, "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			buttonMove.Enabled = true;
		}

		private void buttonRestoreLastMove_Click(object sender, EventArgs e)
		{
			buttonRestoreLastMove.Enabled = false;
			int restored = 0;
			for (int i = 0; i < _lastMoves.Count; i++)
			{
				// Adds up the return values, so items that are already gone from the destination
				// are not counted as restored. An item that cannot move back stays where it is.
				try
				{
					// Each name is joined with "\\" to the current destination and desktop
					// folders.
					restored += MoveFileOrDirectory(destinationPath.Text + "\\" + _lastMoves[i], desktopPath.Text + "\\" + _lastMoves[i]);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			// Cleared even if some moves failed, so failed items are not offered again.
			_lastMoves.Clear();
			saveConfig();
			UpdateList();
			MessageBox.Show(restored + " items were moved back to Desktop!", "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			listViewFiles.Focus();
		}

		private void buttonSelectAll_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < listViewFiles.Items.Count; i++)
			{
				// In shown mode, checked (pinned) items are skipped so Select All does not sweep
				// them.
				if (checkBoxHide.Checked || !listViewFiles.Items[i].Checked)
				{
					listViewFiles.Items[i].Selected = true;
				}
			}
			listViewFiles.Focus();
		}

		/// <summary>
		/// Every activation maximizes the window and rebuilds the list, picking up entries that
		/// appeared while it was inactive.
		/// </summary>
		private void Form1_Activated(object sender, EventArgs e)
		{
			base.WindowState = FormWindowState.Maximized;
			UpdateList();
		}

		private void checkBoxSetting_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxSetting.Checked)
			{
				desktopPath.Enabled = true;
				buttonDesktopPath.Enabled = true;
				destinationPath.Enabled = true;
				buttonDestinationPath.Enabled = true;
			}
			else
			{
				desktopPath.Enabled = false;
				buttonDesktopPath.Enabled = false;
				destinationPath.Enabled = false;
				buttonDestinationPath.Enabled = false;
			}
			listViewFiles.Focus();
		}

		private void Form1_Resize(object sender, EventArgs e)
		{
			if (base.WindowState == FormWindowState.Maximized)
			{
				// Places label4 80 pixels left of the panel's midpoint. For a panel spanning
				// 0..471, Left = 235 - 80 = 155.
				label4.Left = (panel1.Left + panel1.Right) / 2 - 80;
				label4.Visible = true;
				panelRestore.Visible = true;
				panelLock.Visible = true;
			}
			else
			{
				panelRestore.Visible = false;
				label4.Visible = false;
				panelLock.Visible = false;
			}
			listViewFiles.Focus();
		}

		/// <summary>
		/// Runs on every toggle, and reads the list before UpdateList rebuilds it. On checking, the
		/// items still carry their shown-mode check marks: checked ones are pinned and removed from
		/// keeps, and unchecked pinned ones are unpinned and kept. On unchecking, the loop skips
		/// every item and only the save and rebuild happen.
		/// </summary>
		private void checkBoxHide_CheckedChanged(object sender, EventArgs e)
		{
			buttonMove.Enabled = false;
			int hidden = 0;
			int unhidden = 0;
			try
			{
				for (int i = 0; i < listViewFiles.Items.Count; i++)
				{
					if (listViewFiles.Items[i].Selected || !checkBoxHide.Checked)
					{
						continue;
					}
					if (listViewFiles.Items[i].Checked && !_fixes.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text))
					{
						_fixes.Add(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text);
						if (_keeps.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text))
						{
							_keeps.Remove(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text);
						}
						hidden++;
					}
					if (!listViewFiles.Items[i].Checked && _fixes.Contains(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text))
					{
						_fixes.Remove(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text);
						_keeps.Add(desktopPath.Text + Path.DirectorySeparatorChar + listViewFiles.Items[i].Text);
						unhidden++;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// The rebuild then drops the pinned entries from view, or shows them checked.
			saveConfig();
			UpdateList();
			if (unhidden + hidden > 0)
			{
				string text = "";
				if (unhidden > 0)
				{
					text = text + unhidden + " hidden items were unhidden!\n";
				}
				if (hidden > 0)
				{
					text = text + hidden + " unhidden items were hidden!\n";
				}
				MessageBox.Show(text, "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			buttonMove.Enabled = true;
			listViewFiles.Focus();
		}

		private void listViewFiles_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Selecting and checking exclude each other: selecting clears the check mark here, and
			// checking clears the selection in the handler below. A swept item therefore cannot
			// also be pinned.
			if (e.Item.Selected && listViewFiles.CheckBoxes)
			{
				e.Item.Checked = false;
			}
		}

		private void listViewFiles_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (e.Item.Checked)
			{
				e.Item.Selected = false;
			}
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
			default:
				base.WndProc(ref m);
				break;
			case WM_COPYDATA:
			{
				// The sender puts its own window handle in dwData, as SendArgs does, and the
				// destination path in lpData.
				CopyDataStruct copyDataStruct = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));
				// A zero dwData skips the sweep, and only the exit test below runs.
				if (copyDataStruct.dwData != IntPtr.Zero)
				{
					try
					{
						// The received path becomes the destination, a full sweep runs, and
						// "refresh" is sent back to the sender's handle, even after an error.
						destinationPath.Text = copyDataStruct.lpData;
						SetForegroundWindow((int)Process.GetCurrentProcess().MainWindowHandle);
						buttonMove_Click(null, null);
						SendArgs(copyDataStruct.dwData, "refresh");
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.ToString());
						SendArgs(copyDataStruct.dwData, "refresh");
					}
				}
				// When started with "exit" as the first argument, the application exits after any
				// WM_COPYDATA.
				if (argv.Length > 0 && argv[0] == "exit")
				{
					Application.Exit();
				}
				break;
			}
			}
		}

		/// <summary>
		/// Puts this process's main window handle in dwData and the string in lpData, marshalled as
		/// an ANSI pointer. cbData counts the bytes plus one for the terminating null: "refresh" is
		/// 7 bytes, so cbData is 8. Returns true whatever SendMessage does.
		/// </summary>
		public static bool SendArgs(IntPtr targetHWnd, string args)
		{
			CopyDataStruct copyDataStruct = default(CopyDataStruct);
			byte[] bytes = Encoding.Default.GetBytes(args);
			copyDataStruct.dwData = Process.GetCurrentProcess().MainWindowHandle;
			copyDataStruct.lpData = args;
			copyDataStruct.cbData = bytes.Length + 1;
			SetForegroundWindow((int)targetHWnd);
			// SendMessage blocks until the target window has handled the message.
			SendMessage2((int)targetHWnd, WM_COPYDATA, 0, ref copyDataStruct);
			return true;
		}

		/// <summary>
		/// Field order follows the Win32 COPYDATASTRUCT: dwData, cbData, lpData. Here dwData
		/// carries a window handle.
		/// </summary>
		public struct CopyDataStruct
		{
			public IntPtr dwData;

			public int cbData;

			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

		/// <summary>
		/// Receives SHGetFileInfo output. Only iIcon is read, and Marshal.SizeOf of this layout is
		/// passed as the buffer size.
		/// </summary>
		public struct SHFILEINFO
		{
			public IntPtr hIcon;

			public int iIcon;

			public int dwAttributes;

			public string szDisplayName;

			public string szTypeName;
		}
	}
}
