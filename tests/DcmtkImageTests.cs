/*
 * Renders small DICOM images through DicomImage and checks the exact output after windowing, LUTs,
 * polarity, flips, rotation and overlays, both in memory and in the files written from it. xUnit
 * creates a new instance for each test, so the constructor reads a fresh 3 x 2 image into _item
 * every time and Dispose releases it. The multi-frame image and the image without pixel data are
 * built inside their own tests. Output pins a managed array so getOutputData can write to its
 * address. Most expected arrays are traced from Pixels through the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DCMTK.NET;
using Xunit;

namespace Tests
{
    public class DcmtkImageTests : IDisposable
    {
        private const E_TransferSyntax Explicit = E_TransferSyntax.EXS_LittleEndianExplicit;
        // A 3 x 2 MONOCHROME2 image, 12 of 16 bits, one window (150, 101) and one overlay plane
        private static readonly int[] Pixels = { 0, 100, 150, 200, 300, 4095 };
        /// <summary>
        /// Worked, with the DICOM linear window for centre 150 and width 101: values up to 99.5
        /// give 0 and values above 199.5 give 255. In between, y = ((x − 149.5) / 100 + 0.5) × 255,
        /// so 100 gives 1.275, rounded to 1, and 150 gives 128.775, rounded to 129.
        /// </summary>
        private static readonly byte[] Windowed = { 0, 1, 129, 255, 255, 255 };
        /// <summary>
        /// Read afresh for each test by the constructor and shared by the DicomImage instances
        /// built in that test.
        /// </summary>
        private readonly DcmItem _item = new DcmItem();

        public DcmtkImageTests()
        {
            Read(_item, WriteImage(true));
        }

        public void Dispose() => _item.Dispose();

        private static string WriteImage(bool pixelData)
        {
            var file = new DicomFile(true);
            // Samples per pixel 1, then rows 2 and columns 3, 16 bits allocated, 12 stored with
            // high bit 11, unsigned pixels, window centre 150 and width 101.
            file.UShorts(0x0028, 0x0002, 1);
            file.Text(0x0028, 0x0004, "CS", "MONOCHROME2");
            file.UShorts(0x0028, 0x0010, 2);
            file.UShorts(0x0028, 0x0011, 3);
            file.UShorts(0x0028, 0x0100, 16);
            file.UShorts(0x0028, 0x0101, 12);
            file.UShorts(0x0028, 0x0102, 11);
            file.UShorts(0x0028, 0x0103, 0);
            file.Text(0x0028, 0x1050, "DS", "150");
            file.Text(0x0028, 0x1051, "DS", "101");
            // Group 6000 defines one overlay plane of the image's size with origin (1, 1); its
            // data byte 0x03 sets the first two bits, marking the first two pixels of the top row.
            file.UShorts(0x6000, 0x0010, 2);
            file.UShorts(0x6000, 0x0011, 3);
            file.Text(0x6000, 0x0022, "LO", "Marked pixels");
            file.Element(0x6000, 0x0050, "SS", new byte[] { 1, 0, 1, 0 });
            file.Element(0x6000, 0x3000, "OW", new byte[] { 0x03, 0x00 });
            file.Text(0x6000, 0x1500, "LO", "MARK");
            if (pixelData)
                file.Element(0x7FE0, 0x0010, "OW", Pixels.SelectMany(p => BitConverter.GetBytes((ushort)p)).ToArray());
            return file.Save();
        }

        private static void Read(DcmItem item, string path)
        {
            using (var stream = new DcmInputFileStream(path))
                item.read(stream, Explicit);
        }

        // A 2 x 2 MONOCHROME1 image of 8 bits in two frames, 0 to 7, with a modality LUT to 12 bits
        private static string WriteFramesImage()
        {
            var file = new DicomFile(true);
            file.UShorts(0x0028, 0x0002, 1);
            file.Text(0x0028, 0x0004, "CS", "MONOCHROME1");
            // Two frames of 2 x 2 pixels at 8 bits: the 8 data bytes hold frame 0 as 0 to 3 and
            // frame 1 as 4 to 7.
            file.Text(0x0028, 0x0008, "IS", "2");
            file.UShorts(0x0028, 0x0010, 2);
            file.UShorts(0x0028, 0x0011, 2);
            file.UShorts(0x0028, 0x0100, 8);
            file.UShorts(0x0028, 0x0101, 8);
            file.SequenceStart(0x0028, 0x3000);
            file.ItemStart();
            // LUT descriptor: 8 entries, first mapped value 0, 12 bits. The data maps 0 to 7 onto
            // 0, 100, …, 600 and 4000, so the image depth becomes 12.
            file.UShorts(0x0028, 0x3002, 8, 0, 12);
            file.UShorts(0x0028, 0x3006, 0, 100, 200, 300, 400, 500, 600, 4000);
            file.ItemEnd();
            file.SequenceEnd();
            file.Element(0x7FE0, 0x0010, "OB", new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 });
            return file.Save();
        }

        // The 8-bit output of the first frame
        private static byte[] Output(DicomImage image)
        {
            // The buffer is sized for 8-bit output. Pinning keeps the array from moving while
            // getOutputData writes through its address, and finally frees the handle even when the
            // assertion throws.
            var buffer = new byte[image.getOutputDataSize(8)];
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Assert.Equal(1, image.getOutputData(handle.AddrOfPinnedObject(), (uint)buffer.Length, 8, 0, 0));
            }
            finally
            {
                handle.Free();
            }
            return buffer;
        }

        [Fact]
        public void WindowGivesTheExactOutput()
        {
            using (var image = new DicomImage(_item, Explicit))
            {
                Assert.Equal(EP_Interpretation.EPI_Monochrome2, image.getPhotometricInterpretation());
                Assert.Equal(1, image.isMonochrome());
                Assert.Equal(12, image.getDepth());
                Assert.Equal(1u, image.getWindowCount());
                // Index 0 selects the file's only window, the one Windowed was traced from.
                Assert.Equal(1, image.setWindow(0u));
                Assert.Equal(Windowed, Output(image));
                // 2 never occurs in the output; 129 does.
                Assert.Equal(1, image.isOutputValueUnused(2));
                Assert.Equal(0, image.isOutputValueUnused(129));
                // The overload without a buffer returns a pointer; six bytes read from it match
                // the pinned-buffer result.
                Assert.Equal(Windowed, image.getOutputData(8, 0, 0) is IntPtr data ? Enumerable.Range(0, 6).Select(i => Marshal.ReadByte(data, i)).ToArray() : null);
                // bits 0: the full depth, 12 bits in 2 bytes
                Assert.Equal(12u, image.getOutputDataSize());
                // Worked: the same window onto 0 to 4095 gives 0.005 × 4095 = 20.475, rounded to
                // 20, for 100, and 0.505 × 4095 = 2067.975, rounded to 2068, for 150.
                Assert.Equal(new short[] { 0, 20, 2068, 4095, 4095, 4095 }, image.getOutputData() is IntPtr full ? Enumerable.Range(0, 6).Select(i => Marshal.ReadInt16(full, 2 * i)).ToArray() : null);

                Assert.Equal(1, image.setMinMaxWindow());
                // The min-max window spans 0 to 4095, so each pixel scales by 255 / 4095 and is
                // rounded: 100 gives 6.2, rounded to 6.
                Assert.Equal(Pixels.Select(p => (byte)Math.Floor(p / 4095.0 * 255 + 0.5)), Output(image));
                // Index 5 is past the single window, so the call returns 0.
                Assert.Equal(0, image.setWindow(5u));
                Assert.Equal(1, image.setNoVoiTransformation());
            }
        }

        [Fact]
        public void PolarityFlipAndRotateChangeTheOutput()
        {
            using (var image = new DicomImage(_item, Explicit))
            {
                image.setWindow(150, 101);
                Assert.Equal(1, image.setPolarity(EP_Polarity.EPP_Reverse));
                Assert.Equal(Windowed.Select(b => (byte)(255 - b)), Output(image));
                image.setPolarity(EP_Polarity.EPP_Normal);
                Assert.Equal(1, image.flipImage(1, 0));
                // A flip with first argument 1 mirrors each row left to right: 0, 1, 129 becomes
                // 129, 1, 0, and the all-255 row stays the same.
                Assert.Equal(new byte[] { 129, 1, 0, 255, 255, 255 }, Output(image));
                // The second flip undoes the first before the rotation.
                image.flipImage(1, 0);
                // Clockwise: the 3 x 2 image becomes 2 x 3, its first row the old first column upwards
                Assert.Equal(1, image.rotateImage(90));
                // Worked: the new rows are (255, 0), (255, 1) and (255, 129); each pairs one
                // column's old bottom and top values.
                Assert.Equal(new byte[] { 255, 0, 255, 1, 255, 129 }, Output(image));
                // 45 degrees is refused with 0.
                Assert.Equal(0, image.rotateImage(45));
            }
        }

        [Fact]
        public void FilesHoldTheOutput()
        {
            var path = Path.GetTempFileName();
            using (var image = new DicomImage(_item, Explicit))
            {
                image.setWindow(0u);
                Assert.Equal(1, image.writePPM(path));
                // The ASCII P2 file holds the full 12-bit values, hence the maximum 4095 and the
                // values 20 and 2068 traced above.
                Assert.Equal("P2\n3 2\n4095\n0 20 2068\n4095 4095 4095\n", File.ReadAllText(path));
                // The raw file holds 8 bits at most
                Assert.Equal(0, image.writeRawPPM(path + ".raw"));
                Assert.False(File.Exists(path + ".raw"));
                Assert.Equal(1, image.writeRawPPM(path, 8, 0));
                // The binary P5 file is its header followed by the six windowed bytes.
                Assert.Equal(Encoding.ASCII.GetBytes("P5\n3 2\n255\n").Concat(Windowed), File.ReadAllBytes(path));
                // A BMP file holds its bottom row first; 32 bits: blue, green, red and an unused byte
                Assert.Equal(1, image.writeBMP(path));
                var bmp = File.ReadAllBytes(path);
                // The default BMP holds one byte per pixel with each row padded to 4 bytes: the
                // bottom row 255, 255, 255 plus a pad byte, then the top row 0, 1, 129 plus a pad
                // byte.
                Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 1, 129, 0 }, bmp.Skip(bmp.Length - 8));
                Assert.Equal(1, image.writeBMP(path, 32, 0));
                bmp = File.ReadAllBytes(path);
                // Worked: the last 12 bytes are the top row's three pixels, each grey value
                // repeated for blue, green and red.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 1, 1, 0, 129, 129, 129, 0 }, bmp.Skip(bmp.Length - 12));

                var dib = new byte[8];
                var handle = GCHandle.Alloc(dib, GCHandleType.Pinned);
                // 7 bytes can't hold the 8-byte result, so the call returns 0.
                Assert.Equal(0u, image.createWindowsDIB(handle.AddrOfPinnedObject(), 7));
                // With 8 bytes it writes the two 3-pixel rows, each padded with one byte, top row
                // first.
                Assert.Equal(8u, image.createWindowsDIB(handle.AddrOfPinnedObject(), 8, 0, 8, 0, 1));
                Assert.Equal(new byte[] { 0, 1, 129, 0, 255, 255, 255, 0 }, dib);
                // Setting the fourth number after the pointer to 1 reverses the row order,
                // matching the BMP file.
                Assert.Equal(8u, image.createWindowsDIB(handle.AddrOfPinnedObject(), 8, 0, 8, 1, 1));
                handle.Free();
                Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 1, 129, 0 }, dib);
            }
        }

        [Fact]
        public void ImageWrittenToADatasetKeepsItsFlippedPixelValues()
        {
            using (var image = new DicomImage(_item, Explicit))
            using (var copy = new DcmItem())
            {
                image.setWindow(0u);
                image.flipImage(1, 0);
                Assert.Equal(1, image.writeImageToDataset(copy));
                using (var again = new DicomImage(copy, Explicit))
                {
                    // Depth 12 and the windowed bytes below show that the stored 12-bit values
                    // were written with the flip applied, not the 8-bit windowed output.
                    Assert.Equal(12, again.getDepth());
                    again.setWindow(150, 101);
                    Assert.Equal(new byte[] { 129, 1, 0, 255, 255, 255 }, Output(again));
                }
            }
        }

        [Fact]
        public void FramesImageAppliesItsModalityLutAndWindowsAllFrames()
        {
            using (var item = new DcmItem())
            {
                Read(item, WriteFramesImage());
                using (var image = new DicomImage(item, Explicit))
                {
                    // The modality LUT's 12-bit entries set the depth, not the 8 stored bits.
                    Assert.Equal(12, image.getDepth());
                    // The window spans both frames' values, 0 to 4000; MONOCHROME1 shows the lowest white
                    Assert.Equal(1, image.setMinMaxWindow());
                    var first = new byte[] { 255, 249, 242, 236 };
                    // Worked: over 0 to 4000, 100 maps to about 6 and 300 to about 19, and
                    // MONOCHROME1 inverts them, giving 255, 249 and 236.
                    Assert.Equal(first, Output(image));
                    // Of eight values, 5% cuts none from either end: the same window
                    Assert.Equal(1, image.setHistogramWindow());
                    Assert.Equal(first, Output(image));
                    // INVERSE is what MONOCHROME1 implies already
                    Assert.Equal(1, image.setPresentationLutShape(ES_PresentationLut.ESP_Inverse));
                    Assert.Equal(first, Output(image));
                    // A GUID keeps the name unique in the temp folder, and the %d is replaced by
                    // the frame number, so frame 1 lands in the file read below.
                    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-%d.pgm");
                    Assert.Equal(1, image.writeRawPPM(path, 8, 1));
                    // Frame 1 holds the LUT values 400, 500, 600 and 4000; inverted, 4000 becomes
                    // 0.
                    Assert.Equal(Encoding.ASCII.GetBytes("P5\n2 2\n255\n").Concat(new byte[] { 230, 223, 217, 0 }), File.ReadAllBytes(path.Replace("%d", "1")));
                }
            }
        }

        [Fact]
        public void OverlayIsShownThenHidden()
        {
            using (var image = new DicomImage(_item, Explicit))
            {
                image.setWindow(0u);
                Assert.Equal(1u, image.getOverlayCount());
                Assert.Equal(0x6000u, image.getOverlayGroupNumber(0));
                Assert.Equal("MARK", image.getOverlayLabel(0));
                Assert.Equal("Marked pixels", image.getOverlayDescription(0));
                // The plane is read from the dataset but stays hidden until it is shown.
                Assert.Equal(0, image.isOverlayVisible(0x6000));
                Assert.Equal(1, image.showOverlay(0x6000));
                var marked = new byte[] { 255, 255, 129, 255, 255, 255 };
                // Once shown, the two marked pixels of the top row take the maximum 255, and 129
                // is left as it was.
                Assert.Equal(marked, Output(image));
                // Partly off the image and back again
                Assert.Equal(1, image.placeOverlay(0x6000, 2, 1));
                // Moved to (2, 1), the marked pixels fall off the image or onto a pixel already at
                // 255, so the output equals the plain window; (0, 0) restores the original place.
                Assert.Equal(Windowed, Output(image));
                Assert.Equal(1, image.placeOverlay(0, 0, 0));
                Assert.Equal(marked, Output(image));
                // The dataset's plane keeps its data and can't be removed
                image.deleteOverlayData();
                Assert.Equal(marked, Output(image));
                Assert.Equal(0, image.removeOverlay(0x6000));
                Assert.Equal(2, image.removeAllOverlays());
                Assert.Equal(1u, image.getOverlayCount());
                // The plane turns with the image
                Assert.Equal(1, image.rotateImage(90));
                // Worked: after the turn, the marked old (0,0) and (0,1) sit at new (0,1) and
                // (1,1), which become 255 in place of 0 and 1.
                Assert.Equal(new byte[] { 255, 255, 255, 255, 255, 129 }, Output(image));
                Assert.Equal(1, image.hideOverlay(0));
                Assert.Equal(2, image.hideOverlay(0));
                // Hidden, the plane leaves the rotated output traced in the polarity test.
                Assert.Equal(new byte[] { 255, 0, 255, 1, 255, 129 }, Output(image));
                // 1 matches no overlay plane, so the call returns 0.
                Assert.Equal(0, image.showOverlay(1));
            }
        }

        [Fact]
        public void VoiLutMapsThePixels()
        {
            // descriptor: 3 entries, first mapped value 99, 8 bits; data 10, 20, 30; explanation "MY LUT"
            var file = new DicomFile(false);
            // Each returned offset is where that value starts, and each element below reads its 6
            // bytes from there: three US values or six characters.
            int descriptorAt = file.UShorts(0x0028, 0x3002, 3, 99, 8);
            int dataAt = file.UShorts(0x0028, 0x3006, 10, 20, 30);
            int explanationAt = file.Text(0x0028, 0x3003, "LO", "MY LUT");
            var path = file.Save();
            using (var descriptorTag = new DcmTag(0x0028, 0x3002))
            using (var dataTag = new DcmTag(0x0028, 0x3006))
            using (var explanationTag = new DcmTag(0x0028, 0x3003))
            using (var descriptor = new DcmUnsignedShort(descriptorTag, 6))
            using (var data = new DcmUnsignedShort(dataTag, 6))
            using (var explanation = new DcmLongString(explanationTag, 6))
            using (var image = new DicomImage(_item, Explicit))
            {
                descriptor.read(new DcmInputFileStream(path, descriptorAt), E_TransferSyntax.EXS_LittleEndianImplicit);
                data.read(new DcmInputFileStream(path, dataAt), E_TransferSyntax.EXS_LittleEndianImplicit);
                explanation.read(new DcmInputFileStream(path, explanationAt), E_TransferSyntax.EXS_LittleEndianImplicit);
                Assert.Equal(1, image.setVoiLut(data, descriptor, explanation, EL_BitsPerTableEntry.ELM_UseValue));
                Assert.Equal("MY LUT", image.getVoiTransformationExplanation());
                // Worked: the first entry maps 99, so 0 clamps to 10, 100 is index 1 and gives 20,
                // and 150 and above clamp to the last entry, 30.
                Assert.Equal(new byte[] { 10, 20, 30, 30, 30, 30 }, Output(image));
                image.setPresentationLutShape(ES_PresentationLut.ESP_Inverse);
                Assert.Equal(1, image.setPresentationLut(data, descriptor));
                Assert.Null(image.getPresentationLutExplanation());
                // After setPresentationLut the shape reads as default, not the inverse set two
                // lines above, and there is no explanation because none was passed.
                Assert.Equal(ES_PresentationLut.ESP_Default, image.getPresentationLutShape());
            }
        }

        [Fact]
        public void ItemWithoutPixelDataGivesNoImage()
        {
            using (var item = new DcmItem())
            {
                Read(item, WriteImage(false));
                using (var image = new DicomImage(item, Explicit))
                {
                    Assert.Equal(EP_Interpretation.EPI_Monochrome2, image.getPhotometricInterpretation());
                    // Without pixel data the photometric interpretation is still read, but the
                    // output size is 0 and each call below fails with 0.
                    Assert.Equal(0u, image.getOutputDataSize());
                    Assert.Equal(0, image.setWindow(0u));
                    Assert.Equal(0, image.setPolarity(EP_Polarity.EPP_Reverse));
                    Assert.Equal(0, image.writeFrameToDataset(new DcmItem()));
                }
            }
            using (var empty = new DcmItem())
            using (var image = new DicomImage(empty, Explicit))
                Assert.Equal(EP_Interpretation.EPI_Missing, image.getPhotometricInterpretation());
        }
    }
}
