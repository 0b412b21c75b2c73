/*
 * Tests DataAccess end to end against an in-process ZalvovelWeb Server on a loopback port, so each
 * call makes real HTTP requests. The constructor writes a catalog and stored files into a fresh
 * temp folder and starts one server on it; some tests start more servers, either on their own
 * folder or redirecting to the first. Every server goes into _servers, so Dispose stops them all
 * before the folder is deleted. Ids 1 to 4 are taken by the catalog, and the tests expect uploads
 * to get the next ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MelnoRix;
using MelnoRix.Entities;
using Newtonsoft.Json;
using Xunit;
using ZalvovelWeb;

namespace Tests
{
    // Runs DataAccess against the ZalvovelWeb stand-in, started in-process on 127.0.0.1
    public class DataAccessTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so parallel test classes never share stored files.
        /// </summary>
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "zalvovel-" + Guid.NewGuid().ToString("N"));
        private readonly List<Server> _servers = new List<Server>();
        private readonly string _url;
        private readonly DataAccess _access = new DataAccess();

        public DataAccessTests()
        {
            _url = StartServer(WriteData(_dataDir, "Viewer.html"));
        }

        public void Dispose()
        {
            // Servers are stopped before the folder goes, and the "bad" subfolder sits inside it,
            // so one delete cleans up both.
            _servers.ForEach(s => s.Dispose());
            Directory.Delete(_dataDir, true);
        }

        /// <summary>
        /// Stored names follow the catalog: documents as "D" + id + ext, other files as "F" + id +
        /// ext, and the viewer under ViewerFile while the client is told ViewerName.
        /// </summary>
        private static string WriteData(string dir, string viewerName)
        {
            Directory.CreateDirectory(dir);
            var catalog = new Catalog { ViewerName = viewerName, ViewerFile = "viewer.bin" };
            catalog.Files.Add(new CatalogFile { Id = 1, FileType = FileType.Study, FileExt = ".dcm", PatientId = 100, EncounterId = 10, SeriesId = 4 });
            catalog.Files.Add(new CatalogFile { Id = 2, IsDocument = true, FileType = FileType.Report, FileExt = ".txt", PatientId = 100, EncounterId = 10 });
            // File 3 is a worksheet, so GetBackupFiles leaves it out when only studies and reports
            // are asked for.
            catalog.Files.Add(new CatalogFile { Id = 3, FileType = FileType.Worksheet, FileExt = ".txt", PatientId = 100, EncounterId = 10 });
            catalog.Files.Add(new CatalogFile { Id = 4, FileType = FileType.Study, FileExt = ".dcm", PatientId = 200, EncounterId = 20 });
            File.WriteAllText(Path.Combine(dir, "catalog.json"), JsonConvert.SerializeObject(catalog));
            // 200000 bytes, so the cancel test can tell a partial copy from a full one.
            File.WriteAllBytes(Path.Combine(dir, "F1.dcm"), Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllText(Path.Combine(dir, "D2.txt"), "report");
            File.WriteAllText(Path.Combine(dir, "F3.txt"), "worksheet");
            File.WriteAllText(Path.Combine(dir, "F4.dcm"), "other patient");
            File.WriteAllText(Path.Combine(dir, "viewer.bin"), "viewer program");
            return dir;
        }

        private static string FreeUrl()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped at once so the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return url;
        }

        private string StartServer(string dataDir, string redirect = null, string url = null)
        {
            url = url ?? FreeUrl();
            // AuthDataSetsTheClientAndUser expects these 5 and 9 back as ClientId and UserId.
            var server = new Server(url, dataDir, redirect, 5, 9);
            server.Start();
            _servers.Add(server);
            return url;
        }

        private AccessParam Access(string url = null) => new AccessParam { ServerUrl = url ?? _url };

        [Theory]
        [InlineData(1, false, "F1.dcm")]
        [InlineData(2, true, "D2.txt")]
        public void DownloadFileWritesTheStoredBytesAndReportsProgress(long id, bool isDocument, string stored)
        {
            var expected = File.ReadAllBytes(Path.Combine(_dataDir, stored));
            var destination = new MemoryStream();
            var progress = new List<Tuple<ProgressKind, object>>();
            var size = _access.DownloadFileAsync(Access(), id, isDocument, CancellationToken.None, destination, (k, v) => progress.Add(Tuple.Create(k, v))).Result;
            Assert.Equal(expected.Length, size);
            Assert.Equal(expected, destination.ToArray());
            // The first progress event must be FileSize with the full length, boxed as long,
            // before any byte arrives.
            Assert.Equal(Tuple.Create(ProgressKind.FileSize, (object)(long)expected.Length), progress[0]);
            // Every later event must be FileDownloaded; the counts must not fall and must end at
            // the file length.
            var counts = progress.Skip(1).Select(p => { Assert.Equal(ProgressKind.FileDownloaded, p.Item1); return (long)p.Item2; }).ToList();
            Assert.Equal(counts.OrderBy(c => c), counts);
            Assert.Equal(expected.Length, counts.Last());
        }

        [Fact]
        public void DownloadFileFailsForAnUnknownIdAndStopsWhenCancelled()
        {
            // Id 3 is stored only as a non-document (F3.txt), so asking for it as a document must
            // fail with HttpRequestException.
            var error = Assert.Throws<AggregateException>(() => _access.DownloadFileAsync(Access(), 3, true, CancellationToken.None, new MemoryStream(), (k, v) => { }).Wait());
            Assert.IsType<HttpRequestException>(error.InnerException);
            var source = new CancellationTokenSource();
            var destination = new MemoryStream();
            // The callback cancels on the first progress event, so the download must stop with an
            // OperationCanceledException before all 200000 bytes are copied.
            error = Assert.Throws<AggregateException>(() => _access.DownloadFileAsync(Access(), 1, false, source.Token, destination, (k, v) => source.Cancel()).Wait());
            Assert.IsAssignableFrom<OperationCanceledException>(error.InnerException);
            Assert.True(destination.Length < 200000);
        }

        [Fact]
        public void DownloadViewerSavesItUnderTheServersName()
        {
            var destDir = Path.Combine(_dataDir, "out");
            Directory.CreateDirectory(destDir);
            var path = _access.DownloadViewerAsync(Access(), CancellationToken.None, destDir, (k, v) => { }).Result;
            Assert.Equal(Path.Combine(destDir, "Viewer.html"), path);
            Assert.Equal("viewer program", File.ReadAllText(path));

            // This server's catalog gives ".." as the viewer name, which the client must refuse
            // instead of writing outside destDir.
            var badUrl = StartServer(WriteData(Path.Combine(_dataDir, "bad"), ".."));
            var error = Assert.Throws<AggregateException>(() => _access.DownloadViewerAsync(Access(badUrl), CancellationToken.None, destDir, (k, v) => { }).Wait());
            Assert.Equal("Invalid viewer file name", Assert.IsType<HttpRequestException>(error.InnerException).Message);
        }

        [Fact]
        public void GetBackupFilesListsTheAskedTypesByPatientAndEncounter()
        {
            // Files is keyed by encounter id with the types wanted there; the result is keyed by
            // patient, then encounter.
            var files = _access.GetBackupFiles(Access(), new BackupParam
            {
                Files = new Dictionary<int, FileType[]> { { 10, new[] { FileType.Study, FileType.Report } }, { 20, new[] { FileType.Study } } }
            });
            Assert.Equal(new[] { 100, 200 }, files.Keys.OrderBy(k => k));
            Assert.Equal(new long[] { 1, 2 }, files[100][10].Select(f => f.Id).OrderBy(i => i));
            Assert.True(files[100][10].Single(f => f.Id == 2).IsDocument);
            Assert.Equal(4, files[200][20].Single().Id);
        }

        [Fact]
        public void UploadedFileGetsIdsAndComesBack()
        {
            var bytes = new byte[] { 1, 2, 3, 250 };
            var result = _access.UploadFile(Access(), new MemoryStream(bytes), new UploadFileData { LinkId = 10, FileType = FileType.Study, SeriesImage = true }, "/tmp/scan.dcm");
            // The catalog holds ids 1 to 4, so the first upload is expected to get 5; with no
            // SeriesId given, the series takes the file's id.
            Assert.Equal(5, result.FileId);
            Assert.Equal(5, result.SeriesId);
            var given = _access.UploadFile(Access(), new MemoryStream(bytes), new UploadFileData { LinkId = 100, LinkKind = LinkKind.Patient, SeriesId = 4, SeriesImage = true }, "b.dcm");
            // A given SeriesId (4) is kept, and the file takes the next id, 6.
            Assert.Equal(6, given.FileId);
            Assert.Equal(4, given.SeriesId);
            var copy = new MemoryStream();
            _access.DownloadFileAsync(Access(), result.FileId, false, CancellationToken.None, copy, (k, v) => { }).Wait();
            Assert.Equal(bytes, copy.ToArray());
            // The uploaded file must also show up under its encounter's patient (100) in the
            // backup list.
            Assert.Contains(result.FileId, _access.GetBackupFiles(Access(), new BackupParam { Files = new Dictionary<int, FileType[]> { { 10, new[] { FileType.Study } } } })[100][10].Select(f => f.Id));
        }

        [Fact]
        public void RedirectMovesTheClientToTheOtherServer()
        {
            // This server redirects to _url; after the call, the client must have switched
            // ServerUrl to it.
            var access = Access(StartServer(_dataDir, _url));
            var copy = new MemoryStream();
            _access.DownloadFileAsync(access, 2, true, CancellationToken.None, copy, (k, v) => { }).Wait();
            Assert.Equal(_url, access.ServerUrl);
            Assert.Equal("report", System.Text.Encoding.UTF8.GetString(copy.ToArray()));
            // An upload from a stream that reads only once goes through the redirect too
            var moved = Access(StartServer(_dataDir, _url));
            var packed = new MemoryStream();
            using (var zip = new GZipStream(packed, CompressionMode.Compress, true))
                zip.Write(new byte[] { 7, 8 }, 0, 2);
            packed.Position = 0;
            // A decompressing GZipStream cannot seek, so the upload must survive the redirect
            // without reading the stream twice.
            var uploaded = _access.UploadFile(moved, new GZipStream(packed, CompressionMode.Decompress), new UploadFileData { LinkId = 10, FileType = FileType.Study }, "moved.dcm");
            copy = new MemoryStream();
            _access.DownloadFileAsync(moved, uploaded.FileId, false, CancellationToken.None, copy, (k, v) => { }).Wait();
            Assert.Equal(new byte[] { 7, 8 }, copy.ToArray());

            var self = FreeUrl();
            // A server that redirects to its own url makes the client loop; the call must end in a
            // WebException instead of hanging.
            StartServer(_dataDir, self, self);
            var error = Assert.Throws<AggregateException>(() => _access.GetBackupFiles(Access(self), new BackupParam()));
            Assert.IsType<WebException>(error.InnerException);
        }

        [Fact]
        public void AuthDataSetsTheClientAndUser()
        {
            var access = new AccessParam { ServerUrl = _url, AuthString = "token" };
            _access.GetBackupFiles(access, new BackupParam { Files = new Dictionary<int, FileType[]>() });
            Assert.Equal(5, access.ClientId);
            Assert.Equal(9, access.UserId);
            var anonymous = Access();
            _access.GetBackupFiles(anonymous, new BackupParam { Files = new Dictionary<int, FileType[]>() });
            // Without an AuthString, the ids stay at 0.
            Assert.Equal(0, anonymous.ClientId);
        }
    }
}
