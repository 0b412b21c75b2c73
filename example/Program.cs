/*
 * Runs a console walk-through against a server prefix given as the first argument, with an
 * optional output folder. A DataAccess instance uploads a short text report, lists backup files,
 * downloads the report back to compare it, and saves the viewer. It then downloads file 1 as
 * F1.dcm, which is rendered to a PGM file through DCMTK.NET. Finally it draws sample annotations
 * onto a bitmap saved as PNG. Each step blocks until the previous one finishes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using DCMTK.NET;
using MelnoRix;
using MelnoRix.Entities;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments it prints usage and returns 2 before any server call.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example <server prefix, e.g. http://127.0.0.1:8085/> [output folder]");
                return 2;
            }
            // Defaults to the current folder. CreateDirectory leaves an existing folder in place.
            var output = args.Length > 1 ? args[1] : ".";
            Directory.CreateDirectory(output);
            var access = new AccessParam { ServerUrl = args[0], AuthString = "example" };
            var data = DataAccess.Instance;

            // DateTime.Now makes the uploaded content differ between runs.
            var bytes = Encoding.UTF8.GetBytes("Report written by the example at " + DateTime.Now);
            var uploaded = data.UploadFile(access, new MemoryStream(bytes),
                new UploadFileData { LinkId = 10, LinkKind = LinkKind.Encounter, FileType = FileType.Report }, "report.txt");
            Console.WriteLine($"Uploaded file {uploaded.FileId} (client {access.ClientId}, user {access.UserId})");

            // The result nests three levels: patient key, then encounter key, then a file list.
            // The printed prefix is "D" when IsDocument is true and "F" otherwise.
            var backup = data.GetBackupFiles(access, new BackupParam { Reason = "example", Files = new Dictionary<int, FileType[]> { { 10, new[] { FileType.Study, FileType.Report } } } });
            foreach (var patient in backup)
                foreach (var encounter in patient.Value)
                    foreach (var file in encounter.Value)
                        Console.WriteLine($"Backup: patient {patient.Key}, encounter {encounter.Key}: {(file.IsDocument ? "D" : "F")}{file.Id}{file.FileExt} ({file.FileType})");

            var copy = new MemoryStream();
            // Result blocks until the download ends, and the empty callback discards all progress
            // reports.
            var size = data.DownloadFileAsync(access, uploaded.FileId, false, CancellationToken.None, copy, (kind, value) => { }).Result;
            // Equal Base64 strings mean equal byte arrays, so "same" is printed only on an exact
            // round trip.
            Console.WriteLine($"Downloaded file {uploaded.FileId} back: {size} bytes, {(Convert.ToBase64String(copy.ToArray()) == Convert.ToBase64String(bytes) ? "same" : "different")} content");

            var viewer = data.DownloadViewerAsync(access, CancellationToken.None, output, (kind, value) => { }).Result;
            Console.WriteLine("Viewer saved as " + viewer);

            // The study file 1 of the server's data, rendered through DCMTK.NET
            var study = Path.Combine(output, "F1.dcm");
            // Wait() runs inside the using block, so the download finishes and the file is closed
            // before RenderToPgm reopens it.
            using (var file = File.Create(study))
                data.DownloadFileAsync(access, 1, false, CancellationToken.None, file, (kind, value) => { }).Wait();
            var pgm = Path.Combine(output, "F1.pgm");
            Console.WriteLine(RenderToPgm(study, pgm) ? "DICOM image rendered to " + pgm : "No image in " + study);

            var png = Path.Combine(output, "annotations.png");
            using (var bitmap = new Bitmap(200, 150))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Black);
                // Every coordinate stays inside the 200 × 150 bitmap: x values reach at most 170
                // and y values at most 140.
                new DicomGraphObject { Type = DicomGraphType.POLYLINE, Points = new float[] { 10, 140, 60, 90, 110, 120 } }.Draw(graphics);
                new DicomGraphObject { Type = DicomGraphType.CIRCLE, Points = new float[] { 120, 20, 170, 70 } }.Draw(graphics);
                new DicomGraphObject { Type = DicomGraphType.POINT, Points = new float[] { 30, 30 } }.Draw(graphics);
                new DicomGraphText { Text = "ROI", BB = new float[] { 40, 40, 100, 60 }, AlignBB = "left", AP = new float[] { 30, 30 }, VisibleAP = true }.Draw(graphics);
                bitmap.Save(png, ImageFormat.Png);
            }
            Console.WriteLine("Annotations drawn to " + png);
            return 0;
        }

        // A Part 10 file: the preamble and "DICM", then little endian explicit VR
        private static bool RenderToPgm(string dicomFile, string pgmFile)
        {
            // 132 is the 128-byte preamble plus the 4 bytes of "DICM", so reading starts at the
            // first data element. The usings dispose the image first, then the stream, then the
            // dataset.
            using (var dataset = new DcmItem())
            using (var stream = new DcmInputFileStream(dicomFile, 132))
            {
                // The read result is not checked, so a failed read only shows up later through the
                // image.
                dataset.read(stream, E_TransferSyntax.EXS_LittleEndianExplicit);
                using (var image = new DicomImage(dataset, E_TransferSyntax.EXS_LittleEndianExplicit))
                {
                    image.setWindow(0u);
                    // Only a return value of exactly 1 counts as rendered. Any other value,
                    // including 0, yields false and the "No image" message.
                    return image.writeRawPPM(pgmFile) == 1;
                }
            }
        }
    }
}
