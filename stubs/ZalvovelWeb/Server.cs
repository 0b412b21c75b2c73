// Stand-in for the ZalvovelWeb server, whose Web API (zalvovel_agent/) MelnoRix.DataAccess calls.
// A small HttpListener program serving a data folder: catalog.json lists the stored files and the
// viewer; the files lie beside it as F<id><ext> (files) and D<id><ext> (documents).
// Usage: ZalvovelWeb <prefix, e.g. http://127.0.0.1:8085/> <data folder> [--redirect URL] [--client ID] [--user ID]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using MelnoRix.Entities;
using Newtonsoft.Json;

namespace ZalvovelWeb
{
    public class CatalogFile : FileData
    {
        public int PatientId;
        public int? EncounterId;
        public int? AppointmentId;
        public long? SeriesId;
    }

    public class Catalog
    {
        public string ViewerName;   // the name the viewer is given to the client
        public string ViewerFile;   // the viewer's file in the data folder
        public List<CatalogFile> Files = new List<CatalogFile>();
    }

    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataDir;
        private readonly string _redirect;
        private readonly int _clientId, _userId;
        private readonly object _lock = new object();

        public Server(string prefix, string dataDir, string redirect = null, int clientId = 0, int userId = 0)
        {
            var host = new Uri(prefix).Host;
            if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
                throw new ArgumentException("The server listens on loopback prefixes only: " + prefix);
            _listener.Prefixes.Add(prefix);
            _dataDir = dataDir;
            _redirect = redirect;
            _clientId = clientId;
            _userId = userId;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try { var context = _listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Handle(context)); }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private string CatalogPath => Path.Combine(_dataDir, "catalog.json");

        private Catalog ReadCatalog() => JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(CatalogPath));

        private string StoredPath(FileData file) => Path.Combine(_dataDir, (file.IsDocument ? "D" : "F") + file.Id + file.FileExt);

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (_redirect != null)
                {
                    response.StatusCode = (int)HttpStatusCode.Found;
                    response.RedirectLocation = _redirect;
                    return;
                }
                var auth = context.Request.Headers["Authorization"];
                if (auth != null && auth.StartsWith("ZalvovelWebAPIAuth "))
                    response.AddHeader("AuthData", _clientId + "\t" + _userId);
                var action = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (action.EndsWith("/zalvovel_agent/GetFile"))
                    GetFile(context.Request.QueryString["file"] ?? "", response);
                else if (action.EndsWith("/zalvovel_agent/GetDCMViewer"))
                    GetViewer(response);
                else if (action.EndsWith("/zalvovel_agent/GetBackupFiles") && context.Request.HttpMethod == "POST")
                    WriteJson(response, GetBackupFiles(JsonConvert.DeserializeObject<BackupParam>(new StreamReader(context.Request.InputStream).ReadToEnd())));
                else if (action.EndsWith("/zalvovel_agent/UploadFile") && context.Request.HttpMethod == "POST")
                    WriteJson(response, UploadFile(context.Request));
                else
                    response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { response.StatusCode = (int)HttpStatusCode.InternalServerError; } catch (InvalidOperationException) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }   // the client may have gone already
            }
        }

        private void GetFile(string file, HttpListenerResponse response)
        {
            CatalogFile entry = null;
            if (file.Length > 1 && (file[0] == 'F' || file[0] == 'D') && long.TryParse(file.Substring(1), out var id))
                lock (_lock)
                    entry = ReadCatalog().Files.FirstOrDefault(f => f.Id == id && f.IsDocument == (file[0] == 'D'));
            if (entry == null || !File.Exists(StoredPath(entry)))
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            WriteFile(response, StoredPath(entry));
        }

        private void GetViewer(HttpListenerResponse response)
        {
            Catalog catalog;
            lock (_lock)
                catalog = ReadCatalog();
            response.AddHeader("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = catalog.ViewerName }.ToString());
            WriteFile(response, Path.Combine(_dataDir, catalog.ViewerFile));
        }

        private static void WriteFile(HttpListenerResponse response, string path)
        {
            response.ContentType = "application/octet-stream";
            using (var stream = File.OpenRead(path))
            {
                response.ContentLength64 = stream.Length;
                stream.CopyTo(response.OutputStream);
            }
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private Dictionary<int, Dictionary<int, List<FileData>>> GetBackupFiles(BackupParam param)
        {
            var result = new Dictionary<int, Dictionary<int, List<FileData>>>();
            List<CatalogFile> files;
            lock (_lock)
                files = ReadCatalog().Files;
            foreach (var encounter in param.Files ?? new Dictionary<int, FileType[]>())
            {
                var ofEncounter = files.Where(f => f.EncounterId == encounter.Key).ToList();
                if (ofEncounter.Count == 0)
                    continue;
                if (!result.TryGetValue(ofEncounter[0].PatientId, out var encounters))
                    result[ofEncounter[0].PatientId] = encounters = new Dictionary<int, List<FileData>>();
                encounters[encounter.Key] = ofEncounter.Where(f => encounter.Value.Contains(f.FileType))
                    .Select(f => new FileData { Id = f.Id, FileType = f.FileType, IsDocument = f.IsDocument, FileExt = f.FileExt }).ToList();
            }
            return result;
        }

        private UploadFileResult UploadFile(HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            var parts = content.ReadAsMultipartAsync().Result.Contents;
            var filePart = parts.First(p => p.Headers.ContentDisposition.Name.Trim('"') == "File");
            var paramsPart = parts.First(p => p.Headers.ContentDisposition.Name.Trim('"') == "Params");
            var data = JsonConvert.DeserializeObject<UploadFileData>(paramsPart.ReadAsStringAsync().Result);
            var bytes = filePart.ReadAsByteArrayAsync().Result;
            lock (_lock)
            {
                var catalog = ReadCatalog();
                var entry = new CatalogFile
                {
                    Id = catalog.Files.Select(f => f.Id).DefaultIfEmpty(0).Max() + 1,
                    FileType = data.FileType,
                    FileExt = Path.GetExtension(filePart.Headers.ContentDisposition.FileName?.Trim('"') ?? ""),
                    SeriesId = data.SeriesId ?? (data.SeriesImage ? catalog.Files.Select(f => f.SeriesId ?? 0).DefaultIfEmpty(0).Max() + 1 : (long?)null)
                };
                if (data.LinkKind == LinkKind.Encounter)
                {
                    entry.EncounterId = data.LinkId;
                    entry.PatientId = catalog.Files.FirstOrDefault(f => f.EncounterId == data.LinkId)?.PatientId ?? 0;
                }
                else if (data.LinkKind == LinkKind.Patient)
                    entry.PatientId = data.LinkId ?? 0;
                else
                    entry.AppointmentId = data.LinkId;
                File.WriteAllBytes(StoredPath(entry), bytes);
                catalog.Files.Add(entry);
                File.WriteAllText(CatalogPath, JsonConvert.SerializeObject(catalog, Formatting.Indented));
                return new UploadFileResult { FileId = entry.Id, SeriesId = entry.SeriesId };
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ZalvovelWeb <prefix> <data folder> [--redirect URL] [--client ID] [--user ID]");
                return 2;
            }
            string Option(string name) { var i = Array.IndexOf(args, name); return i > 1 && i + 1 < args.Length ? args[i + 1] : null; }
            using (var server = new Server(args[0], args[1], Option("--redirect"), int.Parse(Option("--client") ?? "0"), int.Parse(Option("--user") ?? "0")))
            {
                server.Start();
                Console.WriteLine("ZalvovelWeb stand-in listening on " + args[0] + "; press Enter or Ctrl+C to stop");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
