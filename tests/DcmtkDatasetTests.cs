/*
 * Builds small DICOM files with the DicomFile helper, reads them back through DcmItem, single
 * element classes and DcmSequenceOfItems, and checks lengths, emptiness and the extended-character
 * check. Write records the offsets that DicomFile's calls return. The element and sequence tests
 * open a DcmInputFileStream at one of those offsets, so that one element or sequence value is read
 * on its own. Lengths are compared in both encodings: with undefined length, sequences and items
 * carry 8-byte delimitation items that the explicit-length count leaves out.
 */
using System.IO;
using DCMTK.NET;
using Xunit;

namespace Tests
{
    public class DcmtkDatasetTests
    {
        /// <summary>
        /// The DICOM marker for undefined length, passed here as the length of sequences built in
        /// memory.
        /// </summary>
        private const uint Undefined = 0xFFFFFFFF;

        /// <summary>
        /// Positions gathered while a file is built: Path is the saved file, Length its total size,
        /// and the others are what DicomFile returned or its Length at that moment.
        /// </summary>
        private class Written
        {
            public string Path;
            public int Length, Name, Sequence, SequenceEnd, Rows, ItemDelimiters = 2;
        }

        // A name (LO), a sequence of two items of undefined length, and Rows (US)
        private static Written Write(bool explicitVR, string name)
        {
            // The flag chooses explicit or implicit VR, which changes header sizes, so the theory
            // below pairs it with the matching transfer syntax.
            var file = new DicomFile(explicitVR);
            var written = new Written();
            written.Name = file.Text(0x0010, 0x0010, "LO", name);
            written.Sequence = file.SequenceStart(0x0008, 0x1115);
            file.ItemStart();
            file.Text(0x0008, 0x1150, "UI", "1.2.840.10008.5.1.4.1.1.2");
            file.ItemEnd();
            file.ItemStart();
            file.Text(0x0010, 0x0020, "LO", "ID 42");
            file.ItemEnd();
            // Taken before SequenceEnd, so whatever that call writes lies past this position; the
            // sequence test uses SequenceEnd minus Sequence as the sequence's length.
            written.SequenceEnd = file.Length;
            file.SequenceEnd();
            written.Rows = file.UShorts(0x0028, 0x0010, 512);
            // Length after the last element is the whole file's size, which the full-item read
            // must reproduce.
            written.Length = file.Length;
            written.Path = file.Save();
            return written;
        }

        [Theory]
        [InlineData(true, E_TransferSyntax.EXS_LittleEndianExplicit)]
        [InlineData(false, E_TransferSyntax.EXS_LittleEndianImplicit)]
        public void ItemReadsTheWholeFile(bool explicitVR, E_TransferSyntax xfer)
        {
            // An ASCII-only name, so no value in this file holds extended characters; the last
            // assertion depends on that.
            var written = Write(explicitVR, "Mueller^Hans");
            using (var item = new DcmItem())
            using (var stream = new DcmInputFileStream(written.Path))
            {
                Assert.True(item.isEmpty());
                item.read(stream, xfer);
                Assert.False(item.isEmpty());
                // The file was written with an undefined-length sequence and items, so only the
                // undefined-length count matches the bytes on disk.
                Assert.Equal((uint)written.Length, item.getLength(xfer, E_EncodingType.EET_UndefinedLength));
                // Without the sequence's and the two items' delimitation items
                Assert.Equal((uint)written.Length - 24, item.getLength(xfer, E_EncodingType.EET_ExplicitLength));
                Assert.False(item.containsExtendedCharacters());
            }
        }

        [Fact]
        public void ExtendedCharactersAreFoundInNestedItems()
        {
            var file = new DicomFile(true);
            file.SequenceStart(0x0008, 0x1115);
            file.ItemStart();
            file.Text(0x0010, 0x0010, "PN", "Müller^Hans");
            file.ItemEnd();
            file.SequenceEnd();
            using (var item = new DcmItem())
            using (var stream = new DcmInputFileStream(file.Save()))
            {
                item.read(stream, E_TransferSyntax.EXS_LittleEndianExplicit);
                // The only non-ASCII value sits inside a sequence item, so a true result shows
                // that the check descends into nested items.
                Assert.True(item.containsExtendedCharacters());
            }
        }

        [Fact]
        public void ImplicitElementsTakeTheirVRFromTheDataDictionary()
        {
            // The global data dictionary is dicom.dic, which DCMDICTPATH names (Tests.runsettings)
            var file = new DicomFile(false);
            // rest is where the remainder read further down starts: 8 bytes past the offset Text
            // returns for the name, which leaves the name out of what remainder reads.
            int rest = file.Text(0x0010, 0x0010, "PN", "Müller^H") + 8;
            file.Text(0x0008, 0x0054, "AE", "STÄTION");
            file.UShorts(0x6002, 0x0010, 4);     // OverlayRows, even groups: US
            file.UShorts(0x6001, 0x0010, 4);     // odd group: no entry, UN
            file.UShorts(0x0011, 0x1001, 4);     // odd group, any element: SH
            file.UShorts(0x0012, 0x1001, 4);     // even group: no entry, UN
            file.Text(0x4001, 0x0010, "LO", "ACME 1.0");    // private reservation: no entry, UN
            file.Text(0x4001, 0x1010, "LO", "Name");        // the entry of its creator: LO
            var path = file.Save();
            using (var dataset = new DcmItem())
            using (var remainder = new DcmItem())
            {
                // In the implicit syntax each element's VR comes from the dictionary entries noted
                // above, and the name's ü makes the dataset report extended characters.
                dataset.read(new DcmInputFileStream(path), E_TransferSyntax.EXS_LittleEndianImplicit);
                Assert.True(dataset.containsExtendedCharacters());
                // Counted in the explicit syntax, the three UN elements have 12-byte headers
                uint length = (uint)file.Length + 12;
                // Worked: the file's own length counts 8-byte implicit headers; in explicit syntax
                // each UN header needs 4 bytes more, so three of them add 3 × 4 = 12, while the
                // other VRs' 8-byte explicit headers match.
                Assert.Equal(length, dataset.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_UndefinedLength));
                // A second read reads nothing more
                dataset.read(new DcmInputFileStream(path), E_TransferSyntax.EXS_LittleEndianImplicit);
                Assert.Equal(length, dataset.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_UndefinedLength));

                // Without the name, only the AE holds extended characters: a VR that the character set doesn't affect
                remainder.read(new DcmInputFileStream(path, rest), E_TransferSyntax.EXS_LittleEndianImplicit);
                Assert.False(remainder.containsExtendedCharacters());
                // With true the AE's Ä is counted as well.
                Assert.True(remainder.containsExtendedCharacters(true));
            }
        }

        [Fact]
        public void ElementsReadTheirValues()
        {
            var written = Write(true, "Müller^Hans");
            using (var tag = new DcmTag(0x0010, 0x0010))
            using (var name = new DcmLongString(tag, 12))
            using (var unread = new DcmLongString(tag, 12))
            using (var rowsTag = new DcmTag(0x0028, 0x0010))
            using (var rows = new DcmUnsignedShort(rowsTag, 2))
            {
                // Each stream starts at the offset DicomFile returned for that value, and
                // getLength afterwards reports the lengths given to the constructors: 12 for the
                // name and 2 for the one US value 512.
                name.read(new DcmInputFileStream(written.Path, written.Name), E_TransferSyntax.EXS_LittleEndianExplicit);
                rows.read(new DcmInputFileStream(written.Path, written.Rows), E_TransferSyntax.EXS_LittleEndianExplicit);
                Assert.Equal(12u, name.getLength());
                Assert.False(name.isEmpty());
                Assert.True(name.containsExtendedCharacters());
                Assert.Equal(2u, rows.getLength());
                Assert.False(rows.containsExtendedCharacters());
                // A constructed but unread element reports empty and length 0, even though it was
                // built with length 12.
                Assert.True(unread.isEmpty());
                Assert.Equal(0u, unread.getLength());
                // A value past the end of the stream is not read
                unread.read(new DcmInputFileStream(written.Path, written.Length - 4), E_TransferSyntax.EXS_LittleEndianExplicit);
                // Worked: Length − 4 leaves 4 bytes in the file, fewer than the 12 the element
                // expects, so it stays empty.
                Assert.True(unread.isEmpty());
            }
        }

        [Fact]
        public void StringOfSpacesIsEmptyOnlyWhenNormalized()
        {
            var file = new DicomFile(false);
            int offset = file.Text(0x0010, 0x0020, "LO", "    ");
            using (var tag = new DcmTag(0x0010, 0x0020))
            using (var id = new DcmLongString(tag, 4))
            {
                id.read(new DcmInputFileStream(file.Save(), offset), E_TransferSyntax.EXS_LittleEndianImplicit);
                // isEmpty() treats the four spaces as padding and reports empty; isEmpty(false)
                // looks at the value as stored, which has four bytes.
                Assert.True(id.isEmpty());
                Assert.False(id.isEmpty(false));
                Assert.False(id.containsExtendedCharacters());
            }
        }

        [Fact]
        public void SequenceReadsItsItemsAndTakesInsertedOnes()
        {
            var written = Write(true, "Name");
            using (var tag = new DcmTag(0x0008, 0x1115))
            using (var sequence = new DcmSequenceOfItems(tag, Undefined, false))
            using (var empty = new DcmSequenceOfItems(tag, Undefined, false))
            {
                sequence.read(new DcmInputFileStream(written.Path, written.Sequence), E_TransferSyntax.EXS_LittleEndianExplicit);
                Assert.False(sequence.isEmpty());
                // The expected length is the span between the two recorded positions, which ends
                // before whatever SequenceEnd wrote.
                uint length = (uint)(written.SequenceEnd - written.Sequence);
                Assert.Equal(length, sequence.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_UndefinedLength));

                Assert.True(empty.isEmpty());
                Assert.Equal(0u, empty.getLength());
                // The sequence owns an inserted item: disposing its wrapper leaves it there
                using (var item = new DcmItem())
                    empty.insert(item);
                Assert.False(empty.isEmpty());
                // Worked: an empty item in undefined-length form is its 8-byte item header plus an
                // 8-byte item delimitation item, 16; in explicit-length form it is the header
                // alone, 8.
                Assert.Equal(16u, empty.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_UndefinedLength));
                Assert.Equal(8u, empty.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_ExplicitLength));

                using (var item = new DcmItem())
                    sequence.insert(item, 0, true);
                // Another empty item inserted at position 0 adds exactly the same 16 bytes to the
                // read sequence's length.
                Assert.Equal(length + 16, sequence.getLength(E_TransferSyntax.EXS_LittleEndianExplicit, E_EncodingType.EET_UndefinedLength));
            }
        }
    }
}
