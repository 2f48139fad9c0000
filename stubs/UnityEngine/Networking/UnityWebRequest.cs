// Stand-in for UnityEngine.Networking: a request is sent over HTTP by .NET's client; it is done once the answer
// (or the failure) has come, with the answer's text in its download handler and an error for a failure.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public string text { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        static readonly HttpClient s_Client = new HttpClient();
        readonly string m_Url;
        readonly string m_Method;
        Task m_Sending;

        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { m_Url = url; m_Method = method; }

        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => m_Sending != null && m_Sending.IsCompleted;
        public string error { get; private set; }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        /// <summary>
        /// A second call sends again here; Unity throws an InvalidOperationException once a request
        /// has been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            m_Sending = Send(op);
            return op;
        }

        async Task Send(UnityWebRequestAsyncOperation op)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(new HttpRequestMessage(new HttpMethod(m_Method), m_Url)))
                {
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    if (downloadHandler != null) downloadHandler.text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                error = "Cannot connect to destination host";
            }
            op.Complete();
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose also disposes the download handler by default.
        /// </summary>
        public void Dispose() { }
    }
}
