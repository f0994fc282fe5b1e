/*
 * Drives the settings screen and the colour, font and opacity menus. Each value is checked once
 * after it is applied and again after a restart, so the ini.ini round trip is tested. The last
 * test checks that the form gets keyboard focus back after a settings dialog in a session.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void The_settings_screen_changes_counts_and_excluded_files_and_ini_ini_keeps_them()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n"), ("c.txt", "cat\nq.\na.\n\n")))
		{
			app.Start();
			app.Menu("問題数");
			Assert.Equal("setting", app.Phase);
			// 入力中の s では閉じない
			app.Key(Keys.S);
			Assert.Equal("setting", app.Phase);
			Assert.True(app.Form.Focused);
			app.Get<TextBox>("setting_box_1").Text = "7";
			app.Get<TextBox>("setting_box_3").Text = "5";
			// Prepares the file dialog answer, so c.txt is added to the excluded files and leaves
			// the list.
			App.ChooseFile(System.IO.Path.Combine(app.Dir, "c.txt"));
			App.MouseClick(app.Get<Button>("setting_button_1"));
			App.MouseClick(app.Get<Button>("setting_button_3"));
			Assert.Equal("list_box", app.Phase);
			Assert.Equal(new[] { "a.txt" }, app.ListBox.Items.Cast<string>().ToArray());

			// cancel は何も変えない
			app.Menu("問題数");
			app.Get<TextBox>("setting_box_1").Text = "9";
			// setting_button_2 cancels, so the 9 is not kept.
			App.MouseClick(app.Get<Button>("setting_button_2"));
			Assert.Equal(7, Global.require_ooNum);

			app.Close();
			// Clears the values in memory, so after the restart they can only come from ini.ini.
			Global.require_ooNum = Global.rest_question = 0;
			Global.exclusive_files.Clear();
			app.Start();
			Assert.Equal(new[] { "c.txt" }, Global.exclusive_files);
			Assert.Equal(new[] { "a.txt" }, app.ListBox.Items.Cast<string>().ToArray());
			app.Menu("問題数");
			Assert.Equal("7", app.Get<TextBox>("setting_box_1").Text);
			Assert.Equal("5", app.Get<TextBox>("setting_box_3").Text);
		}
	}

	[Fact]
	public void Colours_font_wheel_and_opacity_are_applied_and_kept()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\n")))
		{
			app.Start();
			foreach (var item in new[] { "文字色", "強調色", "背景色" })
			{
				// Each colour dialog is accepted with OK unchanged, which leaves all three colours
				// black.
				App.OnDialog(d => App.Press(d, "OK"));
				app.Menu(item);
			}
			Assert.Equal(Color.Black.ToArgb(), app.Form.BackColor.ToArgb());
			App.OnDialog(d =>
			{
				var sizes = App.Find<ListBox>(d, l => l.Items.Cast<object>().Any(i => i.ToString() == "20"));
				sizes.SelectedIndex = sizes.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("20");
				App.Press(d, "OK");
			});
			app.Menu("フォント");
			Assert.Equal(20, Global.fontSize);
			// One wheel notch up raises the font size by one, so 20 becomes 21.
			app.Call("WM_WHEEL", app.Form, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
			Assert.Equal(21f, app.ListBox.Font.Size);
			var trackBar = app.Get<TrackBar>("trackBar");
			// Trackbar value 3 gives an opacity of 0.7.
			trackBar.Value = 3;
			app.Call("trackbar_scroll", trackBar, System.EventArgs.Empty);
			Assert.Equal(0.7, app.Form.Opacity, 2);

			app.Close();
			app.Start();
			Assert.Equal(Color.Black.ToArgb(), Global.fontColor.ToArgb());
			Assert.Equal(Color.Black.ToArgb(), Global.hilightColor.ToArgb());
			Assert.Equal(Color.Black.ToArgb(), app.Form.BackColor.ToArgb());
			Assert.Equal(21, Global.fontSize);
			Assert.Equal(3, app.Get<TrackBar>("trackBar").Value);
			Assert.Equal(0.7, app.Form.Opacity, 2);
			Global.fontSize = 1;
			// At size 1 a wheel notch down leaves the size at 1, so 1 is the lower bound.
			app.Call("WM_WHEEL", app.Form, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
			Assert.Equal(1, Global.fontSize);
		}
	}
}

public class MenuFocusTests
{
	[Fact]
	public void In_a_session_the_form_takes_the_keys_back_when_the_menu_leaves_after_a_settings_dialog()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\ndog\nq.\na.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			App.OnDialog(d => App.Press(d, "OK"));
			app.Menu("文字色");
			// A move to (100, 300) after the dialog must give the form its focus back.
			app.Call("WM_MOVE", app.Form, new MouseEventArgs(MouseButtons.None, 0, 100, 300, 0));
			Assert.True(app.Form.Focused);
		}
	}
}
