// Stand-in for the Windows Runtime streams (Windows.Storage.Streams), which exist only on Windows:
// an in-memory random-access stream, its output stream and a DataWriter that really carry the bytes.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage.Streams
{
	public interface IRandomAccessStream
	{
	}

	public interface IOutputStream
	{
		Task<bool> FlushAsync();
	}

	public class InMemoryRandomAccessStream : IRandomAccessStream
	{
		internal readonly MemoryStream data = new MemoryStream();

		public IOutputStream GetOutputStreamAt(ulong position)
		{
			return new OutputStream { data = this.data, position = (long)position };
		}
	}

	class OutputStream : IOutputStream
	{
		internal MemoryStream data;
		internal long position;

		public Task<bool> FlushAsync()
		{
			this.data.Flush();
			return Task.FromResult(true);
		}
	}

	public class DataWriter
	{
		readonly OutputStream target;
		readonly MemoryStream buffer = new MemoryStream();

		public DataWriter(IOutputStream stream)
		{
			this.target = (OutputStream)stream;
		}

		public void WriteBytes(byte[] value)
		{
			this.buffer.Write(value, 0, value.Length);
		}

		// 書きためたバイト列を出力ストリームの位置に書き込む
		public Task<uint> StoreAsync()
		{
			uint count = (uint)this.buffer.Length;
			this.target.data.Position = this.target.position;
			this.buffer.WriteTo(this.target.data);
			this.target.position += count;
			this.buffer.SetLength(0);
			return Task.FromResult(count);
		}
	}
}
