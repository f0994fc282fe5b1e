/*
 * Drives one session through Form1's keys and menu: Ctrl+E edits a card and Ctrl+S saves it,
 * Ctrl+C and Ctrl+X copy and cut cards to the clipboard, and the list's add-card menu appends a
 * card to the selected file. Each step is checked on the phase, the clipboard and the file text.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class CardTests
{
	[Fact]
	public void Edit_copy_delete_and_add_cards()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\ndog\nq.\na.\n○\n"), ("b.txt", "x\nq.\na.\n○\ny\nq.\na.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			app.Key(Keys.Control | Keys.E);
			Assert.Equal("edit", app.Phase);
			var ok = app.Get<Button>("ok_button");
			app.Get<TextBox>("question_box").Text = "りんご\r\nred";
			// While the second question line is "red", with no full stop, the OK button is off the
			// form; with "red." it is back.
			Assert.DoesNotContain(ok, app.Form.Controls.Cast<Control>());
			app.Get<TextBox>("question_box").Text = "りんご\r\nred.";
			Assert.Contains(ok, app.Form.Controls.Cast<Control>());
			app.Key(Keys.Control | Keys.S);
			Assert.Equal("question", app.Phase);
			Assert.True(app.Form.Focused);
			Assert.Equal(new[] { "りんご", "red." }, app.Card.questions);

			app.Key(Keys.Control | Keys.C);
			Assert.Equal("apple\r\nりんご\r\nred.\r\na.\r\n", Clipboard.GetText());
			// Z marks apple right, so Ctrl+X cuts dog with its ○ history and a.txt keeps only
			// apple.
			app.Key(Keys.Z);
			app.Key(Keys.Control | Keys.X);
			Assert.Equal("dog\r\nq.\r\na.\r\n○", Clipboard.GetText());
			Assert.Equal("list_box", app.Phase);
			Assert.Equal("apple\nりんご\nred.\na.\n○\n", app.Read("a.txt"));

			// 一覧から追加すると、ファイルの順はそのまま
			app.ListBox.SelectedItem = "b.txt";
			app.Menu("新しい問題を追加");
			// 一覧を閉じたので、Esc などのキーは一覧に届かない
			Assert.False(app.ListBox.Focused);
			app.Get<TextBox>("word_box").Text = "cat";
			app.Get<TextBox>("question_box").Text = "猫.";
			app.Get<TextBox>("answer_box").Text = "cat.";
			App.MouseClick(app.Get<Button>("append_button"));
			Assert.Equal("list_box", app.Phase);
			Assert.Equal("x\nq.\na.\n○\ny\nq.\na.\n\ncat\n猫.\ncat.\n\n", app.Read("b.txt"));
		}
	}
}
