/*
 * Checks which card files the start-up list shows, and how ini.ini excludes files and restores the
 * last selection.
 */
using System.Linq;
using Xunit;

public class StartTests
{
	[Fact]
	public void Lists_the_card_files_of_the_folder()
	{
		// A file whose name starts with # is not listed.
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n"), ("b.txt", "dog\nq.\na.\n\n"), ("#c.txt", "x\n")))
		{
			app.Start();
			Assert.Equal(new[] { "a.txt", "b.txt" }, app.ListBox.Items.Cast<string>().OrderBy(x => x).ToArray());
		}
	}

	[Fact]
	public void Leaves_out_excluded_files_and_restores_the_last_selection()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n"), ("b.txt", "dog\nq.\na.\n\n"), ("c.txt", "cat\nq.\na.\n\n"),
			("ini.ini", "[file]\n問題ファイルとして扱わないファイル=c.txt\n[listBox]\nSelectedIndex=0\nSelectedItem=b.txt\n")))
		{
			app.Start();
			Assert.Equal(new[] { "a.txt", "b.txt" }, app.ListBox.Items.Cast<string>().OrderBy(x => x).ToArray());
			Assert.Equal("b.txt", app.ListBox.SelectedItem);
		}
	}
}
