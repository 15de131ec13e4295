/*
 * Adds a zFolder entry to the Explorer context menu of shortcuts and of all files, and handles
 * that entry when the shell runs the program with the chosen file. With exactly one argument, Main
 * checks the license or trial days, then opens or offers to create a folder named after that file
 * under Created Folders next to the executable. With any other argument count it runs an invisible
 * form whose tray icon carries the menu. On load the form refuses a second running copy, writes
 * the startup value and the context menu keys, and registers Shift+Z as a global hotkey that
 * replays Shift+F10 and z. The hotkeyID field is the shared state that tells every hotkey method
 * whether a registration is live.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;


namespace ExMenuItem
{
  /// <summary>
  /// The attribute demands unrestricted registry access for the class, on top of the narrower write
  /// demands made in CheckSecurity.
  /// </summary>
  [RegistryPermissionAttribute(SecurityAction.Demand, Unrestricted=true)]
  public class MenuItem : System.Windows.Forms.Form {
	  /// <summary>
	  /// Fills lpszLongPath with the long form of a path and returns its length; cchBuffer is the
	  /// buffer capacity in characters, which Main passes as 256.
	  /// </summary>
	  [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    public static extern int GetLongPathName(
    [MarshalAs(UnmanagedType.LPTStr)]
    string lpszShortPath,
    [MarshalAs(UnmanagedType.LPTStr)]
    StringBuilder lpszLongPath,
    int cchBuffer);
    
    #region Declarations
    /// <summary>
    /// Shell verb key for shortcut files, whose default value becomes the menu text, paired with
    /// its command key, whose default value is the command line.
    /// </summary>
    private const string MenuName  = @"lnkfile\shell\NewMenuOption";
    public const string Command    = @"lnkfile\shell\NewMenuOption\command";
    
    /// <summary>
    /// The same pair under the asterisk key, which applies the verb to every file type.
    /// </summary>
    private const string MenuName2 = @"*\shell\NewMenuOption";
    public const string Command2   = @"*\shell\NewMenuOption\command";

    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.Button btnAddMenu;
    private System.Windows.Forms.Button btnRemoveMenu;
    private System.Windows.Forms.Button btnExit;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.ComponentModel.IContainer components;
    private NotifyIcon notifyIcon1;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem toolStripMenuItem1;
    private ToolStripMenuItem loadAtStarupToolStripMenuItem;
    private ToolStripMenuItem shiftZOnOffToolStripMenuItem;

    /// <summary>
    /// Modifier flags for RegisterHotKey, combined with bitwise OR; for example MOD_CONTROL |
    /// MOD_SHIFT is 6. Only MOD_SHIFT is used here.
    /// </summary>
    const int MOD_ALT = 1;
    const int MOD_CONTROL = 2;
    const int MOD_SHIFT = 4;
    const int MOD_WIN = 8;
    /// <summary>
    /// Atom from GlobalAddAtom used as the hotkey id; zero means no hotkey is registered, and the
    /// menu toggle and UnregisterGlobalHotKey rely on that.
    /// </summary>
    short hotkeyID = 0;
    #endregion
    #region Calls to win32 library
    /// <summary>
    /// Returns zero on failure; with SetLastError the cause can be read through
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32", SetLastError=true)]
    private static extern int RegisterHotKey(
      IntPtr hwnd, // handle to window
      int id, // hot key identifier
      int fsModifiers, // key-modifier options
      int vk // virtual-key code
       );

    [DllImport("user32", SetLastError=true)]
    private static extern int UnregisterHotKey(
      IntPtr hwnd, // handle to window
      int id // hot key identifier
     );

    /// <summary>
    /// Returns a nonzero atom for the string, or zero on failure; the atom serves as the hotkey id.
    /// </summary>
    [DllImport("kernel32", SetLastError=true)]
    private static extern short GlobalAddAtom(
      string 	lpString 	// atom name string
      );

    [DllImport("kernel32", SetLastError=true)]
    private static extern short GlobalDeleteAtom(
      short nAtom 	// atom to be deleted
      );
    #endregion
    #region Main
    [STAThread]
    private static void Main(string[] args) 
    {
      if(!License.CheckActivationCodeGenerated()) //if activation code is not generated...
      {
        if (License.GenerateActivationCode(14)) //try to generate the activation code
        {
          //GenerateActivationCode is Successful
          License.Activationcd = License.GetActivationCode(); //return the activation code
          License.Productcd = License.GetRequestCode(); //return the request code
      	  License.daysleft = License.GetNumberofdaysLeft(); //return number of days left
         }
      }
      else
      {
        if(!License.CheckLicensedUser())
        {

            License.Activationcd = License.GetActivationCode(); //return the activation code
            License.Productcd = License.GetRequestCode(); //return the request code
          	License.daysleft = License.GetNumberofdaysLeft(); //return number of days left
        }

      }

      // Exactly one argument means a launch from the context menu entry, whose command line ends
      // in %1. Any other count starts the tray form.
      if(args.Length == 1)
      {

              // Licensed users go straight to the folder handling; others must first pass the
              // trial day count. Exceptions are caught only in the trial branch.
              if (License.licensedUser)
              {
                   string filename = args[0];
                   StringBuilder builder = new StringBuilder(256); 
                   int length = 256; 
                   // Expands 8.3 short names so that FileInfo.Name matches the long name used for
                   // the folder. The buffer holds 256 characters; a longer path, or a failed
                   // call, keeps the name as given.
                   GetLongPathName(filename, builder, length);
                   app_data.filename = builder.Length > 0 ? builder.ToString() : filename;
                   // Clears the chosen file's attributes, such as read-only or hidden, before it
                   // is wrapped in FileInfo.
                   File.SetAttributes(app_data.filename, FileAttributes.Normal);
                   app_data.file = new FileInfo(app_data.filename);
                   // path is the executable, whose folder anchors Created Folders.
                   app_data.path = new FileInfo(Application.ExecutablePath);


                   // The name is lowered so Sweep.LNK also matches; that shortcut launches
                   // DesktopClean.exe from the executable's folder instead of a folder.
                   if (app_data.file.Name.ToLower() == "sweep.lnk")
                   {
                       System.Diagnostics.Process.Start(Path.GetDirectoryName(Application.ExecutablePath) + "\\DesktopClean.exe");
                       return;
                   }

                   // Names without [] map to a folder of the same name: for C:\x\Notes.lnk the
                   // folder is Created Folders\Notes.lnk beside the executable. If it exists it is
                   // opened through the shell, otherwise Confirmation_Create is shown.
                   if (!app_data.filename.Contains("[]"))
                   {
                       if (!Directory.Exists(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name))
                       {
                           Confirmation_Create confirmation = new Confirmation_Create();
                           confirmation.ShowDialog();
                       }
                       else
                       {
                           System.Diagnostics.Process.Start(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name);
                       }
                       return;

                   }
                   else
                   {

                       // With [] present, the folder name is the file name with every [] removed,
                       // so Work[].lnk gives Created Folders\Work.lnk. A missing folder shows
                       // Confirmation2 instead.
                       if (Directory.Exists(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name.Replace("[]", "")))
                       {
                           System.Diagnostics.Process.Start(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name.Replace("[]", ""));
                       }
                       else
                       {
                           Confirmation2 confirmation = new Confirmation2();
                           confirmation.ShowDialog();
                       }



                   }

                   return;
              }
              else
            {
             try
             {

              // Updates the stored day count; the value read in the condition below then decides
              // between handling the file and showing the registration wizard.
              License.UpdateNumberOfDaysLeft();
              License.GetNumberofdaysLeft();

              if(License.GetNumberofdaysLeft() > 0)
              {
            
                   // Same handling as the licensed branch, except the case without [] does not
                   // return early; both cases run on to the end of Main.
                   string filename = args[0];
                   StringBuilder builder = new StringBuilder(256); 
                   int length = 256; 
                   GetLongPathName(filename, builder, length);
                   app_data.filename = builder.Length > 0 ? builder.ToString() : filename;
                   File.SetAttributes(app_data.filename, FileAttributes.Normal);
                   app_data.file = new FileInfo(app_data.filename);
                   app_data.path = new FileInfo(Application.ExecutablePath);

                   if (app_data.file.Name.ToLower() == "sweep.lnk")
                   {
                       System.Diagnostics.Process.Start(Path.GetDirectoryName(Application.ExecutablePath) + "\\DesktopClean.exe");

                       return;
                   }

                   if (!app_data.filename.Contains("[]"))
                   {
                       if (!Directory.Exists(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name))
                       {
                           Confirmation_Create confirmation = new Confirmation_Create();
                           confirmation.ShowDialog();
                       }
                       else
                       {
                           System.Diagnostics.Process.Start(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name);
                       }
                       

                   }
                  else
                  {

                       if (Directory.Exists(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name.Replace("[]", "")))
                       {
                           System.Diagnostics.Process.Start(app_data.path.DirectoryName + "\\Created Folders\\" + app_data.file.Name.Replace("[]", ""));
                       }
                       else
                       {
                           Confirmation2 confirmation = new Confirmation2();
                           confirmation.ShowDialog();
                       }



                  }

              }
              else //show license window
              {
                // With no trial days left the file is not handled; the wizard is shown modally and
                // Main then ends.
                RegistrationWizard r = new RegistrationWizard();
                r.ShowDialog();
              }

             }
             catch (Exception ex)
             {
                // Any exception in the trial branch, such as a missing file in SetAttributes, is
                // shown in full in a message box.
                MessageBox.Show(ex.ToString());
             }

             }

      }
       else
        Application.Run(new MenuItem());
    }
    #endregion
    /// <summary>
    /// Registers the hotkey on this form's window so WndProc receives it. The atom name is the
    /// thread id as eight hex digits plus the form Name, so thread 420 gives 000001A4MenuItem. Any
    /// failure is swallowed and the catch undoes partial work, so callers learn the outcome only
    /// from hotkeyID being nonzero.
    /// </summary>
    private void RegisterGlobalHotKey(Keys hotkey, int modifiers) {
      try {
        string atomName;
        atomName = AppDomain.GetCurrentThreadId().ToString("X8") + this.Name;
        hotkeyID = GlobalAddAtom(atomName);
        if (hotkeyID == 0)
          throw new Exception("Unable to generate unique hotkey ID. Error code: "+Marshal.GetLastWin32Error().ToString());

        if (RegisterHotKey(this.Handle, hotkeyID, modifiers, (int)hotkey)==0)
          throw new Exception("Unable to register hotkey. Error code: "+Marshal.GetLastWin32Error().ToString());
      }
      catch (Exception) {
        UnregisterGlobalHotKey();
      }
    }

    /// <summary>
    /// A second call does nothing because of the zero check. This matters because closing the form,
    /// the Remove item and the toggle can all call it.
    /// </summary>
    private void UnregisterGlobalHotKey() {
      if (hotkeyID != 0) {
        UnregisterHotKey(this.Handle, hotkeyID);
        GlobalDeleteAtom(hotkeyID);
        hotkeyID = 0;
      }
    }

    protected override void WndProc(ref Message m)   //  intercept messages destined for the HWND of form so shift + z will function on desktop
    {
      base.WndProc(ref m);
      // base.WndProc runs first. On message 0x0312 it sends Shift+F10 and then z to the active
      // window; Shift+F10 opens the selected item's context menu, where the added entry's text is
      // zFolder.
      if (m.Msg == 0x0312) {
        SendKeys.Send("+{F10}{z}");
      }
    }
    #region Form code
    public MenuItem()
    {
      InitializeComponent();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Creates both verb keys under HKEY_CLASSES_ROOT, first for shortcuts and then for all files,
    /// each with menu text zFolder and command line "&lt;assembly path&gt; %1". CreateSubKey also
    /// opens existing keys, so running this again only rewrites the values. The first pair is
    /// closed before the variables are reused, so the finally closes only the second pair. Failures
    /// appear in a message box and leave the buttons unchanged.
    /// </summary>
    private void btnAddMenu_Click(object sender, System.EventArgs e)
    {
      RegistryKey regkey1 = null;
      RegistryKey regkey2 = null;    
      
      try
      {
        
        string appLocation = Assembly.GetExecutingAssembly().Location+" %1";

        regkey1 = Registry.ClassesRoot.CreateSubKey(MenuName);
        if(regkey1!=null)
          regkey1.SetValue("", "zFolder");
        regkey2 = Registry.ClassesRoot.CreateSubKey(Command);
        if(regkey2!=null)
          regkey2.SetValue("", appLocation);
        if(regkey1!=null)
          regkey1.Close();
        if(regkey2!=null)
          regkey2.Close();

        regkey1 = Registry.ClassesRoot.CreateSubKey(MenuName2);
        if(regkey1!=null)
          regkey1.SetValue("", "zFolder");
        regkey2 = Registry.ClassesRoot.CreateSubKey(Command2);
        if(regkey2!=null)
          regkey2.SetValue("", appLocation);

        btnAddMenu.Enabled    = false;
        btnRemoveMenu.Enabled = true;
      }
      catch(Exception err)
      {
        MessageBox.Show(this, err.ToString());
      }
      finally
      {
        if(regkey1!=null)
          regkey1.Close();
        if(regkey2!=null)
          regkey2.Close();
      }
    }

    /// <summary>
    /// Removes the hotkey first, then the four keys, each command key before its verb key because
    /// DeleteSubKey throws while a key still has subkeys. Each key is opened only to test that it
    /// exists and is closed before deletion, so missing keys are skipped.
    /// </summary>
    private void btnRemoveMenu_Click(object sender, System.EventArgs e)
    {
      
      UnregisterGlobalHotKey();

      try
      {
        RegistryKey regkey;
        regkey = Registry.ClassesRoot.OpenSubKey(Command);
        if(regkey!=null)
        {
          regkey.Close();
          Registry.ClassesRoot.DeleteSubKey(Command);
        }
        regkey = Registry.ClassesRoot.OpenSubKey(MenuName);
        if(regkey!=null)
        {
          regkey.Close();
          Registry.ClassesRoot.DeleteSubKey(MenuName);
        }
        regkey = Registry.ClassesRoot.OpenSubKey(Command2);
        if(regkey!=null)
        {
          regkey.Close();
          Registry.ClassesRoot.DeleteSubKey(Command2);
        }
        regkey = Registry.ClassesRoot.OpenSubKey(MenuName2);
        if(regkey!=null)
        {
          regkey.Close();
          Registry.ClassesRoot.DeleteSubKey(MenuName2);
        }
        btnAddMenu.Enabled    = true;
        btnRemoveMenu.Enabled = false;
      }
      catch(Exception err)
      {
        MessageBox.Show(this, err.ToString());
      }
    }


    private void formMenuItem_OnLoad(object sender, System.EventArgs e)
    {
		int count = 0;
		Process[] processlist = Process.GetProcesses();

		foreach(Process process in processlist)
		{
			// Every process whose name, with dots removed, contains zFolder (case-sensitive) is
			// counted, including this one, so a count above one means another copy is running.
			if(process.ProcessName.Replace(".","").Contains("zFolder"))
			{
				count++;
			}
		}

		if(count>1)
		{
			MessageBox.Show("zFolder is Already Running");
			Application.Exit ();
			return;
		}
		// The balloon shows for 3000 ms. The startup item is unchecked at load, so the call that
		// follows always writes the Run value and checks the item.
		notifyIcon1.ShowBalloonTip(3000);
        loadAtStarupToolStripMenuItem_Click(sender, e);
        // Checked here because the hotkey is registered on the next line, and unchecked again if
        // that fails; the menu toggle relies on Checked matching the registration.
        shiftZOnOffToolStripMenuItem.Checked = true;

        RegisterGlobalHotKey(Keys.Z, MOD_SHIFT);
        shiftZOnOffToolStripMenuItem.Checked = hotkeyID != 0;



      // Always writes the context menu keys on load, then reads them back. txtName gets the verb
      // key's default value, and Remove is enabled only when that text is nonempty; otherwise the
      // box shows TEST ITEM and Add is enabled again.
      btnAddMenu_Click(sender,e);
     
      RegistryKey regkey = null;
      RegistryKey regkey2 = null;

      try
      {
        // Throws SecurityException when write access to the four keys is denied; it lands in the
        // first catch with its own error box.
        CheckSecurity();
        
        btnAddMenu.Enabled    = false;
        
        regkey = Registry.ClassesRoot.OpenSubKey(MenuName, false);

        if(regkey!=null)
          txtName.Text = (string)regkey.GetValue("");
        
        regkey2 = Registry.ClassesRoot.OpenSubKey(Command, false);
        
        btnRemoveMenu.Enabled = txtName.Text.Length > 0;
        
        if (! btnRemoveMenu.Enabled)
        {
          txtName.Text     = "TEST ITEM";
          btnAddMenu.Enabled = true;
        }
      }
      catch(System.Security.SecurityException sex)
      {
        MessageBox.Show(this, "A security exception has occurred: "
          + Environment.NewLine + Environment.NewLine + sex, 
          "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      catch(Exception err)
      {
        MessageBox.Show(this, err.ToString());
      }
      finally
      {
        if(regkey!=null)
          regkey.Close();
        if(regkey2!=null)
          regkey2.Close();
      }
    }

    /// <summary>
    /// Builds two RegistryPermission demands, each covering a verb key and its command key under
    /// HKEY_CLASSES_ROOT. Demand throws SecurityException if write permission is lacking for any
    /// listed path.
    /// </summary>
    private void CheckSecurity()
    {
      RegistryPermission perm = new RegistryPermission(RegistryPermissionAccess.Write,  
        @"HKEY_CLASSES_ROOT\" + MenuName);
      perm.AddPathList(RegistryPermissionAccess.Write, @"HKEY_CLASSES_ROOT\" + Command); 
      perm.Demand();

      perm = new RegistryPermission(RegistryPermissionAccess.Write,  
        @"HKEY_CLASSES_ROOT\" + MenuName2);
      perm.AddPathList(RegistryPermissionAccess.Write, @"HKEY_CLASSES_ROOT\" + Command2); 
      perm.Demand();
    }

    /// <summary>
    /// When Remove is enabled, removes the context menu keys and the hotkey, passing nulls because
    /// that handler ignores its arguments. It then closes the form, which ends Application.Run.
    /// </summary>
    private void btnExit_Click(object sender, System.EventArgs e)
    {
      if(btnRemoveMenu.Enabled)
        btnRemoveMenu_Click(null,null);
      
      this.Close();
    }
    #endregion
    #region Windows Form Designer generated code
    /// <summary>
    /// Opacity 0 and ShowInTaskbar false keep the form unseen, so the tray icon and its menu are
    /// the visible interface. Neither toggle item sets Checked, so both start unchecked, which the
    /// load handler relies on.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MenuItem));
      this.txtName = new System.Windows.Forms.TextBox();
      this.btnAddMenu = new System.Windows.Forms.Button();
      this.btnRemoveMenu = new System.Windows.Forms.Button();
      this.btnExit = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.loadAtStarupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.shiftZOnOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // txtName
      // 
      this.txtName.Location = new System.Drawing.Point(103, 6);
      this.txtName.Name = "txtName";
      this.txtName.Size = new System.Drawing.Size(198, 20);
      this.txtName.TabIndex = 1;
      // 
      // btnAddMenu
      // 
      this.btnAddMenu.Location = new System.Drawing.Point(307, 4);
      this.btnAddMenu.Name = "btnAddMenu";
      this.btnAddMenu.Size = new System.Drawing.Size(96, 23);
      this.btnAddMenu.TabIndex = 2;
      this.btnAddMenu.Text = "Insert item";
      this.btnAddMenu.Click += new System.EventHandler(this.btnAddMenu_Click);
      // 
      // btnRemoveMenu
      // 
      this.btnRemoveMenu.Location = new System.Drawing.Point(103, 40);
      this.btnRemoveMenu.Name = "btnRemoveMenu";
      this.btnRemoveMenu.Size = new System.Drawing.Size(96, 23);
      this.btnRemoveMenu.TabIndex = 4;
      this.btnRemoveMenu.Text = "Remove item";
      this.btnRemoveMenu.Click += new System.EventHandler(this.btnRemoveMenu_Click);
      // 
      // btnExit
      // 
      this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnExit.Location = new System.Drawing.Point(205, 40);
      this.btnExit.Name = "btnExit";
      this.btnExit.Size = new System.Drawing.Size(96, 23);
      this.btnExit.TabIndex = 5;
      this.btnExit.Text = "Exit";
      this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(85, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Menuitem name:";
      // 
      // groupBox1
      // 
      this.groupBox1.Location = new System.Drawing.Point(-15, 32);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(444, 2);
      this.groupBox1.TabIndex = 3;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "groupBox1";
      // 
      // notifyIcon1
      // 
      this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
      this.notifyIcon1.BalloonTipText = "ZFolder Is Running";
      this.notifyIcon1.BalloonTipTitle = "ZFolder Service";
      this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
      this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
      this.notifyIcon1.Text = "ZFolder";
      this.notifyIcon1.Visible = true;
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem,
            this.toolStripMenuItem1,
            this.loadAtStarupToolStripMenuItem,
            this.shiftZOnOffToolStripMenuItem});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(160, 92);
      this.contextMenuStrip1.Opened += new System.EventHandler(this.contextMenuStrip1_Opened);
      this.contextMenuStrip1.MouseEnter += new System.EventHandler(this.contextMenuStrip1_MouseEnter);
      this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
      // 
      // exitToolStripMenuItem
      // 
      this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      this.exitToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.exitToolStripMenuItem.Text = "Exit";
      this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new System.Drawing.Size(159, 22);
      this.toolStripMenuItem1.Text = "Buy..";
      this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
      // 
      // loadAtStarupToolStripMenuItem
      // 
      this.loadAtStarupToolStripMenuItem.Name = "loadAtStarupToolStripMenuItem";
      this.loadAtStarupToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.loadAtStarupToolStripMenuItem.Text = "Load at startup";
      this.loadAtStarupToolStripMenuItem.Click += new System.EventHandler(this.loadAtStarupToolStripMenuItem_Click);
      // 
      // shiftZOnOffToolStripMenuItem
      // 
      this.shiftZOnOffToolStripMenuItem.Name = "shiftZOnOffToolStripMenuItem";
      this.shiftZOnOffToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.shiftZOnOffToolStripMenuItem.Text = "Shift + Z On";
      this.shiftZOnOffToolStripMenuItem.Click += new System.EventHandler(this.shiftZOnOffToolStripMenuItem_Click);
      // 
      // MenuItem
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btnExit;
      this.ClientSize = new System.Drawing.Size(414, 73);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.btnAddMenu);
      this.Controls.Add(this.txtName);
      this.Controls.Add(this.btnRemoveMenu);
      this.Controls.Add(this.btnExit);
      this.Name = "MenuItem";
      this.Opacity = 0;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Add menuitem to files in Windows Explorer";
      this.Load += new System.EventHandler(this.formMenuItem_OnLoad);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MenuItem_FormClosed);
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Releases the hotkey and its atom on every close, including closes that bypass the Exit
    /// paths.
    /// </summary>
    private void MenuItem_FormClosed(object sender, FormClosedEventArgs e)
    {
      UnregisterGlobalHotKey();
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Only a Yes answer exits, through the same path as the Exit button.
        if(DialogResult.Yes == MessageBox.Show("Are You Sure that you want to quit zFolder?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
      {
          
        this.btnExit_Click(sender, e);
        
      }
    }

    private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Once the user is licensed, the Buy item is removed when the menu opens and stays removed
        // for the rest of the run.
        if (License.licensedUser)
        {
            contextMenuStrip1.Items.Remove(toolStripMenuItem1);
        }
    }

    private void toolStripMenuItem1_Click(object sender, EventArgs e)
    {
      RegistrationWizard r = new RegistrationWizard();
      r.ShowDialog();
    }

    private void contextMenuStrip1_Opened(object sender, EventArgs e)
    {
      
    }

    private void contextMenuStrip1_MouseEnter(object sender, EventArgs e)
    {
        
    }

    /// <summary>
    /// Toggles the ZFolder value under the current user's Run key, which holds the executable path;
    /// Checked mirrors whether the value was written. DeleteValue with false does not throw when
    /// the value is absent. If the Run key cannot be opened, rk is null and the resulting exception
    /// goes to the message box, leaving Checked unchanged.
    /// </summary>
    private void loadAtStarupToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if(!loadAtStarupToolStripMenuItem.Checked)
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk.SetValue("ZFolder", Application.ExecutablePath);
                rk.Close();
                loadAtStarupToolStripMenuItem.Checked = true;
            }
            else
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk.DeleteValue("ZFolder", false);
                rk.Close();
                loadAtStarupToolStripMenuItem.Checked = false;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString());
        }
    }

    /// <summary>
    /// Checked mirrors the hotkey. Turning it on registers the hotkey and checks the item only if
    /// hotkeyID comes back nonzero; turning it off always unregisters and unchecks.
    /// </summary>
    private void shiftZOnOffToolStripMenuItem_Click(object sender, EventArgs e)
    {
        
        if (!shiftZOnOffToolStripMenuItem.Checked)
        {
            RegisterGlobalHotKey( Keys.Z, MOD_SHIFT);
            shiftZOnOffToolStripMenuItem.Checked = hotkeyID != 0;
            return;
        }
        else
        {
            UnregisterGlobalHotKey();
            shiftZOnOffToolStripMenuItem.Checked = false;
            return;
        }
    }
  }

}
