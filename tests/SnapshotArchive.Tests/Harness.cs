using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Archive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the main window on a data folder of its own and reaches the handlers a user's clicks run.
/// </summary>
static class Harness {
	public static readonly DateTime Monday = new DateTime(2026, 3, 2, 9, 0, 0);

	public static string Folder() {
		string folder = Path.Combine(Path.GetTempPath(), "archive-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static string Document(string folder, string name, string text, DateTime written) {
		string path = Path.Combine(folder, name);
		File.WriteAllText(path, text);
		File.SetLastWriteTime(path, written);
		return path;
	}

	/// <summary>
	/// Writes the records list the main window reads at start: each path active, Status 1.
	/// </summary>
	public static void Listed(string dataFolder, params string[] paths) {
		StreamWriter writer = new StreamWriter(Path.Combine(dataFolder, "docshld.lst"));
		foreach (string path in paths) {
			FileInfo info = new FileInfo(path);
			writer.WriteLine(info.DirectoryName + "\\" + info.Name + "\tTrue\t1\t" + info.Length + "\t0");
		}
		writer.Close();
	}

	/// <summary>
	/// The main window shown, with its message timer stopped so that queued messages wait for the
	/// test.
	/// </summary>
	public static ArchiveHost Start(string dataFolder) {
		ArchiveHost host = new ArchiveHost(dataFolder);
		((Timer) Get(host, "messageTimer")).Stop();
		host.Show();
		return host;
	}

	public static object Call(object target, string method, params object[] args) {
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
	}

	public static object Get(object target, string field) {
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
	}

	public static void Click(object target, string handler) {
		Call(target, handler, null, EventArgs.Empty);
	}

	public static void Poll(ArchiveHost host) {
		Click(host, "PollTimer_Tick");
	}

	/// <summary>
	/// Waits for a worker while handling the window messages it sends to the main window.
	/// </summary>
	public static void Join(object form, string threadField) {
		System.Threading.Thread thread = (System.Threading.Thread) Get(form, threadField);
		for (int wait = 0; wait < 2000 && !thread.Join(10); wait++) Application.DoEvents();
		Assert.False(thread.IsAlive);
	}

	/// <summary>
	/// Runs action; each modal window it opens is handed to answer, whose result closes it. Gives
	/// back "caption: text" of each message box and the type name of each other window.
	/// </summary>
	public static List<string> Answering(Action action, Func<Form, DialogResult> answer) {
		List<string> seen = new List<string>();
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate {
			foreach (Form form in new ArrayList(Application.OpenForms)) {
				if (!form.Modal || !form.Visible) continue;
				FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				seen.Add(text != null ? form.Text + ": " + text.GetValue(form) : form.GetType().Name);
				form.DialogResult = answer(form);
			}
		};
		timer.Start();
		try {
			action();
		}
		finally {
			timer.Dispose();
		}
		return seen;
	}

	public static ArchiveRecord Record(ArchiveHost host, string path) {
		ArchiveRecord record = host.FindRecord(path);
		Assert.NotNull(record);
		return record;
	}

	public static List<string> Queued(ArchiveHost host) {
		List<string> texts = new List<string>();
		while (host.MessageQueue.Count > 0) texts.Add(((App.Archive.Message) host.MessageQueue.Dequeue()).Text);
		return texts;
	}
}
