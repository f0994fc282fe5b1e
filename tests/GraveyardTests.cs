using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class GraveyardTests
{
	static string Grave => "墓地/" + DateTime.Now.ToString("yyMM") + ".txt";

	[Fact]
	public void A_card_right_require_ooNum_times_goes_to_the_graveyard_and_the_summon_file_draws_it_back()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n○\ndog\nq.\na.\n\n"),
			("ini.ini", "[問題数]\n何回連続して正解したら墓地に落とすか=2\n")))
		{
			app.Start();
			app.Open("a.txt");
			Assert.Equal("dog", app.Card.word);
			app.Key(Keys.Z);
			Assert.Equal("apple", app.Card.word);
			app.Key(Keys.Z);
			Assert.Equal("list_box", app.Phase);
			Assert.Equal("dog\nq.\na.\n○\n", app.Read("a.txt"));
			Assert.Equal("apple\nq.\na.\n○○\n", app.Read(Grave));

			// 墓地召喚.txt は次の起動から一覧に出る
			app.Close();
			app.Start();
			app.Open("墓地召喚.txt");
			Assert.Equal("question", app.Phase);
			Assert.Equal("apple", app.Card.word);
			Assert.False(File.Exists(Grave));
			Assert.Equal("apple\nq.\na.\n○○\n", app.Read("墓地召喚.txt"));
		}
	}

	[Fact]
	public void A_card_missed_in_a_graveyard_file_goes_to_the_summon_file()
	{
		using (var app = new App(("墓地/2501.txt", "old\nq.\na.\n○○○\nnew\nq.\na.\n○○○\n"), ("墓地召喚.txt", "")))
		{
			app.Start();
			App.ChooseFile(Path.Combine(app.Dir, "墓地", "2501.txt"));
			app.Menu("ファイルを指定して読み込む");
			Assert.Equal("old", app.Card.word);
			app.Key(Keys.X);
			app.Key(Keys.Escape);
			Assert.Equal("new\nq.\na.\n○○○\n", app.Read("墓地/2501.txt"));
			Assert.Equal("old\nq.\na.\n○○○×\n", app.Read("墓地召喚.txt"));
		}
	}

	[Fact]
	public void The_menu_sends_a_card_to_the_graveyard_with_a_full_history()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\ndog\nq.\na.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			app.Menu("この問題を墓地に送る");
			Assert.Equal("dog", app.Card.word);
			app.Key(Keys.Escape);
			Assert.Equal("dog\nq.\na.\n\n", app.Read("a.txt"));
			Assert.Equal("apple\nq.\na.\n" + new string('○', Global.oxMax) + "\n", app.Read(Grave));
		}
	}
}
