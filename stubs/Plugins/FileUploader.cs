// Stand-in for the Plugin.FileUploader plug-in (a background file upload): a real multipart POST
// over HttpClient that raises progress as the file's bytes are sent, then completed (2xx reply) or
// error (any other reply, or an exception) with the reply's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader
{
    /// <summary>
    /// Entry point of the file uploader plug-in.
    /// </summary>
    public static class CrossFileUploader
    {
        /// <summary>
        /// The one uploader; its events are shared by every upload.
        /// </summary>
        public static IFileUploader Current { get; } = new HttpFileUploader();
    }

    /// <summary>
    /// Uploads over one shared HttpClient.
    /// </summary>
    internal class HttpFileUploader : IFileUploader
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        public event EventHandler<FileUploadProgress> FileUploadProgress;

        public event EventHandler<FileUploadResponse> FileUploadCompleted;

        public event EventHandler<FileUploadResponse> FileUploadError;

        public Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem item,
            IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null,
            string boundary = null)
        {
            return Task.Run(() => UploadAsync(url, item, headers, parameters, boundary));
        }

        private async Task<FileUploadResponse> UploadAsync(string url, FilePathItem item,
            IDictionary<string, string> headers, IDictionary<string, string> parameters, string boundary)
        {
            FileUploadResponse response;
            bool success;

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                using (var content = string.IsNullOrEmpty(boundary)
                           ? new MultipartFormDataContent()
                           : new MultipartFormDataContent(boundary))
                {
                    foreach (var parameter in parameters ?? new Dictionary<string, string>())
                        content.Add(new StringContent(parameter.Value ?? string.Empty), parameter.Key);

                    var file = new ProgressFileContent(item.Path,
                        percentage => FileUploadProgress?.Invoke(this, new FileUploadProgress(percentage)));
                    file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    content.Add(file, item.FieldName, Path.GetFileName(item.Path));
                    request.Content = content;

                    foreach (var header in headers ?? new Dictionary<string, string>())
                    {
                        if (!string.IsNullOrEmpty(header.Value))
                            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (var reply = await Client.SendAsync(request).ConfigureAwait(false))
                    {
                        response = new FileUploadResponse(await reply.Content.ReadAsStringAsync().ConfigureAwait(false));
                        success = reply.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                response = new FileUploadResponse(e.Message);
                success = false;
            }

            (success ? FileUploadCompleted : FileUploadError)?.Invoke(this, response);
            return response;
        }

        /// <summary>
        /// A file's bytes as HTTP content, reporting the percentage sent after each chunk (and 100
        /// for an empty file).
        /// </summary>
        private class ProgressFileContent : HttpContent
        {
            private const int ChunkSize = 64 * 1024;

            private readonly string _path;

            private readonly Action<double> _progress;

            public ProgressFileContent(string path, Action<double> progress)
            {
                _path = path;
                _progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                using (var file = File.OpenRead(_path))
                {
                    var buffer = new byte[ChunkSize];
                    long sent = 0;
                    int read;

                    while ((read = await file.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                        sent += read;
                        _progress(sent * 100.0 / file.Length);
                    }

                    if (file.Length == 0)
                        _progress(100);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = new FileInfo(_path).Length;
                return true;
            }
        }
    }
}

namespace Plugin.FileUploader.Abstractions
{
    /// <summary>
    /// Uploads a file as multipart form data, reporting through its events.
    /// </summary>
    public interface IFileUploader
    {
        /// <summary>
        /// Raised as the file's bytes are sent.
        /// </summary>
        event EventHandler<FileUploadProgress> FileUploadProgress;

        /// <summary>
        /// Raised when the server answered with a success status; Message is the reply's text.
        /// </summary>
        event EventHandler<FileUploadResponse> FileUploadCompleted;

        /// <summary>
        /// Raised when the upload failed; Message is the reply's text or the exception's message.
        /// </summary>
        event EventHandler<FileUploadResponse> FileUploadError;

        /// <summary>
        /// POSTs the file to url under the item's field name, with the headers (those with a value)
        /// and the form parameters given. Completes after the completed or error event is raised.
        /// </summary>
        Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem item,
            IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null,
            string boundary = null);
    }

    /// <summary>
    /// A file to upload and the form field it goes under.
    /// </summary>
    public class FilePathItem
    {
        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }

        public string FieldName { get; }

        public string Path { get; }
    }

    /// <summary>
    /// The outcome of an upload.
    /// </summary>
    public class FileUploadResponse
    {
        public FileUploadResponse(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The reply's text, or the error's message.
        /// </summary>
        public string Message { get; }
    }

    /// <summary>
    /// How far an upload has got.
    /// </summary>
    public class FileUploadProgress
    {
        public FileUploadProgress(double percentage)
        {
            Percentage = percentage;
        }

        /// <summary>
        /// The part of the file sent, from 0 to 100.
        /// </summary>
        public double Percentage { get; }
    }
}
