/*
 * A modal dialog that collects one file path. The user types the path or picks it with Browse,
 * then Save or Close ends the dialog with OK or Cancel. The caller reads the chosen path from the
 * public FileTextBox after ShowDialog returns.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Principal;
using System.Resources;

namespace App.Archive {
  public class AddSingleDocumentForm : System.Windows.Forms.Form {
    private System.Windows.Forms.Label fileLabel;
    private System.Windows.Forms.TextBox instructionsTextBox;
    private System.Windows.Forms.Button saveButton;
    private System.Windows.Forms.Button closeButton;
    private System.Windows.Forms.Button browseButton;
    public System.Windows.Forms.TextBox FileTextBox;
    private System.Windows.Forms.OpenFileDialog openFileDialog;

    private System.ComponentModel.Container components = null;

    public AddSingleDocumentForm() {
      InitializeComponent();
      openFileDialog = new OpenFileDialog();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddSingleDocumentForm));
      this.fileLabel = new System.Windows.Forms.Label();
      this.instructionsTextBox = new System.Windows.Forms.TextBox();
      this.saveButton = new System.Windows.Forms.Button();
      this.closeButton = new System.Windows.Forms.Button();
      this.browseButton = new System.Windows.Forms.Button();
      this.FileTextBox = new System.Windows.Forms.TextBox();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.fileLabel.Location = new System.Drawing.Point(16, 72);
      this.fileLabel.Name = "label1";
      this.fileLabel.Size = new System.Drawing.Size(32, 23);
      this.fileLabel.TabIndex = 0;
      this.fileLabel.Text = "File";
      // 
      // textBox3
      // 
      this.instructionsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.instructionsTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.instructionsTextBox.Location = new System.Drawing.Point(16, 16);
      this.instructionsTextBox.Multiline = true;
      this.instructionsTextBox.Name = "textBox3";
      this.instructionsTextBox.ReadOnly = true;
      this.instructionsTextBox.Size = new System.Drawing.Size(312, 48);
      this.instructionsTextBox.TabIndex = 4;
      this.instructionsTextBox.TabStop = false;
      this.instructionsTextBox.Text = "Enter below the document file that you want to add to your shielded document list" +
        "";
      // 
      // saveButton
      // 
      this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.saveButton.Location = new System.Drawing.Point(8, 120);
      this.saveButton.Name = "saveButton";
      this.saveButton.TabIndex = 2;
      this.saveButton.Text = "Save";
      this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
      // 
      // closeButton
      // 
      this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.closeButton.Location = new System.Drawing.Point(256, 120);
      this.closeButton.Name = "closeButton";
      this.closeButton.TabIndex = 3;
      this.closeButton.Text = "Close";
      this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
      // 
      // button1
      // 
      this.browseButton.Location = new System.Drawing.Point(272, 72);
      this.browseButton.Name = "button1";
      this.browseButton.Size = new System.Drawing.Size(56, 23);
      this.browseButton.TabIndex = 1;
      this.browseButton.Text = "Browse";
      this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
      // 
      // fileTextBox
      // 
      this.FileTextBox.Location = new System.Drawing.Point(56, 72);
      this.FileTextBox.Name = "fileTextBox";
      this.FileTextBox.Size = new System.Drawing.Size(208, 20);
      this.FileTextBox.TabIndex = 0;
      this.FileTextBox.Text = "";
      // 
      // SpecificFileForm
      // 
      this.AcceptButton = this.saveButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.closeButton;
      this.ClientSize = new System.Drawing.Size(334, 148);
      this.Controls.Add(this.FileTextBox);
      this.Controls.Add(this.instructionsTextBox);
      this.Controls.Add(this.browseButton);
      this.Controls.Add(this.closeButton);
      this.Controls.Add(this.saveButton);
      this.Controls.Add(this.fileLabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SpecificFileForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Add Single Document";
      this.ResumeLayout(false);
    }

    void closeButton_Click(object sender, System.EventArgs e) {
      DialogResult = System.Windows.Forms.DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// Setting DialogResult to OK before Close makes ShowDialog return OK, which is the caller's
    /// signal to read FileTextBox.
    /// </summary>
    void saveButton_Click(object sender, System.EventArgs e) {
      DialogResult = System.Windows.Forms.DialogResult.OK;
      Close();
    }

    /// <summary>
    /// Only an OK from the picker overwrites the text box, so cancelling the picker keeps whatever
    /// was typed.
    /// </summary>
    void browseButton_Click(object sender, System.EventArgs e) {
      DialogResult result = openFileDialog.ShowDialog();
      if (result.Equals(System.Windows.Forms.DialogResult.OK))
        FileTextBox.Text = openFileDialog.FileName;
    }
  }
}
