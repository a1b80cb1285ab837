// Stand-in for the engine's web requests: GET over HttpClient, with texture sizes read from the image headers.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal static readonly HttpClient client = new HttpClient();
        private readonly string url;

        internal UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, new DownloadHandler());

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        /// <summary>
        /// Each call starts a new GET here; Unity throws if a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Run() };

        private async Task Run()
        {
            try
            {
                using var response = await client.GetAsync(url).ConfigureAwait(false);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                    result = Result.Success;
                else
                {
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        internal byte[] data = Array.Empty<byte>();

        public string text => Encoding.UTF8.GetString(data);
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string url) => new UnityWebRequest(url, new DownloadHandlerTexture());
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            // Only the size is read from the bytes and no pixels are decoded; Unity loads the
            // whole image into the texture.
            var (width, height) = Size(www.downloadHandler.data);
            return new Texture2D(width, height);
        }

        /// <summary>
        /// Width and height from a PNG or JPEG header, the formats the engine decodes; 0x0 when unreadable.
        /// </summary>
        private static (int, int) Size(byte[] b)
        {
            var s = b.AsSpan();
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return (BinaryPrimitives.ReadInt32BigEndian(s[16..]), BinaryPrimitives.ReadInt32BigEndian(s[20..]));
            for (var i = 2; b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 <= b.Length && b[i] == 0xFF;)
            {
                var marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return (BinaryPrimitives.ReadUInt16BigEndian(s[(i + 7)..]), BinaryPrimitives.ReadUInt16BigEndian(s[(i + 5)..]));
                i += 2 + BinaryPrimitives.ReadUInt16BigEndian(s[(i + 2)..]);
            }
            return (0, 0);
        }
    }
}
