/*
 * Checks screen capture: 撮影 shows a screenshot as a card of #screen_shot.txt that Escape deletes,
 * holding Ctrl+Alt captures a GIF until Alt is released, and OCR of an image copies its text and
 * searches with its long words.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

public class ScreenshotTests
{
	[Fact]
	public void A_screenshot_and_a_GIF_capture_are_shown_as_a_temporary_card()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n")))
		{
			app.Start();
			app.Menu("撮影");
			Assert.Equal("question", app.Phase);
			Assert.Equal("#screen_shot.txt", app.Form.Text);
			Assert.Equal(new[] { "screen_shot.png." }, app.Card.questions);
			Assert.True(File.Exists(Path.Combine(app.Dir, "screen_shot.png")));
			Assert.True((bool)app.Call("is_image_filename", "screen_shot.png."));
			app.Key(Keys.Escape);
			Assert.False(File.Exists(Path.Combine(app.Dir, "#screen_shot.txt")));
			Assert.Equal(new[] { "a.txt" }, app.ListBox.Items.Cast<string>().ToArray());

			// Ctrl+Alt を押したまま撮影すると、離すまで GIF に撮りためる
			app.ListKey(Keys.Control | Keys.Alt | Keys.Menu);
			app.Menu("撮影");
			App.Pump(400);
			app.Call("WM_KEYUP", app.Form, new KeyEventArgs(Keys.Menu));
			App.WaitFor(() => app.Phase == "question");
			Assert.Equal(new[] { "screen_shot.gif." }, app.Card.questions);
			using (var gif = new System.Drawing.Bitmap(Path.Combine(app.Dir, "screen_shot.gif")))
			{
				Assert.True(gif.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time) >= 2);
				// Frames have the form's size, and 400 ms of pumping gives at least two.
				Assert.Equal(app.Form.Size, gif.Size);
			}

			// auto mode は撮影の間隔ではなく、自分の間隔 (7 秒) で動く
			app.Key(Keys.Escape);
			// Ctrl+A in the list starts auto mode; after 500 ms, well under its 7-second interval,
			// the phase is still list_box.
			app.ListKey(Keys.Control | Keys.A);
			App.Pump(500);
			Assert.Equal("list_box", app.Phase);
			app.ListKey(Keys.Down);
		}
	}

	[Fact]
	public void OCR_of_the_screen_copies_its_text_and_searches_its_long_words()
	{
		using (var app = new App(("a.txt", "elephants\nq.\na.\n\n"), ("b.txt", "dog\nq.\na.\n\n")))
		{
			app.Start();
			var task = (Task)app.Call("screen_shot_ocr", MediaTests.Text("ELEPHANTS particular KANGAROOS cat"));
			App.WaitFor(() => task.IsCompleted);
			Assert.Contains("KANGAROOS", Clipboard.GetText());
			// ELEPHANTS and KANGAROOS become or-terms, and only a.txt, whose card holds elephants,
			// stays listed.
			Assert.Equal(new[] { ("or", "ELEPHANTS"), ("or", "KANGAROOS") }, app.Get<List<(string, string)>>("search_word_list"));
			Assert.Equal(new[] { "a.txt" }, app.ListBox.Items.Cast<string>().ToArray());
		}
	}

	[Fact]
	public void OCR_of_a_screen_with_no_long_word_leaves_the_full_list_and_the_search_screen_opens()
	{
		using (var app = new App(("a.txt", "elephants\nq.\na.\n\n"), ("b.txt", "dog\nq.\na.\n\n")))
		{
			app.Start();
			var task = (Task)app.Call("screen_shot_ocr", MediaTests.Text("big cat dog"));
			App.WaitFor(() => task.IsCompleted);
			// With no long word the task still ends without an exception, and both files stay
			// listed.
			Assert.Null(task.Exception);
			Assert.Equal(new[] { "a.txt", "b.txt" }, app.ListBox.Items.Cast<string>().OrderBy(x => x).ToArray());
			app.Menu("検索");
			Assert.Equal("search", app.Phase);
		}
	}
}
