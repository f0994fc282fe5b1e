/*
 * Checks a hashtag in a card: it is drawn in hashtagColor, turns hoverColor when the pointer moves
 * over its box, and a click on it lists the files holding the tag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class HashtagTests
{
	/// <summary>
	/// Scans every column but only rows 0 to 79 for an exact ARGB match.
	/// </summary>
	static bool Shows(Bitmap bitmap, Color color) =>
		Enumerable.Range(0, bitmap.Width).Any(x => Enumerable.Range(0, 80).Any(y => bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()));

	[Fact]
	public void A_tag_is_coloured_lights_up_under_the_mouse_and_a_click_lists_the_files_holding_it()
	{
		using (var app = new App(("a.txt", "apple\nq #fruit.\nred.\n\n"), ("b.txt", "banana\nyellow #fruit.\nb.\n\n"), ("c.txt", "dog\nq #pet.\na.\n\n")))
		{
			app.Start();
			app.Open("b.txt");
			app.Key(Keys.Escape);
			// 索引は #hash_table.txt に残り、次の起動で読まれる
			app.Close();
			app.Start();
			app.Open("a.txt");
			Assert.True(Shows(app.Render(), Global.hashtagColor));
			var tag = app.Get<List<hash_tag_pos>>("hash_tag_pos_list").Single();
			Assert.Equal("#fruit", tag.hash_tag);
			// The centre of the tag's recorded box, so the move and the click both land on it.
			int x = (int)(tag.x + tag.w / 2), y = (int)(tag.y + tag.h / 2);

			app.Call("WM_MOVE", app.Form, new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
			var hovered = app.Render();
			Assert.True(Shows(hovered, Global.hoverColor));
			Assert.False(Shows(hovered, Global.hashtagColor));

			app.Click(MouseButtons.Left, x, y);
			Assert.Equal("list_box", app.Phase);
			Assert.Equal(new[] { "a.txt", "b.txt" }, app.ListBox.Items.Cast<string>().OrderBy(n => n).ToArray());
		}
	}
}
