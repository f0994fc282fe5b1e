/*
 * Checks how opening a file resizes it against ini.ini's cards-per-file setting, after an OK
 * dialog each time: a small file's cards move into another file with room, and a large file is
 * split.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MergeSplitTests
{
	static string Cards(params string[] words) => string.Concat(words.Select(w => w + "\nq.\na.\n\n"));

	[Fact]
	public void A_small_file_is_merged_into_another_and_a_large_one_split_when_opened()
	{
		// a.txt's one card has one ○ in ten marks; b.txt has 3 cards and c.txt 9, against a
		// setting of 4.
		using (var app = new App(("a.txt", "one\nq.\na.\n×××××××××○\n"), ("b.txt", Cards("b1", "b2", "b3")),
			("c.txt", Cards("c1", "c2", "c3", "c4", "c5", "c6", "c7", "c8", "c9")),
			("ini.ini", "[問題数]\n何回連続して正解したら墓地に落とすか=2\n１ファイルにはいってる問題数どれぐらいにしときたいか=4\n")))
		{
			app.Start();
			App.OnDialog(d => App.Press(d, "OK"));
			app.Open("a.txt");
			Assert.Equal("list_box", app.Phase);
			Assert.False(File.Exists(Path.Combine(app.Dir, "a.txt")));
			Assert.Equal(Cards("b1", "b2", "b3") + "one\nq.\na.\n×××××××××○\n", app.Read("b.txt"));

			App.OnDialog(d => App.Press(d, "OK"));
			app.Open("c.txt");
			Assert.Equal("list_box", app.Phase);
			// Nine cards over a setting of 4: the first four go to the new c(1).txt and the other
			// five stay in c.txt.
			Assert.Equal(Cards("c1", "c2", "c3", "c4"), app.Read("c(1).txt"));
			Assert.Equal(Cards("c5", "c6", "c7", "c8", "c9"), app.Read("c.txt"));
			Assert.Equal(new[] { "b.txt", "c(1).txt", "c.txt" }, app.ListBox.Items.Cast<string>().OrderBy(n => n).ToArray());
		}
	}

	[Fact]
	public void Cards_that_find_no_room_in_the_other_files_stay_alone_in_the_small_file()
	{
		var b = Cards("b1", "b2", "b3", "b4", "b5", "b6", "b7", "b8", "b9");
		using (var app = new App(("a.txt", "one\nq.\na.\n×××××××××○\ntwo\nq.\na.\n×××××××××○\n"), ("b.txt", b),
			("ini.ini", "[問題数]\n何回連続して正解したら墓地に落とすか=2\n１ファイルにはいってる問題数どれぐらいにしときたいか=6\n")))
		{
			app.Start();
			App.OnDialog(d => App.Press(d, "OK"));
			app.Open("a.txt");
			Assert.Equal("list_box", app.Phase);
			// b.txt already has 9 cards against a setting of 6, yet one card joins it; the other
			// stays in a.txt.
			Assert.Equal(b + "one\nq.\na.\n×××××××××○\n", app.Read("b.txt"));
			Assert.Equal("two\nq.\na.\n×××××××××○\n", app.Read("a.txt"));
		}
	}
}
