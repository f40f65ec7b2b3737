/*
 * Tests that drive an ArchiveHost window through Harness on a fresh data folder. Each test seeds
 * documents and often a docshld.lst list, then starts a host. It calls private handlers by name,
 * answers any dialog through a callback, and checks the list view, the records, the archive and
 * the files left behind once the host is disposed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Archive;
using Xunit;

public class HostTests {
	[Fact]
	public void StartListsRecordsAndArchiveFromTheDataFolder() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "budget.txt", "budget", Harness.Monday);
		Harness.Listed(folder, path);
		// The first host polls once and is disposed, so the second start reads back the saved
		// state, including one snapshot.
		using (ArchiveHost host = Harness.Start(folder)) Harness.Poll(host);
		using (ArchiveHost host = Harness.Start(folder)) {
			Assert.Equal(new string[] {"Document", "Folder", "Shielded", "Status", "Score"}, host.RecordsListView.Columns.Cast<ColumnHeader>().Select(column => column.Text));
			ListViewItem row = Assert.Single(host.RecordsListView.Items.Cast<ListViewItem>());
			Assert.Equal(new string[] {"budget.txt", folder, "Yes", "1", "0%"}, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text));
			Assert.Equal(1, Harness.Record(host, path).SnapshotCount);
			Assert.True(host.ShieldingCheckBox.Checked);
			// With a fresh folder and no settings written, the size box is expected to start at
			// "100".
			Assert.Equal("100", host.ArchiveSizeTextBox.Text);
		}
	}

	[Fact]
	public void UnreadableArchiveIsRenamedAsideAndTheUserTold() {
		string folder = Harness.Folder();
		// A docshld.dsv that is not an archive must not stop start-up: a usable archive is still
		// opened and the bad file gets a dserr name.
		File.WriteAllText(Path.Combine(folder, "docshld.dsv"), "not an archive");
		using (ArchiveHost host = Harness.Start(folder)) {
			Assert.True(host.Archive.FileOpened);
			// Nothing holds the renamed file open.
			new FileStream(Assert.Single(Directory.GetFiles(folder, "dserr*.dsv")), FileMode.Open, FileAccess.Write).Close();
			// The user is only told on a MessageTimer tick, not during start-up, so the test fires
			// the tick itself.
			Assert.Contains("Renamed to dserr", Assert.Single(Harness.Answering(() => Harness.Click(host, "MessageTimer_Tick"), form => DialogResult.OK)));
		}
	}

	/// <summary>
	/// Helper that expects exactly one AddSingleDocumentForm, types a path into it and closes it
	/// with the given answer.
	/// </summary>
	static void AddDocument(ArchiveHost host, string typed, DialogResult answer) {
		Assert.Equal(new[] {"AddSingleDocumentForm"}, Harness.Answering(() => Harness.Click(host, "AddDocumentButton_Click"), form => {
			((AddSingleDocumentForm) form).FileTextBox.Text = typed;
			return answer;
		}));
	}

	[Fact]
	public void AddDocumentAddsAnExistingFileAndRefusesOthers() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "letter.txt", "Dear reader", Harness.Monday);
		using (ArchiveHost host = Harness.Start(folder)) {
			AddDocument(host, path, DialogResult.Cancel);
			// An empty path and a missing file, each confirmed with OK, queue one message apiece
			// and add no record. Cancel adds nothing and queues nothing, hence two messages.
			AddDocument(host, "", DialogResult.OK);
			AddDocument(host, Path.Combine(folder, "missing.txt"), DialogResult.OK);
			Assert.Empty(host.Records);
			Assert.Equal(new[] {"Please enter a document that exists", "Please enter a document that exists"}, Harness.Queued(host));

			AddDocument(host, path, DialogResult.OK);
			ArchiveRecord record = Harness.Record(host, path);
			Assert.Equal(new[] {"letter.txt", folder, "Yes", "1", "0%"}, record.ListItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text));
			// The score is 11, the byte length of "Dear reader".
			Assert.Equal(11, record.Score);
		}
		// After disposal the list file holds full path, active flag, snapshot count 1, score 11
		// and a trailing 0, separated by tabs.
		Assert.Equal(folder + "\\letter.txt\tTrue\t1\t11\t0", File.ReadAllText(Path.Combine(folder, "docshld.lst")).Trim());
	}

	[Fact]
	public void PollSnapshotsActiveDocumentsWrittenSinceTheirLastSnapshot() {
		string folder = Harness.Folder();
		string changed = Harness.Document(folder, "changed.txt", "version one", Harness.Monday);
		string paused = Harness.Document(folder, "paused.txt", "paused", Harness.Monday);
		Harness.Listed(folder, changed, paused);
		using (ArchiveHost host = Harness.Start(folder)) {
			Harness.Record(host, paused).Active = false;
			// Two polls give only one snapshot, because the second sees no newer write time. The
			// paused record gets none at all.
			Harness.Poll(host);
			Harness.Poll(host);
			ArchiveRecord record = Harness.Record(host, changed);
			Assert.Equal(1, record.SnapshotCount);
			Assert.Equal(0, Harness.Record(host, paused).SnapshotCount);

			// Rewriting the file with a write time five minutes later makes the next poll add a
			// second snapshot. First and last snapshot then follow those two write times.
			Harness.Document(folder, "changed.txt", "version two, longer", Harness.Monday.AddMinutes(5));
			host.Settings.VerboseLogging = false;
			Harness.Poll(host);
			Assert.Equal(2, record.SnapshotCount);
			Assert.Equal(Harness.Monday, record.FirstSnapshot);
			Assert.Equal(Harness.Monday.AddMinutes(5), record.LastSnapshot);
			Assert.Equal(host.Archive.GetCompressedSize(record.FullName), record.TotalSize);
			Assert.Equal("Archive: " + host.Archive.Summary, ((Label) Harness.Get(host, "summaryLabel")).Text);
		}
		string[] log = File.ReadAllLines(Path.Combine(folder, "docshld.log"));
		// Exactly one matching line is expected, so the snapshot added with verbose logging off is
		// not logged in this form.
		Assert.Single(log, line => line.Contains("Added snapshot of " + folder + "\\changed.txt"));
		// Each log line starts with a parseable timestamp ahead of " Started".
		Assert.True(DateTime.TryParse(log[0].Substring(0, log[0].IndexOf(" Started")), out DateTime logged));
	}

	[Fact]
	public void ActiveAndColourSurviveARestart() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "draft.txt", "draft", Harness.Monday);
		Harness.Listed(folder, path);
		using (ArchiveHost host = Harness.Start(folder)) {
			Harness.Poll(host);
			Harness.Record(host, path).ListItem.Selected = true;
			Harness.Click(host, "ActiveButton_Click");
			Assert.Single(Harness.Answering(() => Harness.Click(host, "ColorButton_Click"), form => DialogResult.OK));
			Assert.Equal("No", Harness.Record(host, path).ListItem.SubItems[2].Text);
		}
		// A newer write time gives the next poll a reason to snapshot. The record was made
		// inactive before the restart, so the count stays at 1.
		File.SetLastWriteTime(path, Harness.Monday.AddDays(1));
		using (ArchiveHost host = Harness.Start(folder)) {
			ArchiveRecord record = Harness.Record(host, path);
			Assert.False(record.Active);
			Assert.Equal((uint) System.Drawing.Color.Black.ToArgb(), record.Color);
			Assert.Equal(System.Drawing.Color.Black.ToArgb(), record.ListItem.BackColor.ToArgb());
			Harness.Poll(host);
			Assert.Equal(1, record.SnapshotCount);
			System.Collections.ArrayList fromArchive = new System.Collections.ArrayList();
			// Reading the archive file directly shows the active flag and colour are stored in the
			// archive too, not only in the list file.
			new SnapshotArchive.DocumentArchive(host.Archive.ArchivePath, fromArchive, host);
			Assert.False(((ArchiveRecord) fromArchive[0]).Active);
			Assert.Equal(record.Color, ((ArchiveRecord) fromArchive[0]).Color);
		}
	}

	[Fact]
	public void DialogsTheMainWindowShowsAreDisposedOnceDone() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "memo.txt", "memo", Harness.Monday);
		Harness.Listed(folder, path);
		using (ArchiveHost host = Harness.Start(folder)) {
			Harness.Poll(host);
			Harness.Record(host, path).ListItem.Selected = true;
			System.Collections.Generic.List<Form> shown = new System.Collections.Generic.List<Form>();
			foreach (string handler in new[] {"AddDocumentButton_Click", "AddMultipleButton_Click", "RecordsListView_DoubleClick"}) {
				Harness.Answering(() => Harness.Click(host, handler), form => {
					shown.Add(form);
					return DialogResult.Cancel;
				});
			}
			Assert.Equal(3, shown.Count);
			Assert.All(shown, form => Assert.True(form.IsDisposed, form.GetType().Name));
		}
	}

	[Fact]
	public void ColumnClickSortsAndTheSameColumnReverses() {
		string folder = Harness.Folder();
		// Scores 1048576, 52429 and 440402 against a 1 MB size become 100%, 5% and 42%. For
		// example, 52429 / 1048576 = 0.05.
		File.WriteAllText(Path.Combine(folder, "docshld.lst"), "/a\\b.txt\tTrue\t1\t1048576\t0\n/a\\c.txt\tTrue\t1\t52429\t0\n/a\\a.txt\tTrue\t1\t440402\t0\n");
		using (ArchiveHost host = Harness.Start(folder)) {
			host.ArchiveSizeTextBox.Text = "1";
			// The rows show percentages, so each record is refreshed after the size changes.
			foreach (ArchiveRecord record in host.Records) host.UpdateRecord(record);
			// The first click on a column sorts ascending and a second click on the same column
			// reverses it. A click on another column starts ascending again.
			Call(host, 4);
			Assert.Equal(new[] {"5%", "42%", "100%"}, Column(host, 4));
			Call(host, 4);
			Assert.Equal(new[] {"100%", "42%", "5%"}, Column(host, 4));
			Call(host, 0);
			Assert.Equal(new[] {"a.txt", "b.txt", "c.txt"}, Column(host, 0));
		}
	}

	static void Call(ArchiveHost host, int column) {
		// Calls the handler directly with a null sender, as no real click happens.
		Harness.Call(host, "RecordsListView_ColumnClick", null, new ColumnClickEventArgs(column));
	}

	static string[] Column(ArchiveHost host, int column) {
		return host.RecordsListView.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToArray();
	}
}
