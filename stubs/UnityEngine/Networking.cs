// Stand-in for UnityEngine.Networking (UnityWebRequest, DownloadHandler, UnityWebRequestAsyncOperation) and
// UnityEngine.WWWForm (Unity can't run here): a plain stand-in that makes real HTTP requests with
// System.Net.Http.HttpClient on a task; the operation is done once the response is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal class Field
        {
            internal string name;
            internal byte[] data;
            internal string fileName;
            internal string mimeType;
        }

        internal readonly List<Field> fields = new List<Field>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            fields.Add(new Field
            {
                name = fieldName,
                data = contents ?? new byte[0],
                fileName = fileName,
                mimeType = mimeType ?? "application/octet-stream"
            });
        }

        // A multipart/form-data body with one part per field (laid out as Unity's WWWForm does), built afresh for
        // each send.
        internal HttpContent ToContent()
        {
            string boundary = "stand-in-" + Guid.NewGuid().ToString("N");
            System.IO.MemoryStream body = new System.IO.MemoryStream();
            foreach (Field field in fields)
            {
                string disposition = "Content-Disposition: form-data; name=\"" + field.name + "\"";
                if (field.fileName != null) disposition += "; filename=\"" + field.fileName + "\"";
                Write(body, "--" + boundary + "\r\n" + disposition + "\r\nContent-Type: " + field.mimeType + "\r\n\r\n");
                body.Write(field.data, 0, field.data.Length);
                Write(body, "\r\n");
            }
            Write(body, "--" + boundary + "--\r\n");
            ByteArrayContent content = new ByteArrayContent(body.ToArray());
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return content;
        }

        private static void Write(System.IO.Stream stream, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        public byte[] data { get; internal set; }

        public string text
        {
            // This stub always decodes the data as UTF-8, unlike Unity, which takes the charset
            // from the response's Content-Type header and falls back to UTF-8 only when none is
            // given.
            get { return data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            this.task = task;
        }

        public override bool isDone
        {
            get { return task.IsCompleted; }
        }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly HttpMethod method;
        private readonly WWWForm form;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private UnityWebRequestAsyncOperation operation;

        private UnityWebRequest(string url, HttpMethod method, WWWForm form)
        {
            this.url = url;
            this.method = method;
            this.form = form;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, HttpMethod.Post, formData ?? new WWWForm());
        }

        public DownloadHandler downloadHandler { get; private set; }

        /// <summary>null until the request is done and on success; otherwise what went wrong.</summary>
        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            operation = new UnityWebRequestAsyncOperation(Task.Run(() => Run()));
            return operation;
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        // Runs on a worker thread; everything it sets is read by the game only after the task has completed.
        private async Task Run()
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, url))
                {
                    if (form != null) request.Content = form.ToContent();
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (responseCode >= 400)
                        {
                            isHttpError = true;
                            error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                responseCode = 0;
                error = e.Message;
            }
        }
    }
}
