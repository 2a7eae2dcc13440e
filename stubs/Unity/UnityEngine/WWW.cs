// Stand-in for Unity's WWW and WWWForm: real HTTP, answered before the constructor returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text { get; private set; } = "";

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                {
                    request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            try
            {
                var response = client.Send(request);
                text = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8).ReadToEnd();
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
            }
            isDone = true;
        }
    }

    /// <summary>Builds a multipart/form-data body; each read of headers gives a new dictionary.</summary>
    public class WWWForm
    {
        readonly string boundary = "--form" + Guid.NewGuid().ToString("N");
        readonly MemoryStream body = new MemoryStream();

        /// <summary>
        /// The body is always declared as multipart/form-data, even when only AddField was called,
        /// where Unity's WWWForm sends application/x-www-form-urlencoded until binary data is
        /// added.
        /// </summary>
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "multipart/form-data; boundary=" + boundary };

        public byte[] data
        {
            get
            {
                var end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                var all = new MemoryStream();
                body.WriteTo(all);
                all.Write(end, 0, end.Length);
                return all.ToArray();
            }
        }

        public void AddField(string fieldName, string value) =>
            Part("form-data; name=\"" + fieldName + "\"", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(value));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream") =>
            Part("form-data; name=\"" + fieldName + "\"; filename=\"" + fileName + "\"", mimeType, contents);

        void Part(string disposition, string contentType, byte[] contents)
        {
            var head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: " + disposition + "\r\nContent-Type: " + contentType + "\r\n\r\n");
            body.Write(head, 0, head.Length);
            body.Write(contents, 0, contents.Length);
            body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
        }
    }
}
