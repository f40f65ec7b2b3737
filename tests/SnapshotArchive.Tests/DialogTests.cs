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
		Harness.Listed(folder, listed);
		using (ArchiveHost host = Harness.Start(folder)) {
			Harness.Record(host, listed).Active = false;
			host.Settings.DocumentTypes.Add("Text (.txt)");
			host.Settings.DocumentTypes.Add("Word (.doc)");
			Assert.Equal(new[] {"AddMultipleDocumentsForm"}, Harness.Answering(() => Harness.Click(host, "AddMultipleButton_Click"), form => DialogResult.Cancel));
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			ListBox files = (ListBox) Harness.Get(dialog, "filesListBox");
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

			dialog.FolderTextBox.Text = folder;
			dialog.SubFoldersCheckBox.Checked = true;
			Harness.Click(dialog, "FindButton_Click");
			Harness.Join(dialog, "searchThread");
			Assert.Equal(new[] {found, listed, nested}, files.Items.Cast<string>().OrderBy(name => name));
			files.SelectedItem = nested;
			Harness.Click(dialog, "RemoveFileButton_Click");
			Harness.Click(dialog, "SaveButton_Click");
			Harness.Join(dialog, "addThread");

			Assert.Equal(2, host.Records.Count);
			Assert.True(Harness.Record(host, listed).Active);
			Assert.Equal("Yes", Harness.Record(host, listed).ListItem.SubItems[2].Text);
			ArchiveRecord added = Harness.Record(host, found);
			Assert.Equal(new[] {"found.txt", folder, "Yes", "1", "0%"}, added.ListItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text));
			Assert.Equal(5, added.Score);
			Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "docshld.lst")).Length);
		}
	}

	[Fact]
	public void DocumentTypesAreAddedAndRemovedInTheSettings() {
		string folder = Harness.Folder();
		using (ArchiveHost host = Harness.Start(folder)) {
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			Harness.Answering(() => Harness.Click(dialog, "AddDocTypeButton_Click"), form => {
				((AddDocumentTypeForm) form).DescriptionTextBox.Text = "Notes";
				((AddDocumentTypeForm) form).ExtensionTextBox.Text = "txt";
				return DialogResult.OK;
			});
			Assert.Equal(new[] {"Notes (.txt)"}, dialog.DocTypesList.CheckedItems.Cast<string>());
			Assert.Equal(new[] {"Notes (.txt)"}, host.DocumentTypesList.Items.Cast<string>());
			host.DocumentTypesList.SetItemChecked(0, true);
		}
		using (ArchiveHost host = Harness.Start(folder)) {
			Assert.Equal(new[] {"Notes (.txt)"}, host.DocumentTypesList.CheckedItems.Cast<string>());
			AddMultipleDocumentsForm dialog = new AddMultipleDocumentsForm(host);
			dialog.Show();
			dialog.DocTypesList.SelectedIndex = 0;
			Button remove = (Button) Harness.Get(dialog, "removeDocTypeButton");
			Assert.Equal("Remove Type", remove.Text);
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
			Harness.Record(host, waiting).Active = false;
			Harness.Poll(host);
			Harness.Document(folder, "thesis.txt", "chapter two", Harness.Monday.AddHours(1));
			Harness.Poll(host);
			ArchiveRecord record = Harness.Record(host, path);

			Harness.Record(host, waiting).ListItem.Selected = true;
			Assert.Empty(Harness.Answering(() => Harness.Click(host, "RecordsListView_DoubleClick"), form => DialogResult.Cancel));
			Assert.Equal(new[] {"There is no snapshot of " + Harness.Record(host, waiting).FullName + " yet"}, Harness.Queued(host));
			record.ListItem.Selected = true;
			Assert.Equal(new[] {"SnapshotDetailForm"}, Harness.Answering(() => Harness.Click(host, "RecordsListView_DoubleClick"), form => DialogResult.Cancel));

			SnapshotDetailForm detail = new SnapshotDetailForm(host, record);
			ListBox snapshots = (ListBox) Harness.Get(detail, "snapshotListBox");
			Assert.Equal(2, snapshots.Items.Count);
			Harness.Click(detail, "openButton_Click");
			Harness.Join(detail, "openThread");
			string copy = (string) Harness.Get(detail, "tempFilePath");
			Assert.StartsWith(Path.Combine(folder, "temp"), new FileInfo(copy).FullName);
			Assert.Equal("chapter one", File.ReadAllText(copy));
			Assert.True((File.GetAttributes(copy) & FileAttributes.ReadOnly) != 0);

			string saved = Path.Combine(folder, "saved.txt");
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.FileName = saved;
			typeof(SnapshotDetailForm).GetField("saveFileDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(detail, saveDialog);
			Harness.Call(detail, "SaveSnapshot");
			Assert.Equal("chapter one", File.ReadAllText(saved));

			Assert.Equal(new[] {"Remove Snapshots: Are you sure you want to remove the selected snapshots for this document?"}, Harness.Answering(() => Harness.Click(detail, "removeButton_Click"), box => DialogResult.Yes));
			Harness.Join(detail, "removeThread");
			Assert.Equal(Harness.Monday.AddHours(1), Assert.Single(host.Archive.GetSnapshotTimes(record.FullName)));
			Assert.Single(snapshots.Items);
			Assert.Equal(host.Archive.GetCompressedSize(record.FullName), record.TotalSize);

			snapshots.SelectedIndex = 0;
			Assert.StartsWith("Remove Snapshots: You are about to remove the last snapshot", Assert.Single(Harness.Answering(() => Harness.Click(detail, "removeButton_Click"), box => DialogResult.Yes)));
			Harness.Join(detail, "removeThread");
			Assert.DoesNotContain(record, host.Records.Cast<ArchiveRecord>());
			Assert.DoesNotContain(record.ListItem, host.RecordsListView.Items.Cast<ListViewItem>());
			Assert.DoesNotContain("thesis.txt", File.ReadAllText(Path.Combine(folder, "docshld.lst")));

			host.Settings.TempFiles.Add(copy);
			host.SnapshotOpened = true;
			host.Close();
			Assert.False(File.Exists(copy));
		}
		using (ArchiveHost host = Harness.Start(folder)) Assert.Empty(host.Settings.TempFiles);
	}
}
