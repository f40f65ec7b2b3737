/*
 * A dialog for bulk-adding files to the host's archive: the user checks document types labelled
 * like "Text (.txt)", picks a folder, and searches on a background thread that fills the found
 * list. A second background thread then adds every listed path to the host's records and its list
 * view. The type list is loaded from host.Settings.DocumentTypes, and adding or removing a type
 * here also changes and saves those settings. The searching flag and searchThread are shared by
 * Search and the find, cancel, save and close handlers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace App.Archive {
	public class AddMultipleDocumentsForm : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox docTypesGroupBox;
		public System.Windows.Forms.CheckedListBox DocTypesList;
		private System.Windows.Forms.Button addDocTypeButton;
		private System.Windows.Forms.Button removeDocTypeButton;
		private System.Windows.Forms.GroupBox foundGroupBox;
		public System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button browseButton;
		public System.Windows.Forms.TextBox FolderTextBox;
		private System.Windows.Forms.Button removeFileButton;
		private System.Windows.Forms.ListBox filesListBox;
		public System.Windows.Forms.Button FindButton;
		private System.Windows.Forms.GroupBox folderGroupBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		public System.Windows.Forms.CheckBox SubFoldersCheckBox;
		/// <summary>
		/// The main window, which supplies settings, records, the analyzer, logging and the Busy
		/// flag that AddDocuments waits on.
		/// </summary>
		private ArchiveHost host;
		private System.Windows.Forms.Button cancelSearchButton;
		private Thread searchThread;
		private System.Threading.Thread addThread;
		private System.Windows.Forms.Label waitLabel;
		private System.Windows.Forms.TextBox statusTextBox;
		/// <summary>
		/// Set from the start of Search until it finishes or is aborted. FindButton_Click returns
		/// early while it is set, so only one search runs at a time.
		/// </summary>
		private bool searching=false;
		public AddMultipleDocumentsForm(ArchiveHost archiveHost) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			host=archiveHost;
			folderBrowserDialog=new FolderBrowserDialog();
			// Types start unchecked here, whatever host.Settings.DocumentTypeChecked holds.
			foreach (string docType in host.Settings.DocumentTypes) this.DocTypesList.Items.Add(docType);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddMultipleDocumentsForm));
			this.docTypesGroupBox = new System.Windows.Forms.GroupBox();
			this.DocTypesList = new System.Windows.Forms.CheckedListBox();
			this.addDocTypeButton = new System.Windows.Forms.Button();
			this.removeDocTypeButton = new System.Windows.Forms.Button();
			this.SaveButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.browseButton = new System.Windows.Forms.Button();
			this.FolderTextBox = new System.Windows.Forms.TextBox();
			this.foundGroupBox = new System.Windows.Forms.GroupBox();
			this.removeFileButton = new System.Windows.Forms.Button();
			this.filesListBox = new System.Windows.Forms.ListBox();
			this.FindButton = new System.Windows.Forms.Button();
			this.SubFoldersCheckBox = new System.Windows.Forms.CheckBox();
			this.folderGroupBox = new System.Windows.Forms.GroupBox();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.cancelSearchButton = new System.Windows.Forms.Button();
			this.waitLabel = new System.Windows.Forms.Label();
			this.statusTextBox = new System.Windows.Forms.TextBox();
			this.docTypesGroupBox.SuspendLayout();
			this.foundGroupBox.SuspendLayout();
			this.folderGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.docTypesGroupBox.BackColor = System.Drawing.Color.Transparent;
			this.docTypesGroupBox.Controls.Add(this.DocTypesList);
			this.docTypesGroupBox.Controls.Add(this.addDocTypeButton);
			this.docTypesGroupBox.Controls.Add(this.removeDocTypeButton);
			this.docTypesGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.docTypesGroupBox.Location = new System.Drawing.Point(8, 16);
			this.docTypesGroupBox.Name = "groupBox1";
			this.docTypesGroupBox.Size = new System.Drawing.Size(240, 232);
			this.docTypesGroupBox.TabIndex = 5;
			this.docTypesGroupBox.TabStop = false;
			this.docTypesGroupBox.Text = "Select Document Types ";
			// 
			// docTypesCheckedListBox
			// 
			this.DocTypesList.CheckOnClick = true;
			this.DocTypesList.HorizontalScrollbar = true;
			this.DocTypesList.Location = new System.Drawing.Point(8, 24);
			this.DocTypesList.Name = "docTypesCheckedListBox";
			this.DocTypesList.Size = new System.Drawing.Size(224, 157);
			this.DocTypesList.TabIndex = 0;
			// 
			// addDocTypesButton
			// 
			this.addDocTypeButton.BackColor = System.Drawing.SystemColors.Control;
			this.addDocTypeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.addDocTypeButton.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			this.addDocTypeButton.Location = new System.Drawing.Point(8, 200);
			this.addDocTypeButton.Name = "addDocTypesButton";
			this.addDocTypeButton.Size = new System.Drawing.Size(120, 24);
			this.addDocTypeButton.TabIndex = 1;
			this.addDocTypeButton.Text = "Add New Type";
			this.addDocTypeButton.Click += new System.EventHandler(this.AddDocTypeButton_Click);
			// 
			// removeDocTypeButton
			// 
			this.removeDocTypeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.removeDocTypeButton.Location = new System.Drawing.Point(136, 200);
			this.removeDocTypeButton.Name = "removeDocTypeButton";
			this.removeDocTypeButton.Size = new System.Drawing.Size(96, 24);
			this.removeDocTypeButton.TabIndex = 2;
			this.removeDocTypeButton.Text = "Remove Type";
			this.removeDocTypeButton.Click += new System.EventHandler(this.RemoveDocType_Click);
			// 
			// saveButton
			// 
			this.SaveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SaveButton.Location = new System.Drawing.Point(8, 400);
			this.SaveButton.Name = "saveButton";
			this.SaveButton.Size = new System.Drawing.Size(216, 23);
			this.SaveButton.TabIndex = 8;
			this.SaveButton.Text = "Add Found Documents to Archive";
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// cancelButton
			// 
			this.closeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.closeButton.Location = new System.Drawing.Point(544, 400);
			this.closeButton.Name = "cancelButton";
			this.closeButton.Size = new System.Drawing.Size(72, 23);
			this.closeButton.TabIndex = 11;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// browseButton
			// 
			this.browseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.browseButton.Location = new System.Drawing.Point(200, 24);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(32, 23);
			this.browseButton.TabIndex = 4;
			this.browseButton.Text = "...";
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// folderTextBox
			// 
			this.FolderTextBox.Location = new System.Drawing.Point(8, 24);
			this.FolderTextBox.Name = "folderTextBox";
			this.FolderTextBox.Size = new System.Drawing.Size(184, 22);
			this.FolderTextBox.TabIndex = 3;
			this.FolderTextBox.Text = "";
			// 
			// groupBox3
			// 
			this.foundGroupBox.Controls.Add(this.removeFileButton);
			this.foundGroupBox.Controls.Add(this.filesListBox);
			this.foundGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.foundGroupBox.Location = new System.Drawing.Point(256, 16);
			this.foundGroupBox.Name = "groupBox3";
			this.foundGroupBox.Size = new System.Drawing.Size(360, 328);
			this.foundGroupBox.TabIndex = 10;
			this.foundGroupBox.TabStop = false;
			this.foundGroupBox.Text = "Documents Found";
			// 
			// removeFileButton
			// 
			this.removeFileButton.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			this.removeFileButton.Location = new System.Drawing.Point(8, 296);
			this.removeFileButton.Name = "removeFileButton";
			this.removeFileButton.Size = new System.Drawing.Size(80, 23);
			this.removeFileButton.TabIndex = 7;
			this.removeFileButton.Text = "Remove";
			this.removeFileButton.Click += new System.EventHandler(this.RemoveFileButton_Click);
			// 
			// filesListBox
			// 
			this.filesListBox.HorizontalScrollbar = true;
			this.filesListBox.ItemHeight = 16;
			this.filesListBox.Location = new System.Drawing.Point(8, 24);
			this.filesListBox.Name = "filesListBox";
			this.filesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.filesListBox.Size = new System.Drawing.Size(344, 260);
			this.filesListBox.TabIndex = 6;
			// 
			// findButton
			// 
			this.FindButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FindButton.Location = new System.Drawing.Point(232, 400);
			this.FindButton.Name = "findButton";
			this.FindButton.Size = new System.Drawing.Size(152, 23);
			this.FindButton.TabIndex = 9;
			this.FindButton.Text = "Search for Documents";
			this.FindButton.Click += new System.EventHandler(this.FindButton_Click);
			// 
			// subFoldersCheckBox
			// 
			this.SubFoldersCheckBox.Location = new System.Drawing.Point(32, 56);
			this.SubFoldersCheckBox.Name = "subFoldersCheckBox";
			this.SubFoldersCheckBox.Size = new System.Drawing.Size(144, 24);
			this.SubFoldersCheckBox.TabIndex = 5;
			this.SubFoldersCheckBox.Text = "Search subfolders";
			// 
			// groupBox4
			// 
			this.folderGroupBox.Controls.Add(this.FolderTextBox);
			this.folderGroupBox.Controls.Add(this.browseButton);
			this.folderGroupBox.Controls.Add(this.SubFoldersCheckBox);
			this.folderGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.folderGroupBox.Location = new System.Drawing.Point(8, 256);
			this.folderGroupBox.Name = "groupBox4";
			this.folderGroupBox.Size = new System.Drawing.Size(240, 88);
			this.folderGroupBox.TabIndex = 6;
			this.folderGroupBox.TabStop = false;
			this.folderGroupBox.Text = "Select Folder to Search";
			// 
			// button1
			// 
			this.cancelSearchButton.Enabled = false;
			this.cancelSearchButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cancelSearchButton.Location = new System.Drawing.Point(392, 400);
			this.cancelSearchButton.Name = "button1";
			this.cancelSearchButton.Size = new System.Drawing.Size(104, 23);
			this.cancelSearchButton.TabIndex = 10;
			this.cancelSearchButton.Text = "Cancel Search";
			this.cancelSearchButton.Click += new System.EventHandler(this.CancelSearchButton_Click);
			// 
			// waitLabel
			// 
			this.waitLabel.Location = new System.Drawing.Point(8, 344);
			this.waitLabel.Name = "waitLabel";
			this.waitLabel.Size = new System.Drawing.Size(216, 23);
			this.waitLabel.TabIndex = 14;
			this.waitLabel.TextAlign=System.Drawing.ContentAlignment.BottomCenter;
			// 
			// statusTextBox
			// 
			this.statusTextBox.Location = new System.Drawing.Point(8, 368);
			this.statusTextBox.Name = "statusTextBox";
			this.statusTextBox.ReadOnly = true;
			this.statusTextBox.Size = new System.Drawing.Size(608, 20);
			this.statusTextBox.TabIndex = 15;
			this.statusTextBox.TabStop = false;
			this.statusTextBox.Text = "";
			// 
			// AddMultForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(622, 428);
			this.Controls.Add(this.statusTextBox);
			this.Controls.Add(this.waitLabel);
			this.Controls.Add(this.cancelSearchButton);
			this.Controls.Add(this.FindButton);
			this.Controls.Add(this.foundGroupBox);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.docTypesGroupBox);
			this.Controls.Add(this.folderGroupBox);
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox=false;
			this.MinimizeBox=false;
			this.Name = "AddMultForm";
			this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Add Multiple Documents";
			this.docTypesGroupBox.ResumeLayout(false);
			this.foundGroupBox.ResumeLayout(false);
			this.folderGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds the label as description plus the extension in parentheses. Search later reads
		/// the extension back from the last pair of parentheses. The item is added to this list
		/// checked even if the same label is already present, but settings and the host's list get
		/// it only when it is new.
		/// </summary>
		private void AddDocTypeButton_Click(object sender, System.EventArgs e) {
			AddDocumentTypeForm form=new AddDocumentTypeForm();
			DialogResult result=form.ShowDialog();
			if (result.Equals(DialogResult.OK)) {
				string extension=form.ExtensionTextBox.Text;
				// "txt" and ".txt" both give the label "Text (.txt)", so they count as one type in
				// the Contains check.
				if (!extension.StartsWith(".")) extension="."+extension;
				DocTypesList.Items.Add(form.DescriptionTextBox.Text+" ("+extension+")",true);
				if (!host.Settings.DocumentTypes.Contains(form.DescriptionTextBox.Text+" ("+extension+")")) {
					host.Settings.DocumentTypes.Add(form.DescriptionTextBox.Text+" ("+extension+")");
					// The checked flag is stored at the new type's index in DocumentTypes and
					// starts false, matching the unchecked item added to the host's list.
					host.Settings.DocumentTypeChecked[host.Settings.DocumentTypes.Count-1]=false;
					host.DocumentTypesList.Items.Add(form.DescriptionTextBox.Text+" ("+extension+")",false);
					host.SaveSettings();
				}
			}
		}

		/// <summary>
		/// Acts on the highlighted item, not on checked ones. Settings are saved only when the type
		/// was stored there.
		/// </summary>
		private void RemoveDocType_Click(object sender, System.EventArgs e) {
			if (DocTypesList.SelectedItem!=null) {
				string docType=(string) DocTypesList.SelectedItem;
				if (host.Settings.DocumentTypes.Contains(docType)) {
					host.Settings.DocumentTypes.Remove(docType);
					host.SaveSettings();
				}
				DocTypesList.Items.Remove(docType);
			}
		}

		private void CloseButton_Click(object sender, System.EventArgs e) {
			if (this.searching && this.searchThread!=null && this.searchThread.IsAlive) {
				this.searchThread.Abort();
				this.waitLabel.Text="Cancelled search";
				this.statusTextBox.Text="";
				this.searching=false;
			}
			Close();
		}

		/// <summary>
		/// Polls host.Busy every 100 ms, then claims it, so this run does not overlap other host
		/// work that honours the flag. The flag is released only after the records are saved.
		/// </summary>
		private void AddDocuments() {
			long score=0;
			while (true) {
				if (host.Busy) {
					if (host.DebugMode) host.Log("DEBUG - Add shielded files sleep");
					Thread.Sleep(100);
				} else {
					host.Busy=true;
					break;
				}
			}
			if (host.DebugMode) host.Log("DEBUG - Add shielded files thread begin");
			waitLabel.Text="Adding documents...";
			// Each listed path is either a new record or an existing one to mark shielded. The paths
			// are copied first, since the user or a search may change the list meanwhile.
			foreach (string file in new ArrayList(this.filesListBox.Items)) {
				this.statusTextBox.Text=file;
				ArchiveRecord record=host.FindRecord(file);
				// A path with no record becomes a new one with Status 1 and an analyzer score. Its
				// row holds folder, "Yes", "1" and the percent of TotalScore; for example, Score
				// 30 of TotalScore 120 gives 3000/120, shown as "25%".
				if (record==null) {
					FileInfo fileInfo=new FileInfo(file);
					record=new ArchiveRecord(fileInfo.Name,fileInfo.DirectoryName);
					record.Status=1;
					this.host.Records.Add(record);
					ListViewItem item=new ListViewItem(fileInfo.Name);
					item.Tag=record;
					record.ListItem=item;
					host.Analyzer.Analyze(record.FullName,ref score);
					record.Score=score;
					item.SubItems.Add(fileInfo.DirectoryName);
					item.SubItems.Add("Yes");
					item.SubItems.Add("1");
					item.SubItems.Add(""+((record.Score*100)/host.Analyzer.TotalScore)+"%");
					// The main window's list is changed on its own thread, so that no paint of it
					// falls between two changes.
					host.Invoke(new MethodInvoker(() => this.host.RecordsListView.Items.Add(item)));
				} else {
					// Subitems 4, 3 and 2 are removed from the highest index down, so each index
					// is still valid when it is removed. The three new values are then appended in
					// the same column order that new rows use.
					record.Active=true;
					ListViewItem existingItem=record.ListItem;
					host.Invoke(new MethodInvoker(delegate {
						existingItem.SubItems.RemoveAt(4);
						existingItem.SubItems.RemoveAt(3);
						existingItem.SubItems.RemoveAt(2);
						existingItem.SubItems.Add("Yes");
						existingItem.SubItems.Add(""+record.Status);
						existingItem.SubItems.Add(""+((record.Score*100)/host.Analyzer.TotalScore)+"%");
					}));
				}
			}
			// Reached after every path is handled; marks the host modified and saves before
			// releasing Busy.
			waitLabel.Text="Done";
			statusTextBox.Text="";
			host.Modified=true;
			host.SaveRecords();
			host.StatusLabel.Text="Idle";
			host.Busy=false;
			if (host.DebugMode) host.Log("DEBUG - Add shielded files thread end");
		}

		/// <summary>
		/// A running search is stopped before adding, so the found list stops growing while the add
		/// thread starts.
		/// </summary>
		private void SaveButton_Click(object sender, System.EventArgs e) {
			if (this.filesListBox.Items.Count==0) MessageBox.Show("There are no files to add to the shielded list"," Add Files To Shielded List",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			else {
				if (this.searching) {
					this.searchThread.Abort();
					this.cancelSearchButton.Enabled=false;
					this.searching=false;
				}
				this.addThread=new System.Threading.Thread(new System.Threading.ThreadStart(this.AddDocuments));
				this.addThread.Start();
			}
		}

		/// <summary>
		/// Extracts each extension between the last "(" and ")": for "Text (.txt)", start is 5 and
		/// end is 10, so Substring(6,4) gives ".txt". Using the last parentheses lets the
		/// description itself contain parentheses.
		/// </summary>
		private void Search() {
			this.searching=true;
			this.cancelSearchButton.Enabled=true;
			string[] extensions=new string[this.DocTypesList.CheckedItems.Count];
			int index=0;
			this.waitLabel.Text="Searching...";
			foreach (string docType in this.DocTypesList.CheckedItems) {
				int start=docType.LastIndexOf("(");
				int end=docType.LastIndexOf(")");
				string extension=docType.Substring(start+1,end-start-1);
				extensions[index++]=extension;
			}
			this.SearchFolder(this.FolderTextBox.Text,extensions);
			this.waitLabel.Text="Done";
			this.cancelSearchButton.Enabled=false;
			this.searching=false;
		}

		/// <summary>
		/// Results are not cleared between searches. New finds accumulate, and SearchFolder skips
		/// paths already listed.
		/// </summary>
		private void FindButton_Click(object sender, System.EventArgs e) {
			if (this.searching) return;
			if (this.DocTypesList.CheckedItems.Count==0) MessageBox.Show("You must 'check' at least one file type before searching","Search for Files",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			else if (!Directory.Exists(this.FolderTextBox.Text)) MessageBox.Show("Please enter a valid folder from which to begin the search","Search for Files",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			else {
				this.searchThread=new System.Threading.Thread(new System.Threading.ThreadStart(this.Search));
				this.searchThread.Start();
			}
		}

		/// <summary>
		/// Searches the folder depth-first, one extension at a time, into subfolders when the
		/// checkbox is set. The status box shows the folder being read.
		/// </summary>
		private void SearchFolder(string folder,string[] extensions) {
			this.statusTextBox.Text=folder;
			// A folder the user may not read is passed over with all below it; when it is the
			// chosen folder, the search ends with nothing found.
			try {
				for (int i=0;i<extensions.Length;i++) {
					// The pattern is "*" plus the extension, such as "*.txt". Under Windows
					// wildcard rules, a three-letter extension such as ".htm" also matches ".html"
					// files.
					string[] files=Directory.GetFiles(folder,"*"+extensions[i]);
					foreach (string file in files) if (!filesListBox.Items.Contains(file)) filesListBox.Items.Add(file);
				}
				if (this.SubFoldersCheckBox.Checked) {
					// Recurse subfolders
					string[] subFolders=Directory.GetDirectories(folder);
					foreach (string subFolder in subFolders) this.SearchFolder(subFolder,extensions);
				}
			} catch (UnauthorizedAccessException) {
			}
		}
		
		/// <summary>
		/// The folder box changes only when the user confirms a folder.
		/// </summary>
		private void BrowseButton_Click(object sender, System.EventArgs e) {
			DialogResult result=folderBrowserDialog.ShowDialog();
			if (result.Equals(DialogResult.OK)) FolderTextBox.Text=folderBrowserDialog.SelectedPath;
		}
		
		/// <summary>
		/// The selection is copied first, because removing items from the list also changes
		/// SelectedItems while it is being enumerated.
		/// </summary>
		private void RemoveFileButton_Click(object sender, System.EventArgs e) {
			if (filesListBox.SelectedItems.Count==0) MessageBox.Show("You have not selected any files to remove","Remove Files",MessageBoxButtons.OK,MessageBoxIcon.Exclamation); 
			else {
				ArrayList selected=new ArrayList();
				foreach (object item in filesListBox.SelectedItems) {
					selected.Add(item);
				}
				foreach (object item in selected) {
					filesListBox.Items.Remove(item);
				}
			}
		}

		/// <summary>
		/// Does nothing unless a search thread is still running. Otherwise it stops the search and
		/// resets the labels and the button.
		/// </summary>
		private void CancelSearchButton_Click(object sender, System.EventArgs e) {
			if (this.searching && this.searchThread!=null && this.searchThread.IsAlive) {
				this.searchThread.Abort();
				this.waitLabel.Text="Cancelled search";
				this.statusTextBox.Text="";
				this.searching=false;
				this.cancelSearchButton.Enabled=false;
			}
		}
	}
}
