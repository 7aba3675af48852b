// Stand-in for the Unity engine's WWW download and what it hands back: text, bytes, a Texture2D
// (from PNG bytes) and an AssetBundle (here the bundle's bytes are the text naming its scene).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public float progress { get; private set; }

        public WWW(string url) : this(url, null) { }

        // "file:///" + a path is read from disk; http:// goes through HttpClient (a form is POSTed).
        public WWW(string url, WWWForm form)
        {
            if (url.StartsWith("file:///"))
            {
                try { bytes = File.ReadAllBytes(url.Substring(8)); progress = 1; }
                catch (Exception e) { error = e.Message; }
                isDone = true;
            }
            else Task.Run(() => Load(url, form));
        }

        async Task Load(string url, WWWForm form)
        {
            try
            {
                using HttpClient client = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                long length = response.Content.Headers.ContentLength ?? 0;
                Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[8192];
                for (int n; (n = await stream.ReadAsync(buffer, cancel.Token)) > 0;)
                {
                    data.Write(buffer, 0, n);
                    if (length > 0) progress = (float)data.Length / length;
                }
                bytes = data.ToArray();
                progress = 1;
            }
            catch (Exception e) { error = e.Message; }
            isDone = true;
        }

        public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd();
        public Texture2D texture => new Texture2D(bytes);
        public AssetBundle assetBundle => AssetBundle.Load(bytes);

        public void Dispose() { cancel.Cancel(); }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class Texture2D : Object
    {
        readonly byte[] png;
        /// <summary>
        /// Width and height are read straight from the PNG header's IHDR fields at bytes 16 and 20;
        /// nothing is decoded.
        /// </summary>
        public int width => BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));
        public int height => BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
        internal Texture2D(byte[] png) { this.png = png; }
        /// <summary>
        /// Hands back the downloaded bytes unchanged, where Unity re-encodes the pixels.
        /// </summary>
        public byte[] EncodeToPNG() { return png; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // Rect, pivot and pixelsPerUnit are ignored here.
            return new Sprite { texture = texture };
        }
    }

    public class AssetBundle : Object
    {
        internal static List<AssetBundle> loaded = new List<AssetBundle>();
        internal string scene;

        internal static AssetBundle Load(byte[] bytes)
        {
            // Every call adds another entry, even for a bundle already loaded; Unity refuses to
            // load the same bundle twice.
            AssetBundle bundle = new AssetBundle { scene = Encoding.UTF8.GetString(bytes).Trim() };
            loaded.Add(bundle);
            return bundle;
        }
    }
}
