/*
 * Holds app-wide settings as static fields and the helpers that parse question files and match
 * search terms. These settings cover the font, colors, window geometry, OCR timing and search
 * options. lines_to_data_block_list turns a file's lines into data_block records: a word line,
 * question sentence lines, answer sentence lines and an ox line. blocks_to_lines writes them back
 * in the same order. word_in_str normalizes width and case, then tests each and/or/not term with
 * Contains2, which falls back to comparing sound codes built by string_to_codeList from alphabet
 * or katakana runs. The parser sets format_error and reads in_search to decide whether to show a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Windows.Storage.Streams;

using DrawingImage = System.Drawing.Image;

static class Global
{
    // 原点近くのox問題の行数
    public static int oxMax = 2;
    // Close周期、ox問題の数(全問題数ではない)
    public static int require_ooNum = 50;

    // 集中タブの場合
    public static int require_ooNum_grave = 500;
    public static int problem_amount = 500; // 1ファイル500問だからいいと思うよ

    public static string summon_file = "";

    public static int fontSize = 12;
    public static string fontName = "Impact";
    public static System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
    /// <summary>
    /// Built once from fontName, fontSize and fontStyle when the class is first initialized, so
    /// assigning those three fields later does not change this Font.
    /// </summary>
    public static Font font = new Font(fontName, fontSize, fontStyle);

    public static Color backColor = Color.Black;
    public static Color fontColor = Color.White;
    public static Color hilightColor = Color.Orange;
    public static Color hashtagColor = Color.SkyBlue;
    public static Color hoverColor = Color.FromArgb(32, 32, 32);


    /// <summary>
    /// Reset to false at the start of each lines_to_data_block_list call and set to true when a
    /// block fails to parse, so it reflects only the most recent parse.
    /// </summary>
    public static bool format_error = false;

    public static int rest_question; // まだ解いてない問題の数
    public static int Top;
    public static int Left;
    public static int Width;
    public static int Height;

    public static double xPos0;


    //  tabControl 関係
    public static int SelectedIndex = 0;
    public static string SelectedItem = "";

    // フォームの透明度
    public static int Opacity = 98;

    // OCR
    public static bool screen_shot_ocr = true;
    public static int auto_interval = 0;

    public static int caputure_interval = 1000; // ms
    public static int caputure_max = 300; // ms

    /// <summary>
    /// While true, a parse failure is reported only through format_error, with no message box.
    /// </summary>
    public static bool in_search = false;

    public static string edit_type_container = "";

    // 検索
    public static int minimum_keyword_length = 4;

    public static List<string> exclusive_files = new List<string>();
    public static int ct = 0;
    public static List<Rectangle> rect_list = new List<Rectangle>();
    public static Dictionary<string, string> ocr_state_dict = new Dictionary<string, string>();

    public static List<string> exclusive_keywords = new List<string>();


    /// <summary>
    /// Emits each block as its word line, then every question line, then every answer line, then
    /// the ox line, which is the order lines_to_data_block_list reads back. An empty list gives an
    /// empty array.
    /// </summary>
    public static string[] blocks_to_lines(List<data_block> blocks)
    {
        var block_lines = new List<string>();

        for (int i = 0; i < blocks.Count; i++)
        {
            block_lines.Add(blocks[i].word);
            for (int j = 0; j < blocks[i].questions.Count; j++)
            {
                block_lines.Add(blocks[i].questions[j]);
            }
            for (int j = 0; j < blocks[i].answers.Count; j++)
            {
                block_lines.Add(blocks[i].answers[j]);
            }
            block_lines.Add(blocks[i].ox);
        }
        return block_lines.ToArray();
    }

    /// <summary>
    /// Reads blocks one after another; the for loop's own i++ steps past each block's ox line onto
    /// the next word. Example: for ["cat","Q.","A.","o"], the word is cat, questions ["Q."],
    /// answers ["A."] and ox "o". If the last "o" is absent, ox becomes "" and the block is still
    /// kept.
    /// </summary>
    public static List<data_block> lines_to_data_block_list(string[] lines)
    {   
        var data_block_list = new List<data_block>();

        data_block block;
        int q; // count of lines used in the sentence() function.
        int index = 0;

        format_error = false;
        for (int i = 0; i < lines.Length; i++)
        {
            
            try
            {   
                block = new data_block();

                // A block's first line is the word; an empty word on the final line is treated as
                // a trailing blank line and ends parsing without error.
                block.word = lines[i];
                i++;
                if (i >= lines.Length && block.word == "")
                {
                    break;
                }
                else if (i >= lines.Length)
                {
                    // A non-empty word with no lines after it cannot hold questions or answers, so
                    // it is a format error.
                    throw new Exception();
                }
                
                (block.questions, q) = sentence(lines, i);
                i += q;
                if (i >= lines.Length)
                {
                    throw new Exception();
                }
                
                (block.answers, q) = sentence(lines, i);
                i += q;
                // The ox line is optional only for the last block, when the answer's closing line
                // is also the file's last line.
                if (i == lines.Length)
                {
                    block.ox = "";
                }
                else
                {
                    block.ox = lines[i];
                }
                block.calc_score();

                // Numbers blocks from 0 in file order; only blocks that parsed get a number.
                block.original_index = index;
                index++;
            }
            catch
            {
                // Any exception from this block stops parsing. Blocks parsed before it are still
                // returned, but the failing one is not, because the break skips the Add below.
                if (!in_search)
                {
                    MessageBox.Show("問題ファイルの形式にしたがってない部分があります");
                }
                
                format_error = true;
                break;
            }

            data_block_list.Add(block);
        }

        return data_block_list;
    }

    // 読みやすくするだけのための関数
    // 文をリストにして、lines 中で何行使ってるか教えてくれる
    public static (List<string>, int) sentence(string[] lines, int start)
    {
        var l = new List<string>();
        int q = 0;
        
        int i = start;
        for (; i < lines.Length; i++) {
            q ++;
            l.Add(lines[i]);

            if(lines[i].Length == 0)
            { continue; }
            else if(lines[i][lines[i].Length-1] == '.')
            { break; }

        }
        // The loop only reaches the end of the array when no line from start onward ends in '.',
        // so the caller's try block turns this into a format error.
        if (i == lines.Length) 
        { throw new Exception(); }


        return (l, q);
    }

    // 勉強に使うファイルのうち、現在開いているものがあるかを判定する
    public static bool notepad_exists(string filename)
    {
        // 起動して実行中の全てのnotepadプロセスを得ます
        Process[] ps = Process.GetProcessesByName("notepad");
        // notepadプロセスのタイトルを列挙します
        foreach (Process p in ps)
        {
            // filename is matched as a substring of each Notepad window title, so any open window
            // whose title contains it counts.
            if (p.MainWindowTitle.Contains(filename))
            {
                return true;
            }
        }
        return false;
    }


    // 文字列を解析するための関数

    // 英単語をローマ字表記へ変換
    public static string alphabet_word_to_code(string str, int fuzy_level)
    {
        if (str.Length <= 1)
        {
            return "";
        }

        var code = "";

        // A leading vowel is reduced to a single "a" marker, matching how katakana_word_to_code
        // treats a leading ア-row kana, so both codes start alike.
        if ("aiueo".Contains(str[0]))
        {
            code += "a";
            str = str.Substring(1);
        }
        // Endings ar/ir/ur/er become "a-", ed becomes d, es becomes s and a final y becomes i.
        // After each rewrite, any word shrunk to one character or less encodes as "".
        if (str.Length >= 2 && str.Substring(str.Length - 2) == "ar")
        {
            str = str.Substring(0, str.Length - 2) + "a-";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Length >= 2 && str.Substring(str.Length - 2) == "ir")
        {
            str = str.Substring(0, str.Length - 2) + "a-";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Substring(str.Length - 2) == "ur")
        {
            str = str.Substring(0, str.Length - 2) + "a-";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Length >= 2 && str.Substring(str.Length - 2) == "er")
        {
            str = str.Substring(0, str.Length - 2) + "a-";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Length >= 2 && str.Substring(str.Length - 2) == "ed")
        {
            str = str.Substring(0, str.Length - 2) + "d";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Length >= 2 && str.Substring(str.Length - 2) == "es")
        {
            str = str.Substring(0, str.Length - 2) + "s";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        if (str.Length >= 2 && str.Substring(str.Length - 1) == "y")
        {
            str = str.Substring(0, str.Length - 1) + "i";
        }
        if (str.Length <= 1)
        {
            return "";
        }
        // Each Replace works on the previous one's output, collapsing doubled letters and some
        // clusters to a single sound.
        str = str.Replace("ck", "k");
        str = str.Replace("th", "s");
        str = str.Replace("mn", "n");
        str = str.Replace("gg", "g");
        str = str.Replace("ll", "l");
        str = str.Replace("pp", "p");
        str = str.Replace("ss", "s");
        str = str.Replace("tt", "t");
        str = str.Replace("tion", "son");
        // phy or ph only at the start of the word becomes f, which the letter mapping below turns
        // into h.
        if (str.Length >= 3 && str.Substring(0, 3) == "phy")
        {
            str = "f" + str.Substring(3);
        }
        if (str.Length >= 2 && str.Substring(0, 2) == "ph")
        {
            str = "f" + str.Substring(2);
        }
        if (str.Length <= 1)
        {
            return "";
        }
        // At level 3, r-colored and long vowels become a vowel plus '-', vowel+y pairs become
        // vowel+i, aw/ow become o-, and ch, sh, ng and wh shrink to one consonant. This matches
        // katakana spellings, where ー marks length.
        if (fuzy_level >= 3)
        {
            str = str.Replace("ar", "a-");
            str = str.Replace("ir", "a-");
            str = str.Replace("ur", "a-");
            str = str.Replace("er", "a-");
            str = str.Replace("or", "a-");
            str = str.Replace("ee", "i-");
            str = str.Replace("oo", "u-");
            str = str.Replace("ay", "ai");
            str = str.Replace("uy", "ui");
            str = str.Replace("ey", "ei");
            str = str.Replace("oy", "oi");
            str = str.Replace("aw", "o-");
            str = str.Replace("ow", "o-");
            str = str.Replace("phy", "h");
            str = str.Replace("ph", "h");
            str = str.Replace("ch", "t");
            str = str.Replace("sh", "s");
            str = str.Replace("ng", "n");
            str = str.Replace("wh", "w");
            if (str.Length <= 1)
            {
                return "";
            }

        }



        // Each letter maps to one romaji consonant: c, q and x become k, f becomes h, v becomes b,
        // l becomes r and j becomes z. Vowels appear only at level 1 or below, and any other
        // character adds nothing.
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == 'b')
            {
                code += "b";
            }
            else if (str[i] == 'c')
            {
                code += "k";
            }
            else if (str[i] == 'd')
            {
                code += "d";
            }
            else if (str[i] == 'f')
            {
                code += "h";
            }
            else if (str[i] == 'g')
            {
                code += "g";
            }
            else if (str[i] == 'h')
            {
                code += "h";
            }
            else if (str[i] == 'j')
            {
                code += "z";
            }
            else if (str[i] == 'k')
            {
                code += "k";
            }
            else if (str[i] == 'l')
            {
                code += "r";
            }
            else if (str[i] == 'm')
            {
                code += "m";
            }
            else if (str[i] == 'n')
            {
                code += "n";
            }
            else if (str[i] == 'p')
            {
                code += "p";
            }
            else if (str[i] == 'q')
            {
                code += "k";
            }
            else if (str[i] == 'r')
            {
                code += "r";
            }
            else if (str[i] == 's')
            {
                code += "s";
            }
            else if (str[i] == 't')
            {
                code += "t";
            }
            else if (str[i] == 'v')
            {
                code += "b";
            }
            else if (str[i] == 'w')
            {
                code += "w";
            }
            else if (str[i] == 'x')
            {
                code += "k";
            }
            else if (str[i] == 'y')
            {
                code += "y";
            }
            else if (str[i] == 'z')
            {
                code += "z";
            }
            else if (str[i] == '-')
            {
                // At level 2 a '-' survives only as the last character, matching the same rule for
                // ー in katakana_word_to_code.
                if (fuzy_level == 2 && i != (str.Length - 1))
                {
                    continue;
                }
                
                code += "-";
            }
            else if (fuzy_level <= 1)
            {
                if (str[i] == 'a')
                {
                    code += "a";
                }
                else if (str[i] == 'e')
                {
                    code += "e";
                }
                else if (str[i] == 'i')
                {
                    code += "i";
                }
                else if (str[i] == 'o')
                {
                    code += "o";
                }
                else if (str[i] == 'u')
                {
                    code += "u";
                }
            }
        }
        return code;
    }

    // カタカナ単語をローマ字表記へ変換
    public static string katakana_word_to_code(string str, int fuzy_level)
    {
        var code = "";

        if ("アイウエオ".Contains(str[0]))
        {
            code += "a";
            str = str.Substring(1);
        }

        for (int i = 0; i < str.Length; i++)
        {
            if ("カキクケコ".Contains(str[i]))
            {
                code += "k";
            }
            else if ("サシスセソ".Contains(str[i]))
            {
                code += "s";
            }
            else if ("タチツテト".Contains(str[i]))
            {
                code += "t";
            }
            else if ("ナニヌネノ".Contains(str[i]))
            {
                code += "n";
            }
            else if ("ハヒフヘホ".Contains(str[i]))
            {
                code += "h";
            }
            else if ("マミムメモ".Contains(str[i]))
            {
                code += "m";
            }
            else if ("ヤユヨ".Contains(str[i]))
            {
                code += "y";
            }
            else if ("ラリルレロ".Contains(str[i]))
            {
                code += "r";
            }
            else if (str[i] == 'ワ')
            {
                code += "w";
            }
            else if (str[i] == 'ン')
            {
                code += "n";
            }
            else if ("ガギグゲゴ".Contains(str[i]))
            {
                code += "g";
            }
            else if ("ザジズゼゾ".Contains(str[i]))
            {
                code += "z";
            }
            else if ("ダヂヅデド".Contains(str[i]))
            {
                code += "d";
            }
            else if ("バビブベボ".Contains(str[i]))
            {
                code += "b";
            }
            else if ("パピプペポ".Contains(str[i]))
            {
                code += "p";
            }
            else if (str[i] == 'ー')
            {
                if (fuzy_level == 2 && i != (str.Length - 1))
                {
                    continue;
                }

                code += "-";
            }
            else if (fuzy_level <= 1)
            {
                if (str[i] == 'ァ')
                {
                    code += "a";
                }
                else if (str[i] == 'ィ')
                {
                    code += "i";
                }
                else if (str[i] == 'ゥ')
                {
                    code += "u";
                }
                else if (str[i] == 'ェ')
                {
                    code += "e";
                }
                else if (str[i] == 'ォ')
                {
                    code += "o";
                }
                else if (str[i] == 'ッ')
                {
                    code += "u";
                }
                else if (str[i] == 'ャ')
                {
                    code += "a";
                }
                else if (str[i] == 'ュ')
                {
                    code += "u";
                }
                else if (str[i] == 'ョ')
                {
                    code += "o";
                }
                else if (str[i] == 'ア')
                {
                    code += "a";
                }
                else if (str[i] == 'イ')
                {
                    code += "i";
                }
                else if (str[i] == 'ウ')
                {
                    code += "u";
                }
                else if (str[i] == 'エ')
                {
                    code += "e";
                }
                else if (str[i] == 'オ')
                {
                    code += "o";
                }
                else if (str[i] == 'ヴ')
                {
                    code += "v";
                }
            }
        }
        return code;
    }
    
    // 文字列をコードのリストにして返す
    public static List<string> string_to_codeList(string str, int fuzy_level)
    {
        var codeList = new List<string>();

        int count = 0;
        // Repeatedly takes the first same-script run from word_detector and cuts the string just
        // past it. Example: "a cat ネコ" at level 1 skips "a", then yields ["kat", "nk"].
        while (str.Length > 0)
        {
            count += 1;
            // Caps the work at 100 runs, so a long text yields at most 100 codes.
            if (count > 100)
            {
                break;
            }

            (var i, var detect_str) = word_detector(str);
            if (detect_str.Length == 0)
            {
                break;
            }
            else if (detect_str.Length == 1)
            {
                // A one-character run is discarded without a code, so single letters or kana never
                // take part in sound matching.
                str = str.Substring(i + 1);
                continue;
            }

            str = str.Substring(i + detect_str.Length);

            if (is_alphabet(detect_str[0]))
            {
                codeList.Add(alphabet_word_to_code(detect_str, fuzy_level));
            }
            else
            {
                codeList.Add(katakana_word_to_code(detect_str, fuzy_level));
            }
        }
        return codeList;
    }

    // 単語の先頭を見つける
    public static (int, string) word_detector(string str)
    {
        var word = "";
        int range_start = 0;

        string nowUsing = "";

        for (int i = 0; i < str.Length; i++)
        {

            if (is_katakana(str[i]))
            {
                if (nowUsing == "katakana" || nowUsing == "")
                {
                    if (nowUsing == "")
                    {
                        range_start = i;
                        nowUsing = "katakana";
                    }
                        
                    word = word + str[i];
                    continue;
                }

            }
            else if (is_alphabet(str[i]))
            {
                if (nowUsing == "alphabet" || nowUsing == "")
                {
                    if (nowUsing == "")
                    {
                        range_start = i;
                        nowUsing = "alphabet";
                    }
                        
                    word = word + str[i];
                    continue;
                }

            }

            if (nowUsing != "")
            {
                break;
            }
        }
        return (range_start, word);    
    }

    // アルファベットなら真を返す
    public static bool is_alphabet(char c)
    {
        // Only ASCII a to z count, so uppercase and full-width letters are false; word_in_str
        // converts width and case before this is used.
        if (c < 'a' || 'z' < c)
        {
            return false;
        }
        return true;
    }

    // カタカナなら真を返す
    public static bool is_katakana(char c)
    {
        // 半角カタカナは調査対象外
        var normalKatakana = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン"; 
        // The small kana ヮ is not listed, so it is not treated as katakana.
        var smallKatakana = "ァィゥェォッャュョ";
        var consonantKatakana = "ガギグゲゴザジズゼゾダヂヅデドバビブベボ";
        var plosiveKatakana = "パピプペポ";
        var foreignVowelKatakana = "ヴ";
        var foreignKatakana = 'ー';

        if (normalKatakana.Contains(c)) 
        { return true; }
        else if (smallKatakana.Contains(c))
        { return true; }
        else if (consonantKatakana.Contains(c))
        { return true; }
        else if (plosiveKatakana.Contains(c))
        { return true; }
        else if (foreignVowelKatakana.Contains(c))
        { return true; }
        else if (c == foreignKatakana)
        { return true; }
        return false;
    }

    // 検索


    // strにsearch_word_listの条件を満たしているかを判定する
    public static bool word_in_str(string str, List<(string, string)> search_word_list, bool fuzy=false)
    {
        if (search_word_list == null)
        { return true; }

        // Text and terms get the same width and case normalization, so full-width letters, digits,
        // symbols or capitals do not block a match.
        str = zenkakuABC123_to_hankaku(str);
        str = kigou_to_hankaku(str);
        str = str.ToLower();

        // andが前のやつ だからfalse返す
        // orが前のやつ だったらfalse
        // notが前のやつ だったらtrue 
        for (int i = search_word_list.Count-1; 0 <= i; i--)
        {
            var tuple = search_word_list[i];
            var choki = zenkakuABC123_to_hankaku(tuple.Item2);
            choki = kigou_to_hankaku(choki);
            choki = choki.ToLower();

            if (tuple.Item1 == "and")
            {
                if (!Contains2(str, choki, fuzy))
                { return false; }
            }
            else if (tuple.Item1 == "or")
            {
                if (Contains2(str, choki, fuzy))
                { return true; }
            }
            else if (tuple.Item1 == "not")
            {
                if (Contains2(str, choki, fuzy))
                { return false; }
            }
            
        }
        // 条件式の1つ目の判定についても実施
        {
            // Reads index 0, so a non-null list must have at least one pair.
            var choki = zenkakuABC123_to_hankaku(search_word_list[0].Item2);
            choki = kigou_to_hankaku(choki);
            choki = choki.ToLower();
            return Contains2(str, choki, fuzy);
        }
    }

    /// <summary>
    /// Tries a plain substring match first. After that, only a term made wholly of katakana or
    /// wholly of lowercase letters is compared by sound. The term must encode to exactly one code
    /// of two or more characters, and it matches only when that code equals the code of a whole run
    /// in str. Levels 2 and 3 run only when fuzy is set. Example: "カラー" does not match "color" at
    /// levels 1 or 2, but both give "kr-" at level 3.
    /// </summary>
    public static bool Contains2(string str, string Item2, bool fuzy = false)
    {

        if (str.Contains(Item2))
        { return true; }

        // カタカナかアルファベットを含んでなければスキップ
        bool is_katakanas = Item2.All(c => is_katakana(c));
        bool is_alphabets = Item2.All(c => is_alphabet(c));

        if (is_katakanas || is_alphabets)
        { }
        else
        { return false; }

            
        var codeList = string_to_codeList(str, 1);
        var choki_codeList = string_to_codeList(Item2, 1);
        // A one-character term yields no codes, and a term whose encoding shrank to "" or one
        // character is too vague, so both return false.
        if (choki_codeList.Count != 1)
        { return false; }
        else if (choki_codeList[0].Length <= 1)
        { return false; }
        else if (codeList.Contains(choki_codeList[0]))
        { return true; }

        // Without fuzy, only the level-1 codes, which keep vowels, are compared.
        if (!fuzy)
        { return false; }

            
        codeList = string_to_codeList(str, 2); 
        choki_codeList = string_to_codeList(Item2, 2);
        if (choki_codeList.Count != 1)
        { return false; }
        else if (choki_codeList[0].Length <= 1)
        { return false; }
        else if (codeList.Contains(choki_codeList[0]))
        { return true; }

        choki_codeList = string_to_codeList(Item2, 3);
        codeList = string_to_codeList(str, 3); 
        if (choki_codeList.Count != 1)
        { return false; }
        else if (choki_codeList[0].Length <= 1)
        { return false; }
        else if (codeList.Contains(choki_codeList[0]))
        { return true; }
        return false;
    }

    public static string zenkakuABC123_to_hankaku(string str)
    {
        var zenkakuABC123 = "１２３４５６７８９０ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚ";
        var hankakuABC123 = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        for (int i = 0; i < zenkakuABC123.Length; i++)
        {
            // Replaces each full-width digit or letter with the ASCII character at the same index,
            // so both strings must stay in matching order.
            if (str.IndexOf(zenkakuABC123[i]) != -1)
            { 
                str = str.Replace(zenkakuABC123[i], hankakuABC123[i]);
            }
        }
        return str;
    }

    public static string kigou_to_hankaku(string str)
    {
        // Maps by position to hankaku; the two strings must stay aligned one-to-one. The
        // long-vowel mark ー stays, as katakana sound matching needs it.
        var zenkaku     = "＝＋－＊×／÷（）［］＜＞！？｛｝、、，。．＃＄＾＠；：＿｜’‘”￥％＆　";
        var hankaku     = "=+-**//()[]<>!?{},,,..#$^@;:_|'`\"\\%& ";
        // Later replacements see earlier output. The full-width space becomes an ASCII space,
        // which also ends a run in word_detector.
        for (int i = 0; i < zenkaku.Length; i++)
        {
            if (str.IndexOf(zenkaku[i]) != -1)
            { 
                str = str.Replace(zenkaku[i], hankaku[i]);
            }
        }
        return str;
    }

}
