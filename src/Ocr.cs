/*
 * Converts image data between the forms used by System.Drawing, .NET streams and the Windows
 * Runtime imaging API. A file path or a System.Drawing bitmap becomes a MemoryStream, which
 * becomes an in-memory IRandomAccessStream, which is decoded into a SoftwareBitmap. The methods
 * share no state, and each output type is the next one's input.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

// OCR
    
public class Ocr
    {
#pragma warning disable CS8632
        public async Task<SoftwareBitmap?> irandomaccessstream_to_softwarebitmap(IRandomAccessStream stream)
        {
            // SoftwareBitmap に変換してみる
            var decoder = await BitmapDecoder.CreateAsync(stream);
            // Whatever format the decoder detects, the pixels come back as Bgra8 with
            // premultiplied alpha.
            return await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        }
#pragma warning restore CS8632

        /// <summary>
        /// Copies the whole buffer through ToArray, whatever the MemoryStream's current position.
        /// It stores and flushes before returning, so the returned stream holds every byte.
        /// </summary>
        public async Task<IRandomAccessStream> memorystream_to_irandomsaccesstream(MemoryStream memoryStream)
        {
            var ras = new InMemoryRandomAccessStream();
            var outputStream = ras.GetOutputStreamAt(0);

            // DataWriter の作成
            var dw = new DataWriter(outputStream);

            // OutputStream に streamData を書き込むタスクを作成し、バックグラウンドで開始
            var task = new Task(() =>
            {
                // DataWriter に bytes を書き込む
                dw.WriteBytes(memoryStream.ToArray());
            });
            task.Start();
            
            await task;
            await dw.StoreAsync();
            await outputStream.FlushAsync();

            return ras;
        }

        public MemoryStream path_to_memorystream(string path)
        {
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            stream.Close();

            return new MemoryStream(bytes);
        }

        public MemoryStream bitmap_to_memorystream(System.Drawing.Bitmap bitmap)
        {
            var ms = new MemoryStream();
            // After Save the stream's position is at its end, which does not matter to
            // memorystream_to_irandomsaccesstream because it copies through ToArray.
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return ms;
        }
    }
