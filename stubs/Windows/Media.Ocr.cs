// Stand-in for Windows OCR (Windows.Media.Ocr), which exists only on Windows: the work is handed
// on to tesseract (Debian's tesseract-ocr), whose TSV output gives each word with its box.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace Windows.Foundation
{
	public struct Rect
	{
		public double X, Y, Width, Height;
	}
}

namespace Windows.Media.Ocr
{
	public class OcrWord
	{
		public string Text;
		public Rect BoundingRect;
	}

	public class OcrLine
	{
		public List<OcrWord> Words = new List<OcrWord>();
	}

	public class OcrResult
	{
		public string Text;
		public List<OcrLine> Lines = new List<OcrLine>();
	}

	public class OcrEngine
	{
		public static OcrEngine TryCreateFromUserProfileLanguages()
		{
			return new OcrEngine();
		}

		/// <summary>
		/// Runs tesseract in its sparse-text mode (--psm 11) on the bitmap and groups the words by
		/// their block, paragraph and line numbers; boxes are in the bitmap's pixels.
		/// </summary>
		public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
		{
			return Task.Run(() =>
			{
				string png = Path.GetTempFileName() + ".png";
				bitmap.bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				var info = new ProcessStartInfo("tesseract", "\"" + png + "\" stdout --psm 11 tsv")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					StandardOutputEncoding = Encoding.UTF8,
				};
				string tsv;
				using (var process = Process.Start(info))
				{
					process.ErrorDataReceived += (sender, e) => { };
					process.BeginErrorReadLine();
					tsv = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}
				File.Delete(png);

				var result = new OcrResult();
				var lines = new Dictionary<string, OcrLine>();
				foreach (string row in tsv.Split('\n').Skip(1))
				{
					// level page block par line word left top width height conf text
					string[] f = row.TrimEnd('\r').Split('\t');
					if (f.Length < 12 || f[0] != "5" || f[11].Trim() == "") continue;
					string key = f[2] + "." + f[3] + "." + f[4];
					if (!lines.ContainsKey(key))
					{
						lines[key] = new OcrLine();
						result.Lines.Add(lines[key]);
					}
					lines[key].Words.Add(new OcrWord
					{
						Text = f[11],
						BoundingRect = new Rect { X = int.Parse(f[6]), Y = int.Parse(f[7]), Width = int.Parse(f[8]), Height = int.Parse(f[9]) },
					});
				}
				result.Text = string.Join("\r\n", result.Lines.Select(l => string.Join(" ", l.Words.Select(w => w.Text))));
				return result;
			});
		}
	}
}
