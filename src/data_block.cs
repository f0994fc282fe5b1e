using System;
using System.Collections.Generic;
using System.Linq;

// 問題1つ分: 単語、問題文、答え、○×の記録
class data_block
{
	public string word = "";
	public List<string> questions = new List<string>();
	public List<string> answers = new List<string>();
	// 回答の記録。新しいものが最後で、ファイルでは問題の最後の行になる
	public string ox = "";
	public double score;
	public int original_index;

	/// <summary>
	/// Appends one mark and keeps only the newest Global.oxMax marks.
	/// </summary>
	public void ox_add(string mark)
	{
		this.ox += mark;
		if (this.ox.Length > Global.oxMax)
		{
			this.ox = this.ox.Substring(this.ox.Length - Global.oxMax);
		}
	}

	/// <summary>
	/// True when the newest n marks are all right; a shorter history is never enough.
	/// </summary>
	public bool grave_judge(int n)
	{
		if (this.ox.Length < n)
		{
			return false;
		}
		return this.ox.Substring(this.ox.Length - n).All(c => c == '○');
	}

	/// <summary>
	/// The share of right marks, always below 1, so unanswered and often missed cards come first.
	/// </summary>
	public void calc_score()
	{
		this.score = (double)this.ox.Count(c => c == '○') / (this.ox.Length + 1);
	}

	/// <summary>
	/// Cards that do not match the search get 1 added, so they come after every matching card.
	/// </summary>
	public void modify_score(List<(string, string)> search_word_list, bool fuzy)
	{
		this.calc_score();
		string text = this.word + "\r\n" + string.Join("\r\n", this.questions) + "\r\n" + string.Join("\r\n", this.answers);
		if (!Global.word_in_str(text, search_word_list, fuzy))
		{
			this.score += 1;
		}
	}
}
