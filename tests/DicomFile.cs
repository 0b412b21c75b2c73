/*
 * Builds a DICOM dataset byte by byte in memory and writes it to a temporary file for tests to
 * read. Each element is appended as a tag, an optional VR, a length and the value, with header
 * sizes chosen by the VR mode fixed in the constructor. Sequences and items use undefined lengths,
 * so callers must pair SequenceStart with SequenceEnd and each ItemStart with ItemEnd, in nesting
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    // Writes little endian datasets, implicit or explicit VR, for the DCMTK.NET tests
    public class DicomFile
    {
        /// <summary>
        /// In explicit VR mode these VRs get two reserved zero bytes and a four-byte length; every
        /// other VR gets a two-byte length.
        /// </summary>
        private static readonly string[] LongVRs = { "OB", "OW", "SQ", "UN", "UT" };
        /// <summary>
        /// Every offset returned by Element is an index into this list.
        /// </summary>
        private readonly List<byte> _bytes = new List<byte>();
        private readonly bool _explicitVR;

        public DicomFile(bool explicitVR)
        {
            _explicitVR = explicitVR;
        }

        public int Length => _bytes.Count;

        private void Tag(int group, int element)
        {
            _bytes.AddRange(BitConverter.GetBytes((ushort)group));
            _bytes.AddRange(BitConverter.GetBytes((ushort)element));
        }

        // Adds an element and gives the offset of its value
        public int Element(int group, int element, string vr, byte[] value, bool undefinedLength = false)
        {
            Tag(group, element);
            // Even with an undefined length the value bytes are still appended after the header.
            uint length = undefinedLength ? 0xFFFFFFFF : (uint)value.Length;
            if (_explicitVR)
            {
                _bytes.AddRange(Encoding.ASCII.GetBytes(vr));
                // For a short VR the length is cut to 16 bits, so 70000 bytes would be written as
                // 4464, and an undefined length as 0xFFFF.
                if (LongVRs.Contains(vr))
                    _bytes.AddRange(new byte[2]);
                else
                    length = (ushort)length;
                _bytes.AddRange(LongVRs.Contains(vr) ? BitConverter.GetBytes(length) : BitConverter.GetBytes((ushort)length));
            }
            else
                _bytes.AddRange(BitConverter.GetBytes(length));
            int offset = _bytes.Count;
            _bytes.AddRange(value);
            return offset;
        }

        /// <summary>
        /// Odd-length text is padded with a space to an even byte count, so "ABC" is stored as four
        /// bytes.
        /// </summary>
        public int Text(int group, int element, string vr, string text) =>
            Element(group, element, vr, Encoding.GetEncoding("ISO-8859-1").GetBytes(text.Length % 2 == 0 ? text : text + " "));

        /// <summary>
        /// Each value is cut to 16 bits; three values give six value bytes.
        /// </summary>
        public int UShorts(int group, int element, params int[] values) =>
            Element(group, element, "US", values.SelectMany(v => BitConverter.GetBytes((ushort)v)).ToArray());

        /// <summary>
        /// The returned offset is where the first item header of the sequence will start.
        /// </summary>
        public int SequenceStart(int group, int element) => Element(group, element, "SQ", new byte[0], true);

        public void ItemStart()
        {
            Tag(0xFFFE, 0xE000);
            // The uint literal makes this four bytes, the undefined item length.
            _bytes.AddRange(BitConverter.GetBytes(0xFFFFFFFF));
        }

        public void ItemEnd() => Delimiter(0xE00D);

        public void SequenceEnd() => Delimiter(0xE0DD);

        /// <summary>
        /// Delimiters have no VR and a zero length in both modes.
        /// </summary>
        private void Delimiter(int element)
        {
            Tag(0xFFFE, element);
            _bytes.AddRange(new byte[4]);
        }

        /// <summary>
        /// Each call writes a new temporary file holding the bytes so far; nothing here deletes it.
        /// </summary>
        public string Save()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, _bytes.ToArray());
            return path;
        }
    }
}
