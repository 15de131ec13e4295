/*
 * Puts License.Productcd in a read-only box and compares the typed code with License.Activationcd.
 * An empty or unequal code shows a message and leaves the window open. A matching code writes the
 * mark file, sets License.licensedUser and closes the window. Cancel closes it through its
 * DialogResult without touching anything.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ExMenuItem
{
  /// <summary>
  /// Shows the request code and takes the activation code that the vendor sends for it. The right
  /// code writes the licence mark that License.CheckLicensedUser looks for.
  /// </summary>
  public class RegistrationWizard : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox txtRequestCode;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox txtActivationCode;
    private System.Windows.Forms.Button btnRegister;
    private System.Windows.Forms.Button btnCancel;

    public RegistrationWizard()
    {
      InitializeComponent();
      this.txtRequestCode.Text = License.Productcd;
    }

    private void btnRegister_Click(object sender, EventArgs e)
    {
      // Trimming lets a code with surrounding spaces still match.
      string code = txtActivationCode.Text.Trim();
      if (code.Length == 0)
      {
        MessageBox.Show("Please enter the activation code.", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      // This is an exact, case-sensitive string comparison, so a code typed in the wrong case is
      // refused.
      if (code != License.Activationcd)
      {
        MessageBox.Show("The activation code is not valid.", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The licence mark lies beside the other licence files.
      File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\C253698CFG.cfg", code);
      // Setting the static flag as well as writing the file makes the rest of this run count as
      // licensed without rereading the file.
      License.licensedUser = true;
      MessageBox.Show("Thank you for registering zFolder.", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Information);
      // btnRegister has no DialogResult, so the window closes only here, on success.
      this.Close();
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.txtRequestCode = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.txtActivationCode = new System.Windows.Forms.TextBox();
      this.btnRegister = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.TabIndex = 0;
      this.label1.Text = "Request code:";
      // 
      // txtRequestCode
      // 
      this.txtRequestCode.Location = new System.Drawing.Point(110, 6);
      this.txtRequestCode.Name = "txtRequestCode";
      this.txtRequestCode.ReadOnly = true;
      this.txtRequestCode.Size = new System.Drawing.Size(200, 20);
      this.txtRequestCode.TabIndex = 1;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(12, 38);
      this.label2.Name = "label2";
      this.label2.TabIndex = 2;
      this.label2.Text = "Activation code:";
      // 
      // txtActivationCode
      // 
      this.txtActivationCode.Location = new System.Drawing.Point(110, 35);
      this.txtActivationCode.Name = "txtActivationCode";
      this.txtActivationCode.Size = new System.Drawing.Size(200, 20);
      this.txtActivationCode.TabIndex = 3;
      // 
      // btnRegister
      // 
      this.btnRegister.Location = new System.Drawing.Point(132, 66);
      this.btnRegister.Name = "btnRegister";
      this.btnRegister.Size = new System.Drawing.Size(86, 23);
      this.btnRegister.TabIndex = 4;
      this.btnRegister.Text = "Register";
      this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(224, 66);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(86, 23);
      this.btnCancel.TabIndex = 5;
      this.btnCancel.Text = "Cancel";
      // 
      // RegistrationWizard
      // 
      this.AcceptButton = this.btnRegister;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(322, 101);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.txtRequestCode);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.txtActivationCode);
      this.Controls.Add(this.btnRegister);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "RegistrationWizard";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Register zFolder";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
