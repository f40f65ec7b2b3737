using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Archive;
using Xunit;

public class DialogTests {
	[Fact]
	public void AddMultipleDocumentsSearchesAFolderAndAddsWhatItFound() {
		string folder = Harness.Folder();
		Directory.CreateDirectory(Path.Combine(folder, "sub"));
		string listed = Harness.Document(folder, "listed.txt", "listed", Harness.Monday);
		string found = Harness.Document(folder, "found.txt", "found", Harness.Monday);
		string nested = Harness.Document(folder, "sub/nested.txt", "nested", Harness.Monday);
		Harness.Document(folder, "other.doc", "other", Harness.Monday);
		// A subfolder the user may not read: this one even root may not list.
		System.Diagnostics.Process.Start("ln", "-s /proc/1/map_files " + Path.Combine(folder, "locked")).WaitForExit();
		Harness.Listed(folder, listed);
		using (ArchiveHost host = Harness.Start(folder)) {
			// Made inactive so the test can check that adding it again re-activates it.
			Harness.Record(host, listed).Active = false;
			host.Settings.DocumentTypes.Add("Text (.txt)");
			host.Settings.DocumentTypes.Add("Word (.doc)");
			Assert.Equal(new[] {"AddMultipleDocumentsForm"}, Harness.Answering(() => Harness.Click(host, "AddMultipleButton_Click"), form => DialogResult.Cancel));
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			ListBox files = (ListBox) Harness.Get(dialog, "filesListBox");
			// With no type checked, nothing selected and nothing found, each button reports
			// instead of acting.
			Assert.Equal(new[] {
				"Search for Files: You must 'check' at least one file type before searching",
				"Remove Files: You have not selected any files to remove",
				" Add Files To Shielded List: There are no files to add to the shielded list"},
				Harness.Answering(() => {
					Harness.Click(dialog, "FindButton_Click");
					Harness.Click(dialog, "RemoveFileButton_Click");
					Harness.Click(dialog, "SaveButton_Click");
				}, box => DialogResult.OK));
			dialog.DocTypesList.SetItemChecked(0, true);
			dialog.FolderTextBox.Text = Path.Combine(folder, "none");
			Assert.Equal(new[] {"Search for Files: Please enter a valid folder from which to begin the search"}, Harness.Answering(() => Harness.Click(dialog, "FindButton_Click"), box => DialogResult.OK));

			// An unreadable folder ends the search with an empty list.
			dialog.FolderTextBox.Text = Path.Combine(folder, "locked");
			Harness.Click(dialog, "FindButton_Click");
			Harness.Join(dialog, "searchThread");
			Assert.Empty(files.Items);

			dialog.FolderTextBox.Text = folder;
			dialog.SubFoldersCheckBox.Checked = true;
			// The first search is held in its second folder, where adding what it found stops it;
			// while that is added, the user removes a found file.
			TextBox status = (TextBox) Harness.Get(dialog, "statusTextBox");
			// held is set once the search worker is parked; the UI thread waits on it below.
			System.Threading.ManualResetEvent held = new System.Threading.ManualResetEvent(false);
			int ui = System.Threading.Thread.CurrentThread.ManagedThreadId, shown = 0;
			status.TextChanged += delegate {
				// Only updates from the search worker are counted, not those from the UI thread.
				if (System.Threading.Thread.CurrentThread.ManagedThreadId == ui) return;
				shown++;
				// The second update is in the second folder; the worker is parked there for good.
				if (shown == 2) {
					held.Set();
					System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
				}
				// The third update comes while the found files are being added, and removes one of
				// them from under the add.
				if (shown == 3) files.Items.RemoveAt(1);
			};
			Harness.Click(dialog, "FindButton_Click");
			Assert.True(held.WaitOne(20000));
			// Saving while the search is parked is what stops that search.
			Harness.Click(dialog, "SaveButton_Click");
			Harness.Join(dialog, "addThread");
			Assert.Equal(2, host.Records.Count);
			// A fresh search finds all three documents, including the one already listed.
			Harness.Click(dialog, "FindButton_Click");
			Harness.Join(dialog, "searchThread");
			Assert.Equal(new[] {found, listed, nested}, files.Items.Cast<string>().OrderBy(name => name));
			files.SelectedItem = nested;
			// nested is taken off the list before saving, so it is never added.
			Harness.Click(dialog, "RemoveFileButton_Click");
			Harness.Click(dialog, "SaveButton_Click");
			Harness.Join(dialog, "addThread");

			// The count is still two: found was added, listed was re-activated, and nested was
			// left out.
			Assert.Equal(2, host.Records.Count);
			Assert.True(Harness.Record(host, listed).Active);
			Assert.Equal("Yes", Harness.Record(host, listed).ListItem.SubItems[2].Text);
			ArchiveRecord added = Harness.Record(host, found);
			// A new record shows Active "Yes", Status 1 and a 0% share.
			Assert.Equal(new[] {"found.txt", folder, "Yes", "1", "0%"}, added.ListItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text));
			Assert.Equal(5, added.Score);
			// One line per record in the list file.
			Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "docshld.lst")).Length);
		}
	}

	[Fact]
	public void DocumentTypesAreAddedAndRemovedInTheSettings() {
		string folder = Harness.Folder();
		using (ArchiveHost host = Harness.Start(folder)) {
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			// The type dialog turns a description and an extension into "Notes (.txt)", checked in
			// the dialog and added to the host.
			Harness.Answering(() => Harness.Click(dialog, "AddDocTypeButton_Click"), form => {
				((AddDocumentTypeForm) form).DescriptionTextBox.Text = "Notes";
				((AddDocumentTypeForm) form).ExtensionTextBox.Text = "txt";
				return DialogResult.OK;
			});
			Assert.Equal(new[] {"Notes (.txt)"}, dialog.DocTypesList.CheckedItems.Cast<string>());
			Assert.Equal(new[] {"Notes (.txt)"}, host.DocumentTypesList.Items.Cast<string>());
			// Checking it in the host saves the state, so the next start shows it checked.
			host.DocumentTypesList.SetItemChecked(0, true);
		}
		using (ArchiveHost host = Harness.Start(folder)) {
			Assert.Equal(new[] {"Notes (.txt)"}, host.DocumentTypesList.CheckedItems.Cast<string>());
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			dialog.Show();
			dialog.DocTypesList.SelectedIndex = 0;
			Button remove = (Button) Harness.Get(dialog, "removeDocTypeButton");
			Assert.Equal("Remove Type", remove.Text);
			// Removing the type takes it out of Settings, so the third start has none.
			remove.PerformClick();
			Assert.Empty(dialog.DocTypesList.Items);
			dialog.Close();
		}
		using (ArchiveHost host = Harness.Start(folder)) Assert.Empty(host.Settings.DocumentTypes);
	}

	[Fact]
	public void SnapshotDetailOpensSavesAndRemovesSnapshots() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "thesis.txt", "chapter one", Harness.Monday);
		string waiting = Harness.Document(folder, "waiting.txt", "not yet", Harness.Monday);
		Harness.Listed(folder, path, waiting);
		using (ArchiveHost host = Harness.Start(folder)) {
			// Inactive, so no poll snapshots it.
			Harness.Record(host, waiting).Active = false;
			Harness.Poll(host);
			Harness.Document(folder, "thesis.txt", "chapter two", Harness.Monday.AddHours(1));
			Harness.Poll(host);
			Harness.Document(folder, "thesis.txt", "chapter three", Harness.Monday.AddHours(2));
			Harness.Poll(host);
			ArchiveRecord record = Harness.Record(host, path);

			Harness.Record(host, waiting).ListItem.Selected = true;
			// A record without snapshots opens no dialog and queues a message instead.
			Assert.Empty(Harness.Answering(() => Harness.Click(host, "RecordsListView_DoubleClick"), form => DialogResult.Cancel));
			Assert.Equal(new[] {"There is no snapshot of " + Harness.Record(host, waiting).FullName + " yet"}, Harness.Queued(host));
			record.ListItem.Selected = true;
			Assert.Equal(new[] {"SnapshotDetailForm"}, Harness.Answering(() => Harness.Click(host, "RecordsListView_DoubleClick"), form => DialogResult.Cancel));

			SnapshotDetailForm detail = new SnapshotDetailForm(host, record);
			detail.Show();
			ListBox snapshots = (ListBox) Harness.Get(detail, "snapshotListBox");
			// Three polls with three write times give three snapshots.
			Assert.Equal(3, snapshots.Items.Count);
			// The remove worker reloads the list and closes the window on the windows' own thread.
			System.Collections.Generic.List<int> threads = new System.Collections.Generic.List<int>();
			snapshots.SelectedIndexChanged += delegate { threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); };
			detail.FormClosing += delegate { threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); };
			Harness.Click(detail, "openButton_Click");
			Harness.Join(detail, "openThread");
			string copy = (string) Harness.Get(detail, "tempFilePath");
			// The opened copy goes under the data folder's temp folder and is read-only.
			Assert.StartsWith(Path.Combine(folder, "temp"), new FileInfo(copy).FullName);
			Assert.Equal("chapter one", File.ReadAllText(copy));
			Assert.True((File.GetAttributes(copy) & FileAttributes.ReadOnly) != 0);

			string saved = Path.Combine(folder, "saved.txt");
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.FileName = saved;
			// A prepared save dialog is swapped in, so SaveSnapshot writes to a known path without
			// showing a dialog.
			typeof(SnapshotDetailForm).GetField("saveFileDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(detail, saveDialog);
			Harness.Call(detail, "SaveSnapshot");
			Assert.Equal("chapter one", File.ReadAllText(saved));

			// Confirming removes the oldest snapshot; TotalSize then follows the archive's size.
			Assert.Equal(new[] {"Remove Snapshots: Are you sure you want to remove the selected snapshots for this document?"}, Harness.Answering(() => Harness.Click(detail, "removeButton_Click"), box => DialogResult.Yes));
			Harness.Join(detail, "removeThread");
			Assert.Equal(new object[] {Harness.Monday.AddHours(1), Harness.Monday.AddHours(2)}, host.Archive.GetSnapshotTimes(record.FullName).ToArray());
			Assert.Equal(2, snapshots.Items.Count);
			Assert.Equal(host.Archive.GetCompressedSize(record.FullName), record.TotalSize);

			// Removing all of several is removing the last.
			snapshots.SetSelected(1, true);
			Assert.StartsWith("Remove Snapshots: You are about to remove the last snapshot", Assert.Single(Harness.Answering(() => Harness.Click(detail, "removeButton_Click"), box => DialogResult.Yes)));
			Harness.Join(detail, "removeThread");
			// Removing the last snapshot drops the record from Records, from the list view and
			// from the list file, and closes the detail window.
			Assert.DoesNotContain(record, host.Records.Cast<ArchiveRecord>());
			Assert.DoesNotContain(record.ListItem, host.RecordsListView.Items.Cast<ListViewItem>());
			Assert.DoesNotContain("thesis.txt", File.ReadAllText(Path.Combine(folder, "docshld.lst")));
			Assert.False(detail.Visible);
			Assert.NotEmpty(threads);
			// Every list reload and the close ran on the test's own thread.
			Assert.All(threads, thread => Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, thread));

			// Registered as a temp file, the read-only copy is deleted on close, and the next
			// start finds TempFiles empty.
			host.Settings.TempFiles.Add(copy);
			host.SnapshotOpened = true;
			host.Close();
			Assert.False(File.Exists(copy));
		}
		using (ArchiveHost host = Harness.Start(folder)) Assert.Empty(host.Settings.TempFiles);
	}
}
