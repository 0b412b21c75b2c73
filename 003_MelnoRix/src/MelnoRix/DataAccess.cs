/*
 * Client for a web API whose actions live under zalvovel_agent/ on the server named in an
 * AccessParam. It streams stored files or the viewer package to a destination, and it sends GET or
 * POST calls whose JSON replies are read as typed objects. Each try builds its own HttpClient from
 * the current AccessParam, and replies write back into that same object, so later calls with it
 * use the new values. Every request method allows three tries, with each redirect using one up,
 * and then throws WebException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelnoRix.Entities;

namespace MelnoRix
{
    public class DataAccess
    {
        /// <summary>
        /// Адрес (без имени сервера) Web API ZalvovelWeb сервера
        /// </summary>
        private readonly static string BaseUrl = "zalvovel_agent/";

        /// <summary>
        /// Таймаут запроса
        /// </summary>
        private readonly static int HttpTimeout = 300000;

        /// <summary>
        /// Буфер для чтения/записи файлов
        /// </summary>
        private readonly static int DefaultCopyBufferSize = 81920;

        /// <summary>
        /// Максимальное количество переадресаций Web сервера
        /// </summary>
        private readonly static int MaxRedirectCount = 3;

        private static DataAccess _instance;
        /// <summary>
        /// The instance is created on first read and reused afterwards; the constructor stays
        /// public, so other instances can still be made.
        /// </summary>
        public static DataAccess Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DataAccess();
                return _instance;
            }
        }

        public DataAccess()
        {
            // SecurityProtocol is a process-wide static, so building any DataAccess sets the
            // protocols for every later HTTPS connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        private HttpClient CreateClient(AccessParam accessData)
        {
            // Automatic redirects are off so that a 302 reply reaches ProcessResponseRedirect
            // instead of being followed. Action paths are relative and resolve against ServerUrl
            // by standard URI rules, so a trailing slash on ServerUrl decides whether its last
            // segment is kept.
            var result = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(accessData.ServerUrl)
            };
            result.DefaultRequestHeaders.Clear();
            result.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            result.DefaultRequestHeaders.ConnectionClose = false;
            // The Authorization header is added only for a non-empty auth string, under the custom
            // scheme name with the string as its parameter.
            if (!string.IsNullOrEmpty(accessData.AuthString))
                result.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ZalvovelWebAPIAuth", accessData.AuthString);
            return result;
        }
        /// <summary>
        /// Перенареаление запросов к Web серверу в случае его недоступности
        /// </summary>
        /// <param name="response"></param>
        /// <param name="accessParam"></param>
        /// <returns>false - request re-processing</returns>
        private bool ProcessResponseRedirect(HttpResponseMessage response, AccessParam accessParam)
        {
            // Only 302 Found counts as a move; other 3xx codes go on to EnsureSuccessStatusCode in
            // the caller and throw there.
            if (response.StatusCode == HttpStatusCode.Found)
            {
                accessParam.ServerUrl = response.Headers.Location.AbsoluteUri;
                return false;
            }
            return true;
        }

        private Exception TaskException(Task task)
        {
            if (task.Status != TaskStatus.Faulted) return new TimeoutException("AuthenticateInternal");
            return task.Exception ?? new Exception("Unhandled exception");
        }

        private Exception ResponseException(HttpResponseMessage response, Exception taskException)
        {
            response.Content?.Dispose();
            return taskException ?? new HttpRequestException(string.IsNullOrEmpty(response.ReasonPhrase) ? "Server can’t be reached - " + response.StatusCode.ToString() : response.ReasonPhrase);
        }

        private void CheckAuthError(HttpResponseMessage response, AccessParam accessParam)
        {
            // The header's first value must be two tab-separated integers, client id first, so
            // "12\t34" sets ClientId 12 and UserId 34. Without the header nothing changes, and a
            // value lacking a tab or a number makes this throw. Callers run this before
            // EnsureSuccessStatusCode, so ids are taken even from an error reply.
            var authJson = response.Headers.FirstOrDefault(t => t.Key == "AuthData");
            if (authJson.Value == null) return;
            var arr = authJson.Value.FirstOrDefault().Split('\t');
            accessParam.ClientId = int.Parse(arr[0]);
            accessParam.UserId = int.Parse(arr[1]);
        }

        /// <summary>
        /// Copies one stored file into a caller-owned stream that is neither rewound nor closed
        /// here, and returns the bytes written. Document 42 asks for GetFile?file=D42.
        /// progressAction gets the Content-Length, or 0 when none is sent, under FileSize, then the
        /// running total under FileDownloaded after each chunk.
        /// </summary>
        public async Task<long> DownloadFileAsync(AccessParam accessParam, long id, bool isDocument, CancellationToken token, Stream destination, Action<ProgressKind, object> progressAction)
        {
            for (int i = 0; i < MaxRedirectCount; i++)
            {
                using (var client = CreateClient(accessParam))
                    using (var response = await client.GetAsync(BaseUrl + "GetFile?file=" + (isDocument ? "D" : "F") + id, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        if (ProcessResponseRedirect(response, accessParam) == false)
                            continue;
                        CheckAuthError(response, accessParam);
                        response.EnsureSuccessStatusCode();
                        long result = 0;
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            progressAction(ProgressKind.FileSize, response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : 0);
                            var buffer = new byte[DefaultCopyBufferSize];
                            int bytesRead;
                            while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                await destination.WriteAsync(buffer, 0, bytesRead, token);
                                result += bytesRead;
                                progressAction(ProgressKind.FileDownloaded, result);
                                token.ThrowIfCancellationRequested();
                            }
                        }
                        return result;
                    }
            }
            throw new WebException("To many redirects");
        }

        /// <summary>
        /// Saves the viewer package in destDir under the file name from the Content-Disposition
        /// header and returns its full path, replacing any file already there. Progress works as in
        /// DownloadFileAsync, but the running total is reported as DownloadViewer.
        /// </summary>
        public async Task<string> DownloadViewerAsync(AccessParam accessParam, CancellationToken token, string destDir, Action<ProgressKind, object> progressAction)
        {
            for (int i = 0; i < MaxRedirectCount; i++)
            {
                using (var client = CreateClient(accessParam))
                    using (var response = await client.GetAsync(BaseUrl + "GetDCMViewer", HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        if (ProcessResponseRedirect(response, accessParam) == false)
                            continue;
                        CheckAuthError(response, accessParam);
                        response.EnsureSuccessStatusCode();
                        long fileSize = 0;
                        // GetFileName drops any directory part of the sent name, and the check
                        // below refuses empty, "." and ".." names, so the file is written directly
                        // inside destDir.
                        var fileName = Path.GetFileName(response.Content.Headers.ContentDisposition.FileName);
                        if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                            throw new HttpRequestException("Invalid viewer file name");
                        var filePath = Path.Combine(destDir, fileName);
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var destination = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                            {
                                progressAction(ProgressKind.FileSize, response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : 0);
                                var buffer = new byte[DefaultCopyBufferSize];
                                int bytesRead;
                                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                                {
                                    await destination.WriteAsync(buffer, 0, bytesRead, token);
                                    fileSize += bytesRead;
                                    progressAction(ProgressKind.DownloadViewer, fileSize);
                                    token.ThrowIfCancellationRequested();
                                }
                            }
                        }
                        return filePath;
                    }
            }
            throw new WebException("To many redirects");
        }

        /// <summary>
        /// GETs the action and reads the JSON reply as T. One token source, started here, bounds
        /// all tries together to HttpTimeout, which is 300000 ms or five minutes. HttpClient's own
        /// per-request Timeout also applies, since CreateClient leaves it unchanged.
        /// </summary>
        private async Task<T> CallGetRequest<T>(string action, AccessParam accessParam)
        {
            int redirect = 0;
            using var tokenSource = new CancellationTokenSource(HttpTimeout);
            while (redirect < MaxRedirectCount)
            {
                redirect++;
                using (var client = CreateClient(accessParam))
                    using (var response = await client.GetAsync(BaseUrl + action, tokenSource.Token))
                    {
                        if (ProcessResponseRedirect(response, accessParam) == false)
                            continue;
                        CheckAuthError(response, accessParam);
                        response.EnsureSuccessStatusCode();
                        var json = response.Content.ReadAsAsync<T>();
                        // The body read is waited on for up to HttpTimeout more: a fault rethrows
                        // its AggregateException, and an unfinished read raises a TimeoutException
                        // carrying the action name.
                        json.Wait(HttpTimeout);
                        if (json.Status == TaskStatus.RanToCompletion) return json.Result;
                        if (json.Status == TaskStatus.Faulted) throw json.Exception ?? new Exception("Unhandled exception");
                        throw new TimeoutException(action);
                    }
            }
            throw new WebException("To many redirects");
        }

        /// <summary>
        /// POSTs data to the action and reads the JSON reply as T; an object that is not
        /// HttpContent is serialized to JSON again by PostAsJsonAsync on each try. This token
        /// source has no time limit, so only HttpClient's Timeout bounds each request.
        /// </summary>
        private async Task<T> CallPostRequest<T>(string action, AccessParam accessParam, object data)
        {
            int redirect = 0;
            var tokenSource = new CancellationTokenSource();
            // Posted content is consumed by the post, so every try posts a copy of its bytes
            var body = data is HttpContent ? await (data as HttpContent).ReadAsByteArrayAsync() : null;
            while (redirect < MaxRedirectCount)
            {
                redirect++;
                using (var client = CreateClient(accessParam))
                    using (var response = data is HttpContent ? await client.PostAsync(BaseUrl + action, CopyContent(data as HttpContent, body), tokenSource.Token) :
                        await client.PostAsJsonAsync(BaseUrl + action, data, tokenSource.Token))
                    {
                        if (ProcessResponseRedirect(response, accessParam) == false)
                            continue;
                        CheckAuthError(response, accessParam);
                        response.EnsureSuccessStatusCode();
                        var json = response.Content.ReadAsAsync<T>();
                        json.Wait(HttpTimeout);
                        if (json.Status == TaskStatus.RanToCompletion) return json.Result;
                        if (json.Status == TaskStatus.Faulted) throw json.Exception ?? new Exception("Unhandled exception");
                        throw new TimeoutException(action);
                    }
            }
            throw new WebException("To many redirects");
        }

        /// <summary>
        /// Wraps the buffered bytes in new content and copies every header of the original, such as
        /// a multipart Content-Type with its boundary, so the server parses the copy the same way.
        /// </summary>
        private static HttpContent CopyContent(HttpContent content, byte[] body)
        {
            var result = new ByteArrayContent(body);
            foreach (var header in content.Headers)
                result.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return result;
        }

        public Dictionary<int, Dictionary<int, List<Entities.FileData>>> GetBackupFiles(AccessParam accessParam, BackupParam param)
        {
            // nameof makes the method name the action path, so renaming this method changes the
            // endpoint it calls. Task.Result blocks and wraps any failure in an
            // AggregateException.
            var task = CallPostRequest<Dictionary<int, Dictionary<int, List<Entities.FileData>>>>(nameof(GetBackupFiles), accessParam, param);
            return task.Result;
        }

        public byte[] SerializeObject(object value)
        {
            // Null gives null; otherwise the result is compact UTF-8 JSON with null members left
            // out, so an object with A = 1 and B = null becomes {"A":1}.
            return value == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.None,
                            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        /// <summary>
        /// Posts a File part named with the bare file name and a Params part with uploadData as
        /// JSON. uploadData must not be null, because ByteArrayContent rejects the null that
        /// SerializeObject returns for it. CallPostRequest reads the stream to its end before
        /// sending, and disposing the multipart content also disposes the caller's stream.
        /// </summary>
        public UploadFileResult UploadFile(AccessParam accessParam, Stream stream, UploadFileData uploadData, string fileName)
        {
            using (var content = new MultipartFormDataContent())
            {
                var filePart = new StreamContent(stream);
                content.Add(filePart, "File", Path.GetFileName(fileName));
                content.Add(new ByteArrayContent(SerializeObject(uploadData)), "Params");
                var task = CallPostRequest<UploadFileResult>(nameof(UploadFile), accessParam, content);
                return task.Result;
            }
        }


    }

}
