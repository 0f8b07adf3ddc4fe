// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Sent as multipart/form-data.</summary>
    public class WWWForm
    {
        readonly List<(string name, HttpContent content, string fileName)> parts = new List<(string, HttpContent, string)>();

        public void AddField(string fieldName, string value) =>
            parts.Add((fieldName, new StringContent(value, Encoding.UTF8), null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            var c = new ByteArrayContent(contents);
            c.Headers.TryAddWithoutValidation("Content-Type", mimeType);
            parts.Add((fieldName, c, fileName));
        }

        /// <summary>
        /// Always builds a multipart/form-data body, even when only text fields were added, whereas
        /// Unity's WWWForm sends a URL-encoded body unless binary data was added.
        /// </summary>
        internal HttpContent ToContent()
        {
            var m = new MultipartFormDataContent();
            foreach (var (name, content, fileName) in parts)
            {
                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"" + name + "\"",
                    FileName = fileName == null ? null : "\"" + fileName + "\"",
                };
                m.Add(content);
            }
            return m;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        /// <summary>data decoded as UTF-8.</summary>
        public string text => Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>
    /// Real HTTP through one HttpClient. SendWebRequest starts the request as a Task; the returned
    /// operation is done when it ends. A failure leaves downloadHandler empty (an HTTP error keeps
    /// its body) and sets result; nothing throws.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has DataProcessingError, which this stub lacks.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        // No proxy: the program only talks to its own file server.
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        string url, method;
        WWWForm form;
        Task task;
        CancellationTokenSource cancel;

        /// <summary>Seconds; 0 waits forever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public Result result { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, method = "GET" };
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { url = uri, method = "POST", form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns a new operation on the same task, whereas Unity throws when a
            // request is sent twice.
            if (task == null)
            {
                cancel = new CancellationTokenSource();
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                task = Task.Run(Run);
            }
            return new UnityWebRequestAsyncOperation { task = task };
        }

        async Task Run()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (form != null) message.Content = form.ToContent();
                using var response = await client.SendAsync(message, cancel.Token);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                downloadHandler.data = new byte[0];
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
            if (task != null && !task.IsCompleted) cancel.Cancel();
        }
    }
}
