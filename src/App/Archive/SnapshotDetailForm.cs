/*
 * A dialog that lists the stored snapshot times of one archived document and lets the user open,
 * save or remove them. LoadSnapshots fills snapshotDates from host.Archive, and its indices match
 * the list box rows, so each action maps a selected row back to a DateTime by position. Each
 * button handler checks the selection on the UI thread and then starts a worker thread. The
 * workers take turns on the shared host.Busy flag, queue failure messages on host.MessageQueue,
 * and route window updates through host.Invoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace App.Archive {
  public class SnapshotDetailForm : Form {
    GroupBox snapshotsGroupBox;
    ListBox  snapshotListBox;
    Button   saveAsButton;
    Button   closeButton;
    Button   openButton;
    SaveFileDialog saveFileDialog;
    ListViewItem listItem;
    /// <summary>
    /// Runs parallel to snapshotListBox.Items: entry i is the DateTime shown as row i. For that
    /// reason the list is reloaded after any removal.
    /// </summary>
    ArrayList    snapshotDates;
    Button       removeButton;
    ArchiveHost  host;
    GroupBox     nameGroupBox;
    GroupBox     folderGroupBox;
    TextBox      docNameTextBox;
    TextBox      folderTextBox;
    ArchiveRecord record;
    Thread       removeThread;
    /// <summary>
    /// Built by openButton_Click and read by OpenSnapshot on its thread, so the path must be
    /// complete before that thread starts.
    /// </summary>
    String       tempFilePath;
    Thread       openThread;
    Thread       saveThread;
    /// <summary>
    /// Set by removeButton_Click when every row is selected. It tells RemoveSnapshots to drop the
    /// whole record instead of refreshing it.
    /// </summary>
    bool removingLast;

    private System.ComponentModel.Container components = null;

    public SnapshotDetailForm(ArchiveHost host, ArchiveRecord record) {
      removingLast = false;
      InitializeComponent();

      this.host = host;
      this.record = record;
      listItem = record.ListItem;
      docNameTextBox.Text = record.sName;
      folderTextBox.Text = record.DirectoryName;

      // If there is no archive, the list stays empty and no row is selected.
      if (this.host.Archive != null)
        LoadSnapshots();
    }

    /// <summary>
    /// Rebuilds the rows in the order GetSnapshotTimes returns them. Each row is the day name, the
    /// short date and the long time, joined by spaces.
    /// </summary>
    void LoadSnapshots() {
      snapshotDates = host.Archive.GetSnapshotTimes(record.FullName);
      snapshotListBox.Items.Clear();
      foreach (DateTime date in snapshotDates) {
        snapshotListBox.Items.Add(date.DayOfWeek.ToString() + " " + date.ToShortDateString() + " " + date.ToLongTimeString());
      }
      // This assumes at least one snapshot, because index 0 must exist to be selected.
      snapshotListBox.SelectedIndex = 0;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SnapshotDetailForm));
      this.snapshotsGroupBox = new System.Windows.Forms.GroupBox();
      this.snapshotListBox = new System.Windows.Forms.ListBox();
      this.saveAsButton = new System.Windows.Forms.Button();
      this.closeButton = new System.Windows.Forms.Button();
      this.openButton = new System.Windows.Forms.Button();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.removeButton = new System.Windows.Forms.Button();
      this.nameGroupBox = new System.Windows.Forms.GroupBox();
      this.docNameTextBox = new System.Windows.Forms.TextBox();
      this.folderGroupBox = new System.Windows.Forms.GroupBox();
      this.folderTextBox = new System.Windows.Forms.TextBox();
      this.snapshotsGroupBox.SuspendLayout();
      this.nameGroupBox.SuspendLayout();
      this.folderGroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.snapshotsGroupBox.Controls.Add(this.snapshotListBox);
      this.snapshotsGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.snapshotsGroupBox.Location = new System.Drawing.Point(8, 152);
      this.snapshotsGroupBox.Name = "groupBox1";
      this.snapshotsGroupBox.Size = new System.Drawing.Size(408, 232);
      this.snapshotsGroupBox.TabIndex = 1;
      this.snapshotsGroupBox.TabStop = false;
      this.snapshotsGroupBox.Text = "Available Snapshots";
      // 
      // snapshotListBox
      // 
      this.snapshotListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.snapshotListBox.ItemHeight = 16;
      this.snapshotListBox.Location = new System.Drawing.Point(8, 24);
      this.snapshotListBox.Name = "snapshotListBox";
      this.snapshotListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.snapshotListBox.Size = new System.Drawing.Size(392, 196);
      this.snapshotListBox.TabIndex = 0;
      this.snapshotListBox.DoubleClick += new System.EventHandler(this.snapshotListBox_DoubleClick);
      // 
      // recoverButton
      // 
      this.saveAsButton.Location = new System.Drawing.Point(96, 392);
      this.saveAsButton.Name = "recoverButton";
      this.saveAsButton.Size = new System.Drawing.Size(80, 23);
      this.saveAsButton.TabIndex = 2;
      this.saveAsButton.Text = "Save As";
      this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
      // 
      // closeButton
      // 
      this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.closeButton.Location = new System.Drawing.Point(336, 392);
      this.closeButton.Name = "closeButton";
      this.closeButton.TabIndex = 4;
      this.closeButton.Text = "Close";
      this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
      // 
      // button1
      // 
      this.openButton.Location = new System.Drawing.Point(8, 392);
      this.openButton.Name = "button1";
      this.openButton.TabIndex = 1;
      this.openButton.Text = "Open";
      this.openButton.Click += new System.EventHandler(this.openButton_Click);
      // 
      // removeButton
      // 
      this.removeButton.Location = new System.Drawing.Point(192, 392);
      this.removeButton.Name = "removeButton";
      this.removeButton.TabIndex = 3;
      this.removeButton.Text = "Remove";
      this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
      // 
      // groupBox2
      // 
      this.nameGroupBox.Controls.Add(this.docNameTextBox);
      this.nameGroupBox.Location = new System.Drawing.Point(8, 8);
      this.nameGroupBox.Name = "groupBox2";
      this.nameGroupBox.Size = new System.Drawing.Size(408, 72);
      this.nameGroupBox.TabIndex = 9;
      this.nameGroupBox.TabStop = false;
      this.nameGroupBox.Text = "Name";
      // 
      // docNameLabel
      // 
      this.docNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.docNameTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.docNameTextBox.Location = new System.Drawing.Point(8, 24);
      this.docNameTextBox.Multiline = true;
      this.docNameTextBox.Name = "docNameLabel";
      this.docNameTextBox.ReadOnly = true;
      this.docNameTextBox.Size = new System.Drawing.Size(392, 40);
      this.docNameTextBox.TabIndex = 1;
      this.docNameTextBox.TabStop = false;
      this.docNameTextBox.Text = "";
      this.docNameTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      // 
      // groupBox3
      // 
      this.folderGroupBox.Controls.Add(this.folderTextBox);
      this.folderGroupBox.Location = new System.Drawing.Point(8, 80);
      this.folderGroupBox.Name = "groupBox3";
      this.folderGroupBox.Size = new System.Drawing.Size(408, 72);
      this.folderGroupBox.TabIndex = 10;
      this.folderGroupBox.TabStop = false;
      this.folderGroupBox.Text = "Folder";
      // 
      // folderLabel
      // 
      this.folderTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.folderTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.folderTextBox.Location = new System.Drawing.Point(8, 24);
      this.folderTextBox.Multiline = true;
      this.folderTextBox.Name = "folderLabel";
      this.folderTextBox.ReadOnly = true;
      this.folderTextBox.Size = new System.Drawing.Size(392, 40);
      this.folderTextBox.TabIndex = 2;
      this.folderTextBox.TabStop = false;
      this.folderTextBox.Text = "";
      this.folderTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      // 
      // RecoverForm
      // 
      this.AcceptButton = this.openButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
      this.CancelButton = this.closeButton;
      this.ClientSize = new System.Drawing.Size(422, 420);
      this.Controls.Add(this.folderGroupBox);
      this.Controls.Add(this.nameGroupBox);
      this.Controls.Add(this.removeButton);
      this.Controls.Add(this.openButton);
      this.Controls.Add(this.closeButton);
      this.Controls.Add(this.saveAsButton);
      this.Controls.Add(this.snapshotsGroupBox);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "RecoverForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Shielded Document Detail";
      this.snapshotsGroupBox.ResumeLayout(false);
      this.nameGroupBox.ResumeLayout(false);
      this.folderGroupBox.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    void closeButton_Click(object sender, EventArgs e) {
      this.Close();
    }

    void OpenSnapshot() {
      // Polls every 100 ms until host.Busy is clear, then sets it; the check and the set are
      // separate steps, so two threads can both pass the loop.
      while (host.Busy) {
        Thread.Sleep(100);
      }
      host.Busy = true;

      // Uses the first selected row, and openButton_Click has already ensured that exactly one row
      // is selected. A false result from ExtractSnapshot takes the else branch.
      if (host.Archive.ExtractSnapshot(record.FullName, (DateTime)snapshotDates[snapshotListBox.SelectedIndices[0]], tempFilePath)) {
        try {
          // The extracted copy is marked read-only before launch, so edits can't be saved over it.
          // Process.Start opens it with the program associated with its extension.
          File.SetAttributes(tempFilePath, FileAttributes.ReadOnly);
          System.Diagnostics.Process.Start(tempFilePath);
          // The temp path is added to a list on host.Settings before host.SnapshotOpened is set.
          host.Settings.TempFiles.Add(tempFilePath);
          host.SnapshotOpened = true;
        }
        catch (Exception ex) {
          Message message = new Message();
          message.Text = ex.Message;
          message.Caption = "Open Document Snapshot";
          message.Buttons = MessageBoxButtons.OK;
          message.Icon = MessageBoxIcon.Exclamation;
          host.MessageQueue.Enqueue(message);
        }
      }
      else {
        Message message = new Message();
        // Failures are queued on host.MessageQueue rather than shown, since this runs off the UI
        // thread.
        message.Text = "There was an error retrieving the snapshot from the archive,\npossibly due to an overflow action to remove old snapshots";
        message.Caption = "Open Document Snapshot";
        message.Buttons = MessageBoxButtons.OK;
        message.Icon = MessageBoxIcon.Error;
        host.MessageQueue.Enqueue(message);
      }

      // Reached after both success and a caught exception, so other workers waiting on Busy can
      // continue.
      host.Busy = false;
    }

    void SaveSnapshot() {
      while (host.Busy) {
        Thread.Sleep(100);
      }
      host.Busy = true;

      // SelectedIndex gives the single row that saveAsButton_Click allowed. The target path is the
      // FileName chosen in the dialog before this thread started.
      if (!host.Archive.ExtractSnapshot(record.FullName, (DateTime)snapshotDates[snapshotListBox.SelectedIndex], saveFileDialog.FileName)) {
        Message message = new Message();
        message.Text = "There was an error retrieving the snapshot from the archive,\npossibly due to an overflow action to remove old snapshots";
        message.Caption = "Open Document Snapshot";
        message.Buttons = MessageBoxButtons.OK;
        message.Icon = MessageBoxIcon.Error;
        host.MessageQueue.Enqueue(message);
      }
      else if (host.Settings.VerboseLogging)
        host.Log("Saved snapshot of " + record.FullName + " to " + saveFileDialog.FileName);

      host.Busy = false;
    }

    void saveAsButton_Click(object sender, System.EventArgs e) {
      // Saving writes one file, so it needs exactly one row, unlike Remove, which accepts several.
      if (snapshotListBox.SelectedItems.Count != 1) {
        MessageBox.Show("Please select a single snapshot save", "Save Snapshot As", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else {
        // A new dialog is made on each click, so SaveSnapshot reads the file name from this click.
        saveFileDialog = new SaveFileDialog();
        saveFileDialog.Title = "Save Archived File As";
        saveFileDialog.OverwritePrompt = true;
        DialogResult result = saveFileDialog.ShowDialog();

        if (result.Equals(System.Windows.Forms.DialogResult.OK)) {
          saveThread = new Thread(new ThreadStart(SaveSnapshot));
          saveThread.Start();
        }
      }
    }

    void openButton_Click(object sender, System.EventArgs e) {
      // Reset on every click because the random name below is appended to this field.
      tempFilePath = host.DataFolder + "\\temp\\";
      if (snapshotListBox.SelectedItems.Count != 1) {
        MessageBox.Show("Please select a single snapshot to open", "Open Snapshot", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else {
        if (!Directory.Exists(tempFilePath))
          Directory.CreateDirectory(tempFilePath);

        // The extension starts at the first dot, so "report.v2.docx" gives ".v2.docx" and a name
        // with no dot gets none. The extension lets Process.Start choose the right program.
        int dotIndex = docNameTextBox.Text.IndexOf(".");
        String extension = dotIndex >= 0 ? docNameTextBox.Text.Substring(dotIndex) : "";

        Random random = new Random();
        // Next(10000) returns 0 to 9999, so the result looks like "dst4821.docx" inside the temp
        // folder.
        tempFilePath += "dst" + random.Next(10000) + extension;
        openThread = new Thread(new ThreadStart(OpenSnapshot));
        openThread.Start();
      }
    }

    void snapshotListBox_DoubleClick(object sender, System.EventArgs e) {
      openButton_Click(sender, e);
    }

    void RemoveSnapshots() {
      while (host.Busy) {
        if (host.DebugMode)
          host.Log("DEBUG - Remove snapshots sleep");
        Thread.Sleep(100);
      }
      host.Busy = true;

      if (host.DebugMode)
        host.Log("DEBUG - Remove snapshots begin");

      if (host.Settings.VerboseLogging)
        host.Log("Removing " + snapshotListBox.SelectedItems.Count + " snapshot(s) of " + record.FullName);
      // Reads the list box selection from the worker thread; removals are batched, then UpdateSummary
      // is called once after the loop.
      for (int i = 0; i < snapshotListBox.SelectedItems.Count; i++)
        host.Archive.RemoveSnapshot(record.FullName, (DateTime)snapshotDates[snapshotListBox.SelectedIndices[i]], false);
      host.Archive.UpdateSummary();

      // The windows are changed on the main window's thread, which outlives this dialog.
      host.Invoke(new MethodInvoker(host.RefreshDisplay));

      // When rows remain, the record's size is read again from the archive, the main list row is
      // updated, and the records are saved. The dialog's list is then reloaded so that
      // snapshotDates matches the remaining rows again.
      if (!removingLast) {
        record.TotalSize = host.Archive.GetCompressedSize(record.FullName);
        host.Invoke(new MethodInvoker(() => host.UpdateRecord(record)));
        host.SaveRecords();
        host.Invoke(new MethodInvoker(LoadSnapshots));
      }
      else {
        // When every snapshot is gone, the record leaves both the list view and host.Records
        // before saving, and the dialog closes itself on the UI thread.
        host.Invoke(new MethodInvoker(() => host.RecordsListView.Items.Remove(record.ListItem)));
        host.Records.Remove(record);
        host.SaveRecords();
        host.Invoke(new MethodInvoker(Close));
      }

      host.Busy = false;

      if (host.DebugMode)
        host.Log("DEBUG - Remove snapshots end");
    }

    void removeButton_Click(object sender, System.EventArgs e) {
      // Reset first so that a removal cancelled earlier can't carry its flag into this one.
      removingLast = false;

      if (snapshotListBox.SelectedItems.Count == 0) {
        MessageBox.Show("Please select one or more snapshots to remove", "Remove Snapshots", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else {
        // Removing every snapshot, one of one or all of several, takes the last-snapshot path.
        if (snapshotListBox.SelectedItems.Count == snapshotListBox.Items.Count) {
          DialogResult result = MessageBox.Show("You are about to remove the last snapshot for this document.\nIf you remove it, this document will no longer be protected.\nIf you want to protect it in the future you will need to add it again.\n\nAre you sure you want to remove the last snapshot?", "Remove Snapshots", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
          if (!result.Equals(DialogResult.Yes))
            return;
          else
            removingLast = true;
        }
        else {
          DialogResult result = MessageBox.Show("Are you sure you want to remove the selected snapshots for this document?", "Remove Snapshots", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
          if (!result.Equals(DialogResult.Yes))
            return;
        }

        // Reached only after a Yes answer in either confirmation branch.
        removeThread = new Thread(new ThreadStart(RemoveSnapshots));
        removeThread.Start();
      }
    }
  }
}
