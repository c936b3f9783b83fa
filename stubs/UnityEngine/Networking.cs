// Stands in for Unity's WWW and UnityEngine.Networking (UnityWebRequest, download handlers): real HTTP through HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    static class Http
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        // Runs a GET off the main thread; the frames keep running until it has ended (see Engine.BeginWork).
        internal static void Get(string url, Action<HttpResponseMessage, byte[]> done, Action<Exception> failed, Action finish)
        {
            var ctx = Engine.BeginWork();
            Task.Run(async () =>
            {
                try
                {
                    using (var resp = await Client.GetAsync(url))
                    {
                        var bytes = await resp.Content.ReadAsByteArrayAsync();
                        done(resp, bytes);
                    }
                }
                catch (Exception e) { failed(e); }
                finally { finish(); Engine.EndWork(ctx); }
            });
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        public string url { get; }
        public WWW(string url)
        {
            this.url = url;
            Http.Get(url,
                (resp, bytes) =>
                {
                    m_Bytes = bytes;
                    if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                },
                e => m_Error = e.InnerException?.Message ?? e.Message,
                () => m_Done = true);
        }
        public bool isDone => m_Done;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public override bool keepWaiting => !m_Done;
        /// <summary>
        /// Dispose does nothing here; in Unity it aborts a running download and frees the request.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public bool isDone { get; internal set; }
        public virtual byte[] data => m_Data;
        public virtual string text => Encoding.UTF8.GetString(data ?? new byte[0]);
        internal virtual void Receive(byte[] bytes) { m_Data = bytes; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        public DownloadHandlerFile(string path) { m_Path = path; }
        public override byte[] data => null;
        internal override void Receive(byte[] bytes)
        {
            var dir = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(m_Path, bytes);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET";
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // The request is always a GET, because the method property is never passed on; Unity
            // sends the request with whatever verb method holds.
            Http.Get(url,
                (resp, bytes) =>
                {
                    responseCode = (long)resp.StatusCode;
                    if (resp.IsSuccessStatusCode)
                    {
                        try { downloadHandler?.Receive(bytes); result = Result.Success; }
                        catch (Exception e) { result = Result.DataProcessingError; error = e.Message; }
                    }
                    else
                    {
                        downloadHandler?.Receive(bytes);
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                },
                e => { result = Result.ConnectionError; error = e.InnerException?.Message ?? e.Message; },
                () =>
                {
                    if (downloadHandler != null) downloadHandler.isDone = true;
                    isDone = true;
                    op.m_Done = true;
                });
            return op;
        }
        /// <summary>
        /// Dispose does nothing here, so a running request is not aborted; Unity releases the
        /// request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
