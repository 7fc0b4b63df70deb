// Stand-in of the Unity engine: WWW, WWWForm and UnityWebRequest over HttpClient (file:// read from disk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        long received, length;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form) { Task.Run(() => Fetch(url, form)); }

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    string path = url.Substring("file://".Length);
                    if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
                    else m_error = "Couldn't open file " + path;
                    return;
                }
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    length = response.Content.Headers.ContentLength ?? 0;
                    var data = new MemoryStream();
                    var stream = await response.Content.ReadAsStreamAsync();
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        received += n;
                    }
                    m_bytes = data.ToArray();
                    if ((int)response.StatusCode >= 400) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1 : length > 0 ? (float)received / length : 0; } }
        public string error { get { return done ? m_error : null; } }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8);
                t.LoadImage(m_bytes);
                return t;
            }
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose aborts a running download and
        /// frees the object.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal WWW www;
        public string text { get { return www.text; } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        string url;
        WWWForm form;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Post(string url, WWWForm formData) { return new UnityWebRequest { url = url, form = formData }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var www = new WWW(url, form);
            downloadHandler.www = www;
            return new UnityWebRequestAsyncOperation { done = () => www.isDone };
        }

        public string error { get { return downloadHandler.www?.error; } }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// No members in this stub; Unity's SceneManager offers scene loading, such as LoadScene.
    /// </summary>
    public static class SceneManager { }
}
