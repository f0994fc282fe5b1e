/*
 * Checks images and sound on cards: SaveAnimatedGif keeps each frame's colours, an image card
 * draws both its PNG and its GIF, the card's word found in an image by OCR is painted in
 * hilightColor and the marked copy cached for later runs, and a sound card's file reaches the
 * player, which writes its path to standard error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

public class MediaTests
{
	public static Bitmap Filled(Color color, int width = 40, int height = 30)
	{
		var bitmap = new Bitmap(width, height);
		using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
		return bitmap;
	}

	/// <summary>Black text in a large plain font on white, as OCR reads it best.</summary>
	public static Bitmap Text(string text)
	{
		var bitmap = new Bitmap(1600, 120);
		using (var g = Graphics.FromImage(bitmap))
		using (var font = new Font(FontFamily.GenericSansSerif, 40))
		{
			g.Clear(Color.White);
			g.DrawString(text, font, Brushes.Black, 20, 20);
		}
		return bitmap;
	}

	/// <summary>GIF palettes keep 5 bits a channel, so colours are compared within 8.</summary>
	static bool Near(Color a, Color b) => Math.Abs(a.R - b.R) <= 8 && Math.Abs(a.G - b.G) <= 8 && Math.Abs(a.B - b.B) <= 8;

	/// <summary>
	/// Samples every other pixel in each direction across the whole bitmap, a quarter of the
	/// GetPixel calls.
	/// </summary>
	static bool Shows(Bitmap bitmap, Color color) =>
		Enumerable.Range(0, bitmap.Width / 2).Any(x => Enumerable.Range(0, bitmap.Height / 2).Any(y => Near(bitmap.GetPixel(x * 2, y * 2), color)));

	[Fact]
	public void SaveAnimatedGif_writes_every_frame_with_its_own_colours()
	{
		using (var app = new App())
		{
			var frames = new List<Bitmap> { Filled(Color.Red), Filled(Color.Lime), Filled(Color.Blue) };
			using (var g = Graphics.FromImage(frames[2]))
			{
				// A strip of 20 different colours at x 0 to 39, y 20 to 29 in the third frame, so
				// the frames do not share one palette; pixel (5,5) stays blue.
				for (int i = 0; i < 20; i++) g.FillRectangle(new SolidBrush(Color.FromArgb(i * 12, 0, 255 - i)), i * 2, 20, 2, 10);
			}
			Form1.SaveAnimatedGif(Path.Combine(app.Dir, "a.gif"), frames, 10, 0);
			using (var gif = new Bitmap(Path.Combine(app.Dir, "a.gif")))
			{
				Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
				Assert.Equal(new Size(40, 30), gif.Size);
				var colours = new[] { Color.Red, Color.Lime, Color.Blue };
				for (int i = 0; i < 3; i++)
				{
					gif.SelectActiveFrame(FrameDimension.Time, i);
					Assert.True(Near(colours[i], gif.GetPixel(5, 5)));
				}
			}
		}
	}

	[Fact]
	public void An_image_card_draws_its_png_and_gif()
	{
		using (var app = new App(("a.txt", "@pic\nx.png\ny.gif.\nanswer.\n\n")))
		{
			Directory.CreateDirectory(Path.Combine(app.Dir, "image"));
			Filled(Color.Red).Save(Path.Combine(app.Dir, "image", "x.png"), ImageFormat.Png);
			Form1.SaveAnimatedGif(Path.Combine(app.Dir, "image", "y.gif"), new List<Bitmap> { Filled(Color.Blue), Filled(Color.Lime) }, 10, 0);
			app.Start();
			app.Open("a.txt");
			var shown = app.Render();
			// Both images appear in the render: red from x.png and blue from the GIF's first
			// frame.
			Assert.True(Shows(shown, Color.Red));
			Assert.True(Shows(shown, Color.Blue));
		}
	}

	[Fact]
	public void The_word_in_an_image_is_highlighted_through_OCR_and_the_copy_cached()
	{
		using (var app = new App(("a.txt", "ELEPHANT\nx.png.\nanswer.\n\n")))
		{
			Directory.CreateDirectory(Path.Combine(app.Dir, "image"));
			Text("big ELEPHANT here").Save(Path.Combine(app.Dir, "image", "x.png"), ImageFormat.Png);
			app.Start();
			app.Open("a.txt");
			app.Form.Refresh();
			// OCR runs in the background; the state is keyed by the image name with the word
			// before the extension, and the form is repainted once it reads complete.
			App.WaitFor(() => Global.ocr_state_dict.TryGetValue("x.ELEPHANT.png", out var state) && state == "complete");
			app.Form.Refresh();
			var rect = Global.rect_list.Single();
			using (var cached = new Bitmap(Path.Combine(app.Dir, "cache", "x.ELEPHANT.png")))
			{
				Assert.Equal(Global.hilightColor.ToArgb(), cached.GetPixel(rect.X + rect.Width / 2, rect.Y + rect.Height / 2).ToArgb());
				// The box lies after "big " in the 1600-pixel-wide image, between x 80 and 300.
				Assert.InRange(rect.X, 80, 300);
			}

			// 次からはキャッシュを使い、OCR しない
			app.Close();
			app.Start();
			app.Open("a.txt");
			Assert.True(Shows(app.Render(), Global.hilightColor));
			// On the second run the highlight comes from cache/x.ELEPHANT.png and no OCR starts,
			// so the state table stays empty.
			Assert.Empty(Global.ocr_state_dict);

			// 他のプログラムが開いている画像も読める
			var path = Path.Combine(app.Dir, "image", "x.png");
			// The image is held open with FileShare.Read, and path_to_memorystream still returns
			// its exact bytes.
			using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Assert.Equal(File.ReadAllBytes(path), new Ocr().path_to_memorystream(path).ToArray());
			}
		}
	}

	[Fact]
	public void A_sound_card_plays_its_file()
	{
		using (var app = new App(("a.txt", "bell\nring.\ns.mp3.\n\n")))
		{
			app.Write("sound/s.mp3", "ID3");
			var error = Console.Error;
			var played = new StringWriter();
			// Console.Error is swapped for a StringWriter to catch the line Play writes; the
			// finally block puts it back.
			Console.SetError(played);
			try
			{
				app.Start();
				app.Open("a.txt");
				app.Key(System.Windows.Forms.Keys.X);
				app.Render();
			}
			finally
			{
				Console.SetError(error);
			}
			Assert.Contains(Path.Combine(app.Dir, "sound", "s.mp3"), played.ToString());
		}
	}
}
