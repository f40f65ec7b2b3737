using System.Windows.Forms;

namespace App.Archive {
	/// <summary>
	/// A message box queued by a worker thread for the main window to show.
	/// </summary>
	public class Message {
		public string Text;
		public string Caption;
		public MessageBoxButtons Buttons;
		public MessageBoxIcon Icon;
	}
}
