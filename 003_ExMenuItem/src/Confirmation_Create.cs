/*
 * Shows a Yes/No dialog whose label names the folder that FolderName returns. On Yes it creates
 * that folder under "Created Folders" in app_data.path's directory and starts it with the shell.
 * Subclasses change only FolderName; the label and the Yes handler both call it, so they always
 * agree on the folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ExMenuItem
{
  /// <summary>
  /// Asks whether to create the clicked file's missing folder under "Created Folders" beside the
  /// program. Yes creates the folder and opens it as Main opens an existing one; No only closes.
  /// </summary>
  public class Confirmation_Create : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnYes;
    private System.Windows.Forms.Button btnNo;

    public Confirmation_Create()
    {
      InitializeComponent();
      // FolderName is virtual and called from this base constructor, so an override runs before
      // the subclass's own constructor body and must depend only on app_data.
      this.label1.Text = "The folder \"" + FolderName() + "\" does not exist yet. Create it?";
    }

    /// <summary>
    /// The folder is named after the clicked file.
    /// </summary>
    protected virtual string FolderName()
    {
      return app_data.file.Name;
    }

    private void btnYes_Click(object sender, EventArgs e)
    {
      // Example: a clicked "Plan[].lnk" through Confirmation2 gives "<dir>\Created
      // Folders\Plan.lnk", and through this class gives "<dir>\Created Folders\Plan[].lnk".
      string folder = app_data.path.DirectoryName + "\\Created Folders\\" + FolderName();
      Directory.CreateDirectory(folder);
      // Because btnYes has DialogResult.Yes, a modal dialog closes right after this handler
      // returns.
      System.Diagnostics.Process.Start(folder);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.btnYes = new System.Windows.Forms.Button();
      this.btnNo = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(300, 40);
      this.label1.TabIndex = 0;
      // 
      // btnYes
      // 
      this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.btnYes.Location = new System.Drawing.Point(134, 56);
      this.btnYes.Name = "btnYes";
      this.btnYes.Size = new System.Drawing.Size(86, 23);
      this.btnYes.TabIndex = 1;
      this.btnYes.Text = "Yes";
      this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
      // 
      // btnNo
      // 
      this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
      this.btnNo.Location = new System.Drawing.Point(226, 56);
      this.btnNo.Name = "btnNo";
      this.btnNo.Size = new System.Drawing.Size(86, 23);
      this.btnNo.TabIndex = 2;
      this.btnNo.Text = "No";
      // 
      // Confirmation_Create
      // 
      this.AcceptButton = this.btnYes;
      this.CancelButton = this.btnNo;
      this.ClientSize = new System.Drawing.Size(324, 91);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.btnYes);
      this.Controls.Add(this.btnNo);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Confirmation_Create";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "zFolder";
      this.ResumeLayout(false);

    }
    #endregion
  }
}
