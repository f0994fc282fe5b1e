/*
 * Checks the graveyard: a card right as many times in a row as ini.ini's setting moves to 墓地/
 * under the current yyMM, 墓地召喚.txt draws graveyard cards back, a miss in a graveyard file sends
 * the card to that summon file, and the menu buries a card with a full history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class GraveyardTests
{
	/// <summary>
	/// Built from today's date when the test runs, so it names the current month's graveyard file.
	/// </summary>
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
			// dog comes first: with no marks its score is 0/(0+1) = 0, below apple's 1/(1+1) =
			// 0.5.
			app.Key(Keys.Z);
			Assert.Equal("apple", app.Card.word);
			// apple now ends in ○○, two right in a row, which meets the setting of 2, so it leaves
			// a.txt and the list shows again.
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
			// Opening the summon file took apple out of the graveyard file, which no longer
			// exists.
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
			// old is missed once; Escape saves, leaving only new in the graveyard file and old
			// with ○○○× in the summon file.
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

	[Fact]
	public void The_tags_of_earlier_cards_in_a_graveyard_file_stay_indexed_when_more_cards_join_it()
	{
		using (var app = new App(("a.txt", "apple\nq #fruit.\na.\n○\n"), ("b.txt", "dog\nq #pet.\na.\n○\n"),
			("ini.ini", "[問題数]\n何回連続して正解したら墓地に落とすか=2\n")))
		{
			app.Start();
			app.Open("a.txt");
			app.Key(Keys.Z);
			app.Open("b.txt");
			app.Key(Keys.Z);
			Assert.Equal("apple\nq #fruit.\na.\n○○\ndog\nq #pet.\na.\n○○\n", app.Read(Grave));
			// After dog's card joins the same graveyard file, the tag lookup still lists that file
			// for apple's #fruit.
			Assert.Contains(".\\墓地\\" + DateTime.Now.ToString("yyMM") + ".txt", (List<string>)app.Call("hash_table_to_fullpath_list", "#fruit"));
		}
	}

	[Fact]
	public void A_card_added_from_the_list_to_the_summon_file_joins_the_cards_drawn_from_the_graveyard()
	{
		using (var app = new App(("墓地/2501.txt", "old\nq.\na.\n○○○\n"), ("墓地召喚.txt", "")))
		{
			app.Start();
			app.ListBox.SelectedItem = "墓地召喚.txt";
			app.Menu("新しい問題を追加");
			Assert.Equal("edit", app.Phase);
			app.Get<TextBox>("word_box").Text = "new";
			app.Get<TextBox>("question_box").Text = "q.";
			app.Get<TextBox>("answer_box").Text = "a.";
			App.MouseClick(app.Get<Button>("append_button"));
			Assert.Equal("old\nq.\na.\n○○○\nnew\nq.\na.\n\n", app.Read("墓地召喚.txt"));
			Assert.False(File.Exists(Path.Combine(app.Dir, "墓地", "2501.txt")));
		}
	}
}
