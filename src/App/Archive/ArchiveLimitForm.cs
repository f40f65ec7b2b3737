/*
 * Shows a topmost dialog when the archive has grown past its size limit and turns the user's
 * chosen remedy into settings on the ArchiveHost it was given. The form is built hidden, and the
 * caller decides when to show it. Done, or the user's own close, checks the choice and writes
 * flags or a new limit to the host. It then hides the form and turns shielding back on with a
 * 600-second poll. Typing into the days or megabytes box selects the matching option, and key
 * filters keep both boxes to digits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace App.Archive
{
    /// <summary>
    /// Asks the user how to deal with an archive that has exceeded its size limit.
    /// </summary>
	public class ArchiveLimitForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox daysTextBox;
		private System.Windows.Forms.Label daysLabel;
		private System.Windows.Forms.TextBox ignoreInfoTextBox;
		private System.Windows.Forms.TextBox removeInfoTextBox;
		private System.Windows.Forms.TextBox newArchiveInfoTextBox;
		private System.Windows.Forms.Button doneButton;
		public System.Windows.Forms.RadioButton IgnoreRadioButton;
		public System.Windows.Forms.RadioButton RemoveRadioButton;
		public System.Windows.Forms.RadioButton NewArchiveRadioButton;
		private System.Windows.Forms.GroupBox remediesGroupBox;
		private System.Windows.Forms.RadioButton increaseRadioButton;
		private System.Windows.Forms.TextBox megabytesTextBox;
        private System.Windows.Forms.Label megabytesLabel;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label warningLabel;
		/// <summary>
		/// Owner whose flags, settings, size box and shielding check box Done changes; set once in
		/// the constructor.
		/// </summary>
		private ArchiveHost host = null;
		private SnapshotArchive.DocumentArchive documentArchive;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;
		public ArchiveLimitForm(ArchiveHost archiveHost, SnapshotArchive.DocumentArchive archive)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			base.Visible = false;
			host = archiveHost;
			documentArchive = archive;
			messageLabel.Text = "The size limit set for the archive file has been exceeded and you have either asked to be prompted or automatic management settings " +
				" have not succeeded in controlling the size of the archive." + 
				"  Uncontrolled growth of the archive will consume your disk space and may eventually have adverse effects on your system.  " + 
				"Please select from the remedies listed below";
			warningLabel.Text = "SHIELDING IS DISABLED WHILE THIS WINDOW DISPLAYS";
			// The increase option, its box and its label start disabled, so unless something
			// enables them the user can't pick it by clicking or typing.
			increaseRadioButton.Enabled = false;
			megabytesLabel.Enabled = false;
			megabytesTextBox.Enabled = false;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
		{
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ArchiveLimitForm));
			this.IgnoreRadioButton = new System.Windows.Forms.RadioButton();
			this.RemoveRadioButton = new System.Windows.Forms.RadioButton();
			this.NewArchiveRadioButton = new System.Windows.Forms.RadioButton();
			this.daysTextBox = new System.Windows.Forms.TextBox();
			this.daysLabel = new System.Windows.Forms.Label();
			this.ignoreInfoTextBox = new System.Windows.Forms.TextBox();
			this.removeInfoTextBox = new System.Windows.Forms.TextBox();
			this.newArchiveInfoTextBox = new System.Windows.Forms.TextBox();
			this.doneButton = new System.Windows.Forms.Button();
			this.remediesGroupBox = new System.Windows.Forms.GroupBox();
			this.megabytesLabel = new System.Windows.Forms.Label();
			this.megabytesTextBox = new System.Windows.Forms.TextBox();
			this.increaseRadioButton = new System.Windows.Forms.RadioButton();
			this.messageLabel = new System.Windows.Forms.Label();
			this.warningLabel = new System.Windows.Forms.Label();
			this.remediesGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// ignoreRadioButton
			// 
			this.IgnoreRadioButton.Checked = true;
			this.IgnoreRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.IgnoreRadioButton.Location = new System.Drawing.Point(8, 16);
			this.IgnoreRadioButton.Name = "ignoreRadioButton";
			this.IgnoreRadioButton.Size = new System.Drawing.Size(472, 24);
			this.IgnoreRadioButton.TabIndex = 1;
			this.IgnoreRadioButton.TabStop = true;
			this.IgnoreRadioButton.Text = "Ignore - I will manually remove unneeded snapshots to decrease archive size";
			// 
			// removeRadioButton
			// 
			this.RemoveRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.RemoveRadioButton.Location = new System.Drawing.Point(8, 136);
			this.RemoveRadioButton.Name = "removeRadioButton";
			this.RemoveRadioButton.Size = new System.Drawing.Size(184, 24);
			this.RemoveRadioButton.TabIndex = 4;
			this.RemoveRadioButton.Text = "Remove snapshots older than ";
			// 
			// newArchiveRadioButton
			// 
			this.NewArchiveRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.NewArchiveRadioButton.Location = new System.Drawing.Point(8, 200);
			this.NewArchiveRadioButton.Name = "newArchiveRadioButton";
			this.NewArchiveRadioButton.Size = new System.Drawing.Size(216, 24);
			this.NewArchiveRadioButton.TabIndex = 6;
			this.NewArchiveRadioButton.Text = "Start a new archive";
			// 
			// textBox2
			// 
			this.daysTextBox.Location = new System.Drawing.Point(192, 136);
			this.daysTextBox.Name = "textBox2";
			this.daysTextBox.Size = new System.Drawing.Size(56, 20);
			this.daysTextBox.TabIndex = 5;
			this.daysTextBox.Text = "";
			this.daysTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.daysTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OverflowForm_KeyPress);
			this.daysTextBox.TextChanged += new System.EventHandler(this.daysTextBox_TextChanged);
			// 
			// label1
			// 
			this.daysLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.daysLabel.Location = new System.Drawing.Point(256, 136);
			this.daysLabel.Name = "label1";
			this.daysLabel.Size = new System.Drawing.Size(56, 23);
			this.daysLabel.TabIndex = 6;
			this.daysLabel.Text = "days";
			this.daysLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox3
			// 
			this.ignoreInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ignoreInfoTextBox.Location = new System.Drawing.Point(24, 40);
			this.ignoreInfoTextBox.Multiline = true;
			this.ignoreInfoTextBox.Name = "textBox3";
			this.ignoreInfoTextBox.ReadOnly = true;
			this.ignoreInfoTextBox.Size = new System.Drawing.Size(456, 32);
			this.ignoreInfoTextBox.TabIndex = 7;
			this.ignoreInfoTextBox.Text = "The archive size will be checked again in 10 minutes.  You will be prompted again" +
				" if the archive size still exceeds the limit";
			// 
			// textBox4
			// 
			this.removeInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.removeInfoTextBox.Location = new System.Drawing.Point(24, 160);
			this.removeInfoTextBox.Multiline = true;
			this.removeInfoTextBox.Name = "textBox4";
			this.removeInfoTextBox.ReadOnly = true;
			this.removeInfoTextBox.Size = new System.Drawing.Size(456, 32);
			this.removeInfoTextBox.TabIndex = 8;
			this.removeInfoTextBox.Text = "Will stop removal when archive size is within the specified limit.  Will not remo" +
				"ve all snapshots, but will leave at least the most recent snapshot of each docum" +
				"ent in the archive";
			// 
			// textBox5
			// 
			this.newArchiveInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.newArchiveInfoTextBox.Location = new System.Drawing.Point(24, 224);
			this.newArchiveInfoTextBox.Multiline = true;
			this.newArchiveInfoTextBox.Name = "textBox5";
			this.newArchiveInfoTextBox.ReadOnly = true;
			this.newArchiveInfoTextBox.Size = new System.Drawing.Size(448, 32);
			this.newArchiveInfoTextBox.TabIndex = 9;
			this.newArchiveInfoTextBox.Tag = "";
			this.newArchiveInfoTextBox.Text = "The old archive will continue to take up disk space in all the archive folders.  " +
				"You should delete them or move them to another location better suited for long t" +
				"erm storage";
			// 
			// button1
			// 
			this.doneButton.Location = new System.Drawing.Point(8, 392);
			this.doneButton.Name = "button1";
			this.doneButton.TabIndex = 7;
			this.doneButton.Text = "Done";
			this.doneButton.Click += new System.EventHandler(this.doneButton_Click);
			// 
			// groupBox1
			// 
			this.remediesGroupBox.Controls.Add(this.megabytesLabel);
			this.remediesGroupBox.Controls.Add(this.megabytesTextBox);
			this.remediesGroupBox.Controls.Add(this.increaseRadioButton);
			this.remediesGroupBox.Controls.Add(this.RemoveRadioButton);
			this.remediesGroupBox.Controls.Add(this.removeInfoTextBox);
			this.remediesGroupBox.Controls.Add(this.IgnoreRadioButton);
			this.remediesGroupBox.Controls.Add(this.NewArchiveRadioButton);
			this.remediesGroupBox.Controls.Add(this.daysLabel);
			this.remediesGroupBox.Controls.Add(this.daysTextBox);
			this.remediesGroupBox.Controls.Add(this.newArchiveInfoTextBox);
			this.remediesGroupBox.Controls.Add(this.ignoreInfoTextBox);
			this.remediesGroupBox.Location = new System.Drawing.Point(8, 120);
			this.remediesGroupBox.Name = "groupBox1";
			this.remediesGroupBox.Size = new System.Drawing.Size(488, 264);
			this.remediesGroupBox.TabIndex = 11;
			this.remediesGroupBox.TabStop = false;
			// 
			// label2
			// 
			this.megabytesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.megabytesLabel.Location = new System.Drawing.Point(232, 80);
			this.megabytesLabel.Name = "label2";
            this.megabytesLabel.Size = new System.Drawing.Size(64, 23);
			this.megabytesLabel.TabIndex = 12;
			this.megabytesLabel.Text = "Megabytes";
			this.megabytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox6
			// 
			this.megabytesTextBox.Location = new System.Drawing.Point(168, 80);
			this.megabytesTextBox.Name = "textBox6";
			this.megabytesTextBox.Size = new System.Drawing.Size(56, 20);
			this.megabytesTextBox.TabIndex = 3;
			this.megabytesTextBox.Text = "";
			this.megabytesTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.megabytesTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IncreaseArchiveSize_KeyPress);
			this.megabytesTextBox.TextChanged += new System.EventHandler(this.megabytesTextBox_TextChanged);
			// 
			// increaseRadioButton
			// 
			this.increaseRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.increaseRadioButton.Location = new System.Drawing.Point(8, 80);
			this.increaseRadioButton.Name = "increaseRadioButton";
			this.increaseRadioButton.Size = new System.Drawing.Size(152, 24);
			this.increaseRadioButton.TabIndex = 2;
			this.increaseRadioButton.Text = "Increase archive size by";
			// 
			// label3
			// 
			this.messageLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messageLabel.ForeColor = System.Drawing.Color.Black;
			this.messageLabel.Location = new System.Drawing.Point(8, 8);
			this.messageLabel.Name = "label3";
			this.messageLabel.Size = new System.Drawing.Size(488, 80);
			this.messageLabel.TabIndex = 12;
			this.messageLabel.Text = "abcdefg";
			// 
			// label4
			// 
			this.warningLabel.Font = new System.Drawing.Font("Palatino Linotype", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.warningLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.warningLabel.Location = new System.Drawing.Point(8, 96);
			this.warningLabel.Name = "label4";
			this.warningLabel.Size = new System.Drawing.Size(488, 23);
			this.warningLabel.TabIndex = 13;
			this.warningLabel.Text = "label4";
			this.warningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// OverflowForm
			// 
			this.AcceptButton = this.doneButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(502, 420);
			this.Controls.Add(this.warningLabel);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.remediesGroupBox);
			this.Controls.Add(this.doneButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OverflowForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Archive Size Limit Reached";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OverflowForm_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OverflowForm_KeyPress);
			this.remediesGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void doneButton_Click(object sender, System.EventArgs e)
		{
			// Ignore is tested outside the chain below; the radio buttons share one group box, so
			// it never combines with another remedy.
			if (IgnoreRadioButton.Checked) //Just ignore it
				host.IgnoreArchiveLimit = true;
            int days;
            if (RemoveRadioButton.Checked)
            {
                // A pasted text or a count of days further back than the calendar goes is refused
                // like an empty box.
                if (int.TryParse(daysTextBox.Text, out days) && days <= DateTime.Now.Subtract(DateTime.MinValue).Days)
                {
                    host.RemoveOlderThanDays = days;
                    host.RemoveOldSnapshots = true;
                }
                else
                {
                    // Returning here leaves the form shown and shielding off until a valid count
                    // is entered.
                    MessageBox.Show("Please enter the number of days");
                    return;
                }
            }
            else if (NewArchiveRadioButton.Checked) //Start a new archive
            {
                host.StartNewArchive = true;
            }
            else if (increaseRadioButton.Checked)
            {
                if (megabytesTextBox.Text.Length > 0)
                {
                    // Adds to the limit shown on the host, e.g. 500 there and 100 typed gives 600,
                    // which is written to both the box and the saved settings.
                    int size = int.Parse(host.ArchiveSizeTextBox.Text);
                    int increment = int.Parse(megabytesTextBox.Text);
                    size += increment;
                    host.ArchiveSizeTextBox.Text = "" + size;
                    host.Settings.ArchiveSizeLimit = "" + size;
                    host.SaveSettings();
                }
                else
                {
                    MessageBox.Show("Please enter the number of megabytes");
                    return;
                }
            }

            // Reached only after valid input; restores the shielding that the warning says is off
            // while the form shows.
            base.Visible = false;
            host.ShieldingCheckBox.Enabled = true;
            host.ShieldingCheckBox.Checked = true;
            // 600 seconds matches the 10 minutes promised in the ignore option's text.
            host.PollIntervalSeconds = 600; //10 minute polling frequency
		}

		/// <summary>
		/// Typing a value selects its option, so Done acts on the box the user filled in.
		/// </summary>
		private void daysTextBox_TextChanged(object sender, System.EventArgs e)
		{
			RemoveRadioButton.Checked = true;
		}

		private void megabytesTextBox_TextChanged(object sender, System.EventArgs e)
		{
			increaseRadioButton.Checked = true;
		}

		private void OverflowForm_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Only the user's own close is taken as Done; the program's exit and the system's
			// shutdown go ahead.
			if (e.CloseReason != CloseReason.UserClosing)
				return;
			// The user never closes the window, so the same instance can be shown again; the Done
			// logic decides whether it hides.
			e.Cancel = true;
			doneButton_Click(sender, e);
		}

		private void IncreaseArchiveSize_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Lets digits and control characters such as Backspace through and drops every other
			// key before it reaches the box.
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) e.Handled = true;
		}

		private void OverflowForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) e.Handled = true;
		
		}
    }
}
