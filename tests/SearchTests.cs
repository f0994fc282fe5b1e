/*
 * Checks the keyword matcher Global.word_in_str and the Ctrl+F search, both on the file list and
 * inside a study session. Each term is an (operator, word) pair. A text matches when any "or" word
 * is present, every "and" word is present and no "not" word is present. Full-width letters match
 * ASCII, and katakana can match English. In the list, a search narrows the listed files, reset
 * brings back the normal list and Escape leaves it unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SearchTests
{
	/// <summary>
	/// Builds the term list that word_in_str takes from inline (operator, word) tuples.
	/// </summary>
	static List<(string, string)> Terms(params (string, string)[] terms) => terms.ToList();

	[Fact]
	public void And_or_not_terms_and_sound_alike_matching()
	{
		Assert.True(Global.word_in_str("red apple", Terms(("or", "apple"), ("and", "red"))));
		Assert.False(Global.word_in_str("green apple", Terms(("or", "apple"), ("and", "red"))));
		Assert.False(Global.word_in_str("green apple", Terms(("or", "apple"), ("not", "green"))));
		Assert.True(Global.word_in_str("a dog", Terms(("or", "apple"), ("or", "dog"))));
		Assert.True(Global.word_in_str("ＡＰＰＬＥ", Terms(("or", "apple"))));
		// カタカナと英語は音が似ていれば一致する(あいまい検索のとき)
		Assert.True(Global.word_in_str("テスト", Terms(("or", "test")), true));
		Assert.False(Global.word_in_str("テスト", Terms(("or", "test")), false));
		// Without a third argument, katakana words that differ in one vowel still match.
		Assert.True(Global.word_in_str("コーヒー", Terms(("or", "カーヒー"))));
	}

	/// <summary>
	/// Sorts the names, so the asserts do not depend on the order the list box shows.
	/// </summary>
	static string[] Listed(App app) => app.ListBox.Items.Cast<string>().OrderBy(x => x).ToArray();

	[Fact]
	public void From_the_list_a_search_filters_the_files_then_reset_and_cancel_bring_them_back()
	{
		using (var app = new App(("a.txt", "apple\nq.\nred.\n\n"), ("b.txt", "dog\nq.\nanimal.\n\n"), ("墓地/2501.txt", "dog\nq.\nold.\n\n")))
		{
			app.Start();
			app.ListKey(Keys.Control | Keys.F);
			Assert.Equal("search", app.Phase);
			app.Get<List<TextBox>>("search_box_list")[0].Text = "dog";
			app.Key(Keys.Enter);
			Assert.Equal(new[] { "2501.txt", "b.txt" }, Listed(app));

			app.ListKey(Keys.Control | Keys.F);
			// not_button adds a second box whose word excludes files. "dog" stays in the first
			// box, so 2501.txt, which holds "old", drops out.
			App.MouseClick(app.Get<Button>("not_button"));
			app.Get<List<TextBox>>("search_box_list")[1].Text = "old";
			app.Key(Keys.Enter);
			Assert.Equal(new[] { "b.txt" }, Listed(app));

			app.ListKey(Keys.Control | Keys.F);
			App.MouseClick(app.Get<Button>("reset_button"));
			Assert.Equal(new[] { "a.txt", "b.txt" }, Listed(app));

			app.ListKey(Keys.Control | Keys.F);
			app.Get<List<TextBox>>("search_box_list")[0].Text = "apple";
			// Escape discards the typed "apple" and keeps the full list.
			app.Key(Keys.Escape);
			Assert.Equal("list_box", app.Phase);
			Assert.Equal(new[] { "a.txt", "b.txt" }, Listed(app));
		}
	}

	[Fact]
	public void In_a_session_a_search_asks_only_the_matching_cards()
	{
		using (var app = new App(("a.txt", "apple\nq.\nred.\n\nテスト\nq.\na.\n\ncat\nq.\npet.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			app.Key(Keys.Control | Keys.F);
			app.Get<List<TextBox>>("search_box_list")[0].Text = "test";
			// Only テスト matches "test", so the session asks that single card. Answering it with Z
			// ends the session and saves its ○.
			app.Key(Keys.Enter);
			Assert.Equal("question", app.Phase);
			Assert.True(app.Form.Focused);
			Assert.Equal("テスト", app.Card.word);
			app.Key(Keys.Z);
			Assert.Equal("list_box", app.Phase);
			Assert.Contains("テスト\nq.\na.\n○\n", app.Read("a.txt"));
		}
	}

	[Fact]
	public void A_reset_in_a_session_starts_again_from_the_first_card_in_score_order()
	{
		using (var app = new App(("a.txt", "apple\nq.\na.\n\ndog\nq.\na.\n\ncat\nq.\na.\n\n")))
		{
			app.Start();
			app.Open("a.txt");
			// Z marks apple right. The reset then starts from dog, because unanswered cards score
			// lower.
			app.Key(Keys.Z);
			app.Key(Keys.Control | Keys.F);
			App.MouseClick(app.Get<Button>("reset_button"));
			Assert.Equal("dog", app.Card.word);
			app.Key(Keys.Z);
			Assert.Equal("cat", app.Card.word);
		}
	}
}
