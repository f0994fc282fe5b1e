/*
 * Drives whole study sessions through the App harness and checks how keys and clicks become ○/×
 * marks and card order. It also checks that marks are saved to the card file and tests the scoring
 * helpers on data_block directly. Other tests check that the word is masked in the question and
 * that auto mode is driven by a timer. Each card in a file is a word line, a question line, an
 * answer line and a marks line, with a blank marks line for a card never answered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

public class SessionTests
{
	/// <summary>
	/// Three unanswered cards with blank marks lines.
	/// </summary>
	const string Three = "apple\nりんご apple.\nred.\n\ndog\n犬 dog.\nanimal.\n\ncat\n猫 cat.\npet.\n\n";

	[Fact]
	public void A_session_asks_missed_cards_again_and_saves_the_marks_in_file_order()
	{
		using (var app = new App(("a.txt", Three)))
		{
			app.Start();
			app.Open("a.txt");
			Assert.Equal("question", app.Phase);
			Assert.True(app.Form.Focused);
			Assert.Equal("apple", app.Card.word);
			app.Key(Keys.Z);
			Assert.Equal("dog", app.Card.word);
			// The A then Space sequence leaves a miss on dog, so dog comes back after cat.
			app.Key(Keys.A);
			Assert.Equal("answer", app.Phase);
			app.Key(Keys.Space);
			Assert.Equal("cat", app.Card.word);
			app.Click(MouseButtons.Left);
			Assert.Equal("dog", app.Card.word);
			// Enter marks dog right. Every card now has a right mark, so the session ends and
			// saves.
			app.Key(Keys.Enter);
			Assert.Equal("list_box", app.Phase);
			// Marks are written in file order, not answer order. Dog keeps both its miss and its
			// later hit.
			Assert.Equal("apple\nりんご apple.\nred.\n○\ndog\n犬 dog.\nanimal.\n×○\ncat\n猫 cat.\npet.\n○\n", app.Read("a.txt"));

			// 次は正解の少ない問題から出て、Escape でそこまでを保存する
			app.Open("a.txt");
			// With "×○", dog now has the lowest score and is asked first.
			Assert.Equal("dog", app.Card.word);
			app.Click(MouseButtons.Right);
			app.Key(Keys.Escape);
			Assert.Equal("list_box", app.Phase);
			// The right click adds × to dog, and Escape saves the marks made so far.
			Assert.Contains("dog\n犬 dog.\nanimal.\n×○×\ncat", app.Read("a.txt"));
		}
	}
}

public class StudyRuleTests
{
	[Fact]
	public void Grave_judge_needs_the_newest_n_marks_all_right_and_ox_add_keeps_oxMax_marks()
	{
		// With oxMax 4, five ox_add calls keep only the newest four marks. "○○×○○" becomes "○×○○".
		Global.oxMax = 4;
		var card = new data_block();
		Assert.False(card.grave_judge(2));
		card.ox_add("○");
		Assert.False(card.grave_judge(2));
		card.ox_add("○");
		Assert.True(card.grave_judge(2));
		card.ox_add("×");
		card.ox_add("○");
		Assert.False(card.grave_judge(2));
		card.ox_add("○");
		Assert.Equal("○×○○", card.ox);
		Assert.True(card.grave_judge(2));
		Assert.False(card.grave_judge(3));
	}

	[Fact]
	public void Unanswered_and_missed_cards_score_lowest_and_every_history_below_one()
	{
		// The scores are listed from least to most history, so the sort check proves they already
		// rise in that order.
		var scores = new[] { "", "×○", "○", "○○○○○○○○○○" }.Select(ox =>
		{
			var card = new data_block { ox = ox };
			card.calc_score();
			return card.score;
		}).ToArray();
		Assert.Equal(scores.OrderBy(x => x), scores);
		Assert.True(scores.Last() < 1);
	}

	[Fact]
	public void A_digit_key_is_right_only_when_it_is_the_first_character_of_the_answer()
	{
		using (var app = new App(("a.txt", "one\n1 + 2 = ?.\n3 apples.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			// The answer "3 apples." starts with 3, so D4 adds ×. Z leaves the marks unchanged,
			// and D3 then adds ○.
			app.Key(Keys.D4);
			Assert.Equal("×", app.Card.ox);
			app.Key(Keys.Z);
			app.Key(Keys.D3);
			Assert.Equal("×○", app.Card.ox);
		}
	}

	[Fact]
	public void The_word_is_masked_in_the_question_and_shown_in_the_answer()
	{
		using (var app = new App(("a.txt", "apple\napple is red.\nyes.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			var hilight = Global.hilightColor.ToArgb();
			var question = app.Render();
			// Samples one pixel row through the first text line, starting 20 pixels from the left.
			int y = 20 + Global.font.Height / 2;
			// True when 20 pixels in a row all have the highlight colour, which means the word is
			// covered.
			Func<System.Drawing.Bitmap, int, bool> masked = (b, width) => Enumerable.Range(20, width).All(x => b.GetPixel(x, y).ToArgb() == hilight);
			Assert.True(masked(question, 20));
			app.Key(Keys.X);
			Assert.False(masked(app.Render(), 20));
		}
	}
}

public class AutoModeTests
{
	[Fact]
	public void Auto_mode_opens_the_file_and_shows_answers_on_the_timer_without_marks_until_a_key()
	{
		// ini.ini sets the auto-mode timer interval to 100.
		using (var app = new App(("a.txt", "apple\nq.\na.\n\ndog\nq.\na.\n\n"), ("ini.ini", "[timer]\nauto mode の interval=100\n")))
		{
			app.Start();
			app.ListKey(Keys.Control | Keys.A);
			App.WaitFor(() => app.Phase == "answer");
			Assert.Contains("(auto実行中)", app.Form.Text);
			App.WaitFor(() => app.Phase == "answer" && app.Card.word == "dog");
			// Z stops auto mode. The title drops its marker, and no mark is recorded.
			app.Key(Keys.Z);
			Assert.Equal("a.txt", app.Form.Text);
			// Pumps messages well past the interval to show the timer no longer moves the card to
			// the answer.
			App.Pump(300);
			Assert.Equal("question", app.Phase);
			Assert.Equal("", app.Card.ox);
		}
	}
}
