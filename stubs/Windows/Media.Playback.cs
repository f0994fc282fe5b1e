// Stand-in for the Windows media player (Windows.Media.Playback, Windows.Media.Core), which exists
// only on Windows; these machines have no sound device either, so nothing is played: Play writes
// one line naming the file to standard error.
using System;

namespace Windows.Media.Core
{
	public class MediaSource
	{
		internal Uri uri;

		public static MediaSource CreateFromUri(Uri uri)
		{
			return new MediaSource { uri = uri };
		}
	}
}

namespace Windows.Media.Playback
{
	public class MediaPlayer : IDisposable
	{
		public Windows.Media.Core.MediaSource Source { get; set; }
		public bool AutoPlay { get; set; }

		public void Play()
		{
			Console.Error.WriteLine("MediaPlayer: play " + this.Source.uri.LocalPath);
		}

		public void Dispose()
		{
		}
	}
}
