// Stand-in for the Unity engine's networking: WWW and UnityWebRequest over HttpClient, and file://
// URLs read from disk. Transfers run in the background; a coroutine that yields one resumes when done.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One download, with the status, bytes and progress that both request types report.
    /// </summary>
    internal sealed class Transfer
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = Trusted });
        volatile bool finished;
        long received;
        long length = -1;
        public long responseCode;
        public string reason;
        public string error;
        public byte[] data = new byte[0];

        public Transfer(string url, string method, byte[] body)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Run(url, method, body);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                finished = true;
            });
        }

        public bool done
        {
            get { return finished; }
        }

        public float progress
        {
            get { return finished ? 1f : length > 0 ? (float)received / length : 0f; }
        }

        /// <summary>
        /// The system's check, or else a chain to one of Engine.trustedCertificates; the name must
        /// match either way.
        /// </summary>
        static bool Trusted(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
            {
                return errors == SslPolicyErrors.None;
            }
            using (X509Chain device = new X509Chain())
            {
                device.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                device.ChainPolicy.CustomTrustStore.AddRange(Engine.trustedCertificates);
                device.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return device.Build(certificate);
            }
        }

        public string HttpError()
        {
            return responseCode >= 400 ? string.Format("HTTP/1.1 {0} {1}", responseCode, reason) : null;
        }

        async Task Run(string url, string method, byte[] body)
        {
            if (url.StartsWith("file://"))
            {
                data = File.ReadAllBytes(url.Substring("file://".Length));
                return;
            }
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                responseCode = (long)response.StatusCode;
                reason = response.ReasonPhrase;
                length = response.Content.Headers.ContentLength ?? -1;
                Stream stream = await response.Content.ReadAsStreamAsync();
                MemoryStream buffer = new MemoryStream();
                byte[] chunk = new byte[8192];
                int count;
                while ((count = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.Write(chunk, 0, count);
                    received += count;
                }
                data = buffer.ToArray();
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        internal Transfer transfer;
        byte[] body;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri, method = "GET" };
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest { url = uri, method = "PUT", body = Encoding.UTF8.GetBytes(bodyData) };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            transfer = new Transfer(url, method, body);
            downloadHandler.transfer = transfer;
            return new UnityWebRequestAsyncOperation { transfer = transfer };
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public bool isNetworkError
        {
            get { return transfer.done && transfer.error != null; }
        }

        public bool isHttpError
        {
            get { return transfer.done && transfer.responseCode >= 400; }
        }

        public long responseCode
        {
            get { return transfer.responseCode; }
        }

        public string error
        {
            get { return transfer.error ?? transfer.HttpError(); }
        }

        public float downloadProgress
        {
            get { return transfer == null ? 0f : transfer.progress; }
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Transfer transfer;

        public override bool isDone
        {
            get { return transfer.done; }
        }
    }

    public class DownloadHandler
    {
        internal Transfer transfer;

        public byte[] data
        {
            get { return transfer.data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return UnityWebRequest.Get(uri);
        }
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            return Texture2D.FromImage(www.downloadHandler.data);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return UnityWebRequest.Get(uri);
        }
    }

    public static class DownloadHandlerAssetBundle
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return AssetBundle.FromText(www.downloadHandler.text);
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The older download class; its error covers both failed connections and HTTP errors.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.Transfer transfer;

        public WWW(string url)
        {
            transfer = new Networking.Transfer(url, "GET", null);
        }

        public bool isDone
        {
            get { return transfer.done; }
        }

        public string error
        {
            get { return isDone ? transfer.error ?? transfer.HttpError() : null; }
        }

        public byte[] bytes
        {
            get { return transfer.data; }
        }

        public float progress
        {
            get { return transfer.progress; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public void Dispose()
        {
        }
    }
}
