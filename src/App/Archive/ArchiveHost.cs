/*
 * Runs the desktop program that keeps a list of documents and, on a timer, stores a copy of each
 * changed one in a snapshot archive file. The constructor reads the binary settings and the
 * tab-separated records list from the data folder. It then opens the archive so its entries merge
 * into those records, fills the list view and ticks the shielding box, which starts the poll. Each
 * poll tick adds snapshots for active records and, once the archive passes the size limit, stops
 * polling and shows the limit dialog. Worker threads hand messages and refresh requests back
 * through MessageQueue and ArchiveChanged, which the half-second message timer handles on the
 * window's thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;

namespace App.Archive {
	/// <summary>
	/// The main window: the list of shielded documents, the poll that snapshots them into the
	/// archive, and the buttons that open the dialogs.
	/// </summary>
	public class ArchiveHost : System.Windows.Forms.Form {
		public ListView RecordsListView;
		private ColumnHeader documentColumn;
		private ColumnHeader folderColumn;
		private ColumnHeader shieldedColumn;
		private ColumnHeader statusColumn;
		private ColumnHeader scoreColumn;
		public CheckBox ShieldingCheckBox;
		private Button addDocumentButton;
		private Button addMultipleButton;
		private Button activeButton;
		private Button colorButton;
		private Label sizeLimitLabel;
		public TextBox ArchiveSizeTextBox;
		private Label docTypesLabel;
		public CheckedListBox DocumentTypesList;
		public Label StatusLabel;
		private Label summaryLabel;
		private System.Windows.Forms.Timer pollTimer;
		private System.Windows.Forms.Timer messageTimer;
		private IContainer components;
		private ListViewColumnSorter sorter;

		public string DataFolder;
		public ArchiveSettings Settings;
		public ArrayList Records=new ArrayList();
		public SnapshotArchive.DocumentArchive Archive;
		public DocumentAnalyzer Analyzer;
		/// <summary>
		/// Worker threads queue their messages here; the main window shows them.
		/// </summary>
		public Queue MessageQueue=Queue.Synchronized(new Queue());
		/// <summary>
		/// Either flag makes a poll tick return at once, including its limit check.
		/// </summary>
		public bool Busy=false;
		public bool ArchiveBusy=false;
		public bool ArchiveChanged=false;
		public bool DebugMode=false;
		public bool Modified=false;
		public bool SnapshotOpened=false;
		/// <summary>
		/// Read on each tick and on each shielding change, so a new value takes hold from the next
		/// tick; 60 gives 60000 ms.
		/// </summary>
		public int PollIntervalSeconds=60;
		// Left set by ArchiveLimitForm's Done.
		public int RemoveOlderThanDays=0;
		/// <summary>
		/// Choices left by the limit dialog; each is cleared again once it has been carried out.
		/// </summary>
		public bool RemoveOldSnapshots=false;
		public bool StartNewArchive=false;
		public bool IgnoreArchiveLimit=false;

		/// <summary>
		/// The order matters: settings come before the analyzer that reads them, records before the
		/// archive that merges into them, and list rows after merging, so rows show the merged
		/// active flag and colour.
		/// </summary>
		public ArchiveHost(string dataFolder) {
			InitializeComponent();
			DataFolder=dataFolder;
			Directory.CreateDirectory(DataFolder);
			// Without a settings file, defaults are used with the data folder as the only
			// destination.
			if (File.Exists(DataFolder+"\\docshld.cfg")) {
				FileStream stream=new FileStream(DataFolder+"\\docshld.cfg",FileMode.Open,FileAccess.Read);
				Settings=(ArchiveSettings) new BinaryFormatter().Deserialize(stream);
				stream.Close();
			}
			else Settings=new ArchiveSettings(DataFolder);
			Analyzer=new DocumentAnalyzer(Settings);
			// The records come first; opening the archive merges its entries into them.
			LoadRecords();
			string archivePath=Settings.Destinations[Settings.DestinationIndex]+"\\docshld.dsv";
			Archive=new SnapshotArchive.DocumentArchive(archivePath,Records,this);
			// When the three-argument open does not open a file, the two-argument constructor is
			// used on the same path.
			if (!Archive.FileOpened) Archive=new SnapshotArchive.DocumentArchive(archivePath,this);
			if (Archive.ShuffleNeeded) Archive.Compact();
			foreach (ArchiveRecord record in Records) AddRecordItem(record);
			// A type with no entry in DocumentTypeChecked, or with a non-bool one, starts
			// unticked.
			for (int i=0;i<Settings.DocumentTypes.Count;i++) DocumentTypesList.Items.Add(Settings.DocumentTypes[i],Settings.DocumentTypeChecked[i] is bool && (bool) Settings.DocumentTypeChecked[i]);
			// Attached only after the items are added, so loading the ticks does not fire the
			// handler and rewrite the settings file.
			this.DocumentTypesList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.DocumentTypesList_ItemCheck);
			ArchiveSizeTextBox.Text=Settings.ArchiveSizeLimit;
			// Likewise attached after the text is loaded, so setting it here does not save the
			// settings back.
			this.ArchiveSizeTextBox.TextChanged += new System.EventHandler(this.ArchiveSizeTextBox_TextChanged);
			RefreshDisplay();
			// This fires ShieldingCheckBox_CheckedChanged, which sets the poll interval and
			// enables the poll timer.
			ShieldingCheckBox.Checked=true;
			Log("Started");
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread, for example for common
		/// dialogs such as ColorDialog.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.Run(new ArchiveHost(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\SnapshotArchive"));
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components!=null) components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The message timer starts enabled at 500 ms, while the poll timer stays disabled until
		/// the shielding box is ticked.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.RecordsListView = new System.Windows.Forms.ListView();
			this.documentColumn = new System.Windows.Forms.ColumnHeader();
			this.folderColumn = new System.Windows.Forms.ColumnHeader();
			this.shieldedColumn = new System.Windows.Forms.ColumnHeader();
			this.statusColumn = new System.Windows.Forms.ColumnHeader();
			this.scoreColumn = new System.Windows.Forms.ColumnHeader();
			this.ShieldingCheckBox = new System.Windows.Forms.CheckBox();
			this.addDocumentButton = new System.Windows.Forms.Button();
			this.addMultipleButton = new System.Windows.Forms.Button();
			this.activeButton = new System.Windows.Forms.Button();
			this.colorButton = new System.Windows.Forms.Button();
			this.sizeLimitLabel = new System.Windows.Forms.Label();
			this.ArchiveSizeTextBox = new System.Windows.Forms.TextBox();
			this.docTypesLabel = new System.Windows.Forms.Label();
			this.DocumentTypesList = new System.Windows.Forms.CheckedListBox();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.summaryLabel = new System.Windows.Forms.Label();
			this.pollTimer = new System.Windows.Forms.Timer(this.components);
			this.messageTimer = new System.Windows.Forms.Timer(this.components);
			this.sorter = new ListViewColumnSorter();
			this.SuspendLayout();
			// 
			// RecordsListView
			// 
			this.RecordsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.documentColumn, this.folderColumn, this.shieldedColumn, this.statusColumn, this.scoreColumn});
			this.RecordsListView.FullRowSelect = true;
			this.RecordsListView.HideSelection = false;
			this.RecordsListView.ListViewItemSorter = this.sorter;
			this.RecordsListView.Location = new System.Drawing.Point(8, 8);
			this.RecordsListView.MultiSelect = false;
			this.RecordsListView.Name = "RecordsListView";
			this.RecordsListView.Size = new System.Drawing.Size(560, 400);
			this.RecordsListView.TabIndex = 0;
			this.RecordsListView.View = System.Windows.Forms.View.Details;
			this.RecordsListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.RecordsListView_ColumnClick);
			this.RecordsListView.DoubleClick += new System.EventHandler(this.RecordsListView_DoubleClick);
			this.documentColumn.Text = "Document";
			this.documentColumn.Width = 150;
			this.folderColumn.Text = "Folder";
			this.folderColumn.Width = 220;
			this.shieldedColumn.Text = "Shielded";
			this.shieldedColumn.Width = 64;
			this.statusColumn.Text = "Status";
			this.statusColumn.Width = 56;
			this.scoreColumn.Text = "Score";
			this.scoreColumn.Width = 56;
			// 
			// ShieldingCheckBox
			// 
			this.ShieldingCheckBox.Location = new System.Drawing.Point(576, 8);
			this.ShieldingCheckBox.Name = "ShieldingCheckBox";
			this.ShieldingCheckBox.Size = new System.Drawing.Size(176, 24);
			this.ShieldingCheckBox.TabIndex = 1;
			this.ShieldingCheckBox.Text = "Shielding";
			this.ShieldingCheckBox.CheckedChanged += new System.EventHandler(this.ShieldingCheckBox_CheckedChanged);
			// 
			// addDocumentButton
			// 
			this.addDocumentButton.Location = new System.Drawing.Point(576, 40);
			this.addDocumentButton.Name = "addDocumentButton";
			this.addDocumentButton.Size = new System.Drawing.Size(176, 24);
			this.addDocumentButton.TabIndex = 2;
			this.addDocumentButton.Text = "Add Document";
			this.addDocumentButton.Click += new System.EventHandler(this.AddDocumentButton_Click);
			// 
			// addMultipleButton
			// 
			this.addMultipleButton.Location = new System.Drawing.Point(576, 72);
			this.addMultipleButton.Name = "addMultipleButton";
			this.addMultipleButton.Size = new System.Drawing.Size(176, 24);
			this.addMultipleButton.TabIndex = 3;
			this.addMultipleButton.Text = "Add Multiple Documents";
			this.addMultipleButton.Click += new System.EventHandler(this.AddMultipleButton_Click);
			// 
			// activeButton
			// 
			this.activeButton.Location = new System.Drawing.Point(576, 104);
			this.activeButton.Name = "activeButton";
			this.activeButton.Size = new System.Drawing.Size(176, 24);
			this.activeButton.TabIndex = 4;
			this.activeButton.Text = "Active On/Off";
			this.activeButton.Click += new System.EventHandler(this.ActiveButton_Click);
			// 
			// colorButton
			// 
			this.colorButton.Location = new System.Drawing.Point(576, 136);
			this.colorButton.Name = "colorButton";
			this.colorButton.Size = new System.Drawing.Size(176, 24);
			this.colorButton.TabIndex = 5;
			this.colorButton.Text = "Colour";
			this.colorButton.Click += new System.EventHandler(this.ColorButton_Click);
			// 
			// sizeLimitLabel
			// 
			this.sizeLimitLabel.Location = new System.Drawing.Point(576, 176);
			this.sizeLimitLabel.Name = "sizeLimitLabel";
			this.sizeLimitLabel.Size = new System.Drawing.Size(176, 20);
			this.sizeLimitLabel.Text = "Archive size limit (Megabytes)";
			// 
			// ArchiveSizeTextBox
			// 
			this.ArchiveSizeTextBox.Location = new System.Drawing.Point(576, 200);
			this.ArchiveSizeTextBox.MaxLength = 6;
			this.ArchiveSizeTextBox.Name = "ArchiveSizeTextBox";
			this.ArchiveSizeTextBox.Size = new System.Drawing.Size(64, 20);
			this.ArchiveSizeTextBox.TabIndex = 6;
			this.ArchiveSizeTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ArchiveSizeTextBox_KeyPress);
			// 
			// docTypesLabel
			// 
			this.docTypesLabel.Location = new System.Drawing.Point(576, 232);
			this.docTypesLabel.Name = "docTypesLabel";
			this.docTypesLabel.Size = new System.Drawing.Size(176, 20);
			this.docTypesLabel.Text = "Document Types";
			// 
			// DocumentTypesList
			// 
			this.DocumentTypesList.CheckOnClick = true;
			this.DocumentTypesList.HorizontalScrollbar = true;
			this.DocumentTypesList.Location = new System.Drawing.Point(576, 256);
			this.DocumentTypesList.Name = "DocumentTypesList";
			this.DocumentTypesList.Size = new System.Drawing.Size(176, 152);
			this.DocumentTypesList.TabIndex = 7;
			// 
			// StatusLabel
			// 
			this.StatusLabel.Location = new System.Drawing.Point(8, 416);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(560, 20);
			this.StatusLabel.Text = "Idle";
			// 
			// summaryLabel
			// 
			this.summaryLabel.Location = new System.Drawing.Point(576, 416);
			this.summaryLabel.Name = "summaryLabel";
			this.summaryLabel.Size = new System.Drawing.Size(176, 20);
			// 
			// pollTimer
			// 
			this.pollTimer.Tick += new System.EventHandler(this.PollTimer_Tick);
			// 
			// messageTimer
			// 
			this.messageTimer.Enabled = true;
			this.messageTimer.Interval = 500;
			this.messageTimer.Tick += new System.EventHandler(this.MessageTimer_Tick);
			// 
			// ArchiveHost
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 444);
			this.Controls.Add(this.RecordsListView);
			this.Controls.Add(this.ShieldingCheckBox);
			this.Controls.Add(this.addDocumentButton);
			this.Controls.Add(this.addMultipleButton);
			this.Controls.Add(this.activeButton);
			this.Controls.Add(this.colorButton);
			this.Controls.Add(this.sizeLimitLabel);
			this.Controls.Add(this.ArchiveSizeTextBox);
			this.Controls.Add(this.docTypesLabel);
			this.Controls.Add(this.DocumentTypesList);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.summaryLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "ArchiveHost";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Document Archive";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ArchiveHost_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// One line per record: FullName, Active, Status, Score and Color, tab-separated. Snapshot
		/// counts and sizes come from the archive.
		/// </summary>
		private void LoadRecords() {
			if (!File.Exists(DataFolder+"\\docshld.lst")) return;
			// Each line needs five fields and a backslash in the first; for example,
			// D:\Work\plan.txt, True, 1, 2048, 0 gives name plan.txt, folder D:\Work, active,
			// Status 1, Score 2048 and no colour.
			foreach (string line in File.ReadAllLines(DataFolder+"\\docshld.lst")) {
				string[] fields=line.Split('\t');
				int nameStart=fields[0].LastIndexOf("\\");
				ArchiveRecord record=new ArchiveRecord(fields[0].Substring(nameStart+1),fields[0].Substring(0,nameStart));
				record.Active=bool.Parse(fields[1]);
				record.Status=int.Parse(fields[2]);
				record.Score=long.Parse(fields[3]);
				record.Color=uint.Parse(fields[4]);
				Records.Add(record);
			}
		}

		/// <summary>
		/// Synchronized locks on this instance, so SaveRecords, SaveSettings and Log never write at
		/// the same time from worker threads and the window.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SaveRecords() {
			// false overwrites the whole list each time, in Records order.
			StreamWriter writer=new StreamWriter(DataFolder+"\\docshld.lst",false);
			foreach (ArchiveRecord record in Records) writer.WriteLine(record.FullName+"\t"+record.Active+"\t"+record.Status+"\t"+record.Score+"\t"+record.Color);
			writer.Close();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SaveSettings() {
			FileStream stream=new FileStream(DataFolder+"\\docshld.cfg",FileMode.Create,FileAccess.Write);
			new BinaryFormatter().Serialize(stream,Settings);
			stream.Close();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Log(string text) {
			StreamWriter writer=new StreamWriter(DataFolder+"\\docshld.log",true);
			writer.WriteLine(DateTime.Now+" "+text);
			writer.Close();
		}

		/// <summary>
		/// Matches case-insensitively. Folder searches under Mono give '/' where FullName has '\'
		/// before the name, so both count as one separator.
		/// </summary>
		public ArchiveRecord FindRecord(string fullName) {
			// For example, C:/Docs/Plan.TXT and C:\docs\plan.txt both become c:\docs\plan.txt and
			// match; the first match in Records wins.
			string wanted=fullName.Replace('/','\\').ToLower();
			foreach (ArchiveRecord record in Records) {
				if (record.FullName.Replace('/','\\').ToLower().Equals(wanted)) return record;
			}
			return null;
		}

		private void AddRecordItem(ArchiveRecord record) {
			// UpdateRecord fills the three empty cells; Tag lets SelectedRecord get from the row
			// back to its record.
			record.ListItem=new ListViewItem(new string[] {record.sName,record.DirectoryName,"","",""});
			record.ListItem.Tag=record;
			RecordsListView.Items.Add(record.ListItem);
			UpdateRecord(record);
		}

		public void UpdateRecord(ArchiveRecord record) {
			ListViewItem item=record.ListItem;
			item.SubItems[2].Text=record.Active ? "Yes" : "No";
			item.SubItems[3].Text=""+record.Status;
			// Score is in bytes against the limit in bytes, with integer division: a 5242880-byte
			// file under a 100 MB limit (104857600) shows 5%.
			item.SubItems[4].Text=""+((record.Score*100)/Analyzer.TotalScore)+"%";
			// Zero means no colour, so the row keeps its default background.
			if (record.Color!=0) item.BackColor=Color.FromArgb((int) record.Color);
		}

		public void RefreshDisplay() {
			summaryLabel.Text="Archive: "+Archive.Summary;
		}

		public bool IsOverLimit() {
			// Both sides are in bytes, since TotalScore is the limit in megabytes times 1048576.
			return Archive.DiskSpaceUsed>Analyzer.TotalScore;
		}

		private ArchiveRecord SelectedRecord() {
			if (RecordsListView.SelectedItems.Count==0) return null;
			return (ArchiveRecord) RecordsListView.SelectedItems[0].Tag;
		}

		private void Tell(string text,string caption) {
			// Queued rather than shown, so the box appears on a later message timer tick, after
			// this handler has returned.
			Message message=new Message();
			message.Text=text;
			message.Caption=caption;
			message.Buttons=MessageBoxButtons.OK;
			message.Icon=MessageBoxIcon.Exclamation;
			MessageQueue.Enqueue(message);
		}

		private void PollTimer_Tick(object sender,EventArgs e) {
			pollTimer.Interval=PollIntervalSeconds*1000;
			if (Busy || ArchiveBusy) return;
			foreach (ArchiveRecord record in Records) {
				long stored=0;
				// stored receives the bytes written for this snapshot, which are added to
				// TotalSize.
				if (record.Active && Archive.AddSnapshotIfChanged(record.FullName,ref stored)) {
					// Snapshot times come from the file's write time, not the poll time, which
					// matches what merging gives back on reopen.
					record.LastSnapshot=File.GetLastWriteTime(record.FullName);
					if (record.SnapshotCount==0) record.FirstSnapshot=record.LastSnapshot;
					record.SnapshotCount++;
					record.TotalSize+=stored;
					UpdateRecord(record);
					RefreshDisplay();
				}
			}
			// Checked once after all records, so a single tick can pass the limit by several
			// snapshots.
			if (IsOverLimit()) {
				// Ignore skips this check only; the next one asks again.
				if (IgnoreArchiveLimit) IgnoreArchiveLimit=false;
				else {
					// Unticking runs CheckedChanged, which disables the poll timer, and disabling
					// the box keeps the user from ticking it meanwhile.
					ShieldingCheckBox.Checked=false;
					ShieldingCheckBox.Enabled=false;
					Log("Archive size limit reached");
					new ArchiveLimitForm(this,Archive).Show();
				}
			}
		}

		/// <summary>
		/// ArchiveLimitForm's Done ticks the box again, so the choice it left is carried out here.
		/// </summary>
		private void ShieldingCheckBox_CheckedChanged(object sender,EventArgs e) {
			// The removal runs on a worker thread, so the window keeps handling messages while the
			// archive is compacted.
			if (RemoveOldSnapshots) {
				RemoveOldSnapshots=false;
				new Thread(new ThreadStart(RemoveOldEntries)).Start();
			}
			if (StartNewArchive) {
				StartNewArchive=false;
				BeginNewArchive();
			}
			pollTimer.Interval=PollIntervalSeconds*1000;
			pollTimer.Enabled=ShieldingCheckBox.Checked;
		}

		private void RemoveOldEntries() {
			Archive.RemoveOldEntries();
			// The removal lasts in the file only once the archive is rewritten without it.
			ArchiveBusy=true;
			Archive.Compact();
			ArchiveBusy=false;
			// The message timer reads and clears this flag and refreshes the summary on the
			// window's thread.
			ArchiveChanged=true;
			StatusLabel.Text="Idle";
		}

		/// <summary>
		/// Keeps each destination's archive aside under a dated name and starts an empty one.
		/// </summary>
		private void BeginNewArchive() {
			// Fourteen digits from year to second, so the kept archives get distinct names that
			// sort by time.
			string stamp=DateTime.Now.ToString("yyyyMMddHHmmss");
			// The file is moved in every destination, not just the one in use.
			foreach (string destination in Settings.Destinations) {
				if (File.Exists(destination+"\\docshld.dsv")) File.Move(destination+"\\docshld.dsv",destination+"\\docshld"+stamp+".dsv");
			}
			Archive=new SnapshotArchive.DocumentArchive(Settings.Destinations[Settings.DestinationIndex]+"\\docshld.dsv",this);
			foreach (ArchiveRecord record in Records) {
				// Counts and sizes restart at zero because the new archive holds none of the old
				// snapshots.
				record.SnapshotCount=0;
				record.TotalSize=0;
			}
			RefreshDisplay();
			Log("Started a new archive");
		}

		private void MessageTimer_Tick(object sender,EventArgs e) {
			// Stopped while boxes are shown, because MessageBox.Show pumps messages and a tick
			// during it would re-enter this loop.
			messageTimer.Stop();
			while (MessageQueue.Count>0) {
				Message message=(Message) MessageQueue.Dequeue();
				MessageBox.Show(message.Text,message.Caption,message.Buttons,message.Icon);
			}
			if (ArchiveChanged) {
				ArchiveChanged=false;
				RefreshDisplay();
			}
			messageTimer.Start();
		}

		private void RecordsListView_ColumnClick(object sender,ColumnClickEventArgs e) {
			// A click on the sorted column while it is ascending flips it to descending; any other
			// click gives ascending.
			if (e.Column==sorter.SortColumn && sorter.Order==SortOrder.Ascending) sorter.Order=SortOrder.Descending;
			else sorter.Order=SortOrder.Ascending;
			sorter.SortColumn=e.Column;
			RecordsListView.Sort();
		}

		private void RecordsListView_DoubleClick(object sender,EventArgs e) {
			ArchiveRecord record=SelectedRecord();
			if (record==null) return;
			// A dialog shown with ShowDialog is disposed here, once it is done with; left to the
			// finalizer, it would be disposed after GDI+ has shut down at exit.
			if (record.SnapshotCount>0) {
				using (SnapshotDetailForm form=new SnapshotDetailForm(this,record)) form.ShowDialog(this);
			}
			else Tell("There is no snapshot of "+record.FullName+" yet","Shielded Document Detail");
		}

		private void AddDocumentButton_Click(object sender,EventArgs e) {
			string fileName;
			using (AddSingleDocumentForm form=new AddSingleDocumentForm()) {
				if (form.ShowDialog(this)!=DialogResult.OK) return;
				// Read before the using block disposes the dialog.
				fileName=form.FileTextBox.Text;
			}
			// Empty text or a missing file is reported through the queue, and nothing is added.
			if (fileName.Length==0 || !File.Exists(fileName)) {
				Tell("Please enter a document that exists","Add Document");
				return;
			}
			FileInfo info=new FileInfo(fileName);
			// FindRecord ignores case, so the same file typed in another case finds the existing
			// record.
			ArchiveRecord record=FindRecord(info.DirectoryName+"\\"+info.Name);
			if (record==null) {
				record=new ArchiveRecord(info.Name,info.DirectoryName);
				// New records start with Status 1 and a Score equal to the file's length in bytes.
				record.Status=1;
				Analyzer.Analyze(record.FullName,ref record.Score);
				Records.Add(record);
				AddRecordItem(record);
			}
			else {
				// A document that is already listed is only switched on again in the list.
				record.Active=true;
				UpdateRecord(record);
			}
			Modified=true;
			SaveRecords();
			Log("Added "+record.FullName);
		}

		private void AddMultipleButton_Click(object sender,EventArgs e) {
			using (AddMultipleDocumentsForm form=new AddMultipleDocumentsForm(this)) form.ShowDialog();
		}

		private void ActiveButton_Click(object sender,EventArgs e) {
			ArchiveRecord record=SelectedRecord();
			if (record==null) return;
			record.Active=!record.Active;
			// The flag is also stored in the archive, which hands it back to the record when the
			// archive is reopened with merging.
			Archive.SetActive(record.FullName,record.Active);
			UpdateRecord(record);
			SaveRecords();
		}

		private void ColorButton_Click(object sender,EventArgs e) {
			ArchiveRecord record=SelectedRecord();
			if (record==null) return;
			using (ColorDialog dialog=new ColorDialog()) {
				if (dialog.ShowDialog(this)!=DialogResult.OK) return;
				// An opaque colour's ARGB value is nonzero, so it is not taken for "no colour".
				record.Color=(uint) dialog.Color.ToArgb();
			}
			Archive.SetColor(record.FullName,record.Color);
			UpdateRecord(record);
			SaveRecords();
		}

		private void DocumentTypesList_ItemCheck(object sender,ItemCheckEventArgs e) {
			// NewValue is the state about to be applied, since ItemCheck fires before the box
			// changes, and the item's position serves as the key.
			Settings.DocumentTypeChecked[e.Index]=(e.NewValue==CheckState.Checked);
			SaveSettings();
		}

		private void ArchiveSizeTextBox_KeyPress(object sender,KeyPressEventArgs e) {
			// Only digits and control keys such as backspace can be typed.
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) e.Handled=true;
		}

		private void ArchiveSizeTextBox_TextChanged(object sender,EventArgs e) {
			// Empty or zero text, such as "0" or "000", leaves the stored limit unchanged.
			if (ArchiveSizeTextBox.Text.Length==0 || int.Parse(ArchiveSizeTextBox.Text)==0) return;
			Settings.ArchiveSizeLimit=ArchiveSizeTextBox.Text;
			SaveSettings();
		}

		/// <summary>
		/// Deletes the snapshot copies opened from the temp folder; one still in use stays listed
		/// for the next time.
		/// </summary>
		private void ArchiveHost_Closing(object sender,CancelEventArgs e) {
			// There is nothing to clean up unless a snapshot copy was opened in this run.
			if (!SnapshotOpened) return;
			// Iterates over a copy because entries are removed from TempFiles inside the loop.
			foreach (string tempFile in (ArrayList) Settings.TempFiles.Clone()) {
				try {
					if (File.Exists(tempFile)) {
						// Clears read-only and other attributes so that the delete is not refused
						// because of them.
						File.SetAttributes(tempFile,FileAttributes.Normal);
						File.Delete(tempFile);
					}
					// Reached only if nothing above threw, so a file that failed stays listed and
					// is tried again at a later close.
					Settings.TempFiles.Remove(tempFile);
				}
				catch (Exception) {
				}
			}
			SaveSettings();
		}
	}
}
