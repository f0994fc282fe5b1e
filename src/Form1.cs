/*
 * Runs a quiz window over problem text files in the working folder: one file is parsed into
 * blocks, which are asked one at a time and answered by mouse or keys until a set count is
 * reached. The phase string decides what the paint, click, key and wheel handlers do; question and
 * answer screens are drawn in WM_PAINT, the others are built from controls added to the form. On
 * reset or close the file is rewritten, passed blocks go to a monthly file in the 墓地 folder, and a
 * tag index is saved. Screen captures, OCR search and GIF capture feed temporary problems through
 * the same path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Ocr;
using Windows.Media.Playback;
using Windows.Storage.Streams;

/// <summary>
/// Screen rectangle of one hash tag drawn by WM_PAINT, in client pixels, kept so clicks and mouse
/// moves can be matched against it; x already includes the small right shift the painter adds.
/// </summary>
class hash_tag_pos
{
	public double x { get; set; }
	public double y { get; set; }
	public double w { get; set; }
	public double h { get; set; }
	public string hash_tag { get; set; }
	public hash_tag_pos(double x, double y, double w, double h, string hash_tag)
	{
		this.x = x; this.y = y; this.w = w; this.h = h; this.hash_tag = hash_tag;
	}
}
class Form1 : Form
{
	/// <summary>
	/// Cache of loaded bitmaps keyed by image file name, and by the derived name of an OCR-covered
	/// copy; WM_PAINT reuses entries instead of reading files again, and screen_shot replaces the
	/// screen_shot.png and screen_shot.gif entries.
	/// </summary>
	Dictionary<string, Bitmap> bitmapDict = new Dictionary<string, Bitmap>();
	/// <summary>
	/// Every handler branches on this string, so a new screen needs its own value and its own
	/// branches in WM_PAINT, WM_KEYDOWN, WM_WHEEL and set_font.
	/// </summary>
	string phase = "list_box";//list_box, question, answer, edit, search, setting
	/// <summary>
	/// Screen to return to when the edit or search screen closes; after a search an answer phase is
	/// turned back into the question phase.
	/// </summary>
	string previous_phase = "";
	string full_path = "";
	string temp_path = "";
	/// <summary>
	/// go_next_question moves to miss_block when the data list runs out or the missed blocks fill
	/// the questions left; only a search, a search reset or a new session set it back to
	/// data_block.
	/// </summary>
	string current_list = "data_block";//data_block, miss_block
	/// <summary>
	/// Blocks of the open file in score order; correct and wrong answers can remove blocks from it,
	/// and save writes what remains back to the file.
	/// </summary>
	List<data_block> data_block_list;
	/// <summary>
	/// Blocks answered wrong in this session; once current_list is miss_block they are asked again
	/// in random order.
	/// </summary>
	List<data_block> miss_block_list;
	/// <summary>
	/// Blocks that passed grave_judge or were sent by send_grave; save appends them to the month's
	/// file in the 墓地 folder.
	/// </summary>
	List<data_block> grave_block_list;
	/// <summary>
	/// Blocks missed while a file from the 墓地 folder is open; save appends them to the summon file.
	/// </summary>
	List<data_block> summon_block_list;
	List<TextBox> search_box_list = new List<TextBox>();
	List<Button> button_list = new List<Button>();
	/// <summary>
	/// The bitmap last chosen by WM_PAINT; ImageAnimator and the StopAnimate calls act on this
	/// field, so it stays the animated image while animation_sw is set.
	/// </summary>
	Bitmap bitmap;
	/// <summary>
	/// Position of the current block in data_block_list.
	/// </summary>
	int current_index;
	/// <summary>
	/// Index to move to on the next question; set back to current_index whenever the current block
	/// is removed, so the block that slides into its place is asked next. Example: list A, B, C
	/// with B current at 1; removing B gives A, C and next_index 1 picks C.
	/// </summary>
	int next_index;
	/// <summary>
	/// True while the menu strip and trackbar are on the form; WM_MOVE adds them when the pointer
	/// is in the top 25 pixels and removes them below that.
	/// </summary>
	bool menu_sw;
	/// <summary>
	/// Counts down from Global.rest_question; go_next_question ends the session with reset when it
	/// reaches zero.
	/// </summary>
	int rest_question;
	data_block current_block;
	/// <summary>
	/// Set when the open file lies in the 墓地 folder; correct answers then never move blocks to the
	/// grave list, and a first miss moves a block to the summon list.
	/// </summary>
	bool grave_file_sw;
	/// <summary>
	/// Set when the open file is the summon file; correct answers are then judged against
	/// require_ooNum_grave instead of require_ooNum.
	/// </summary>
	bool summon_file_sw;
	/// <summary>
	/// Selection of the filtered list saved by reset during a search, so make_listbox can select
	/// the same file again; make_listbox clears both after use.
	/// </summary>
	string? SelectedItemCache;
	int? SelectedIndexCache;
	/// <summary>
	/// Set when a session starts; check_notepad clears it when the file is open in Notepad, and
	/// save writes files only while it is set.
	/// </summary>
	bool save_sw;
	/// <summary>
	/// Rebuilt on each paint with every hash tag drawn, so WM_CLICK and WM_MOVE always test against
	/// the last frame.
	/// </summary>
	List<hash_tag_pos> hash_tag_pos_list;
	bool hover_sw;
	/// <summary>
	/// Number of mouse-move events WM_MOVE ignores after each hover change; set to 7 on entering
	/// and leaving a tag.
	/// </summary>
	int hover_switch_wait;
	/// <summary>
	/// Copy of the hovered tag's box; WM_PAINT compares text and exact position against it to
	/// choose the hover color.
	/// </summary>
	hash_tag_pos? hovered_hash_tag_pos;
	/// <summary>
	/// True while ImageAnimator animates bitmap; each path that leaves a question stops the
	/// animation first.
	/// </summary>
	bool animation_sw;
	/// <summary>
	/// Set by ctrl_check while Ctrl and Alt are both held; screen_shot reads it to choose GIF
	/// capture and to decide when capture ends.
	/// </summary>
	bool screen_shot_gif;
	/// <summary>
	/// Frames captured during GIF capture, one per timer tick; disposed and cleared after
	/// SaveAnimatedGif writes them.
	/// </summary>
	List<Bitmap> bitmap_list;
	/// <summary>
	/// True from the first GIF frame until capture stops; while set, WM_TIMER captures frames
	/// instead of running auto mode.
	/// </summary>
	bool screen_shot_gif_sw;
	/// <summary>
	/// Shared by auto mode and GIF capture; its Interval is switched to caputure_interval for
	/// capture and back to auto_interval afterwards.
	/// </summary>
	System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
	/// <summary>
	/// Names kept in Global.exclusive_files but never shown as boxes on the setting screen;
	/// setting_change appends them after the visible names.
	/// </summary>
	List<string> invisible_exclusive_files = new List<string>();
	/// <summary>
	/// Index from hash tag to file paths in 100 buckets; each bucket is a flat list where a '#'
	/// entry is followed by the paths containing that tag, up to the next '#' entry. Example
	/// bucket: #a, .\x.txt, .\y.txt, #b, .\x.txt.
	/// </summary>
	List<List<string>> hash_table = new List<List<string>>();
	/// <summary>
	/// load_ini must run before init and make_listbox because they read Global values such as
	/// require_ooNum, font and the remembered selection; make_trackbar needs the menu strip from
	/// make_menu for its height.
	/// </summary>
	public Form1()
	{
		load_ini();
		init();
		make_listbox();
		make_menu();
		make_trackbar();
		// イベントハンドラ設定
		this.MouseMove += new MouseEventHandler(WM_MOVE);
		this.MouseClick += new MouseEventHandler(WM_CLICK);
		this.MouseWheel += new MouseEventHandler(WM_WHEEL);
		this.KeyDown += new KeyEventHandler(WM_KEYDOWN);
		this.KeyUp += new KeyEventHandler(WM_KEYUP);
		this.Paint += new PaintEventHandler(WM_PAINT);
		this.FormClosed += new FormClosedEventHandler(WM_CLOSE);
		this.Load += new EventHandler(WM_LOAD);
		this.timer.Tick += new EventHandler(WM_TIMER);
		this.Activated += new EventHandler(WM_ACTIVATED);

		// Trackbar values 0 to 9 map to opacity 1.0 down to 0.1; example value 3 gives (10 - 3) /
		// 10 = 0.7.
		this.BackColor = Global.backColor;
		this.Opacity = (10 - this.trackBar.Value) / 10d;
		this.timer.Interval = Global.auto_interval;
		// OCR capture starts off; ctrl_check sets it again from the modifier keys on every key
		// event.
		Global.screen_shot_ocr = false;
		this.AutoScroll = false;
		this.phase = "list_box";
	}
	/// <summary>
	/// oxMax becomes the largest of the two required counts and 10; example require_ooNum 13 and
	/// require_ooNum_grave 3 give 13, while 8 and 5 give 10. send_grave fills a block's marks with
	/// this many ○, and fusion_judge requires every block to have at least this many marks.
	/// </summary>
	private void init()
	{
		Global.oxMax = Global.require_ooNum;
		if (Global.oxMax < Global.require_ooNum_grave)
		{
			Global.oxMax = Global.require_ooNum_grave;
		}
		if (Global.oxMax < 10)
		{
			Global.oxMax = 10;
		}
		// The summon file sits in the working folder beside problem files; the merge, split and
		// index code recognise it through is_summon_file.
		Global.summon_file = ".\\墓地召喚.txt";
		this.search_word_list = null;
		Global.xPos0 = 10;

		this.load_hash_table();
		// make_edit_screen replaces these boxes with new ones each time the edit screen opens.
		this.word_box = new TextBox();
		this.question_box = new TextBox();
		this.answer_box = new TextBox();
	}
	/// <summary>
	/// Reads one bucket per line, comma separated with empty entries dropped, from the first 100
	/// lines; without the file all 100 buckets start empty. save_hash_table writes the same layout
	/// on close.
	/// </summary>
	private void load_hash_table()
	{
		string[] lines;
		if (!File.Exists(".\\#hash_table.txt"))
		{
			for (int i = 0; i < 100; i++)
			{
				this.hash_table.Add(new List<string>());
			}
			return;
		}
		lines = File.ReadAllLines(".\\#hash_table.txt");
		for (int i = 0; i < 100; i++)
		{
			this.hash_table.Add(lines[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList());
		}
	}
	MenuStrip? menuStrip = null;
	ToolStripMenuItem item12;
	ToolStripMenuItem item21, item22, item23, item24, item25;
	ToolStripMenuItem group3;
	ToolStripMenuItem item44;
	List<(string, string)> search_word_list;
	Label label_1, label_2, label_3, label_4, label_5;
	TextBox setting_box_1, setting_box_2, setting_box_3, setting_box_4;
	List<TextBox> setting_box_list;
	Button setting_button_1, setting_button_2, setting_button_3;
	/// <summary>
	/// Builds the menu strip once; items that act on the current problem are kept in fields and
	/// start disabled so menu_mode_question and menu_mode_list_box can switch them by phase. The
	/// テスト group is hidden, and the strip is not placed on the form here; WM_MOVE adds it when the
	/// pointer reaches the top edge.
	/// </summary>
	private void make_menu()
	{
		if (this.menuStrip == null)
		{
			this.menuStrip = new MenuStrip();
			var item11 = new ToolStripMenuItem("ファイル");
			var item111 = new ToolStripMenuItem("ファイルを指定して読み込む");
			item111.Click += new EventHandler(this.file_dialog);
			item11.DropDownItems.Add(item111);
			this.item12 = new ToolStripMenuItem("メモ帳で開く");
			this.item12.Click += new EventHandler(this.open_notepad);
			this.item12.Enabled = false;
			item11.DropDownItems.Add(this.item12);

			var item20 = new ToolStripMenuItem("データ操作");
			this.item21 = new ToolStripMenuItem("この問題を編集する");
			this.item21.Click += delegate (object sender, EventArgs e) { this.edit_start("編集"); };
			this.item21.Enabled = false;
			item20.DropDownItems.Add(this.item21);
			this.item22 = new ToolStripMenuItem("この問題を完全削除する");
			this.item22.Click += new EventHandler(this.delete_problem);
			this.item22.Enabled = false;
			item20.DropDownItems.Add(this.item22);
			this.item23 = new ToolStripMenuItem("この問題を墓地に送る");
			this.item23.Click += new EventHandler(this.send_grave);
			this.item23.Enabled = false;
			item20.DropDownItems.Add(this.item23);
			this.item25 = new ToolStripMenuItem("新しい問題を追加");
			this.item25.Click += delegate (object sender, EventArgs e) { this.edit_start("新規"); };
			this.item25.Enabled = false;
			item20.DropDownItems.Add(this.item25);
			this.item24 = new ToolStripMenuItem("この問題をクリップボードにコピー");
			this.item24.Click += new EventHandler(this.to_clipboard);
			this.item24.Enabled = false;
			item20.DropDownItems.Add(this.item24);

			this.group3 = new ToolStripMenuItem("検索");
			this.group3.Click += new EventHandler(this.search_start);
			var item40 = new ToolStripMenuItem("設定");
			var item41 = new ToolStripMenuItem("文字色");
			item41.Click += new EventHandler(this.set_font_color);
			item40.DropDownItems.Add(item41);
			var item42 = new ToolStripMenuItem("強調色");
			item42.Click += new EventHandler(this.set_hilight_color);
			item40.DropDownItems.Add(item42);
			var item43 = new ToolStripMenuItem("背景色");
			item43.Click += new EventHandler(this.set_back_color);
			item40.DropDownItems.Add(item43);
			this.item44 = new ToolStripMenuItem("問題数");
			this.item44.Click += new EventHandler(this.setting_start);
			item40.DropDownItems.Add(this.item44);
			var item45 = new ToolStripMenuItem("フォント");
			item45.Click += new EventHandler(this.set_font);
			item40.DropDownItems.Add(item45);
			var group9 = new ToolStripMenuItem("テスト");
			group9.Visible = false;
			var item91 = new ToolStripMenuItem("unit_test");
			item91.Click += new EventHandler((sender, e) => unit_test());
			group9.DropDownItems.Add(item91);
			var item46 = new ToolStripMenuItem("撮影");
			item46.Click += new EventHandler(this.screen_shot);

			// The order of these Add calls is the left-to-right order of the top-level items, with
			// 撮影 first.
			this.menuStrip.Items.Add(item46);
			this.menuStrip.Items.Add(item11);
			this.menuStrip.Items.Add(item20);
			this.menuStrip.Items.Add(this.group3);
			this.menuStrip.Items.Add(item40);
			this.menuStrip.Items.Add(group9);
		}
	}
	/// <summary>
	/// Editing, deleting, sending and adding are enabled only when Global.notepad_exists reports
	/// the file as not open in Notepad; copying and search stay on, and the setting item is off
	/// during a session.
	/// </summary>
	private void menu_mode_question()
	{
		this.item12.Enabled = true;
		if (!Global.notepad_exists(Path.GetFileName(full_path)))
		{
			this.item21.Enabled = true;
			this.item22.Enabled = true;
			this.item23.Enabled = true;
			this.item25.Enabled = true;
		}
		else
		{
			this.item21.Enabled = false;
			this.item22.Enabled = false;
			this.item23.Enabled = false;
			this.item25.Enabled = false;
		}
		this.item24.Enabled = true;
		this.group3.Enabled = true;
		this.item44.Enabled = false;
	}
	/// <summary>
	/// With a file selected only opening it in Notepad and adding a new problem are offered, since
	/// no problem is on screen; the setting item is enabled only on this screen.
	/// </summary>
	private void menu_mode_list_box()
	{
		this.item12.Enabled = false;
		this.item21.Enabled = false;
		this.item22.Enabled = false;
		this.item23.Enabled = false;
		this.item24.Enabled = false;
		this.item25.Enabled = false;
		if (this.listBox.SelectedIndex != -1)
		{
			this.item12.Enabled = true;
			this.item25.Enabled = true;
		}
		this.group3.Enabled = true;
		this.item44.Enabled = true;
	}
	/// <summary>
	/// On the list screen the selected file is opened, otherwise the session's file; with no
	/// selection nothing starts.
	/// </summary>
	private void open_notepad(object? sender, EventArgs e)
	{
		string path = this.full_path;
		if (phase == "list_box")
		{
			if (this.listBox.SelectedItem == null) return;
			path = this.fullpath_list[this.listBox.SelectedIndex];
		}
		System.Diagnostics.Process.Start("notepad", path);
	}
	/// <summary>
	/// Null means the next make_listbox call builds a new box; callers set it to null to force a
	/// rebuild.
	/// </summary>
	ListBox? listBox = null;
	/// <summary>
	/// Paths in the same order as the list box items, so a row index maps straight to its path.
	/// </summary>
	string[] fullpath_list;
	/// <summary>
	/// Builds the file list only when listBox is null; otherwise the existing box is just added
	/// back and focused. Names starting with '#' and names in Global.exclusive_files are dropped. A
	/// single search term starting with '#' is looked up in hash_table; any other search adds files
	/// from the 墓地 folder and keeps files whose content or path matches. The selection comes from
	/// the Global values without a search, or from the cache reset saved during one, falling back
	/// to the first row.
	/// </summary>
	private void make_listbox()
	{
		if (this.listBox == null)
		{
			this.listBox = new ListBox();
			this.listBox.Location = new Point(40, 40);
			this.listBox.Width = 250;
			this.listBox.Height = 400;
			// Paths keep the .\ prefix, as in .\a.txt, the form that save, hash_table and the
			// screen-shot checks compare against.
			this.fullpath_list = Directory.GetFiles(".\\", "*.txt");
			fullpath_list = fullpath_list.Where(x => Path.GetFileName(x)[0] != '#').ToArray();
			fullpath_list = fullpath_list.Where(x => !Global.exclusive_files.Contains(Path.GetFileName(x))).ToArray();
			if (search_word_list != null)
			{
				// Count == 1 is tested first, and a single remaining term always has text because
				// search_button_click drops empty trailing terms, so Item2 has a first character
				// to test.
				if (search_word_list.Count == 1 && search_word_list[0].Item2[0] == '#')
				{
					//search
					string hash_tag = search_word_list[0].Item2;
					fullpath_list = hash_table_to_fullpath_list(hash_tag).Where(x => File.Exists(x)).ToArray();
					// !はじめだけ
					fullpath_list = fullpath_list.Where(x => Path.GetFileName(x)[0] != '#').ToArray();
					// 設定で書いた名前は除外
					fullpath_list = fullpath_list.Where(x => !Global.exclusive_files.Contains(Path.GetFileName(x))).ToArray();
				}
				else
				{
					// Content searches set Global.in_search; listbox_end and edit_start clear it
					// again.
					Global.in_search = true;
					//墓地に入ったファイルも検索に含む
					if (Directory.Exists(".\\墓地\\"))
					{
						var tempArray = Directory.GetFiles(".\\墓地\\", "*.txt");
						fullpath_list = fullpath_list.Concat(tempArray).ToArray();
					}
					//検索単語が入っている問題ファイルだけにする
					this.fullpath_list = this.fullpath_list.Where(
						filename => this.word_in_file(filename, this.search_word_list)
					 || Global.word_in_str(filename, this.search_word_list, false)
					).ToArray();
				}
			}

			// Handlers are attached only when a new ListBox is built, so a rebuild through a null
			// listBox never attaches them twice.
			var fileNames = this.fullpath_list.Select(x => Path.GetFileName(x)).ToArray();
			this.listBox.Items.AddRange(fileNames);
			this.listBox.Click += new EventHandler(this.list_click);
			this.listBox.KeyDown += new KeyEventHandler(this.list_keydown);
			this.listBox.KeyUp += new KeyEventHandler(this.WM_KEYUP);
			this.listBox.KeyPress += new KeyPressEventHandler(this.list_keypress);
			this.listBox.MouseWheel += new MouseEventHandler(this.WM_WHEEL);
			this.listBox.SelectedIndexChanged += new EventHandler(this.list_changed);
			// The remembered file name is tried before the remembered index, so the selection
			// follows its file even when files were added or removed; the index is only the
			// fallback.
			if (this.search_word_list == null)
			{
				if (Global.SelectedItem != "" && this.listBox.Items.Contains(Global.SelectedItem))
				{
					this.listBox.SelectedItem = Global.SelectedItem;
				}
				else if (Global.SelectedIndex >= 0 && Global.SelectedIndex < this.listBox.Items.Count)
				{
					this.listBox.SelectedIndex = Global.SelectedIndex;
				}
			}
			else if (SelectedItemCache != null)//もどるの時元の位置を思い出させる
			{
				if (SelectedItemCache != "" && this.listBox.Items.Contains(SelectedItemCache))
				{
					this.listBox.SelectedItem = SelectedItemCache;
				}
				else if (SelectedIndexCache >= 0 && SelectedIndexCache < this.listBox.Items.Count)
				{
					this.listBox.SelectedIndex = SelectedIndexCache.Value;
				}
				this.SelectedItemCache = null;
				this.SelectedIndexCache = null;
			}
			// An empty list keeps SelectedIndex at -1, which list_click_2 and menu_mode_list_box
			// treat as no selection.
			if (this.listBox.Items.Count > 0 && this.listBox.SelectedIndex == -1)
			{
				this.listBox.SelectedIndex = 0;
			}
			this.set_listbox_fontSize();
		}
		this.Controls.Add(this.listBox);
		this.listBox.Focus();
	}

	/// <summary>
	/// Finds the tag in its bucket and collects the entries after it until the next entry starting
	/// with '#'. Example: bucket #a, .\x.txt, #b, .\y.txt with key #a gives [.\x.txt]; a tag not in
	/// the bucket gives an empty list.
	/// </summary>
	private List<string> hash_table_to_fullpath_list(string key)
	{
		List<string> fullpaths = new List<string>();
		int hash_value = hash_func(key);
		bool flag = false;
		for (int j = 0; j < this.hash_table[hash_value].Count; j++)
		{
			if (this.hash_table[hash_value][j] == key)
			{
				flag = true;
				continue;
			}
			if (flag)
			{
				// Stored paths never start with '#' because update_hashtable rejects such paths,
				// so only a tag entry ends the group.
				if (this.hash_table[hash_value][j][0] == '#') break;
				fullpaths.Add(this.hash_table[hash_value][j]);
			}
		}
		return fullpaths;
	}

	private void set_listbox_fontSize()
	{
		this.listBox.Font = Global.font;
	}
	TrackBar? trackBar = null;
	/// <summary>
	/// The trackbar is as tall as the menu strip so both share one row; WM_MOVE places it at the
	/// right edge. When it gets focus, focus goes back to the list box or the form so keys keep
	/// reaching their handlers.
	/// </summary>
	private void make_trackbar()
	{
		this.trackBar = new TrackBar();
		this.trackBar.AutoSize = false;
		this.trackBar.Size = new Size(200, this.menuStrip.Height);
		this.trackBar.LargeChange = 1;//クリック時の移動量
		this.trackBar.Maximum = 9;//Valueの最大値
		this.trackBar.Value = Global.Opacity;
		this.trackBar.Scroll += new EventHandler(this.trackbar_scroll);
		this.trackBar.BackColor = SystemColors.Menu;
		this.trackBar.GotFocus += delegate (object sender, EventArgs e) {
			if (phase == "list_box" && this.listBox != null)
				this.listBox.Focus();
			else
				this.Focus();
		};
	}
	/// <summary>
	/// Value 9 gives opacity 0.1, the faintest level; Global.Opacity keeps the trackbar value, not
	/// the opacity, and save_ini writes that value.
	/// </summary>
	private void trackbar_scroll(object? sender, EventArgs e)
	{
		this.Opacity = (10 - trackBar.Value) / 10d;
		Global.Opacity = trackBar.Value;
	}
	private void list_click(object? sender, EventArgs e)
	{
		if (this.auto_mode)
		{
			auto_mode_stop();
		}
		this.list_click_2();
	}
	/// <summary>
	/// Maps the selected row to its path through fullpath_list; the two stay in step because
	/// make_listbox and MakeTempFile fill both in the same order.
	/// </summary>
	private void list_click_2()
	{
		if (this.listBox.SelectedItem == null) return;
		full_path = this.fullpath_list[this.listBox.SelectedIndex];
		this.listbox_end();
	}
	/// <summary>
	/// Loads full_path and takes one of three outcomes: when change_file merged or split the file
	/// the list is rebuilt instead of starting; when blocks exist a session starts with empty miss,
	/// grave and summon lists and a new media player dictionary; otherwise the path is cleared. A
	/// started session sets save_sw so save writes the file when it ends.
	/// </summary>
	private void listbox_end()
	{
		Global.in_search = false;
		this.read_file(full_path); 
		// change_file can show a dialog and rewrite files, so it is reached only after read_file
		// parsed without error; the && order keeps it from running on a format error.
		if (!Global.format_error && this.change_file())
		{
			//ファイルを再作成したので問題開始画面ではなくファイル一覧画面
			this.Controls.Remove(this.listBox);
			this.full_path = "";
			this.phase = "list_box";
			this.listBox = null;
			this.make_listbox();
		}
		else if (!Global.format_error && this.data_block_list.Count > 0)
		{
			this.remove_menu();

			Global.ocr_state_dict = new Dictionary<string, string>();

			this.phase = "question";
			this.miss_block_list = new List<data_block>();
			this.grave_block_list = new List<data_block>();
			this.summon_block_list = new List<data_block>();
			this.media_player_dict = new Dictionary<string, MediaPlayer>();
			this.Controls.Remove(this.listBox);
			// The keys of the session go to the form; Mono leaves the focus with a removed control.
			this.Focus();
			// The lowest-score block is asked first and next_index 1 points at the one after it.
			this.current_block = this.data_block_list[0];
			this.check_dupulicate_problem();
			this.current_list = "data_block";
			this.rest_question = Global.rest_question;
			this.current_index = 0;
			this.next_index = 1;
			// Both switches are fixed for the whole session, so answers judged later use the file
			// type decided here.
			this.grave_file_sw = this.is_grave_file(full_path);
			this.summon_file_sw = this.is_summon_file(full_path);
			if (this.auto_mode)
			{
				this.Text += "(auto実行中)";
			}
			//墓地生成用データを読み込んだ時点でセーブフラグを立てる
			this.save_sw = true;
		}
		else if (this.phase != "list_box")
		{
			//出題数0の時(前回終了時の文字が最初から表示される)
			full_path = "";
			phase = "list_box";
			make_listbox();
		}
		else
		{
			full_path = "";
		}
		this.Invalidate();//画面更新
	}
	/// <summary>
	/// Escape on a filtered list clears the search through reset_button_click_2 with previous_phase
	/// set to list_box, which rebuilds the full list; without a search it closes the form. Up on
	/// the first row and Down on the last wrap around, and e.Handled keeps the ListBox from moving
	/// the selection again.
	/// </summary>
	private void list_keydown(object? sender, KeyEventArgs e)
	{
		if (auto_mode)
		{
			auto_mode_stop();
		}
		ctrl_check(e);
		if (e.KeyCode == Keys.Escape)
		{
			//escで終了の代わり
			if (this.search_word_list != null)
			{
				this.remove_menu();
				this.Controls.Remove(this.listBox);
				this.previous_phase = "list_box";
				this.reset_button_click_2();
			}
			else this.Close();
		}
		else if ((e.Modifiers & Keys.Control) == Keys.Control)
		{
			if (e.KeyCode == Keys.F)
			{
				this.search_start(sender, e);
			}
			else if (e.KeyCode == Keys.O)
			{
				// Ctrl+O opens Notepad only when a row is selected.
				if (this.listBox.SelectedIndex != -1)
				{
					this.open_notepad(sender, e);
				}
			}
			else if (e.KeyCode == Keys.A)
			{
				this.remove_menu();
				if (!this.auto_mode)
				{
					this.auto_mode_start();
				}
			}
		}
		else
		{
			//↓全部の項目の選択が行われていない時
			if (this.listBox.SelectedItem == null) return;

			//↓zキーかエンターキーを押した時
			if (e.KeyCode == Keys.Z || e.KeyCode == Keys.Enter)
			{
				this.list_click_2();
			}
			//↓↑キーを押した時
			else if (e.KeyCode == Keys.Up)
			{
				if (this.listBox.SelectedIndex == 0)
				{
					this.listBox.SelectedIndex = fullpath_list.Length - 1;
					e.Handled = true;
				}
			}
			//↓↓キーを押した時
			else if (e.KeyCode == Keys.Down)
			{
				if (this.listBox.SelectedIndex == fullpath_list.Length - 1)
				{
					this.listBox.SelectedIndex = 0;
					e.Handled = true;
				}
			}
		}
	}
	/// <summary>
	/// Marks the character handled for Z and, while Ctrl is held for OCR capture, for every key, so
	/// the ListBox does not act on it.
	/// </summary>
	private void list_keypress(object? sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == 'z' || e.KeyChar == 'Z')
		{
			//↓keyupに続けて警告音が鳴るのを防いでいる
			e.Handled = true;
		}
		else if (Global.screen_shot_ocr)
		{
			e.Handled = true;
		}
	}

	/// <summary>
	/// Only the unfiltered list updates the remembered selection, so a search result never replaces
	/// the file name save_ini stores.
	/// </summary>
	private void list_changed(object? sender, EventArgs e)
	{
		if (this.search_word_list != null) return;
		Global.SelectedItem = this.listBox.SelectedItem.ToString();
		Global.SelectedIndex = this.listBox.SelectedIndex;
	}
	/// <summary>
	/// A file picked here may lie outside the working folder; full_path then holds that path and
	/// listbox_end treats it like a listed file.
	/// </summary>
	private void file_dialog(object? sender, EventArgs e)
	{
		OpenFileDialog ofd = new OpenFileDialog();
		ofd.InitialDirectory = Environment.CurrentDirectory;
		ofd.Filter = "テキストファイル|*.txt";
		if (ofd.ShowDialog() == DialogResult.OK)
		{
			this.full_path = ofd.FileName;
			this.listbox_end();
		}
	}
	/// <summary>
	/// Parses the file and, when a search is active and any block matches, changes every block's
	/// score with modify_score before sorting by score; OrderBy is stable, so equal scores keep
	/// their parsed order. For the summon file grave_summon then tops the list up from the 墓地
	/// folder.
	/// </summary>
	private void read_file(string filename)
	{
		string[] lines = File.ReadAllLines(filename);
		this.data_block_list = Global.lines_to_data_block_list(lines);
		if (Global.format_error) return;
		if (this.search_word_list != null && word_in_block_list(this.data_block_list, this.search_word_list))
		{
			for (int i = 0; i < this.data_block_list.Count; i++)
			{
				this.data_block_list[i].modify_score(this.search_word_list, false);
			}
		}
		this.data_block_list = this.data_block_list.OrderBy(x => x.score).ToList();
		if (this.is_summon_file(filename))
		{
			Global.in_search = true;
			this.grave_summon();
		}
	}

	/// <summary>
	/// Records a correct mark, then moves the block to the grave list when grave_judge passes,
	/// except for files in the 墓地 folder, names starting with '#' and excluded names. The summon
	/// file uses the count require_ooNum_grave. Removing the block shifts later blocks down one
	/// place, so next_index is set back to current_index.
	/// </summary>
	private void question_key_z()
	{
		this.current_block.ox_add("○");
		int require_ooNum = Global.require_ooNum;
		if (this.summon_file_sw)
		{
			require_ooNum = Global.require_ooNum_grave;
		}
		if (!this.grave_file_sw && Path.GetFileName(full_path)[0] != '#' && !Global.exclusive_files.Contains(Path.GetFileName(full_path)) && this.current_block.grave_judge(require_ooNum))
		{
			this.data_block_list.Remove(current_block);
			this.next_index = this.current_index;
			this.grave_block_list.Add(current_block);
		}
		this.go_next_question();
	}

	/// <summary>
	/// Clears per-question state, counts one question off, then picks the next block. In the data
	/// list the index advances; the session moves to the miss list when the missed blocks are at
	/// least as many as the questions left, when the data list is used up, or when the next block's
	/// score is 1 or more. Example: 3 questions left and 3 missed blocks switch to retrying them.
	/// </summary>
	private void go_next_question()
	{
		Global.ocr_state_dict = new Dictionary<string, string>();
		media_player_dict = new Dictionary<string, MediaPlayer>();
		hover_sw = false;
		hover_switch_wait = 0;
		hovered_hash_tag_pos = null;
		this.DoubleBuffered = false;
		if (animation_sw)
		{
			animation_sw = false;
			ImageAnimator.StopAnimate(bitmap, Image_FrameChanged);
		}
		this.rest_question--;
		if (this.rest_question == 0)
		{
			this.reset();
			return;
		}
		if (this.current_list == "data_block")
		{
			this.current_index = this.next_index;
			this.next_index = this.current_index + 1;
		}
		else if (current_list == "miss_block")
		{
			// Remove drops one copy, so a block missed again in answer phase stays once in the
			// list, while a block answered right leaves it.
			this.miss_block_list.Remove(this.current_block);
		}
		if (this.current_list == "data_block")
		{
			if (this.miss_block_list.Count >= this.rest_question)
			{
				//red
				this.current_list = "miss_block";
			}
			else if (this.current_index == this.data_block_list.Count)
			{
				//zero
				this.current_list = "miss_block";
			}
			else if (this.data_block_list[this.current_index].score >= 1)
			{
				//red
				this.current_list = "miss_block";
			}
		}
		// An empty miss list leaves nothing to ask, so the session ends even with questions left.
		if (this.current_list == "miss_block" && this.miss_block_list.Count == 0)
		{
			this.reset();
			return;
		}
		if (this.current_list == "data_block")
		{
			this.current_block = this.data_block_list[this.current_index];
		}
		else if (this.current_list == "miss_block")
		{
			Random r = new Random();
			this.current_block = this.miss_block_list[r.Next(miss_block_list.Count)];
		}
		this.check_dupulicate_problem();
		this.phase = "question";
		this.Invalidate();
	}

	/// <summary>
	/// Adds the block to the miss list and shows the answer. A mark is recorded only outside auto
	/// mode, so the timer's automatic answers leave marks unchanged. With a file from the 墓地 folder
	/// open, a block missed for the first time this session moves from the data list to the summon
	/// list; the Contains check keeps it from being moved twice.
	/// </summary>
	private void question_key_x()
	{
		hover_sw = false;
		hover_switch_wait = 0;
		hovered_hash_tag_pos = null;
		if (animation_sw)
		{
			animation_sw = false;
			ImageAnimator.StopAnimate(bitmap, Image_FrameChanged);
		}
		if (!auto_mode)
		{
			this.current_block.ox_add("×");
		}
		this.miss_block_list.Add(this.current_block);
		char first_letter = Path.GetFileName(this.full_path)[0];
		if (!Global.exclusive_files.Contains(Path.GetFileName(full_path)) && !auto_mode && this.grave_file_sw && !this.summon_block_list.Contains(this.current_block))
		{
			this.data_block_list.Remove(this.current_block);
			this.next_index = this.current_index;
			this.summon_block_list.Add(this.current_block);
		}
		this.phase = "answer";
		this.Invalidate();
	}
	private void answer_key()
	{
		this.go_next_question();
	}

	/// <summary>
	/// Compares the word and every question and answer line in order; blocks differing only in
	/// marks or score count as the same.
	/// </summary>
	private bool is_same_problem(data_block x, data_block y)
	{
		if (x.word != y.word)
		{
			return false;
		}
		if (x.questions.Count != y.questions.Count)
		{
			return false;
		}
		if (x.answers.Count != y.answers.Count)
		{
			return false;
		}
		for (int i = 0; i < x.questions.Count; i++)
		{
			if (x.questions[i] != y.questions[i])
			{
				return false;
			}
		}
		for (int i = 0; i < x.answers.Count; i++)
		{
			if (x.answers[i] != y.answers[i])
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Counts blocks equal to current_block, including itself, so a count of 2 means a second copy
	/// exists.
	/// </summary>
	private bool same_problem_exists()
	{
		int count = 0;
		for (int i = 0; i < this.data_block_list.Count; i++)
		{
			if (this.is_same_problem(current_block, data_block_list[i]))
			{
				count++;
			}
			if (count >= 2)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Puts the file name in the title, with a note when the block has a copy in the file and the
	/// auto mark while auto mode runs.
	/// </summary>
	private void check_dupulicate_problem()
	{
		if (this.same_problem_exists())
		{
			this.Text = Path.GetFileName(this.full_path) + " : ファイル内に全く同じ問題があります";
		}
		else
		{
			this.Text = Path.GetFileName(this.full_path);
		}
		if (this.auto_mode)
		{
			this.Text += "(auto実行中)";
		}
	}
	/// <summary>
	/// Ends a session: clears per-question state, saves and shows the list. During a search the
	/// list box is dropped after its selection is cached, so make_listbox rebuilds the filtered
	/// list and reselects the same file; without a search the old box is reused unless save set
	/// listBox to null after deleting an emptied file.
	/// </summary>
	private void reset()
	{
		Global.ocr_state_dict = new Dictionary<string, string>();
		media_player_dict = new Dictionary<string, MediaPlayer>();
		hover_sw = false;
		hover_switch_wait = 0;
		hovered_hash_tag_pos = null;
		this.DoubleBuffered = false;
		if (animation_sw)
		{
			animation_sw = false;
			ImageAnimator.StopAnimate(bitmap, Image_FrameChanged);
		}
		this.remove_menu();
		if (this.search_word_list != null)
		{
			if (this.listBox.SelectedItem != null)
			{
				this.SelectedItemCache = this.listBox.SelectedItem.ToString();
				this.SelectedIndexCache = this.listBox.SelectedIndex;
			}
			this.listBox = null;
		}
		this.save();
		this.phase = "list_box";
		this.make_listbox();
		this.Text = "";
		if (this.auto_mode)
		{
			this.Text = "(auto実行中)";
		}
		this.Invalidate();
	}

	/// <summary>
	/// Draws the current block line by line from y = 20, questions first and answers only in the
	/// answer phase. Each line is cut into pieces in a loop: image or sound names, the block's word
	/// (covered by a highlight box in the question phase, drawn in the highlight color otherwise),
	/// hash tags (recorded in hash_tag_pos_list and drawn in the tag or hover color), and plain
	/// text up to the next word or tag.
	/// </summary>
	private void WM_PAINT(object sender, PaintEventArgs e)
	{
		if (this.phase != "question" && this.phase != "answer") return;
		Graphics g = e.Graphics;
		using SolidBrush black = new SolidBrush(Global.fontColor);
		using SolidBrush hilight = new SolidBrush(Global.hilightColor);
		using SolidBrush hashtag = new SolidBrush(Global.hashtagColor);
		using SolidBrush hover = new SolidBrush(Global.hoverColor);
		//ハッシュタグ用の座標格納リストを
		//文章を表示する直前に再初期化しないとwhileの終了判定がだめだめ
		hash_tag_pos_list = new List<hash_tag_pos>();

		string temp;
		double height_position, x_position;
		int index;
		int hash_index;
		int suffix_space;
		bool suffix_sw;
		string temp_str = this.current_block.word;
		string cache;
		bool word_color = true;
		if (this.phase == "answer")
		{
			word_color = false;
		}
		// An empty word turns hiding off and index stays -1 below, since IndexOf with an empty
		// string would match at position 0 every time.
		if (temp_str.Length == 0)
		{
			word_color = false;
		}
		else if (temp_str[0] == '@')
		{
			temp_str = temp_str.Substring(1);
			word_color = false;
		}
		string s;
		SizeF size;
		size = new SizeF();
		// The first measure gives a width used to bound the second, typographic one; font_height
		// comes from that typographic measure of a full-width square.
		size = g.MeasureString("■", Global.font);
		size = g.MeasureString("■", Global.font, (int)size.Width, StringFormat.GenericTypographic);
		double font_height = size.Height;
		// Space left for images: client height minus 1.5 font heights per text line and 25 pixels
		// of margin, split evenly among the images. Example: height 600, font_height 20, 5 lines
		// of which 1 image: 600 - 4 * 30 - 25 = 455 for that image.
		double rest_height = base.ClientSize.Height - (current_block.questions.Count + current_block.answers.Count - count_image(current_block)) * font_height * 1.5 - 20 - 5;
		rest_height /= count_image(current_block);
		height_position = 20;
		x_position = Global.xPos0;
		for (int i = 0; i < this.current_block.questions.Count; i++)
		{
			temp = this.current_block.questions[i];
			suffix_space = 0;
			suffix_sw = false;
			do
			{
				s = "string";
				if (temp_str.Length == 0)
					index = -1;
				else
					index = temp.IndexOf(temp_str);
				// A '#' right after c or C is not a tag, so text such as C# stays plain.
				hash_index = temp.IndexOf("#");
				if (hash_index > 0)
				{
					if (temp[hash_index - 1] == 'c' || temp[hash_index - 1] == 'C')
					{
						hash_index = -1;
					}
				}
				// The last line of a block ends with '.', so an image name may carry one extra
				// '.', which is stripped before lookup.
				if (this.is_image_filename(temp))
				{
					suffix_sw = false;
					s = "image";
					string filename = temp;
					if (filename.EndsWith("."))
					{
						filename = filename.Substring(0, filename.Length - 1);
					}
					if (this.bitmapDict.ContainsKey(filename))
					{
						this.bitmap = this.bitmapDict[filename];
					}
					else
					{
						// When the image cannot be loaded its name is drawn as text instead, and
						// break ends this line.
						try
						{
							this.bitmap = new Bitmap(Path.GetFullPath(".\\image\\" + filename));
						}
						catch
						{
							g.DrawString(filename, Global.font, black,
								(int)x_position, (int)height_position);
							break;
						}
						this.bitmapDict[filename] = this.bitmap;
					}
					// rate scales the image to fit both the form width and its share of
					// rest_height, taking the smaller ratio. Example: width 900, a 1800 x 600
					// image and rest_height 455 give min(0.5, 0.758) = 0.5.
					double rate = (float)base.Width / this.bitmap.Width < rest_height / this.bitmap.Height ?
						 (float)base.Width / this.bitmap.Width : rest_height / this.bitmap.Height;
					// Without hiding the image is drawn as it is; in the question phase the code
					// below swaps in a copy with the word's places covered.
					if (!word_color)
					{
						// Animate starts frame events once per question; later paints call
						// UpdateFrames to advance to the current frame, and double buffering is on
						// while a GIF plays.
						if (filename.EndsWith(".gif"))
						{
							if (!this.animation_sw)
							{
								this.animation_sw = true;
								ImageAnimator.Animate(bitmap, Image_FrameChanged);
								//https://stackoverflow.com/questions/8017630/animated-gif-shown-as-many-random-pixels
								this.DoubleBuffered = true;
							}
							else
							{
								ImageAnimator.UpdateFrames(bitmap);
							}
						}
						g.DrawImage(this.bitmap, 0, (int)height_position,
							(int)(this.bitmap.Width * rate), (int)(this.bitmap.Height * rate));
						x_position = Global.xPos0;
						height_position += this.bitmap.Height * rate;
						break;
					}
					// The covered copy's name puts the word before the extension. Example: pic.png
					// with word cat gives pic.cat.png, looked up in bitmapDict and then in the
					// cache folder.
					int lastIndex = filename.LastIndexOf(".");
					string extend = filename.Substring(lastIndex);
					string hide_filename = filename.Substring(0, lastIndex) + "." + temp_str + extend;
					if (this.bitmapDict.ContainsKey(hide_filename))
					{
						this.bitmap = this.bitmapDict[hide_filename];
					}
					else if (File.Exists(".\\cache\\" + hide_filename))
					{
						try
						{
							this.bitmap = new Bitmap(Path.GetFullPath(".\\cache\\" + hide_filename));
						}
						catch
						{
							break;
						}
						this.bitmapDict[hide_filename] = this.bitmap;
					}
					else
					{
						// On first sight of a covered name OCR starts in the background and the
						// name is marked doing; this paint reserves the image's height without
						// drawing, and use_ocr_async repaints when it ends.
						if (!Global.ocr_state_dict.ContainsKey(hide_filename))
						{
							Global.ocr_state_dict[hide_filename] = "doing";
							//重厚長大の文章中にgifがある時、１枚目の処理が終わるまでは２枚目以降の表示で
							//エラーが出ていた。
							this.use_ocr_async(bitmap, temp_str, hide_filename);
							x_position = Global.xPos0;
							height_position += this.bitmap.Height * rate;
							break;
						}
						else if (Global.ocr_state_dict[hide_filename] == "complete")
						{
							this.bitmap = (Bitmap)this.bitmap.Clone();
							Graphics g2;
							try
							{
								g2 = Graphics.FromImage(this.bitmap);
							}
							catch
							{
								break;
							}
							for (int j = 0; j < Global.rect_list.Count; j++)
							{
								Rectangle rect = Global.rect_list[j];
								g2.FillRectangle(hilight, rect.X, rect.Y, rect.Width, rect.Height);
							}
							g2.Dispose();//変更の適用
							this.bitmapDict[hide_filename] = this.bitmap;

							if (!Directory.Exists(".\\cache\\"))
							{
								Directory.CreateDirectory(".\\cache\\");
							}
							// A failed cache write is ignored; the covered copy still sits in
							// bitmapDict for this run.
							try
							{
								this.bitmap.Save(Path.GetFullPath(".\\cache\\" + hide_filename));
							}
							catch
							{
							}
						}
					}
					if (filename.EndsWith(".gif"))
					{
						if (!this.animation_sw)
						{
							this.animation_sw = true;
							ImageAnimator.Animate(bitmap, Image_FrameChanged);
							this.DoubleBuffered = true;
						}
						else
						{
							ImageAnimator.UpdateFrames(bitmap);
						}
					}
					g.DrawImage(this.bitmap, 0, (int)height_position,
						(int)(this.bitmap.Width * rate), (int)(this.bitmap.Height * rate));
					x_position = Global.xPos0;
					height_position += this.bitmap.Height * rate;
					break;
				}
				else if (this.is_sound_filename(temp))
				{
					suffix_sw = false;
					s = "sound";
					string filename = temp;
					if (filename.EndsWith("."))
					{
						filename = filename.Remove(filename.Length - 1);
					}
					if (media_player_dict.ContainsKey(filename)) break;
					dispose_media_player();

					MediaPlayer mediaPlayer = new MediaPlayer();
					mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(Path.GetFullPath(".\\sound\\" + filename)));
					mediaPlayer.Play();
					media_player_dict[filename] = mediaPlayer;
					break;
				}
				else if (index == 0 && suffix_sw == false)
				{
					// In hiding mode a box the width of the word is filled, shifted right by
					// font_height / 5, the same offset set_hash_tag_pos uses, and x then advances
					// by the word's edge-free width.
					if (word_color)
					{
						float width = string_width_test(g, temp_str);
						x_position += font_height / 5;
						g.FillRectangle(hilight, (int)x_position, (int)height_position,
							(int)width, (int)font_height);
						x_position -= font_height / 5;
						x_position += string_width_test_2(g, temp_str);
					}
					else
					{
						cache = temp_str;
						float width = string_width_test_2(g, cache);
						g.DrawString(cache, Global.font, hilight,
							(int)x_position, (int)height_position);
						x_position += width;
					}
					// When the word holds a '#', the rest of the line is cut at that '#' and
					// suffix_space keeps how many characters of the word follow it. Example: word
					// ab#c in text ab#cd gives hash_index 2 and suffix_space 2, and temp becomes
					// #cd.
					if (hash_index >= 0 && hash_index <= temp_str.Length - 1)
					{
						suffix_space = temp_str.Length - hash_index;
						temp = temp.Substring(hash_index);
						suffix_sw = true;
					}
					else
					{
						temp = temp.Substring(temp_str.Length);
					}
				}
				else if (hash_index == 0)
				{
					suffix_sw = false;
					//ハッシュタグ専用のブロックをつくる
					int count = 0;
					// The tag runs to the first space or the end of the text, and stops before a
					// '.' that is the last character. Example: #abc def gives #abc, and a final
					// #abc. gives #abc.
					do
					{
						count++;
					} while (count != temp.Length && (temp[count] != ' ') && (count != temp.Length - 1 || temp[count] != '.'));
					string hash_tag = temp.Substring(0, count);
					float pre_width = (float)0;
					// When the tag begins inside the word, pre_width is the width of the part
					// already drawn, and the tag's click box starts that far to the left.
					// Continuing the example: tag #cd, pre_width is the width of #c, and only d is
					// drawn here.
					if (suffix_space >= 1)
					{
						//str1==#②
						string str1 = hash_tag;
						// s1==#
						string str1_s1 = str1.Substring(0, suffix_space);
						pre_width = string_width_test(g, str1_s1);
					}
					float width = string_width_test(g, hash_tag);
					this.set_hash_tag_pos(x_position + font_height / 5 - pre_width, height_position, width, font_height, hash_tag);
					if (suffix_space >= 1)
					{
						//str1==#②
						string str1 = hash_tag;
						width = string_width_test(g, str1);
						// s1==#
						string str1_s1 = str1.Substring(0, suffix_space);
						// s2==②
						string str1_s2 = str1.Substring(suffix_space);//str0[1]
						cache = str1_s2;
						temp = temp.Substring(hash_tag.Length);
						width = string_width_test_2(g, str1);
					}
					else if (index >= 0 && index <= hash_tag.Length - 1)
					{
						cache = hash_tag.Substring(0, index);
						temp = temp.Substring(index);
						width = string_width_test_2(g, cache);
					}
					else
					{
						cache = hash_tag;
						temp = temp.Substring(hash_tag.Length);
						width = string_width_test_2(g, hash_tag);
					}
					// The hovered tag is matched by text and exact position, so the same tag
					// elsewhere keeps the normal tag color.
					if (this.hovered_hash_tag_pos != null &&
						this.hovered_hash_tag_pos.hash_tag == hash_tag &&
						this.hovered_hash_tag_pos.y == height_position &&
						this.hovered_hash_tag_pos.x == x_position + font_height / 5 - pre_width)
					{
						g.DrawString(cache, Global.font, hover,
							(int)x_position, (int)height_position);
					}
					else
					{
						g.DrawString(cache, Global.font, hashtag,
							(int)x_position, (int)height_position);
					}
					x_position += width;
				}
				else
				{
					//通常色の時
					suffix_sw = false;
					if (index == -1 && hash_index == -1)
					{
						cache = temp.Substring(0);
					}
					else if (hash_index == -1)
					{
						cache = temp.Substring(0, index);
					}
					else if (index == -1)
					{
						cache = temp.Substring(0, hash_index);
					}
					else if (index < hash_index)
					{
						cache = temp.Substring(0, index);
					}
					else
					{
						cache = temp.Substring(0, hash_index);
					}
					float width = string_width_test_2(g, cache);
					g.DrawString(cache, Global.font, black,
						(int)x_position, (int)height_position);
					if (index == -1 && hash_index == -1)//文が残っていない(つまり終了)
					{
						break;
					}
					else if (hash_index == -1)
					{
						temp = temp.Substring(index);
					}
					else if (index == -1)
					{
						temp = temp.Substring(hash_index);
					}
					else if (index < hash_index)
					{
						temp = temp.Substring(index);
					}
					else
					{
						temp = temp.Substring(hash_index);
					}
					x_position += width;
				}
			} while (temp != "");
			// s holds the type of the last piece on the line: a text line moves y down one font
			// height, plus half a height unless the line is empty, while image lines already moved
			// y by their scaled height and sound lines add nothing.
			x_position = Global.xPos0;
			if (s == "string")
			{
				height_position += font_height;
				if (this.current_block.questions[i] != "")
				{
					height_position += font_height / 2;
				}
			}
		}//for questions
		if (this.phase == "question") return;
		// Answers use the same piece loop without the word: it is drawn as plain text and images
		// are never covered.
		for (int i = 0; i < this.current_block.answers.Count; i++)
		{
			temp = this.current_block.answers[i];
			do
			{
				s = "string";
				hash_index = temp.IndexOf("#");
				if (hash_index > 0)
				{
					if (temp[hash_index - 1] == 'c' || temp[hash_index - 1] == 'C')
					{
						hash_index = -1;
					}
				}
				if (is_image_filename(temp))
				{
					s = "image";
					string filename = temp;
					if (filename.EndsWith("."))
					{
						filename = filename.Substring(0, filename.Length - 1);
					}
					if (this.bitmapDict.ContainsKey(filename))
					{
						this.bitmap = this.bitmapDict[filename];
					}
					else
					{
						try
						{
							this.bitmap = new Bitmap(Path.GetFullPath(".\\image\\" + filename));
						}
						catch
						{
							g.DrawString(filename, Global.font, black,
								(int)x_position, (int)height_position);
							break;
						}
						this.bitmapDict[filename] = this.bitmap;
					}
					double rate = (float)base.Width / this.bitmap.Width < rest_height / this.bitmap.Height ?
					 (float)base.Width / this.bitmap.Width : rest_height / this.bitmap.Height;
					if (filename.EndsWith(".gif"))
					{
						if (!this.animation_sw)
						{
							this.animation_sw = true;
							ImageAnimator.Animate(bitmap, Image_FrameChanged);
							//https://stackoverflow.com/questions/8017630/animated-gif-shown-as-many-random-pixels
							this.DoubleBuffered = true;
						}
						else
						{
							ImageAnimator.UpdateFrames(bitmap);
						}
					}
					g.DrawImage(this.bitmap, 0, (int)height_position,
						(int)(this.bitmap.Width * rate), (int)(this.bitmap.Height * rate));
					x_position = Global.xPos0;
					height_position += this.bitmap.Height * rate;
					break;
				}
				else if (this.is_sound_filename(temp))
				{
					s = "sound";
					string filename = temp;
					if (filename.EndsWith("."))
					{
						filename = filename.Remove(filename.Length - 1);
					}
					if (media_player_dict.ContainsKey(filename)) break;
					dispose_media_player();

					MediaPlayer mediaPlayer = new MediaPlayer();
					mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(Path.GetFullPath(".\\sound\\" + filename)));
					mediaPlayer.Play();
					media_player_dict[filename] = mediaPlayer;
					break;
				}
				else if (hash_index == 0)
				{
					//ハッシュタグ専用のブロックをつくる
					int count = 0;
					do
					{
						count++;
					} while (count != temp.Length && (temp[count] != ' ') && (count != temp.Length - 1 || temp[count] != '.'));
					string hash_tag = temp.Substring(0, count);
					float width = string_width_test(g, hash_tag);
					this.set_hash_tag_pos(x_position + font_height / 5, height_position, width, font_height, hash_tag);
					cache = hash_tag;
					temp = temp.Substring(hash_tag.Length);

					width = string_width_test_2(g, hash_tag);
					if (this.hovered_hash_tag_pos != null &&
						this.hovered_hash_tag_pos.hash_tag == hash_tag &&
						this.hovered_hash_tag_pos.y == height_position &&
						this.hovered_hash_tag_pos.x == x_position + font_height / 5)
					{
						g.DrawString(cache, Global.font, hover,
							(int)x_position, (int)height_position);
					}
					else
					{
						g.DrawString(cache, Global.font, hashtag,
							(int)x_position, (int)height_position);
					}
					x_position += width;
				}
				else
				{
					//通常色の時
					if (hash_index == -1)
					{
						cache = temp.Substring(0);
					}
					else
					{
						cache = temp.Substring(0, hash_index);
					}
					float width = string_width_test_2(g, cache);
					g.DrawString(cache, Global.font, black,
						(int)x_position, (int)height_position);
					if (hash_index == -1)//文が残っていない(つまり終了)
					{
						break;
					}
					else
					{
						temp = temp.Substring(hash_index);
					}
					x_position += width;
				}
			} while (temp != "");
			x_position = Global.xPos0;
			if (s == "string")
			{
				height_position += font_height;
				if (this.current_block.answers[i] != "")
				{
					height_position += font_height / 2;
				}
			}
		}//for answers
	}
	/// <summary>
	/// Each new GIF frame triggers a repaint, and WM_PAINT then calls UpdateFrames to show it.
	/// </summary>
	private void Image_FrameChanged(object? sender, EventArgs e)
	{
		this.Invalidate();
	}


	private int count_last_space(string str)
	{
		int count = 0;
		for (int i = str.Length - 1; i >= 0; i--)
		{
			if (str[i] == ' ')
				count++;
			else
				return count;
		}
		return count;
	}
	private void set_hash_tag_pos(double x, double y, double w, double h, string hash_tag)
	{
		this.hash_tag_pos_list.Add(new hash_tag_pos(x, y, w, h, hash_tag));
	}
	/// <summary>
	/// Counts only lines that is_image_filename accepts, so names whose files are missing are left
	/// out of the image space split.
	/// </summary>
	private int count_image(data_block target_block)
	{
		int count = 0;
		foreach (string str in target_block.questions)
		{
			if (this.is_image_filename(str))
			{
				count++;
			}
		}
		foreach (string str in target_block.answers)
		{
			if (this.is_image_filename(str))
			{
				count++;
			}
		}
		return count;
	}
	/// <summary>
	/// Accepts a known image extension only when the file exists in the image folder, with or
	/// without the trailing '.'. For the temporary screen-shot problem a name with '.' also counts
	/// when its bitmap is only in bitmapDict, since screen_shot saves screen_shot.png beside the
	/// program, not in the image folder.
	/// </summary>
	private bool is_image_filename(string filename)
	{
		if (filename.EndsWith(".png") || filename.EndsWith(".jpg") || filename.EndsWith(".bmp") || filename.EndsWith(".gif") || filename.EndsWith(".jpeg"))
		{
			if (File.Exists(".\\image\\" + filename))
			{
				return true;
			}
		}
		if (filename.EndsWith(".png.") || filename.EndsWith(".jpg.") || filename.EndsWith(".bmp.") || filename.EndsWith(".gif.") || filename.EndsWith(".jpeg."))
		{
			if (File.Exists(".\\image\\" + filename.Substring(0, filename.Length - 1)))
			{
				return true;
			}
			if (this.full_path == ".\\#screen_shot.txt" && this.bitmapDict.ContainsKey(filename.Substring(0, filename.Length - 1)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Converts the bitmap through a memory stream and a random-access stream into a SoftwareBitmap
	/// with the Ocr helper, then runs the OCR engine created for the user's profile languages.
	/// </summary>
	private async Task<OcrResult> get_ocr_result(Bitmap bitmap)
	{
		Ocr ocr = new Ocr();
		System.Diagnostics.Stopwatch time1 = new System.Diagnostics.Stopwatch();
		time1.Start();
		var memory_stream = ocr.bitmap_to_memorystream(bitmap);
		var iras = await ocr.memorystream_to_irandomsaccesstream(memory_stream);
		var sb = await ocr.irandomaccessstream_to_softwarebitmap(iras);
		time1.Stop();
		time1.Start();
		var ocr_result = await Windows.Media.Ocr.OcrEngine.TryCreateFromUserProfileLanguages().RecognizeAsync(sb);
		time1.Stop();
		return ocr_result;
	}
	/// <summary>
	/// Matches the keyword against consecutive OCR words, since one keyword may come back as
	/// several words. keyword_cache holds the part not yet matched; each word equal_string accepts
	/// as its start consumes its length, any other word restarts. When nothing is left, a rectangle
	/// from the first matched word's left edge to the last word's right edge is stored. Example:
	/// keyword ABCD over words AB and CD gives one rectangle spanning both.
	/// </summary>
	private async Task<List<Rectangle>> keyword_position_list(Bitmap bitmap, string keyword)
	{
		var ocr_result = await this.get_ocr_result(bitmap);
		int x = 0, y;
		bool sw = false;
		string keyword_cache = keyword;
		Rectangle rect = new Rectangle();
		//↓get_word
		List<Rectangle> search_keyword_rect_list = new List<Rectangle>();
		for (int i = 0; i < ocr_result.Lines.Count; i++)
		{
			for (int j = 0; j < ocr_result.Lines[i].Words.Count; j++)
			{
				string temp = ocr_result.Lines[i].Words[j].Text;
				// A word longer than the rest of the keyword cannot be its start; this test also
				// keeps equal_string's Substring within the length of x.
				if (keyword_cache.Length < temp.Length)
				{
					sw = false;
					keyword_cache = keyword;
				}
				else if (this.equal_string(keyword_cache, temp))
				{
					x = (int)ocr_result.Lines[i].Words[j].BoundingRect.X;
					y = (int)ocr_result.Lines[i].Words[j].BoundingRect.Y;
					if (!sw)
					{
						rect = new Rectangle();
						rect.X = x;
						rect.Y = y;
						sw = true;
					}
					keyword_cache = keyword_cache.Substring(temp.Length);
				}
				else
				{
					sw = false;
					keyword_cache = keyword;
				}
				if (keyword_cache == "")
				{
					// Width runs from rect.X to the right edge of the last matched word; height is
					// that last word's height.
					rect.Width = (int)ocr_result.Lines[i].Words[j].BoundingRect.Width;
					rect.Width += x - rect.X;
					rect.Height = (int)ocr_result.Lines[i].Words[j].BoundingRect.Height;
					search_keyword_rect_list.Add(rect);
					sw = false;
					keyword_cache = keyword;
				}
			}
		}
		return search_keyword_rect_list;
	}

	/// <summary>
	/// Tests whether y is the start of x, loosening step by step: as is, after
	/// Global.kigou_to_hankaku on both, with edge symbols trimmed from y, after
	/// Global.zenkakuABC123_to_hankaku on both, then with zero_to_o, one_to_l and I_to_l applied to
	/// y. Each step keeps the earlier changes. y must be no longer than x, which
	/// keyword_position_list checks before calling.
	/// </summary>
	private bool equal_string(string x, string y)
	{
		if (x.Substring(0, y.Length) == y)
		{
			return true;
		}
		x = Global.kigou_to_hankaku(x);
		y = Global.kigou_to_hankaku(y);
		if (x.Substring(0, y.Length) == y)
		{
			return true;
		}
		y = this.kigou_trim(y);
		x = x.Substring(0, y.Length);
		if (x == y)
		{
			return true;
		}
		x = Global.zenkakuABC123_to_hankaku(x);
		y = Global.zenkakuABC123_to_hankaku(y);
		if (x == y)
		{
			return true;
		}
		y = this.zero_to_o(y);
		if (x == y)
		{
			return true;
		}
		y = this.one_to_l(y);
		if (x == y)
		{
			return true;
		}
		y = this.I_to_l(y);
		if (x == y)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Runs OCR without holding up the paint that started it; the result replaces Global.rect_list,
	/// the state becomes complete, and the repaint lets WM_PAINT draw the covered copy.
	/// </summary>
	private async void use_ocr_async(Bitmap bitmap, string word, string hide_filename)
	{
		Global.rect_list = await this.keyword_position_list(bitmap, word);
		Global.ocr_state_dict[hide_filename] = "complete";
		this.Invalidate();//画面更新(絵が白紙の状態が残る問題)
	}
	/// <summary>
	/// In a session a left click on a recorded tag box starts a search for that tag and ends the
	/// session through reset, which rebuilds the list filtered by it; other left clicks answer
	/// right or move on, right clicks answer wrong or move on. TopMost is dropped on every click,
	/// undoing StartTempProblem's setting.
	/// </summary>
	private void WM_CLICK(object sender, MouseEventArgs e)
	{
		this.TopMost = false;
		if (auto_mode)
		{
			auto_mode_stop();
		}
		if (this.phase == "list_box" && e.Button == MouseButtons.Left)
		{
			this.list_click(sender, e);
		}
		else if (this.phase == "question" || this.phase == "answer")
		{
			dispose_media_player();
			if (e.Button == MouseButtons.Left)
			{
				for (int i = 0; i < this.hash_tag_pos_list.Count; i++)
				{
					hash_tag_pos h_t_p = this.hash_tag_pos_list[i];
					// The box is open on its left and top edges and closed on its right and bottom
					// edges.
					if (e.X > h_t_p.x && e.X <= h_t_p.x + h_t_p.w
						&& e.Y > h_t_p.y && e.Y <= h_t_p.y + h_t_p.h)
					{
						this.search_word_list = new List<(string, string)>();
						this.search_word_list.Add(("or", h_t_p.hash_tag));
						this.reset();
						return;
					}
				}
				this.left_click();
			}
			else if (e.Button == MouseButtons.Right)
			{
				this.right_click();
			}
		}
	}
	private void left_click()
	{
		if (this.phase == "question")
		{
			this.question_key_z();
		}
		else if (this.phase == "answer")
		{
			this.answer_key();
		}
	}
	private void right_click()
	{
		if (this.phase == "question")
		{
			this.question_key_x();
		}
		else if (this.phase == "answer")
		{
			this.answer_key();
		}
	}
	/// <summary>
	/// Wheel up grows the font by one point and wheel down shrinks it, never below 1; the shared
	/// font is rebuilt and the current screen's controls are resized to it.
	/// </summary>
	private void WM_WHEEL(object? sender, MouseEventArgs e)
	{
		if (this.auto_mode)
		{
			auto_mode_stop();
		}
		if (e.Delta > 0)
		{
			Global.fontSize++;
		}
		else if (e.Delta < 0 && Global.fontSize > 1)
		{
			Global.fontSize--;
		}
		Global.font = new System.Drawing.Font(Global.fontName, Global.fontSize, Global.fontStyle);
		if (this.phase == "list_box")
		{
			this.set_listbox_fontSize();
		}
		else if (this.phase == "edit")
		{
			this.set_edit_size();
		}
		else if (this.phase == "search")
		{
			this.set_search_size();
		}
		else if (this.phase == "setting")
		{
			this.set_setting_size();
		}
		this.Invalidate();
	}
	/// <summary>
	/// In a session Z or Enter answers right or moves on, Escape ends the session, Ctrl keys act on
	/// the problem, and with Alt not held any other key answers wrong unless it is a digit equal to
	/// the first character of the first answer line. Edit, search and setting screens take Escape,
	/// Enter and Ctrl+S.
	/// </summary>
	private void WM_KEYDOWN(object? sender, KeyEventArgs e)
	{
		if (auto_mode)
		{
			auto_mode_stop();
		}
		ctrl_check(e);
		if (this.phase == "question" || this.phase == "answer")
		{
			dispose_media_player();
			if (e.KeyCode == Keys.Z || e.KeyCode == Keys.Enter)
			{
				this.left_click();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				this.reset();
			}
			else if ((e.Modifiers & Keys.Alt) != Keys.Alt)
			{
				if ((e.Modifiers & Keys.Control) == Keys.Control)
				{
					if (e.KeyCode == Keys.F)
					{
						this.search_start(sender, e);
					}
					else if (e.KeyCode == Keys.E)
					{
						this.edit_start("編集");
					}
					else if (e.KeyCode == Keys.C)
					{
						this.to_clipboard(sender, e);
					}
					else if (e.KeyCode == Keys.X)
					{
						// Ctrl+X copies the problem to the clipboard before delete_problem removes
						// it.
						this.to_clipboard(sender, e);
						this.delete_problem(sender, e);
					}
					else if (e.KeyCode == Keys.O)
					{
						this.open_notepad(sender, e);
					}
					else if (e.KeyCode == Keys.A)
					{
						this.remove_menu();
						if (!this.auto_mode)
						{
							this.auto_mode_start();
						}
					}
				}
				else
				{
					// An empty first answer line has no character to compare, so every other key
					// answers wrong.
					if (this.current_block.answers[0].Length == 0)
					{
						this.right_click();
					}
					else if (((int)e.KeyCode) >= ((int)Keys.D0) && ((int)e.KeyCode) <= ((int)Keys.D9))
					{
						// Keys.D0 to D9 are the codes of '0' to '9'; Mono's KeysConverter names them "D0" to "D9".
						string temp0 = ((char)e.KeyCode).ToString();
						string temp1 = this.current_block.answers[0][0].ToString().ToUpper();
						if (temp0 == temp1)
						{
							this.left_click();
						}
						else
						{
							this.right_click();
						}
					}
					else
					{
						this.right_click();
					}
				}
			}
		}
		else if (this.phase == "edit")
		{
			if (e.KeyCode == Keys.Escape)
			{
				// Escape cancels the edit as a click on the cancel button would.
				this.cancel_button_click(sender, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
			}
			else if ((e.Modifiers & Keys.Control) == Keys.Control)
			{
				if (e.KeyCode == Keys.S)
				{
					// Ctrl+S overwrites only in the 編集 mode and only while ok_button is on the
					// form, where edit_box_changed keeps it only while both boxes pass its check.
					if (Global.edit_type_container == "編集")
					{
						if (this.Controls.Contains(this.ok_button))
						{
							this.write_button_click(sender, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
						}
					}
				}
			}
		}
		else if (this.phase == "search")
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.cancel_search();
			}
			else if (e.KeyCode == Keys.Enter)
			{
				this.search_button_click(sender, e);
			}
		}
		else if (this.phase == "setting")
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.setting_cancel(sender, e);
			}
			else if (e.KeyCode == Keys.S && (e.Modifiers & Keys.Control) == Keys.Control)
			{
				this.setting_change(sender, e);
			}
		}
	}
	private void WM_KEYUP(object? sender, KeyEventArgs e)
	{
		ctrl_check(e);
	}
	/// <summary>
	/// Runs on each key event: Ctrl with Alt arms GIF capture, Ctrl alone arms OCR capture, and
	/// both clear on any event without Ctrl; a click on the 撮影 item reads them. Opacity 0.01 is the
	/// capture state screen_shot sets, and outside GIF capture it is restored to the user's level.
	/// </summary>
	private void ctrl_check(KeyEventArgs e)
	{
		Global.screen_shot_ocr = false;
		this.screen_shot_gif = false;
		this.TopMost = false;
		if ((e.Modifiers & Keys.Control) == Keys.Control)
		{
			if ((e.Modifiers & Keys.Alt) == Keys.Alt)
			{
				this.screen_shot_gif = true;
			}
			else
			{
				Global.screen_shot_ocr = true;
			}
		}
		if (screen_shot_gif == false)
		{
			if (this.Opacity == 0.01)
			{
				this.Opacity = (10 - Global.Opacity) / 10d;
				this.Invalidate();
			}
		}
	}

	/// <summary>
	/// Ignored on edit, search and setting screens. The menu strip appears when the pointer enters
	/// the top 25 pixels and goes away below; the trackbar joins it only when the form is at least
	/// 476 pixels wide, 16 pixels from the right edge. Otherwise in a session mouse moves drive
	/// hash-tag hover.
	/// </summary>
	private void WM_MOVE(object sender, MouseEventArgs e)
	{
		if (this.phase == "edit" || this.phase == "search" || this.phase == "setting")
			return;
		if (this.menu_sw && e.Y > 25)
		{
			this.remove_menu();
			// Mono leaves the focus with the removed menu or slider; the session's keys go to the form.
			if (this.phase == "question" || this.phase == "answer")
				this.Focus();
		}
		else if ((!this.menu_sw) && e.Y < 25)
		{
			if (auto_mode)
			{
				auto_mode_stop();
			}
			if (this.phase == "question" || this.phase == "answer")
			{
				this.menu_mode_question();
			}
			else if (this.phase == "list_box")
			{
				this.menu_mode_list_box();
			}
			if (this.Width >= 476)
			{
				this.Controls.Remove(this.trackBar);
				this.trackBar.Location = new Point(this.Width - this.trackBar.Width - 16, 0);
				this.Controls.Add(this.trackBar);
			}
			this.Controls.Add(this.menuStrip);
			menu_sw = true;
		}
		else if (phase == "question" || phase == "answer")
		{
			if (this.hash_tag_pos_list != null && this.hash_tag_pos_list.Count > 0)
			{
				// After each hover change the next 7 mouse moves are ignored.
				if (hover_switch_wait > 0)
				{
					hover_switch_wait--;
					return;
				}
				if (hover_sw)
				{
					hash_tag_pos p = this.hovered_hash_tag_pos!;
					// Leaving counts the edge as outside while entering counts it as inside, so a
					// pointer resting exactly on an edge enters and then leaves on the next
					// checked move.
					if (
						e.X <= p.x ||
						p.x + p.w <= e.X ||
						e.Y <= p.y ||
						p.y + p.h <= e.Y
					)
					{
						this.hover_sw = false;
						this.hover_switch_wait = 7;
						this.hovered_hash_tag_pos = null;
						this.Invalidate();
					}
				}
				else
				{
					//マウスカーソルがハッシュタグの位置に乗ったらハッシュタグの色を変える
					for (int i = 0; i < this.hash_tag_pos_list.Count; i++)
					{
						hash_tag_pos p = this.hash_tag_pos_list[i];
						if (
							e.X >= p.x &&
							p.x + p.w >= e.X &&
							e.Y >= p.y &&
							p.y + p.h >= e.Y
						)
						{
							this.hover_sw = true;
							this.hover_switch_wait = 7;
							this.DoubleBuffered = true;
							// A copy is kept so the list rebuilt by the next paint does not change
							// it.
							this.hovered_hash_tag_pos = new hash_tag_pos(p.x, p.y, p.w, p.h, p.hash_tag);
							this.Invalidate();
							break;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// While GIF capture runs each tick grabs a frame; otherwise in auto mode a tick on the list
	/// opens the selected file and a tick in a session answers wrong or moves on, so question and
	/// answer alternate every interval.
	/// </summary>
	private void WM_TIMER(object sender, EventArgs e)
	{
		if (this.screen_shot_gif_sw)
		{
			screen_shot(sender, e);
			return;
		}

		if (this.auto_mode)
		{
			if (this.phase == "list_box")
			{
				this.list_click_2();
			}
			else if (this.phase == "question" || this.phase == "answer")
			{
				dispose_media_player();
				this.right_click();
			}
		}
	}
	/// <summary>
	/// A session still open at close is saved first; settings and the tag index are written every
	/// time.
	/// </summary>
	private void WM_CLOSE(object? sender, FormClosedEventArgs e)
	{
		if (this.full_path != "")
		{
			this.save();
		}
		this.save_ini();
		this.save_hash_table();
	}
	/// <summary>
	/// Writes one comma-joined line per bucket, the layout load_hash_table reads back.
	/// </summary>
	private void save_hash_table()
	{
		string[] lines = new string[100];
		for (int i = 0; i < 100; i++)
		{
			lines[i] = string.Join(",", this.hash_table[i]);
		}
		File.WriteAllLines(".\\#hash_table.txt", lines);
	}
	/// <summary>
	/// Bounds read by load_ini are applied at Load, after the constructor has run.
	/// </summary>
	private void WM_LOAD(object? sender, EventArgs e)
	{
		base.Left = Global.Left;
		base.Top = Global.Top;
		base.Width = Global.Width;
		base.Height = Global.Height;
	}
	/// <summary>
	/// Writes the session's results only when save_sw is still set after check_notepad. The data
	/// list goes back to original_index order; an emptied file is deleted, or emptied in place when
	/// it is the summon file. Grave blocks are appended to the month's file in the 墓地 folder and
	/// summon blocks to the summon file, with the tag index updated for each written file. Clearing
	/// full_path at the end marks that no session is open.
	/// </summary>
	private void save()
	{
		check_notepad();
		// The temporary screen-shot problem is never saved; its file is removed instead.
		if (this.full_path == ".\\#screen_shot.txt")//文字列の比較
		{
			save_sw = false;
			DeleteTempFile();
		}
		if (this.save_sw)
		{
			this.data_block_list.Sort((a, b) => Math.Sign(a.original_index - b.original_index));
			string[] lines = Global.blocks_to_lines(this.data_block_list);
			if (this.data_block_list.Count > 0)
			{
				File.WriteAllLines(this.full_path, lines);
			}
			else
			{
				if (this.is_summon_file(this.full_path))
				{
					File.WriteAllText(Global.summon_file, "");
				}
				else
				{
					File.Delete(this.full_path);
					// A null listBox makes reset's make_listbox build a new list without the
					// deleted file.
					this.listBox = null;
				}
			}
			// For a deleted file the lines carry no tags, so update_hashtable only removes the
			// path from the index.
			this.update_hashtable(full_path, lines.ToList());

			if (this.grave_block_list.Count > 0)
			{
				lines = Global.blocks_to_lines(this.grave_block_list);
				if (!Directory.Exists(".\\墓地\\"))
				{
					Directory.CreateDirectory(".\\墓地\\");
					// An empty summon file is created with the 墓地 folder when it does not exist
					// yet.
					if (!File.Exists(Global.summon_file))
					{
						File.WriteAllText(Global.summon_file, "");
					}
				}
				// Every session in the same month appends to one file, so the whole file is read
				// back for the index, including blocks from earlier sessions.
				File.AppendAllLines(".\\墓地\\" + this.date_string() + ".txt", lines);
				update_hashtable(".\\墓地\\" + this.date_string() + ".txt", File.ReadAllLines(".\\墓地\\" + this.date_string() + ".txt").ToList());
			}
			if (this.summon_block_list.Count > 0)
			{
				lines = Global.blocks_to_lines(this.summon_block_list);
				File.AppendAllLines(Global.summon_file, lines);
				// When the summon file itself is open, its index was already updated through
				// full_path above.
				if (!is_summon_file(full_path))
				{
					update_hashtable(Global.summon_file, File.ReadAllLines(Global.summon_file).ToList());
				}
			}
		}
		this.full_path = "";
	}
	/// <summary>
	/// Rebuilds the index for one file: each occurrence of the path is removed from all buckets,
	/// the distinct tags in the lines are collected, and the path is inserted right after each tag,
	/// or the tag and path are appended when the tag is new. Only files in the working folder or
	/// the 墓地 folder, without a leading '#' and not excluded, are indexed.
	/// </summary>
	private void update_hashtable(string file_path, List<string> lines)
	{
		if (file_path[0] == '#') return;
		if (Path.GetFileName(file_path)[0] == '#') return;
		if (Global.exclusive_files.Contains(Path.GetFileName(file_path))) return;
		if (!is_current_file(file_path) && !is_grave_file(file_path)) return;

		//hash_tableから一旦file_pathのキーと値の組の削除
		for (int i = 0; i < this.hash_table.Count; i++)
		{
			int index;
			// A tag whose last path goes away stays in its bucket with nothing after it, and
			// lookups for it then return an empty list.
			while ((index = this.hash_table[i].IndexOf(file_path)) >= 0)
			{
				this.hash_table[i].RemoveAt(index);
			}
		}
		//hash_tag一覧の取得
		string cache = "";//暫定的なタグ
		bool flag = false;//タグを保持してるかどうか
		List<string> tags = new List<string>();
		for (int i = 0; i < lines.Count; i++)
		{
			flag = false;
			for (int j = 0; j < lines[i].Length; j++)
			{
				if (!flag)
				{
					// A tag starts at '#' unless c or C stands before it, the same rule WM_PAINT
					// uses; it ends at a space, at a '.' ending the line, or at the line's end.
					// Example: go #x #y. gives #x and #y.
					if (lines[i][j] == '#')
					{
						if (j <= 0 || (lines[i][j - 1] != 'c' && lines[i][j - 1] != 'C'))
						{
							cache = "#";
							flag = true;
						}
					}
				}
				else
				{
					if (lines[i][j] == ' ' || (j == lines[i].Length - 1 && lines[i][j] == '.'))
					{
						if (!tags.Contains(cache))
						{
							tags.Add(cache);
						}
						cache = "";
						flag = false;
					}
					else
					{
						cache += lines[i][j];
					}
				}
			}
			if (flag)//文末がタグだった時
			{
				if (!tags.Contains(cache))
				{
					tags.Add(cache);
				}
			}
		}
		//tags内のハッシュ値を参考にして
		//同じハッシュ値をもつtagの後ろにペアを挿入する
		for (int i = 0; i < tags.Count; i++)
		{
			// Example: with #x followed by .\a.txt in its bucket, adding .\b.txt gives #x,
			// .\b.txt, .\a.txt; the Add and Insert branches place the path at the same position.
			int hash_value = this.hash_func(tags[i]);
			int j;
			for (j = 0; j < this.hash_table[hash_value].Count; j++)
			{
				if (this.hash_table[hash_value][j] == tags[i])
				{
					if (this.hash_table[hash_value].Count == j + 1)
					{
						this.hash_table[hash_value].Add(file_path);
					}
					else
					{
						this.hash_table[hash_value].Insert(j + 1, file_path);
					}
					break;
				}
			}
			if (j == this.hash_table[hash_value].Count)
			{
				this.hash_table[hash_value].Add(tags[i]);
				this.hash_table[hash_value].Add(file_path);
			}
		}
		return;
	}
	/// <summary>
	/// Sums the UTF-8 bytes and takes the remainder by 99, giving a bucket from 0 to 98. Example:
	/// #a is bytes 35 and 97, sum 132, bucket 33.
	/// </summary>
	private int hash_func(string tag)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(tag);
		int sum = 0;
		for (int i = 0; i < bytes.Length; i++)
		{
			sum += bytes[i];
		}
		return sum % 99;
	}
	/// <summary>
	/// Once cleared, save_sw stays off for the rest of the session, so save leaves the file as
	/// Notepad wrote it.
	/// </summary>
	private void check_notepad()
	{
		if (this.save_sw)
		{
			if (Global.notepad_exists(Path.GetFileName(this.full_path)))
			{
				//保存直前でメモ帳で開いていたら消さないファイル
				this.save_sw = false;
			}
		}
	}
	/// <summary>
	/// Rechecks each time the window comes back to the front, so opening the file in Notepad during
	/// a session stops the session's save.
	/// </summary>
	private void WM_ACTIVATED(object? sender, EventArgs e)
	{
		if (full_path != "")
		{
			this.check_notepad();
		}
	}
	private void remove_menu()
	{
		this.Controls.Remove(this.menuStrip);
		this.Controls.Remove(this.trackBar);
		menu_sw = false;
	}
	/// <summary>
	/// Two-digit year and month, so grave files collect blocks by month and their names sort in
	/// time order.
	/// </summary>
	private string date_string()
	{
		string yymm_string = DateTime.Now.ToString("yyMM");
		return yymm_string;
	}
	/// <summary>
	/// Fills data_block_list up to Global.problem_amount with blocks from the front of the 墓地
	/// files, in name order. After each file the summon file is rewritten with the whole list; a
	/// file with blocks left is rewritten with them and the loop stops, a used-up file is deleted.
	/// Example: 50 blocks, problem_amount 66 and a 30-block file move 16 and leave 14 there.
	/// </summary>
	private void grave_summon()
	{
		string[] lines, draw_lines;
		if (Global.notepad_exists(Path.GetFileName(Global.summon_file)))
		{
			//ファイルがメモ帳で開かれていたら終了
			return;
		}
		List<data_block> block_list;
		string dirName = ".\\墓地\\";
		if (!System.IO.Directory.Exists(dirName))
		{
			return;
		}
		var allFiles = System.IO.Directory.GetFiles(dirName, "*.txt");
		Array.Sort(allFiles, (a, b) =>
		{
			return Math.Sign(string.Compare(a, b));
		});

		for (int i = 0; i < allFiles.Length; i++)
		{
			string file0 = allFiles[i];
			lines = System.IO.File.ReadAllLines(file0);
			block_list = Global.lines_to_data_block_list(lines);
			if (Global.format_error) continue;
			while (block_list.Count > 0 && this.data_block_list.Count < Global.problem_amount)
			{
				data_block_list.Add(block_list[0]);
				block_list.Remove(block_list[0]);
			}
			draw_lines = Global.blocks_to_lines(data_block_list);
			File.WriteAllLines(Global.summon_file, draw_lines);
			if (block_list.Count > 0)
			{
				lines = Global.blocks_to_lines(block_list);
				File.WriteAllLines(file0, lines);
				return;
			}
			else
			{
				File.Delete(file0);
			}
		}
	}
	/// <summary>
	/// Opens the edit screen for a new block or the current one. From the list the selected file is
	/// read into data_block_list first and its path kept in temp_path, so an added block can be
	/// written there. The TextChanged handlers attach after make_edit_screen fills the boxes, so
	/// the initial fill does not run edit_box_changed.
	/// </summary>
	private void edit_start(string edit_type)
	{
		this.AutoScroll = true;
		this.previous_phase = this.phase;
		this.phase = "edit";
		if (this.previous_phase == "list_box")
		{
			Global.in_search = false;
			this.temp_path = this.fullpath_list[this.listBox.SelectedIndex];
			this.read_file(this.temp_path);
			if (Global.format_error) return;
			this.Controls.Remove(this.listBox);
			this.Focus();
			this.Text = Path.GetFileName(this.temp_path);
		}
		this.make_edit_screen(edit_type);
		this.set_edit_size();

		// イベントハンドラ設定
		this.question_box.TextChanged += new EventHandler(this.edit_box_changed);
		this.answer_box.TextChanged += new EventHandler(this.edit_box_changed);

		this.SuspendLayout();
		this.add_edit_controls(edit_type);
		this.ResumeLayout();
		this.Invalidate();
	}
	/// <summary>
	/// Overwrites the current block in memory; the file is written later by save. Lines are split
	/// on CRLF, the separator a multiline TextBox uses.
	/// </summary>
	private void write_button_click(object? sender, MouseEventArgs e)
	{
		this.current_block.word = this.word_box.Text;
		this.current_block.questions = this.question_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
		this.current_block.answers = this.answer_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
		this.remove_edit_screen();
		phase = this.previous_phase;
		this.BackColor = Global.backColor;
		this.Invalidate();
	}
	/// <summary>
	/// Builds a new block with no marks and original_index equal to the list count, so it sorts
	/// last when the file is written. From the list the file is written at once, since no session
	/// will save it; in a session save writes it later.
	/// </summary>
	private void append_button_click(object? sender, MouseEventArgs e)
	{
		data_block a = new data_block();
		a.word = this.word_box.Text;
		a.questions = this.question_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
		a.answers = this.answer_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
		a.ox = "";
		a.calc_score();
		a.original_index = this.data_block_list.Count();
		this.data_block_list.Add(a);
		this.remove_edit_screen();
		if (this.previous_phase == "list_box")
		{
			// read_file put the cards in score order; the file keeps its own order.
			var lines = Global.blocks_to_lines(this.data_block_list.OrderBy(x => x.original_index).ToList());
			System.IO.File.WriteAllLines(this.temp_path, lines);
			this.listBox = null;
			this.make_listbox();
			this.Text = "";
		}
		phase = this.previous_phase;
		this.BackColor = Global.backColor;
		this.Invalidate();
	}
	/// <summary>
	/// From the list the list box removed by edit_start is built again and the title cleared.
	/// </summary>
	private void cancel_button_click(object? sender, MouseEventArgs e)
	{
		this.remove_edit_screen();
		if (this.previous_phase == "list_box")
		{
			this.listBox = null;
			this.make_listbox();
			Text = "";
		}
		phase = this.previous_phase;
		this.BackColor = Global.backColor;
		this.Invalidate();
	}
	/// <summary>
	/// Shows the overwrite and add buttons only when each box ends with '.' and no earlier line of
	/// it ends with '.'. Example: lines a and b. pass; a. and b. fail.
	/// </summary>
	private void edit_box_changed(object? sender, EventArgs e)
	{
		//書き込みボタン押しても行末の改行消えるからおｋ
		bool switch_on = true;
		string[] questions = this.question_box.Text!.Split(new[] { "\r\n" }, StringSplitOptions.None);
		string[] answers = this.answer_box.Text!.Split(new[] { "\r\n" }, StringSplitOptions.None);
		if (this.question_box.Text.Length == 0 || this.question_box.Text[this.question_box.Text.Length - 1] != '.')
		{
			switch_on = false;
		}
		else
		{
			for (int i = 0; i < questions.Length - 1; i++)
			{
				if (questions[i].Length != 0 && questions[i][questions[i].Length - 1] == '.')
				{
					switch_on = false;
					break;
				}
			}
		}
		if (this.answer_box.Text.Length == 0 || this.answer_box.Text[this.answer_box.Text.Length - 1] != '.')
		{
			switch_on = false;
		}
		else
		{
			for (int i = 0; i < answers.Length - 1; i++)
			{
				if (answers[i].Length != 0 && answers[i][answers[i].Length - 1] == '.')
				{
					switch_on = false;
					break;
				}
			}
		}
		if (switch_on)
		{
			this.Controls.Add(this.ok_button);
			this.ok_button.BringToFront();
			this.Controls.Add(this.append_button);
			this.append_button.BringToFront();
		}
		else
		{
			this.Controls.Remove(this.ok_button);
			this.Controls.Remove(this.append_button);
		}
		this.edit_box_grow();
	}
	private void remove_edit_screen()
	{
		this.Controls.Remove(this.word_box);
		this.Controls.Remove(this.question_box);
		this.Controls.Remove(this.answer_box);
		this.Controls.Remove(this.ok_button);
		this.Controls.Remove(this.append_button);
		this.Controls.Remove(this.cancel_button);
		this.Controls.Remove(this.trackBar);
		this.VerticalScroll.Value = 0;//飛ばして入力するとき大変なので
		this.AutoScroll = false;
		this.Focus();
	}
	Button? ok_button = null;
	Button? append_button = null;
	Button? cancel_button = null;
	TextBox? word_box = null;
	TextBox? question_box = null;
	TextBox? answer_box = null;
	/// <summary>
	/// Creates new boxes and buttons each time, filled from current_block in the 編集 mode and empty
	/// in the 新規 mode, where the overwrite button is hidden. add_edit_controls puts them on the
	/// form.
	/// </summary>
	private void make_edit_screen(string edit_type)
	{
		Global.edit_type_container = edit_type;
		this.remove_menu();
		this.trackBar.Location = new Point(this.Width - this.trackBar.Width - 48, 0);
		this.BackColor = Color.White;
		word_box = new TextBox();
		word_box.Width = this.ClientSize.Width - 32;
		word_box.Location = new Point(0, 0);
		if (edit_type == "編集")
		{
			word_box.Text = this.current_block.word;
		}
		word_box.MouseWheel += new MouseEventHandler(WM_WHEEL);
		word_box.KeyDown += new KeyEventHandler(WM_KEYDOWN);
		question_box = new TextBox();
		question_box.Width = this.ClientSize.Width - 32;
		if (edit_type == "編集")
		{
			question_box.Text = string.Join(
				"\r\n", this.current_block.questions);
		}
		question_box.MouseWheel += new MouseEventHandler(WM_WHEEL);
		question_box.Multiline = true;
		question_box.KeyDown += new KeyEventHandler(WM_KEYDOWN);
		question_box.WordWrap = false;

		answer_box = new TextBox();
		answer_box.Width = this.ClientSize.Width - 32;
		if (edit_type == "編集")
		{
			answer_box.Text = string.Join(
				"\r\n", this.current_block.answers);
		}
		answer_box.MouseWheel += new MouseEventHandler(WM_WHEEL);
		answer_box.Multiline = true;
		answer_box.KeyDown += new KeyEventHandler(WM_KEYDOWN);
		answer_box.WordWrap = false;

		ok_button = new Button();
		ok_button.Width = this.Width / 4;
		ok_button.Text = "上書き";
		ok_button.MouseClick += new MouseEventHandler(this.write_button_click);
		ok_button.BackColor = Color.LightGray;
		ok_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		if (edit_type == "新規")
		{
			ok_button.Visible = false;
		}
		append_button = new Button();
		append_button.Width = this.Width / 4;
		append_button.Text = "追加";
		append_button.MouseClick += new MouseEventHandler(this.append_button_click);
		append_button.BackColor = Color.LightGray;
		append_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		cancel_button = new Button();
		cancel_button.Width = this.Width / 4;
		cancel_button.Text = "キャンセル";
		cancel_button.MouseClick += new MouseEventHandler(this.cancel_button_click);
		cancel_button.BackColor = Color.LightGray;
		cancel_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
	}
	/// <summary>
	/// The 新規 mode leaves the add button off the form until edit_box_changed finds both boxes
	/// valid.
	/// </summary>
	private void add_edit_controls(string edit_type)
	{
		this.Controls.Add(this.ok_button);
		if (edit_type == "編集")
		{
			this.Controls.Add(this.append_button);
		}
		this.Controls.Add(this.cancel_button);
		this.Controls.Add(this.trackBar);
		this.Controls.Add(this.word_box);
		this.Controls.Add(this.question_box);
		this.Controls.Add(this.answer_box);
	}
	private void set_edit_size()
	{
		this.word_box.Font = Global.font;
		this.ok_button.Font = Global.font;
		this.append_button.Font = Global.font;
		this.cancel_button.Font = Global.font;
		this.question_box.Font = Global.font;
		this.answer_box.Font = Global.font;
		this.ok_button.Height = this.word_box.Height;
		this.append_button.Height = this.word_box.Height;
		this.cancel_button.Height = this.word_box.Height;
		this.edit_box_grow();
	}

	/// <summary>
	/// Splits the space under the word box between the two boxes: half each, then one word-box
	/// height at a time moves to the box whose lines do not fit while the other still fits, at most
	/// 100 steps each way. Example: client height 600 and word box 20 start both at 280; 20
	/// question lines at 20 pixels need 400, so 6 steps give 400 and 160 if the answers fit in 160.
	/// </summary>
	private void edit_box_grow()
	{
		int questions = (question_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length) * (Global.font.Height + 1);
		int answers = (answer_box.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length) * (Global.font.Height + 1);
		int question_height = (this.ClientSize.Height - 2 * this.word_box.Height) / 2;
		int answer_height = (this.ClientSize.Height - 2 * this.word_box.Height) / 2;

		int move = this.word_box.Height;

		int count = 0;
		while (questions > question_height && answers <= answer_height)
		{
			count++;
			if (count > 100)
			{
				break;
			}
			question_height += move;
			answer_height -= move;
		}
		count = 0;
		while (answers > answer_height && questions <= question_height)
		{
			count++;
			if (count > 100)
			{
				break;
			}
			answer_height += move;
			question_height -= move;
		}
		this.question_box.Height = question_height;
		this.answer_box.Height = answer_height;
		this.question_box.Location = new Point(0, this.word_box.Bottom);
		this.answer_box.Location = new Point(0, this.question_box.Bottom);
		// The three buttons share the bottom row in three slots from the right, 32 pixels in from
		// the edge.
		this.ok_button.Location = new Point(
			this.ClientSize.Width - this.cancel_button.Width * 3 - 32,
			this.ClientSize.Height - this.word_box.Height);
		this.append_button.Location = new Point(
			this.ClientSize.Width - this.cancel_button.Width * 2 - 32,
			this.ClientSize.Height - this.word_box.Height);
		this.cancel_button.Location = new Point(
			this.ClientSize.Width - this.cancel_button.Width - 32,
			this.ClientSize.Height - this.word_box.Height);
	}
	/// <summary>
	/// Removes the block from every list, so save drops it from the file and appends it nowhere,
	/// then moves on as an answer would, counting one question.
	/// </summary>
	private void delete_problem(object? sender, EventArgs e)
	{
		this.data_block_list.Remove(this.current_block);
		this.miss_block_list.Remove(this.current_block);
		this.grave_block_list.Remove(current_block);
		this.summon_block_list.Remove(current_block);
		this.next_index = this.current_index;
		this.go_next_question();
	}
	/// <summary>
	/// Moves the block to the grave list with its marks replaced by oxMax ○ marks, then moves on.
	/// </summary>
	private void send_grave(object? sender, EventArgs e)
	{
		this.data_block_list.Remove(this.current_block);
		this.miss_block_list.Remove(this.current_block);
		this.next_index = this.current_index;
		this.grave_block_list.Add(this.current_block);
		this.current_block.ox = "";
		for (int i = 0; i < Global.oxMax; i++)
			this.current_block.ox += "○";
		this.go_next_question();
	}
	/// <summary>
	/// Compares parent folders after GetFullPath; the name 123.txt only gives GetDirectoryName a
	/// path inside the 墓地 folder and need not exist.
	/// </summary>
	private bool is_grave_file(string file_path)
	{
		string regular_path = Path.GetFullPath(file_path);
		string parent_dir = Path.GetDirectoryName(regular_path)!;
		string grave_dir = Path.GetDirectoryName(Path.GetFullPath(".\\墓地\\123.txt"))!;
		return parent_dir == grave_dir;
	}
	/// <summary>
	/// Same comparison against the working folder; files in its subfolders do not count.
	/// </summary>
	private bool is_current_file(string file_path)
	{
		string regular_path = Path.GetFullPath(file_path);
		string parent_dir = Path.GetDirectoryName(regular_path)!;
		string current_dir = Path.GetDirectoryName(Path.GetFullPath(".\\123.txt"))!;
		return parent_dir == current_dir;
	}
	/// <summary>
	/// Copies the block in the file's line format, joined with CRLF.
	/// </summary>
	private void to_clipboard(object? sender, EventArgs e)
	{
		var temp = new List<data_block>() { this.current_block };
		string[] lines = Global.blocks_to_lines(temp);
		Clipboard.SetText(string.Join("\r\n", lines));
	}
	/// <summary>
	/// Compared as full paths so a relative path and the absolute path from the file dialog match.
	/// </summary>
	private bool is_summon_file(string file_path)
	{
		return Path.GetFullPath(file_path) == Path.GetFullPath(Global.summon_file);
	}
	private void set_font_color(object? sender, EventArgs e)
	{
		ColorDialog colorDialog = new ColorDialog();
		if (colorDialog.ShowDialog() == DialogResult.OK)
		{
			//色が選択された
			Global.fontColor = colorDialog.Color;
			this.Invalidate();
		}
	}
	private void set_hilight_color(object? sender, EventArgs e)
	{
		ColorDialog colorDialog = new ColorDialog();
		if (colorDialog.ShowDialog() == DialogResult.OK)
		{
			Global.hilightColor = colorDialog.Color;
			this.Invalidate();
		}
	}
	private void set_back_color(object? sender, EventArgs e)
	{
		ColorDialog colorDialog = new ColorDialog();
		if (colorDialog.ShowDialog() == DialogResult.OK)
		{
			Global.backColor = colorDialog.Color;
			this.BackColor = colorDialog.Color;
			this.Invalidate();
		}
	}
	private bool word_in_file(string filename, List<(string word1, string word2)> search_word_list)
	{
		var temp_block_list = Global.lines_to_data_block_list(File.ReadAllLines(filename));
		return word_in_block_list(temp_block_list, search_word_list);
	}
	/// <summary>
	/// Joins each block's word, questions and answers with CRLF and asks Global.word_in_str,
	/// returning true at the first matching block.
	/// </summary>
	private bool word_in_block_list(List<data_block> temp_block_list, List<(string word1, string word2)> search_word_list)
	{
		for (int i = 0; i < temp_block_list.Count; i++)
		{
			string t_str = temp_block_list[i].word + "\r\n";
			t_str += string.Join("\r\n", temp_block_list[i].questions) + "\r\n";
			t_str += string.Join("\r\n", temp_block_list[i].answers);
			if (Global.word_in_str(t_str, search_word_list, false))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Players started for the current question, keyed by sound name; replaced by an empty
	/// dictionary at each new question.
	/// </summary>
	private Dictionary<string, Windows.Media.Playback.MediaPlayer> media_player_dict;
	/// <summary>
	/// Keeps a copy of the current terms so cancel and the in-session search can restore them. From
	/// a session, or with no search yet, the screen starts with one empty or term; from a filtered
	/// list the existing terms are shown for editing.
	/// </summary>
	private void search_start(object? sender, EventArgs e)
	{
		this.AutoScroll = true;
		this.previous_phase = this.phase;
		this.phase = "search";
		this.make_search_word_list_cache();
		if (this.search_word_list == null || this.previous_phase != "list_box")
		{
			this.search_word_list = new List<ValueTuple<string, string>>() { ("or", "") };
		}
		this.SuspendLayout();
		this.make_search_screen();
		this.set_search_size();
		this.set_search_value();
		this.ResumeLayout();
		this.Invalidate();
	}

	/// <summary>
	/// Copy of search_word_list taken when the search screen opened; null when there was no search.
	/// </summary>
	private List<(string word1, string word2)>? search_word_list_cache;
	/// <summary>
	/// The tuples are copied into a new list, so later changes to search_word_list leave the copy
	/// as it was.
	/// </summary>
	private void make_search_word_list_cache()
	{
		this.search_word_list_cache = new List<(string, string)>();
		if (this.search_word_list == null)
		{
			this.search_word_list_cache = null;
			return;
		}
		for (int i = 0; i < this.search_word_list.Count; i++)
		{
			this.search_word_list_cache.Add((this.search_word_list[i].Item1, this.search_word_list[i].Item2));
		}
	}
	Button and_button = new Button();
	Button or_button = new Button();
	Button search_button = new Button();
	Button reset_button = new Button();
	Button not_button = new Button();
	/// <summary>
	/// One text box per term and, for each term after the first, a button showing its and, or or
	/// not; the first term gets a placeholder button that is never added, so button_list indexes
	/// match search_word_list. Focus goes to a box whose term is empty, and the five action buttons
	/// follow.
	/// </summary>
	private void make_search_screen()
	{
		this.search_box_list = new List<TextBox>();
		this.button_list = new List<Button>();
		this.remove_menu();
		this.Controls.Remove(this.listBox);
		this.trackBar.Location = new Point(this.Width - this.trackBar.Width - 48, 0);
		this.Controls.Add(this.trackBar);
		for (int i = 0; i < this.search_word_list.Count; i++)
		{
			(string and_or, string word) = this.search_word_list[i];
			if (i != 0)
			{
				// temp copies i so each lambda keeps its own index.
				int temp = i;
				Button temp_button = new Button();
				temp_button.Width = this.Width * 3 / 16;
				temp_button.Text = and_or;
				temp_button.MouseClick += new MouseEventHandler((sender, e) => this.and_or_click(temp));
				temp_button.BackColor = Color.LightGray;
				temp_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
				this.button_list.Add(temp_button);
				this.Controls.Add(temp_button);
			}
			else
			{
				this.button_list.Add(new Button());
			}
			TextBox temp_box = new TextBox();
			temp_box.Width = this.Width * 3 / 4;
			temp_box.MouseWheel += new MouseEventHandler(WM_WHEEL);
			temp_box.KeyDown += new KeyEventHandler(WM_KEYDOWN);
			this.search_box_list.Add(temp_box);
			this.Controls.Add(temp_box);
			if (word == "")
			{
				temp_box.Focus();
			}
		}
		this.and_button = new Button();
		this.and_button.Width = this.Width * 3 / 20;
		this.and_button.Text = "and";
		this.and_button.MouseClick += new MouseEventHandler(this.and_button_click);
		this.and_button.BackColor = Color.LightGray;
		this.and_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.and_button);
		this.or_button = new Button();
		this.or_button.Width = this.Width * 3 / 20;
		this.or_button.Text = "or";
		this.or_button.MouseClick += new MouseEventHandler(this.or_button_click);
		this.or_button.BackColor = Color.LightGray;
		this.or_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.or_button);
		this.not_button = new Button();
		this.not_button.Width = this.Width * 3 / 20;
		this.not_button.Text = "not";
		this.not_button.MouseClick += new MouseEventHandler(this.not_button_click);
		this.not_button.BackColor = Color.LightGray;
		this.not_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.not_button);
		this.search_button = new Button();
		this.search_button.Width = this.Width * 3 / 20;
		this.search_button.Text = "search";
		this.search_button.MouseClick += new MouseEventHandler(this.search_button_click);
		this.search_button.BackColor = Color.LightGray;
		this.search_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.search_button);
		this.reset_button = new Button();
		this.reset_button.Width = this.Width * 3 / 20;
		this.reset_button.Text = "reset";
		this.reset_button.MouseClick += new MouseEventHandler(this.reset_button_click);
		this.reset_button.BackColor = Color.LightGray;
		this.reset_button.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.reset_button);
	}
	/// <summary>
	/// Stacks rows from the menu strip height plus one box height: each later term's button near
	/// 13/32 of the width, then its box at 1/8 of the width; the five action buttons sit in one row
	/// under the last box.
	/// </summary>
	private void set_search_size()
	{
		int search_box_height = this.search_box_list[0].Height;
		int before_height = this.menuStrip.Height + search_box_height;
		for (int i = 0; i < this.search_word_list.Count; i++)
		{
			(string and_or, string word) = this.search_word_list[i];
			if (i != 0)
			{
				this.button_list[i].Location = new Point(this.Width * 13 / 32, before_height);
				this.button_list[i].Font = Global.font;
				this.button_list[i].Height = Global.fontSize * 2;
				before_height = this.button_list[i].Bottom;
			}
			this.search_box_list[i].Location = new Point(this.Width / 8, before_height);
			this.search_box_list[i].Font = Global.font;
			before_height = this.search_box_list[i].Bottom;
		}
		//and
		this.and_button.Location = new Point(this.Width / 8, before_height);
		this.and_button.Font = Global.font;
		this.and_button.Height = Global.fontSize * 2;
		//or
		this.or_button.Location = new Point(this.and_button.Right, before_height);
		this.or_button.Font = Global.font;
		this.or_button.Height = Global.fontSize * 2;
		//not
		this.not_button.Location = new Point(this.or_button.Right, before_height);
		this.not_button.Font = Global.font;
		this.not_button.Height = Global.fontSize * 2;
		//search
		this.search_button.Location = new Point(this.not_button.Right, before_height);
		this.search_button.Font = Global.font;
		this.search_button.Height = Global.fontSize * 2;
		//reset
		this.reset_button.Location = new Point(this.search_button.Right, before_height);
		this.reset_button.Font = Global.font;
		this.reset_button.Height = Global.fontSize * 2;
	}

	private void set_search_value()
	{
		for (int i = 0; i < this.search_word_list.Count; i++)
		{
			(string and_or, string word) = this.search_word_list[i];
			if (i != 0)
			{
				this.button_list[i].Text = and_or;
			}
			this.search_box_list[i].Text = word;
		}
	}
	/// <summary>
	/// Cycles and, or, not and back to and, keeping the term's text.
	/// </summary>
	private void and_or_click(int i)
	{
		if (this.button_list[i].Text == "and")
		{
			this.button_list[i].Text = "or";
			this.search_word_list[i] = ("or", this.search_word_list[i].Item2);
		}
		else if (this.button_list[i].Text == "or")
		{
			this.button_list[i].Text = "not";
			this.search_word_list[i] = ("not", this.search_word_list[i].Item2);
		}
		else
		{
			this.button_list[i].Text = "and";
			this.search_word_list[i] = ("and", this.search_word_list[i].Item2);
		}
	}
	/// <summary>
	/// Typed text is copied into the list first, since the screen is rebuilt from search_word_list.
	/// </summary>
	private void and_button_click(object? sender, EventArgs e)
	{
		this.search_word_list.Add(("and", ""));
		this.set_search_word();
		this.remove_search_screen();
		this.make_search_screen();
		this.set_search_size();
		this.set_search_value();
		this.Invalidate();
	}
	private void or_button_click(object? sender, EventArgs e)
	{
		this.search_word_list.Add(("or", ""));
		this.set_search_word();
		this.remove_search_screen();
		this.make_search_screen();
		this.set_search_size();
		this.set_search_value();
		this.Invalidate();
	}
	private void not_button_click(object? sender, EventArgs e)
	{
		this.search_word_list.Add(("not", ""));
		this.set_search_word();
		this.remove_search_screen();
		this.make_search_screen();
		this.set_search_size();
		this.set_search_value();
		this.Invalidate();
	}
	/// <summary>
	/// Drops empty trailing terms and turns an empty list into null. In a session the search only
	/// reorders the open file: every block's score goes through modify_score, the list is sorted,
	/// the session restarts at the first block with a fresh count and miss list, and
	/// search_word_list returns to the cached terms so the file list is not filtered by them. From
	/// the list the new terms filter the rebuilt list.
	/// </summary>
	private void search_button_click(object? sender, EventArgs e)
	{
		this.set_search_word();
		while (this.search_word_list.Count > 0 &&
			this.search_word_list[this.search_word_list.Count - 1].Item2 == "")
		{
			this.search_word_list.RemoveAt(this.search_word_list.Count - 1);
		}
		if (this.search_word_list.Count == 0)
		{
			this.search_word_list = null;
		}
		if (this.previous_phase != "list_box")
		{
			for (int i = 0; i < this.data_block_list.Count; i++)
			{
				this.data_block_list[i].modify_score(this.search_word_list!, true);
			}
			this.data_block_list = this.data_block_list.OrderBy(x => x.score).ToList();
			this.current_block = this.data_block_list[0];
			this.current_list = "data_block";
			this.rest_question = Global.rest_question;
			this.current_index = 0;
			this.next_index = 1;
			this.miss_block_list = new List<data_block>();//フィルターに引っかからなかった問題を再度出題する問題の除外

			this.search_word_list = this.search_word_list_cache;
		}
		this.remove_search_screen();
		if (this.previous_phase == "list_box")
		{
			this.listBox = null;
			this.make_listbox();
		}
		this.phase = this.previous_phase;
		if (this.previous_phase == "answer")//答えスキップ不可
		{
			this.phase = "question";
		}
		this.Invalidate();
	}
	private void reset_button_click(object? sender, EventArgs e)
	{
		this.reset_button_click_2();
	}
	/// <summary>
	/// In a session every block's score goes through modify_score with false and the cached terms,
	/// and the session restarts at the first block; from the list the search is cleared and every
	/// file shown again.
	/// </summary>
	private void reset_button_click_2()
	{
		if (this.previous_phase != "list_box")
		{
			this.search_word_list = this.search_word_list_cache;
			for (int i = 0; i < this.data_block_list.Count; i++)
			{
				this.data_block_list[i].modify_score(this.search_word_list!, false);
			}
			this.data_block_list = this.data_block_list.OrderBy(x => x.score).ToList();
			this.current_block = this.data_block_list[0];
			this.current_list = "data_block";
			this.rest_question = Global.rest_question;
			this.current_index = 0;
			this.next_index = 1;
		}
		this.remove_search_screen();
		if (this.previous_phase == "list_box")
		{
			this.search_word_list = null;
			this.listBox = null;
			this.make_listbox();
		}
		this.phase = this.previous_phase;
		if (this.previous_phase == "answer")//答えスキップ不可
		{
			this.phase = "question";
		}
		this.Invalidate();
	}
	/// <summary>
	/// Restores the terms from before the search screen opened; a session keeps its current order.
	/// </summary>
	private void cancel_search()
	{
		this.search_word_list = this.search_word_list_cache;
		this.remove_search_screen();
		if (this.previous_phase == "list_box")
		{
			this.listBox = null;
			this.make_listbox();
		}
		phase = this.previous_phase;
		this.Invalidate();
	}
	/// <summary>
	/// Copies each box's text into the term at the same index, keeping its and, or or not.
	/// </summary>
	private void set_search_word()
	{
		for (int i = 0; i < this.search_box_list.Count; i++)
		{
			this.search_word_list[i] = (this.search_word_list[i].Item1, this.search_box_list[i].Text);
		}
	}
	/// <summary>
	/// The placeholder button for the first term was never added; Controls.Remove leaves the
	/// collection as it is for a control it does not hold.
	/// </summary>
	private void remove_search_screen()
	{
		foreach (Button button in this.button_list)
		{
			this.Controls.Remove(button);
		}
		foreach (TextBox temp_box in this.search_box_list)
		{
			this.Controls.Remove(temp_box);
		}
		this.Controls.Remove(this.and_button);
		this.Controls.Remove(this.or_button);
		this.Controls.Remove(this.not_button);
		this.Controls.Remove(this.search_button);
		this.Controls.Remove(this.reset_button);
		this.Controls.Remove(this.trackBar);
		this.VerticalScroll.Value = 0;//飛ばして入力するとき大変なので
		this.AutoScroll = false;
		this.Focus();
	}
	/// <summary>
	/// Accepts .mp3 and .wav names only when the file exists in the sound folder, with or without
	/// the trailing '.'.
	/// </summary>
	private bool is_sound_filename(string str)
	{
		if (str.EndsWith(".mp3") || str.EndsWith(".wav"))
		{
			if (File.Exists(".\\sound\\" + str))
			{
				return true;
			}
		}
		if (str.EndsWith(".mp3.") || str.EndsWith(".wav."))
		{
			if (File.Exists(".\\sound\\" + str.Substring(0, str.Length - 1)))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Disposes every player but keeps them in the dictionary, so WM_PAINT's ContainsKey check
	/// still skips those names until the dictionary is replaced.
	/// </summary>
	private void dispose_media_player()
	{
		if (this.media_player_dict.Count == 0)
		{
			return;
		}
		foreach (var player in media_player_dict.Values)
		{
			player.Dispose();
		}
	}

	/// <summary>
	/// Moves the open file's blocks into smaller files of the working folder, skipping names
	/// starting with '#', excluded names and the file itself. Each pass fills files below the limit
	/// up to it; while blocks remain the limit grows by 25% and the pass repeats, and at twice
	/// problem_amount the rest is written back in original order. Example with 66: limits 66, 82,
	/// 102, 127, then 158 reaches 132 and the rest is written.
	/// </summary>
	private void fusion_file()
	{
		Global.in_search = true;

		string[] allFiles = System.IO.Directory.GetFiles(".\\", "*.txt");
		allFiles = allFiles.Where(x => Path.GetFileName(x)[0] != '#').ToArray();
		allFiles = allFiles.Where(x => !Global.exclusive_files.Contains(Path.GetFileName(x))).ToArray();
		allFiles = allFiles.Where(x => Path.GetFullPath(x) != Path.GetFullPath(this.full_path)).ToArray();
		int problem_amount = Global.problem_amount;
		while (!fusion_file_sub(allFiles, problem_amount))
		{
			//1で収まらない時の特別動作
			problem_amount = (int)(problem_amount * 1.25);
			if (problem_amount >= Global.problem_amount * 2)
			{
				File.WriteAllLines(this.full_path, Global.blocks_to_lines(this.data_block_list.OrderBy(x => x.original_index).ToList()));
				break;
			}
		}
	}

	/// <summary>
	/// Files below the limit that are not open in Notepad, parse without error and are not the
	/// summon file take blocks from the front of data_block_list until they reach it and are
	/// rewritten. Returns true once the list is empty, after deleting the open file; blocks already
	/// moved stay in their new files across passes.
	/// </summary>
	private bool fusion_file_sub(string[] file_array, int problem_amount)
	{
		string[] lines;
		for (int i = 0; i < file_array.Length; i++)
		{
			string filename = file_array[i];
			if (Global.notepad_exists(Path.GetFileName(filename)))
			{
				continue;
			}
			lines = File.ReadAllLines(filename);
			List<data_block> temp_block_list = Global.lines_to_data_block_list(lines);
			if (Global.format_error) continue;
			if (temp_block_list.Count < problem_amount)
			{
				if (this.is_summon_file(filename))
				{
					continue;//融合しない
				}
				while (this.data_block_list.Count > 0 && temp_block_list.Count < problem_amount)
				{
					temp_block_list.Add(this.data_block_list[0]);
					this.data_block_list.Remove(this.data_block_list[0]);
				}
				lines = Global.blocks_to_lines(temp_block_list);
				File.WriteAllLines(filename, lines);
				if (this.data_block_list.Count == 0)
				{
					File.Delete(this.full_path);
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Splits into division = count / problem_amount parts of amount = count / division blocks; the
	/// first division - 1 parts go to new files named with (1), (2) and so on, skipping existing
	/// names, and the rest stays in the open file. divide_judge ensures division is at least 2.
	/// Example: 140 blocks and 66 give division 2 and amount 70, so one new file of 70 and 70 left.
	/// </summary>
	private void divide_file()
	{
		List<data_block> temp_block_list;
		int division = this.data_block_list.Count / Global.problem_amount;
		int amount = this.data_block_list.Count / division;
		int count = 0;
		string filename = full_path.Substring(0, full_path.Length - 4);//.txtを除いてる
		this.data_block_list.Sort((a, b) => Math.Sign(a.original_index - b.original_index));
		for (int i = 1; i < division; i++)
		{
			temp_block_list = new List<data_block>();
			while (temp_block_list.Count < amount)
			{
				temp_block_list.Add(this.data_block_list[0]);
				this.data_block_list.Remove(this.data_block_list[0]);
			}
			string new_filename;
			do
			{
				count++;
				new_filename = filename + "(" + count.ToString() + ").txt";
			} while (File.Exists(new_filename));//ファイルが存在しない時に抜ける
			string[] lines = Global.blocks_to_lines(temp_block_list);
			File.WriteAllLines(new_filename, lines);
		}
		string[] lines2 = Global.blocks_to_lines(this.data_block_list);
		File.WriteAllLines(this.full_path, lines2);
	}
	/// <summary>
	/// Suggests merging only for a normal problem file with fewer than half of problem_amount
	/// blocks while other files exist, when every block has at least oxMax marks and some block
	/// passes grave_judge with one less than require_ooNum. An empty list returns false because
	/// flag stays false.
	/// </summary>
	private bool fusion_judge()
	{
		//ファイルがメモ帳で開かれていたら終了
		if (Global.notepad_exists(Path.GetFileName(this.full_path))) return false;
		if (this.data_block_list.Count >= Global.problem_amount / 2) return false;
		//墓地召喚.txtはのぞく
		if (this.is_summon_file(full_path)) return false;
		//墓地フォルダ内のファイルはのぞく
		if (this.is_grave_file(full_path)) return false;
		//設定したファイルはのぞく
		if (this.is_exclusive_file()) return false;
		//今見てるファイル以外もなければならない
		if (!this.other_file_exists(full_path)) return false;
		//先頭が#のファイルはのぞく
		if (Path.GetFileName(this.full_path)[0] == '#') return false;
		//全問題の記録がOxMax個以上で、墓地に近い問題が１つ以上なければならない
		bool flag = false;
		for (int i = 0; i < this.data_block_list.Count; i++)
		{
			if (this.data_block_list[i].ox.Length < Global.oxMax)
			{
				return false;
			}
			if (this.data_block_list[i].grave_judge(Global.require_ooNum - 1))
			{
				flag = true;
			}
		}
		return flag;
	}

	/// <summary>
	/// Counts .txt files in the working folder other than this file, excluded names and the summon
	/// file.
	/// </summary>
	private bool other_file_exists(string full_path)
	{
		var tem1 = Directory.GetFiles(".\\", "*.txt").Where(
			x => !Global.exclusive_files.Contains(Path.GetFileName(x))
		).Where(
			x => Path.GetFullPath(full_path) != Path.GetFullPath(x)
		).Where(
			x => !this.is_summon_file(x)
		).ToArray();
		return tem1.Length != 0;
	}
	/// <summary>
	/// Requires at least twice problem_amount blocks; with 66 that is 132.
	/// </summary>
	private bool divide_judge()
	{
		//ファイルがメモ帳で開かれていたら終了
		if (Global.notepad_exists(Path.GetFileName(this.full_path))) return false;
		if (this.data_block_list.Count < Global.problem_amount * 2) return false;
		//墓地召喚.txtはのぞく
		if (this.is_summon_file(full_path)) return false;
		//墓地フォルダ内のファイルはのぞく
		if (this.is_grave_file(full_path)) return false;
		//設定したファイルはのぞく
		if (this.is_exclusive_file()) return false;
		//先頭が#のファイルはのぞく
		if (Path.GetFileName(this.full_path)[0] == '#') return false;
		return true;
	}
	/// <summary>
	/// Merging is checked before splitting, auto mode stops before the dialog, and true is returned
	/// only when files were rewritten, which makes listbox_end show the list instead of starting a
	/// session.
	/// </summary>
	private bool change_file()
	{
		if (this.fusion_judge())
		{
			if (auto_mode)
			{
				auto_mode_stop();
			}
			DialogResult dialog_result =
				MessageBox.Show("問題数が少ないので\r\n他のファイルと融合させます。", "融合の提案",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			if (dialog_result == DialogResult.OK)
			{
				this.fusion_file();
				return true;
			}
			return false;
		}
		if (this.divide_judge())
		{
			if (auto_mode)
			{
				auto_mode_stop();
			}
			DialogResult dialog_result =
				MessageBox.Show("問題数が多いので\r\nファイルを分割します。", "分割の提案",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			if (dialog_result == DialogResult.OK)
			{
				this.divide_file();
				return true;
			}
			return false;
		}
		return false;
	}
	private bool is_exclusive_file()
	{
		return Global.exclusive_files.Contains(Path.GetFileName(this.full_path));
	}
	/// <summary>
	/// Opens the setting screen from the list; the list box is removed here and rebuilt by
	/// setting_change or setting_cancel.
	/// </summary>
	private void setting_start(object? sender, EventArgs e)
	{
		this.phase = "setting";
		this.Controls.Remove(this.listBox);
		this.remove_menu();
		this.Focus();
		setting_box_list = new List<TextBox>();
		this.SuspendLayout();
		this.make_setting_screen();
		this.set_setting_size();
		this.ResumeLayout();
		this.Invalidate();
	}
	private void remove_setting_screen()
	{
		this.Controls.Remove(this.label_1);
		this.Controls.Remove(this.label_2);
		this.Controls.Remove(this.label_3);
		this.Controls.Remove(this.label_4);
		this.Controls.Remove(this.label_5);
		this.Controls.Remove(this.setting_box_1);
		this.Controls.Remove(this.setting_box_2);
		this.Controls.Remove(this.setting_box_3);
		this.Controls.Remove(this.setting_box_4);
		for (int i = 0; i < this.setting_box_list.Count; i++)
		{
			this.Controls.Remove(setting_box_list[i]);
		}
		this.Controls.Remove(this.setting_button_1);
		this.Controls.Remove(this.setting_button_2);
		this.Controls.Remove(this.setting_button_3);
		this.VerticalScroll.Value = 0;//飛ばして入力するとき大変なので
	}
	/// <summary>
	/// Four number boxes show the current Global values, then one box per excluded name not in
	/// invisible_exclusive_files, then the add, cancel and change buttons; set_setting_size places
	/// them.
	/// </summary>
	private void make_setting_screen()
	{
		this.label_1 = new Label();
		this.label_1.Text = "何回連続して正解したら墓地に落とすか";
		this.label_1.ForeColor = Global.fontColor;
		this.label_1.AutoSize = true;
		this.Controls.Add(this.label_1);
		this.setting_box_1 = new TextBox();
		this.setting_box_1.Width = 60;
		this.setting_box_1.Text = Global.require_ooNum.ToString();
		this.setting_box_1.MouseWheel += new MouseEventHandler(WM_WHEEL);
		this.setting_box_1.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_box_1);
		this.label_2 = new Label();
		this.label_2.Text = "何回連続して正解したら墓地に落とすか(墓地召喚.txt)";
		this.label_2.ForeColor = Global.fontColor;
		this.label_2.AutoSize = true;
		this.Controls.Add(this.label_2);
		this.setting_box_2 = new TextBox();
		this.setting_box_2.Width = 60;
		this.setting_box_2.Text = Global.require_ooNum_grave.ToString();
		this.setting_box_2.MouseWheel += new MouseEventHandler(WM_WHEEL);
		this.setting_box_2.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_box_2);
		this.label_3 = new Label();
		this.label_3.Text = "１回に出題される問題数";
		this.label_3.ForeColor = Global.fontColor;
		this.label_3.AutoSize = true;
		this.Controls.Add(this.label_3);
		this.setting_box_3 = new TextBox();
		this.setting_box_3.Width = 60;
		this.setting_box_3.Text = Global.rest_question.ToString();
		this.setting_box_3.MouseWheel += new MouseEventHandler(WM_WHEEL);
		this.setting_box_3.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_box_3);
		this.label_4 = new Label();
		this.label_4.Text = "１ファイルにはいってる問題数どれぐらいにしときたいか";
		this.label_4.ForeColor = Global.fontColor;
		this.label_4.AutoSize = true;
		this.Controls.Add(this.label_4);
		this.setting_box_4 = new TextBox();
		this.setting_box_4.Width = 60;
		this.setting_box_4.Text = Global.problem_amount.ToString();
		this.setting_box_4.MouseWheel += new MouseEventHandler(WM_WHEEL);
		this.setting_box_4.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_box_4);
		this.label_5 = new Label();
		this.label_5.Text = "問題ファイルとして扱わないファイル";
		this.label_5.ForeColor = Global.fontColor;
		this.label_5.AutoSize = true;
		this.Controls.Add(this.label_5);
		//追加式
		for (int i = 0; i < Global.exclusive_files.Count; i++)
		{
			if (!this.invisible_exclusive_files.Contains(Global.exclusive_files[i]))
			{
				TextBox textBox = new TextBox();
				textBox.Width = 120;
				textBox.Text = Global.exclusive_files[i];
				textBox.MouseWheel += new MouseEventHandler(WM_WHEEL);
				textBox.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
				this.Controls.Add(textBox);
				this.setting_box_list.Add(textBox);
			}
		}
		this.setting_button_1 = new Button();
		this.setting_button_1.AutoSize = true;
		this.setting_button_1.Text = "追加";
		this.setting_button_1.MouseClick += new MouseEventHandler(this.setting_add);
		this.setting_button_1.BackColor = Color.LightGray;
		this.setting_button_1.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_button_1);
		this.setting_button_2 = new Button();
		this.setting_button_2.AutoSize = true;
		this.setting_button_2.Text = "cancel";
		this.setting_button_2.MouseClick += new MouseEventHandler(this.setting_cancel);
		this.setting_button_2.BackColor = Color.LightGray;
		this.setting_button_2.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_button_2);
		this.setting_button_3 = new Button();
		this.setting_button_3.AutoSize = true;
		this.setting_button_3.Text = "変更";
		this.setting_button_3.MouseClick += new MouseEventHandler(this.setting_change);
		this.setting_button_3.BackColor = Color.LightGray;
		this.setting_button_3.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
		this.Controls.Add(this.setting_button_3);
	}
	/// <summary>
	/// Adds a box with the picked file's name to the right of the last box under label_5 and moves
	/// the add button after it. Only the name is kept, since exclusions are matched by file name.
	/// </summary>
	private void setting_add(object? sender, EventArgs e)
	{
		OpenFileDialog ofd = new OpenFileDialog();
		ofd.InitialDirectory = Environment.CurrentDirectory;
		ofd.Filter = "テキストファイル|*.txt";
		if (ofd.ShowDialog() == DialogResult.OK)
		{
			//仮宣言なのでここに置く
			TextBox t_box = new TextBox();
			t_box.Width = 120;
			t_box.MouseWheel += new MouseEventHandler(WM_WHEEL);
			t_box.Text = Path.GetFileName(ofd.FileName);
			int x_position = 10;
			if (setting_box_list.Count != 0)
			{
				x_position = setting_box_list[setting_box_list.Count - 1].Right + 10;
			}
			t_box.Location = new Point(x_position, this.label_5.Bottom);
			t_box.Font = Global.font;
			x_position = t_box.Right + 10;
			t_box.KeyDown += new KeyEventHandler(this.WM_KEYDOWN);
			setting_box_list.Add(t_box);
			this.SuspendLayout();
			this.setting_button_1.Location = new Point(x_position, this.label_5.Bottom);
			this.Controls.Add(t_box);
			this.ResumeLayout();
			this.Invalidate();
		}
	}
	/// <summary>
	/// Numbers that do not parse keep their old values; empty boxes are dropped, and invisible
	/// names are appended after the visible ones, which skip them, so none appears twice.
	/// </summary>
	private void setting_change(object? sender, EventArgs e)
	{
		Global.require_ooNum = this.string_to_int(Global.require_ooNum, this.setting_box_1.Text);
		Global.require_ooNum_grave = this.string_to_int(Global.require_ooNum_grave, this.setting_box_2.Text);
		Global.rest_question = this.string_to_int(Global.rest_question, this.setting_box_3.Text);
		Global.problem_amount = this.string_to_int(Global.problem_amount, this.setting_box_4.Text);
		Global.exclusive_files = this.setting_box_list.Where(x => x.Text != "").Where(x => !this.invisible_exclusive_files.Contains(x.Text)).Select(x => x.Text).ToList();
		Global.exclusive_files.AddRange(this.invisible_exclusive_files);
		this.remove_setting_screen();
		this.phase = "list_box";
		this.listBox = null;
		this.make_listbox();
		this.Invalidate();
	}
	/// <summary>
	/// Returns old_value when int.Parse throws, as for empty text, letters or a number outside the
	/// int range.
	/// </summary>
	private int string_to_int(int old_value, string text)
	{
		try
		{
			return int.Parse(text);
		}
		catch
		{
		}
		return old_value;
	}
	private bool string_to_bool(bool old_value, string text)
	{
		try
		{
			return Convert.ToBoolean(text);
		}
		catch
		{
		}
		return old_value;
	}
	private void setting_cancel(object? sender, EventArgs e)
	{
		this.remove_setting_screen();
		this.listBox = null;
		this.phase = "list_box";
		this.make_listbox();
		this.Invalidate();
	}
	/// <summary>
	/// Each label sits at x 0 with its box at x 10 below it, 20 pixels between pairs; name boxes
	/// run left to right with 10-pixel gaps, cancel sits 32 pixels from the right under the add
	/// button, and change 20 pixels left of cancel.
	/// </summary>
	private void set_setting_size()
	{
		this.label_1.Location = new Point(0, 20);
		this.label_1.Font = Global.font;
		this.setting_box_1.Location = new Point(10, this.label_1.Bottom);
		this.setting_box_1.Font = Global.font;
		this.label_2.Location = new Point(0, this.setting_box_1.Bottom + 20);
		this.label_2.Font = Global.font;
		this.setting_box_2.Location = new Point(10, this.label_2.Bottom);
		this.setting_box_2.Font = Global.font;
		this.label_3.Location = new Point(0, this.setting_box_2.Bottom + 20);
		this.label_3.Font = Global.font;
		this.setting_box_3.Location = new Point(10, this.label_3.Bottom);
		this.setting_box_3.Font = Global.font;
		this.label_4.Location = new Point(0, this.setting_box_3.Bottom + 20);
		this.label_4.Font = Global.font;
		this.setting_box_4.Location = new Point(10, this.label_4.Bottom);
		this.setting_box_4.Font = Global.font;
		this.label_5.Location = new Point(0, this.setting_box_4.Bottom + 20);
		this.label_5.Font = Global.font;
		int x_position = 10;
		for (int i = 0; i < this.setting_box_list.Count; i++)
		{
			this.setting_box_list[i].Location = new Point(x_position, this.label_5.Bottom);
			this.setting_box_list[i].Font = Global.font;
			x_position = this.setting_box_list[i].Right + 10;
		}
		this.setting_button_1.Location = new Point(x_position, this.label_5.Bottom);
		this.setting_button_1.Font = Global.font;
		this.setting_button_2.Location = new Point(this.ClientSize.Width - this.setting_button_2.Width - 32, this.setting_button_1.Bottom);
		this.setting_button_2.Font = Global.font;
		this.setting_button_3.Location = new Point(this.setting_button_2.Left - this.setting_button_3.Width - 20, this.setting_button_1.Bottom);
		this.setting_button_3.Font = Global.font;
	}

	/// <summary>
	/// Writes each setting by section and key through NativeMethods.write_ini; the keys must match
	/// load_ini's exactly for the values to come back. Colors are stored as HTML strings and
	/// opacity as the trackbar value 0 to 9.
	/// </summary>
	private void save_ini()
	{
		NativeMethods.write_ini("文字色", "文字のサイズ", Global.fontSize.ToString());
		NativeMethods.write_ini("文字色", "fontName", Global.fontName);
		NativeMethods.write_ini("文字色", "fontStyle", ((int)Global.fontStyle).ToString());
		NativeMethods.write_ini("文字色", "背景の色", ColorTranslator.ToHtml(Global.backColor));
		NativeMethods.write_ini("文字色", "文字の色", ColorTranslator.ToHtml(Global.fontColor));
		NativeMethods.write_ini("文字色", "強調する文字の色", ColorTranslator.ToHtml(Global.hilightColor));
		NativeMethods.write_ini("文字色", "ハッシュタグの色", ColorTranslator.ToHtml(Global.hashtagColor));
		NativeMethods.write_ini("文字色", "マウスカーソルが乗ったハッシュタグの色", ColorTranslator.ToHtml(Global.hoverColor));
		NativeMethods.write_ini("問題数", "何回連続して正解したら墓地に落とすか",
			Global.require_ooNum.ToString());
		NativeMethods.write_ini("問題数", "何回連続して正解したら墓地に落とすか（墓地召喚.txt）",
			Global.require_ooNum_grave.ToString());
		NativeMethods.write_ini("問題数", "１ファイルにはいってる問題数どれぐらいにしときたいか",
			Global.problem_amount.ToString());
		NativeMethods.write_ini("問題数", "１回に出題される問題数",
			Global.rest_question.ToString());
		NativeMethods.write_ini("window", "Top", base.Top.ToString());
		NativeMethods.write_ini("window", "Left", base.Left.ToString());
		NativeMethods.write_ini("window", "Width", base.Width.ToString());
		NativeMethods.write_ini("window", "Height", base.Height.ToString());
		NativeMethods.write_ini("window", "透明度", Global.Opacity.ToString());
		string file_list = string.Join(",", Global.exclusive_files);
		NativeMethods.write_ini("file", "問題ファイルとして扱わないファイル", file_list);
		NativeMethods.write_ini("listBox", "SelectedIndex", Global.SelectedIndex.ToString());
		NativeMethods.write_ini("listBox", "SelectedItem", Global.SelectedItem);
		NativeMethods.write_ini("timer", "auto mode の interval", Global.auto_interval.ToString());
		NativeMethods.write_ini("撮影", "gif アニメ撮影の interval", Global.caputure_interval.ToString());
		NativeMethods.write_ini("撮影", "gif アニメ撮影の画像枚数の上限", Global.caputure_max.ToString());
		string exclusive_keywords = string.Join(",", Global.exclusive_keywords);
		NativeMethods.write_ini("撮影", "検索しない単語", exclusive_keywords);
		NativeMethods.write_ini("撮影", "検索に採用する最小の単語の長さ", Global.minimum_keyword_length.ToString());
	}
	/// <summary>
	/// Creates an empty ini.ini when missing, so every read falls back to its default; numbers go
	/// through string_to_int with that default. The window position is kept at 0 or more, the GIF
	/// interval at 10 ms or more, the frame limit at 1 or more and the minimum keyword length at 1
	/// or more.
	/// </summary>
	private void load_ini()
	{
		if (!File.Exists(".\\ini.ini"))
		{
			File.WriteAllText(".\\ini.ini", "");
		}
		string temp = NativeMethods.read_ini("文字色", "文字のサイズ",
			"14");
		Global.fontSize = this.string_to_int(14, temp);
		Global.fontName = NativeMethods.read_ini("文字色", "fontName",
			"ＭＳ ゴシック");
		temp = NativeMethods.read_ini("文字色", "fontStyle",
			"0");
		int num = this.string_to_int(0, temp);
		// Enum.ToObject accepts any int, so a stored combination such as 3 gives Bold with Italic.
		Global.fontStyle = (FontStyle)Enum.ToObject(typeof(FontStyle), num);
		Global.font = new System.Drawing.Font(Global.fontName, Global.fontSize, Global.fontStyle);
		temp = NativeMethods.read_ini("文字色", "背景の色",
			"#808080");
		Global.backColor = ColorTranslator.FromHtml(temp);
		temp = NativeMethods.read_ini("文字色", "文字の色",
			"#FFFFFF");
		Global.fontColor = ColorTranslator.FromHtml(temp);
		temp = NativeMethods.read_ini("文字色", "強調する文字の色",
			"#FF0000");
		Global.hilightColor = ColorTranslator.FromHtml(temp);
		temp = NativeMethods.read_ini("文字色", "ハッシュタグの色",
			"#00E0FF");
		Global.hashtagColor = ColorTranslator.FromHtml(temp);
		temp = NativeMethods.read_ini("文字色", "マウスカーソルが乗ったハッシュタグの色",
			"#00D0F0");
		Global.hoverColor = ColorTranslator.FromHtml(temp);
		temp = NativeMethods.read_ini("問題数", "何回連続して正解したら墓地に落とすか",
			"13");
		Global.require_ooNum = this.string_to_int(13, temp);
		temp = NativeMethods.read_ini("問題数", "何回連続して正解したら墓地に落とすか（墓地召喚.txt）",
			"3");
		Global.require_ooNum_grave = this.string_to_int(3, temp);
		temp = NativeMethods.read_ini("問題数", "１ファイルにはいってる問題数どれぐらいにしときたいか",
			"66");
		Global.problem_amount = this.string_to_int(66, temp);
		temp = NativeMethods.read_ini("問題数", "１回に出題される問題数",
			"10");
		Global.rest_question = this.string_to_int(10, temp);
		temp = NativeMethods.read_ini("window", "Top", base.Top.ToString());
		Global.Top = this.string_to_int(base.Top, temp);
		if (Global.Top < 0)
		{
			Global.Top = 0;
		}
		temp = NativeMethods.read_ini("window", "Left", base.Left.ToString());
		Global.Left = this.string_to_int(base.Left, temp);
		if (Global.Left < 0)
		{
			Global.Left = 0;
		}
		temp = NativeMethods.read_ini("window", "Width", "900");
		Global.Width = this.string_to_int(900, temp);
		temp = NativeMethods.read_ini("window", "Height", "600");
		Global.Height = this.string_to_int(600, temp);
		temp = NativeMethods.read_ini("window", "透明度", "0");
		Global.Opacity = this.string_to_int(0, temp);
		string default_list = "";
		// Empty names from doubled or trailing commas are dropped.
		Global.exclusive_files = NativeMethods.read_ini("file", "問題ファイルとして扱わないファイル", default_list).Split(',').Where(x => x != "").ToList();
		temp = NativeMethods.read_ini("listBox", "SelectedIndex", "0");
		Global.SelectedIndex = this.string_to_int(0, temp);
		Global.SelectedItem = NativeMethods.read_ini("listBox", "SelectedItem", "");
		temp = NativeMethods.read_ini("timer", "auto mode の interval", "7000");
		Global.auto_interval = this.string_to_int(7000, temp);
		temp = NativeMethods.read_ini("撮影", "gif アニメ撮影の interval", "100");
		Global.caputure_interval = this.string_to_int(100, temp);
		if (Global.caputure_interval < 10)
		{
			Global.caputure_interval = 10;
		}
		temp = NativeMethods.read_ini("撮影", "gif アニメ撮影の画像枚数の上限", "75");
		Global.caputure_max = this.string_to_int(75, temp);
		if (Global.caputure_max < 1)
		{
			Global.caputure_max = 1;
		}
		string default_keywords = string.Join(",",
			"difficult", "sometimes", "different", "successfully", "particular",
			"described", "knowledge", "effective", "respectively",  "significantly",
			"similarly"
		);
		Global.exclusive_keywords = NativeMethods.read_ini("撮影", "検索しない単語", default_keywords).Split(',').Where(x => x != "").ToList();
		temp = NativeMethods.read_ini("撮影", "検索に採用する最小の単語の長さ", "9");
		Global.minimum_keyword_length = this.string_to_int(6, temp);
		if (Global.minimum_keyword_length < 1)
		{
			Global.minimum_keyword_length = 1;
		}
	}
	/// <summary>
	/// Any result other than Cancel is taken as a choice; the size is cut to whole points, so 10.5
	/// becomes 10.
	/// </summary>
	private void set_font(object? sender, EventArgs e)
	{
		FontDialog fontdlg = new FontDialog();
		fontdlg.Font = Global.font;
		fontdlg.ShowEffects = false;
		fontdlg.ShowColor = false;
		fontdlg.AllowScriptChange = false;
		fontdlg.AllowVerticalFonts = false;
		fontdlg.FontMustExist = true;
		//OKが押されたとき、fontに選択されたフォント情報を設定する
		if (fontdlg.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
		{
			Global.fontName = fontdlg.Font.Name;
			Global.fontSize = (int)fontdlg.Font.Size;
			Global.fontStyle = fontdlg.Font.Style;
			Global.font = new System.Drawing.Font(Global.fontName, Global.fontSize, Global.fontStyle);
			if (this.phase == "list_box")
			{
				this.set_listbox_fontSize();
			}
			else if (this.phase == "edit")
			{
				this.set_edit_size();
			}
			else if (this.phase == "search")
			{
				this.set_search_size();
			}
			else if (this.phase == "setting")
			{
				this.set_setting_size();
			}
			this.Invalidate();
		}
	}
	/// <summary>
	/// Captures the screen area under the form. With no Ctrl flag it saves screen_shot.png and
	/// opens it as a temporary problem; with Ctrl it runs OCR to search with the words read; with
	/// Ctrl and Alt the first call starts the timer and each tick adds a frame until the keys are
	/// released or caputure_max frames exist, then the frames become screen_shot.gif and open the
	/// same way.
	/// </summary>
	private void screen_shot(object? sender, EventArgs e)
	{
		int x_current = 0, y_current = 0;
		bool otherScreenShot = false;
		// An open temporary problem is ended first; reset saves nothing for it and deletes its
		// file.
		if (this.full_path == ".\\#screen_shot.txt")
		{
			//連写してる途中
			this.reset();
		}
		if (!Global.screen_shot_ocr)
		{
			//普通のスクリーンショットの再スタート
			if (!this.screen_shot_gif)
			{
				otherScreenShot = true;
				if (this.bitmapDict.ContainsKey("screen_shot.png"))
				{
					this.bitmapDict["screen_shot.png"].Dispose();
					this.bitmapDict.Remove("screen_shot.png");
				}
			}
		}
		if (this.screen_shot_gif_sw)
		{
			if (!this.screen_shot_gif || this.bitmap_list.Count >= Global.caputure_max)
			{
				this.timer.Stop();
				this.timer.Interval = Global.auto_interval;
				this.screen_shot_gif_sw = false;
				this.screen_shot_gif = false;
				this.Opacity = (10 - Global.Opacity) / 10d;
				this.Invalidate();
				// caputure_interval is in milliseconds and GIF delays are in hundredths of a
				// second, so 100 ms becomes 10.
				SaveAnimatedGif(".\\screen_shot.gif", this.bitmap_list, (ushort)(Global.caputure_interval / 10), 0);
				foreach (Bitmap b in this.bitmap_list)
				{
					b.Dispose();
				}
				this.bitmap_list.Clear();
				// One retry after 50 ms.
				try//↓なぜか完成時につまることがある
				{
					this.bitmapDict["screen_shot.gif"] = new Bitmap(Path.GetFullPath(".\\screen_shot.gif"));
				}
				catch
				{
					System.Threading.Thread.Sleep(50);
					this.bitmapDict["screen_shot.gif"] = new Bitmap(Path.GetFullPath(".\\screen_shot.gif"));
				}
				System.Threading.Thread.Sleep(50);
				StartTempProblem("screen_shot.gif.");
				return;
			}
		}

		if (otherScreenShot || Global.screen_shot_ocr)
		{
			// The pointer goes to a far corner for still and OCR captures and is put back
			// afterwards; the form drops to opacity 0.01 for them and for the first GIF frame.
			x_current = Cursor.Position.X;
			y_current = Cursor.Position.Y;
			Cursor.Position = new Point(99999, 99999);
		}
		if (otherScreenShot || Global.screen_shot_ocr || (this.screen_shot_gif && !this.screen_shot_gif_sw))
		{
			this.Opacity = 0.01;
		}

		System.Threading.Thread.Sleep(10);
		// The capture covers the form's outer bounds, copied from its top-left corner on screen.
		Bitmap bitmap = new Bitmap(base.Width, base.Height);
		Graphics graphics = Graphics.FromImage(bitmap);
		graphics.CopyFromScreen(new Point(base.Left, base.Top), new Point(0, 0),
				  bitmap.Size);
		if (otherScreenShot)
		{
			bitmap.Save(Path.GetFullPath(".\\screen_shot.png"));

			bitmapDict["screen_shot.png"] = bitmap;
			System.Threading.Thread.Sleep(50);
		}
		else if (screen_shot_gif)
		{
			if (!screen_shot_gif_sw)
			{
				//最初の１回
				this.screen_shot_gif_sw = true;
				this.bitmap_list = new List<Bitmap>();
				this.timer.Interval = Global.caputure_interval;
				this.timer.Start();
				if (this.bitmapDict.ContainsKey("screen_shot.gif"))
				{
					this.bitmapDict["screen_shot.gif"].Dispose();
					this.bitmapDict.Remove("screen_shot.gif");
				}
			}
			this.bitmap_list.Add(bitmap);
		}
		graphics.Dispose();
		if (otherScreenShot && !Directory.Exists(".\\image\\"))
		{
			Directory.CreateDirectory(".\\image\\");
		}
		if (otherScreenShot || Global.screen_shot_ocr)
		{
			this.Opacity = (10 - Global.Opacity) / 10d;
			Cursor.Position = new Point(x_current, y_current);
		}
		if (Global.screen_shot_ocr)
		{
			this.screen_shot_ocr(bitmap);
		}
		if (otherScreenShot)
		{
			StartTempProblem("screen_shot.png.");
		}
	}
	/// <summary>
	/// Only from the list: writes the one-problem file, selects it, opens it like a click and keeps
	/// the form on top until the next click or key.
	/// </summary>
	private void StartTempProblem(string text)
	{
		if (this.phase == "list_box")
		{
			this.MakeTempFile(text);
			this.list_click_2();
			this.TopMost = true;
		}
	}
	/// <summary>
	/// Writes #screen_shot.txt as four lines: empty, the image name ending in '.', a single '.',
	/// and empty. The path is appended to fullpath_list unless it is already last, the name is
	/// added to the list box and the last row selected, so list_click_2 opens it.
	/// </summary>
	private void MakeTempFile(string text)
	{
		//ファイルを連写するための具体的な改変
		List<string> temp_list = this.fullpath_list.ToList();
		if (temp_list.Count == 0 || temp_list[temp_list.Count - 1] != null && temp_list[temp_list.Count - 1] != ".\\#screen_shot.txt")
		{
			temp_list.Add(".\\#screen_shot.txt");
		}
		string[] lines = new string[4] { "", text, ".", "" };
		File.WriteAllLines(".\\#screen_shot.txt", lines);
		this.fullpath_list = temp_list.ToArray();
		this.listBox.Items.Add("#screen_shot.txt");
		this.listBox.SelectedIndex = this.fullpath_list.Length - 1;
	}
	/// <summary>
	/// Acts only when the temporary file is the last path: deletes it and removes it from
	/// fullpath_list and the last list row, pulling the selection back inside the shorter list
	/// first.
	/// </summary>
	private void DeleteTempFile()
	{
		if (this.fullpath_list.Length == 0 || this.fullpath_list[this.fullpath_list.Length - 1] != ".\\#screen_shot.txt")
		{
			return;
		}
		File.Delete(".\\#screen_shot.txt");
		this.fullpath_list = this.fullpath_list.Take(this.fullpath_list.Length - 1).ToArray();
		if (this.listBox != null)//Nullで入ってきて不具合起こすケースあり
		{
			if (this.listBox.SelectedIndex >= this.fullpath_list.Length)
			{
				this.listBox.SelectedIndex = this.fullpath_list.Length - 1;
			}
			this.listBox.Items.RemoveAt(this.listBox.Items.Count - 1);
		}
	}
	/// <summary>
	/// Reads the capture's text, puts it on the clipboard and turns long words into or terms: split
	/// on spaces and punctuation, trimmed of edge symbols, normalised, upper-cased, filtered by
	/// minimum_keyword_length and value_length, dropped when they contain an excluded keyword, and
	/// deduplicated. reset0 then shows the matching files. The capture is disposed once OCR has
	/// read it.
	/// </summary>
	private async Task screen_shot_ocr(Bitmap bitmap)
	{
		var ocr_result = await this.get_ocr_result(bitmap);
		bitmap.Dispose();
		int i = 0;
		string ocr_text = ocr_result.Text;
		bool prev_space = false;
		// When at least 34% of the characters are spaces, the OCR probably put a space between
		// every character; one space of each pair is removed. Example: "a b c" has 2 spaces in 5
		// characters, 40%.
		if (ocr_text.Length > 0 && (ocr_text.Length - ocr_text.Replace(" ", "").Length) * 100 / ocr_text.Length >= 34)
		{
			// After a removed space the next character is kept whatever it is, so of two spaces in
			// a row only the first goes. Example: a b  c becomes ab c.
			while (i < ocr_text.Length)
			{
				if (!prev_space)
				{
					if (ocr_text[i] == ' ')
					{
						ocr_text = ocr_text.Substring(0, i) + ocr_text.Substring(i + 1);
						prev_space = true;
						continue;
					}
				}
				else
				{
					prev_space = false;
				}
				i++;
			}
		}
		if (ocr_text.Length == 0) return;
		Clipboard.SetText(ocr_text);
		//すべて検索用に
		List<string> drop_list = new List<string>();
		this.search_word_list = new List<(string, string)>();
		string[] separators = { "\r\n", "\n", " ", ":", ",", ".", "?", ";", "/", "(", ")", "\"", "'", "!" };
		string[] temp_list = ocr_text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		//☆☆☆☆☆☆☆☆☆☆ ↓↓kigou_trim↓↓ ☆☆☆☆☆☆☆☆☆☆
		temp_list = temp_list.Select(x => this.kigou_trim(x)).Where(x => x.Length >= Global.minimum_keyword_length)
			.Select(x => Global.kigou_to_hankaku(x)).Select(x => Global.zenkakuABC123_to_hankaku(x))
			.Select(x => this.zero_to_o(x)).Select(x => this.one_to_l(x))
			.Select(x => this.I_to_l(x)).Select(x => x.ToUpper()).ToArray();
		// Excluded keywords get the same width conversion and upper-casing as the words, so the
		// Contains test compares like with like.
		List<string> exclusive_keywords = Global.exclusive_keywords.Select(
					x => Global.kigou_to_hankaku(Global.zenkakuABC123_to_hankaku(x)).ToUpper()
				).ToList();

		for (int j = 0; j < temp_list.Length; j++)
		{
			var length = this.value_length(temp_list[j]);
			if (length >= Global.minimum_keyword_length)
			{
				bool continue_flag = false;
				foreach (var str in exclusive_keywords)
				{
					// Contains is a substring test, so an excluded keyword inside a longer word
					// drops that word too.
					if (temp_list[j].Contains(str)) { continue_flag = true; break; }
				}
				if (continue_flag) continue;
				if (!drop_list.Contains(temp_list[j]))//重複する要素を除く
				{
					this.search_word_list.Add(("or", temp_list[j]));
					drop_list.Add(temp_list[j]);
				}
			}
		}

		//☆☆☆☆☆☆☆☆☆☆ ↑↑kigou_trim↑↑ ☆☆☆☆☆☆☆☆☆☆
		if (this.search_word_list.Count == 0) this.search_word_list = null;
		this.reset0();
	}
	/// <summary>
	/// Strips ASCII symbols from both ends; example (abc), becomes abc, and a string of only
	/// symbols becomes empty.
	/// </summary>
	private string kigou_trim(string str)
	{
		//一番先頭の方にある記号を削除したり、一番最後らへんにある記号を削除する
		int i;
		for (i = 0; i < str.Length; i++)
		{
			if (!this.kigou(str[i]))
			{
				break;
			}
		}
		str = str.Substring(i);
		for (i = str.Length - 1; i >= 0; i--)
		{
			if (!this.kigou(str[i]))
			{
				break;
			}
		}
		str = str.Substring(0, i + 1);
		return str;
	}
	/// <summary>
	/// True for the ASCII punctuation ranges '!' to '/', ':' to '@', '[' to '`' and '{' to '~';
	/// space, letters, digits and non-ASCII symbols are false.
	/// </summary>
	private bool kigou(char c)
	{
		if (c >= '!' && c <= '/')
		{
			return true;
		}
		if (c >= ':' && c <= '@')
		{
			return true;
		}
		if (c >= '[' && c <= '`')
		{
			return true;
		}
		if (c >= '{' && c <= '~')
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Weighs characters: A to Z, ASCII symbols and digits count 1, listed kana count 2, the
	/// half-width sound marks 0, and anything else 4. Example: ABCDE counts 5, and two kanji count
	/// 8.
	/// </summary>
	private int value_length(string str)
	{
		int length = 0;
		for (int i = 0; i < str.Length; i++)
		{
			if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(str[i]))
			{
				length++;
			}
			else if (this.kigou(str[i]))
			{
				length++;
			}
			else if ("あいうえおかきくけこさしすせそたちつてとなにぬねのはひふへほまみむめもやゆよらりるれろわをん".Contains(str[i]))
			{
				length += 2;
			}
			else if ("がぎぐげござじずぜぞだぢづでどばびぶべぼ".Contains(str[i]))
			{
				length += 2;
			}
			else if ("ぱぴぷぺぽ".Contains(str[i]))
			{
				length += 2;
			}
			else if ("アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン".Contains(str[i]))
			{
				length += 2;
			}
			else if ("ガギグゲゴザジズゼゾダヂヅデドバビブベボ".Contains(str[i]))
			{
				length += 2;
			}
			else if ("パピプペポ".Contains(str[i]))
			{
				length += 2;
			}
			else if ("ｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜｦﾝ".Contains(str[i]))
			{
				length += 2;
			}
			else if ("ﾞ".Contains(str[i]))
			{
				length += 0;
			}
			else if ("ﾟ".Contains(str[i]))
			{
				length += 0;
			}
			else if ("0123456789".Contains(str[i]))
			{
				length++;
			}
			else
			{
				length += 4;
			}
		}
		return length;
	}
	/// <summary>
	/// Turns '0' into 'O' when letters stand on both sides, or at either end next to a letter in
	/// strings of 3 or more. Example: B0X becomes BOX and 0AK becomes OAK, while G00D stays as it
	/// is because neither zero has letters on both sides.
	/// </summary>
	private string zero_to_o(string str)
	{
		var cs = str.ToCharArray();
		for (int i = 1; i < cs.Length - 1; i++)
		{
			if (cs[i] == '0' &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i - 1]) &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i + 1]))
			{
				cs[i] = 'O';
			}
		}
		if (cs.Length > 2 &&
			cs[0] == '0' &&
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[1]))
		{
			cs[0] = 'O';
		}
		if (cs.Length > 2 &&
			cs[cs.Length - 1] == '0' && "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[cs.Length - 2]))
		{
			cs[cs.Length - 1] = 'O';
		}
		return new string(cs);
	}
	/// <summary>
	/// Same rule for '1' into 'l'; example H1T becomes HlT.
	/// </summary>
	private string one_to_l(string str)
	{
		var cs = str.ToCharArray();
		for (int i = 1; i < cs.Length - 1; i++)
		{
			if (cs[i] == '1' &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i - 1]) &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i + 1]))
			{
				cs[i] = 'l';
			}
		}
		if (cs.Length > 2 &&
			cs[0] == '1' && "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[1]))
		{
			cs[0] = 'l';
		}
		if (cs.Length > 2 &&
			cs[cs.Length - 1] == '1' && "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[cs.Length - 2]))
		{
			cs[cs.Length - 1] = 'l';
		}
		return new string(cs);
	}
	private string I_to_l(string str)
	{
		var cs = str.ToCharArray();
		for (int i = 1; i < cs.Length - 1; i++)
		{
			if (cs[i] == 'I' &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i - 1]) &&
				"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[i + 1]))
			{
				cs[i] = 'l';
			}
		}
		if (cs.Length > 2 &&
			cs[cs.Length - 1] == 'I' &&
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Contains(cs[cs.Length - 2]))
		{
			cs[cs.Length - 1] = 'l';
		}
		return new string(cs);
	}
	/// <summary>
	/// From the list the list box is rebuilt with the new terms; in a session reset saves and
	/// returns to the list, which make_listbox filters by them. Other phases are left alone.
	/// </summary>
	private void reset0()
	{
		if (this.phase == "list_box")
		{
			this.remove_menu();
			this.Controls.Remove(this.listBox);
			this.listBox = null;
			this.make_listbox();
			this.Invalidate();
		}
		else if (this.phase == "question" || this.phase == "answer")
		{
			this.reset();
		}
	}
	#region 経過観察中
	/// <summary>
	/// Joins the frames into one GIF by saving each as a single GIF in memory and copying its
	/// blocks: the header and screen descriptor come from the first frame with its global table
	/// bits cleared, then a loop-count application extension; each frame gets a graphic control
	/// extension with delayTime and carries its own color table as a local table. A frame with
	/// neither table throws.
	/// </summary>
	public static void SaveAnimatedGif(string fileName, List<Bitmap> baseImages, ushort delayTime, ushort loopCount)
	{
		// FileStreamオブジェクトを作成する
		FileStream fs = new FileStream(fileName,
			FileMode.Create, FileAccess.Write, FileShare.None);
		// BinaryWriterオブジェクトを作成する
		BinaryWriter bw = new BinaryWriter(fs);

		MemoryStream ms = new MemoryStream();
		bool hasGCTable = false;
		int gcTableSize = 0;
		int count = baseImages.Count;
		for (int i = 0; i < count; i++)
		{
			baseImages[i].Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
			ms.Position = 0;
			if (i == 0)
			{
				bw.Write(ReadBytes(ms, 6));     //ヘッダ
			}
			else
			{
				ms.Position += 6;      //ヘッダを飛ばす
			}
			// Every frame's own logical screen descriptor tells whether it has a global table and
			// its size, since the palettes differ from frame to frame.
			byte[] temp = ReadBytes(ms, 7);
			// In the packed byte, bit 0x80 marks a global table and the low three bits n give
			// 2^(n+1) entries of 3 bytes; example n = 7 gives 256 entries, 768 bytes.
			if ((temp[4] & 0x80) != 0)
			{
				gcTableSize = temp[4] & 0x07;
				hasGCTable = true;
			}
			else
			{
				hasGCTable = false;
			}
			if (i == 0)
			{
				temp[4] = (byte)(temp[4] & 0x78);   //グローバルカラーテーブル無し
				bw.Write(temp);

				bw.Write(GetApplicationExtension(loopCount));
			}
			byte[] colorTable = null;
			if (hasGCTable)
			{
				colorTable = ReadBytes(ms, (int)Math.Pow(2, gcTableSize + 1) * 3);
			}
			bw.Write(GetGraphicControlExtension(delayTime));
			// When the saved frame already has an extension block, introduced by 0x21, it is
			// skipped so only the new one is written.
			if (ms.GetBuffer()[ms.Position] == 0x21)
			{
				ms.Position += 8;   //0x21 0xf9 0x04 0x01 0x32 0x32 0x32 0x00 を飛ばす
			}
			byte[] imageDescriptor = ReadBytes(ms, 10);
			// A frame's own local table takes the place of its global one, so that each frame
			// gets one table.
			if ((imageDescriptor[9] & 0x80) != 0)
			{
				gcTableSize = imageDescriptor[9] & 0x07;
				colorTable = ReadBytes(ms, (int)Math.Pow(2, gcTableSize + 1) * 3);
			}
			else if (!hasGCTable)
			{
				throw new Exception("Not found color table.");
			}
			// The image descriptor is marked as having a local table of the size in gcTableSize.
			imageDescriptor[9] = (byte)(imageDescriptor[9] | 0x80 | gcTableSize);
			bw.Write(imageDescriptor);
			bw.Write(colorTable);
			// Copies the image data up to, but not including, the saved frame's last byte, its
			// trailer.
			bw.Write(ReadBytes(ms, (int)(ms.Length - ms.Position - 1)));
			if (i == count - 1)
			{
				bw.Write((byte)0x3b);       //終端
			}
			ms.SetLength(0);
		}
		ms.Close();
		bw.Close();
		fs.Close();
	}

	/// <summary>
	/// Fills a new array of count bytes from the stream's current position, moving the position on.
	/// </summary>
	private static byte[] ReadBytes(MemoryStream ms, int count)
	{
		byte[] buff = new byte[count];
		ms.Read(buff, 0, count);
		return buff;
	}

	/// <summary>
	/// Returns a fixed 19-byte application extension block with loopCount's two bytes, in
	/// BitConverter order, at indices 16 and 17; SaveAnimatedGif's caller passes 0.
	/// </summary>
	private static byte[] GetApplicationExtension(ushort loopCount)
	{
		byte[] temp = new byte[] { 0x21, 0xff, 0x0b, 0x4e, 0x45, 0x54, 0x53, 0x43, 0x41, 0x50, 0x45, 0x32, 0x2e, 0x30, 0x03, 0x01, 0x00, 0x00, 0x00 };
		byte[] bytes = BitConverter.GetBytes(loopCount);
		temp[16] = bytes[0];
		temp[17] = bytes[1];
		temp[18] = 0x00;
		return temp;
	}

	/// <summary>
	/// Returns an 8-byte graphic control extension with delayTime's two bytes at indices 4 and 5;
	/// example 10 gives 10 and 0.
	/// </summary>
	private static byte[] GetGraphicControlExtension(ushort delayTime)
	{
		byte[] temp = new byte[] { 0x21, 0xf9, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };
		byte[] bytes = BitConverter.GetBytes(delayTime);
		temp[4] = bytes[0];
		temp[5] = bytes[1];
		return temp;
	}
	#endregion
	#region auto_mode
	private bool auto_mode = false;
	/// <summary>
	/// Starts the shared timer at its current interval; each tick in WM_TIMER then moves the quiz
	/// on.
	/// </summary>
	private void auto_mode_start()
	{
		this.timer.Start();
		this.Text += "(auto実行中)";
		this.auto_mode = true;
	}
	/// <summary>
	/// Stops the timer and takes the auto mark off the title: empty on the list, the file name in a
	/// session.
	/// </summary>
	private void auto_mode_stop()
	{
		this.timer.Stop();
		if (phase == "list_box")
		{
			Text = "";
		}
		else if (phase == "question" || phase == "answer")
		{
			this.Text = System.IO.Path.GetFileName(full_path);
		}
		this.auto_mode = false;
	}
	#endregion
	#region 実験
	private void test_init()
	{
		Global.oxMax = 10;
		Global.require_ooNum = 8;
		Global.require_ooNum_grave = 5;
		Global.problem_amount = 60;
		Global.rest_question = 10;

		Global.summon_file = ".\\summon.txt";

		Global.fontSize = 14;
		Global.fontName = "Microsoft Sans Serif";
		Global.backColor = Color.FromArgb(0x80, 0x80, 0x80);
		Global.backColor = ColorTranslator.FromHtml(ColorTranslator.ToHtml(Global.backColor));
		Global.fontColor = Color.FromArgb(0xff, 0xff, 0xff);
		Global.hilightColor = Color.FromArgb(0xff, 0x00, 0x00);

		Global.exclusive_files.Add("empty.txt");
		this.search_word_list = null;
	}
	private async Task unit_test()
	{
	}

	/// <summary>
	/// Measures the width of the whole string's character range with MeasureCharacterRanges, laid
	/// out in a box as wide as the form and one line high.
	/// </summary>
	float string_width_test(Graphics g, string temp)
	{
		SizeF size;
		size = new SizeF();
		size = g.MeasureString(temp, Global.font);
		StringFormat mFormat = new StringFormat();
		CharacterRange[] mStrRange =
		{
			new CharacterRange(0, temp.Length),
		};
		mFormat.SetMeasurableCharacterRanges(mStrRange);
		RectangleF temp3 = new RectangleF(0, 0, base.Width, size.Height);
		RectangleF temp4 = g.MeasureCharacterRanges(temp, Global.font, temp3, mFormat)[0].GetBounds(g);
		mFormat.Dispose();
		return temp4.Width;
	}

	/// <summary>
	/// Measures l + text + l minus ll, so what the measurement adds at the two ends cancels and
	/// pieces drawn side by side line up. Example: ll at 8 and lcatl at 30 give an advance of 22
	/// for cat.
	/// </summary>
	float string_width_test_2(Graphics g, string temp)
	{
		return this.string_width_test(g, "l" + temp + "l") - this.string_width_test(g, "ll");
	}

	private void shift_jis_test()
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		string[] lines = System.IO.File.ReadAllLines(".\\ansi.txt", Encoding.GetEncoding("Shift_JIS"));
		lines = Global.blocks_to_lines(Global.lines_to_data_block_list(lines));
		File.WriteAllLines(".\\ansi_save.txt", lines);
	}
	private void media_player_test()
	{
		var mediaPlayer = new MediaPlayer();
		mediaPlayer.AutoPlay = true;
		mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(System.IO.Path.GetFullPath(".\\mov_hts-samp001.mp4")));

		try
		{
			var compositor = new Windows.UI.Composition.Compositor();
		}
		catch (Exception)
		{
		}
	}
	#endregion
}
