/*
 * A file picked in the open dialog is studied and its mark saved in its own folder, and Ctrl+O
 * shows the current file in a program found through PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class FileTests
{
	[Fact]
	public void A_file_chosen_in_the_dialog_is_studied_and_saved()
	{
		using (var app = new App(("other/x.txt", "apple\nq.\na.\n\n")))
		{
			app.Start();
			App.ChooseFile(Path.Combine(app.Dir, "other", "x.txt"));
			app.Menu("ファイルを指定して読み込む");
			Assert.Equal("question", app.Phase);
			Assert.Equal("x.txt", app.Form.Text);
			app.Key(Keys.Z);
			Assert.Equal("apple\nq.\na.\n○\n", app.Read("other/x.txt"));
		}
	}

	[Fact]
	public void Notepad_opens_the_selected_file()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n")))
		{
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
			string path = Environment.GetEnvironmentVariable("PATH");
			// The stubs folder goes first on the ':'-separated PATH; the finally block restores
			// PATH for the other tests.
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
			try
			{
				app.Start();
				app.Open("a.txt");
				app.Key(Keys.Control | Keys.O);
				string shown = null;
				App.WaitFor(() => (shown = Shown(app.Dir + "/a.txt")) != null, 10);
				Process.GetProcessById(int.Parse(shown)).Kill();
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}
	}

	/// <summary>The id of the stand-in's xmessage window showing the file, found by its command line.</summary>
	static string Shown(string file) => Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(id => id.All(char.IsDigit)).FirstOrDefault(id =>
	{
		try
		{
			var args = File.ReadAllText("/proc/" + id + "/cmdline").Split('\0');
			// cmdline holds NUL-separated arguments with an empty element after the last NUL, so
			// the file is second to last; a process that exits while being read throws IOException
			// and counts as no match.
			return args[0] == "xmessage" && Path.GetFullPath(args[args.Length - 2]) == file;
		}
		catch (IOException) { return false; }
	});
}
