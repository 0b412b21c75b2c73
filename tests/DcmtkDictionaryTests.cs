/*
 * Checks DCMTK's tag-key classification, the data dictionary's loading and counting, dictionary
 * entries, the hash dictionary and DicomDirInterface's mode switches. The dictionary tests load
 * the dicom.dic file beside the test assembly and compare entry counts through AssertCounts. Their
 * expected numbers therefore depend on that file's contents and on the skeleton entries a
 * dictionary starts with. The DicomDirInterface test drives each setter through arrays of method
 * delegates and checks that every call returns the mode held before it.
 */
using System;
using System.IO;
using DCMTK.NET;
using Xunit;

namespace Tests
{
    public class DcmtkDictionaryTests
    {
        /// <summary>
        /// Worked rows: element 0000 of group 0010 is a group length. The odd group 0009 is
        /// private, and only its elements 0010 to 00FF reserve a block, so 000F and 0100 are
        /// private but not reservations. Groups 0007 and FFFF are odd yet not private, and 0008 is
        /// even.
        /// </summary>
        [Theory]
        [InlineData(0x0010, 0x0000, true, false, false)]
        [InlineData(0x0009, 0x0010, false, true, true)]
        [InlineData(0x0009, 0x00FF, false, true, true)]
        [InlineData(0x0009, 0x000F, false, true, false)]
        [InlineData(0x0009, 0x0100, false, true, false)]
        [InlineData(0x0007, 0x0010, false, false, false)]
        [InlineData(0x0008, 0x0010, false, false, false)]
        [InlineData(0xFFFF, 0x0010, false, false, false)]
        public void TagKeysAreClassified(int group, int element, bool groupLength, bool isPrivate, bool reservation)
        {
            using (var key = new DcmTagKey((ushort)group, (ushort)element))
            using (var tag = new DcmTag((ushort)group, (ushort)element))
            {
                Assert.Equal(groupLength, key.isGroupLength());
                Assert.Equal(isPrivate, key.isPrivate());
                Assert.Equal(reservation, key.isPrivateReservation());
                Assert.Equal(isPrivate, tag.isPrivate());
                // The hash packs the group above the element: (0009,0010) gives 0x00090010.
                Assert.Equal((uint)group << 16 | (uint)element, tag.hash());
            }
        }

        // The data dictionary of the test run: DCMDICTPATH names it (Tests.runsettings)
        private static readonly string DictionaryFile = Path.Combine(Path.GetDirectoryName(typeof(DcmtkDictionaryTests).Assembly.Location), "dicom.dic");

        /// <summary>
        /// Checks the three kinds of count and the loaded flag. Skeleton entries are subtracted, so
        /// 3 normal, 1 repeating and 4 skeleton entries make 3 + 1 − 4 = 0 entries.
        /// </summary>
        private static void AssertCounts(DcmDataDictionary dictionary, int normal, int repeating, int skeleton, bool loaded)
        {
            Assert.Equal(normal, dictionary.numberOfNormalTagEntries());
            Assert.Equal(repeating, dictionary.numberOfRepeatingTagEntries());
            Assert.Equal(skeleton, dictionary.numberOfSkeletonEntries());
            Assert.Equal(normal + repeating - skeleton, dictionary.numberOfEntries());
            Assert.Equal(loaded, dictionary.isDictionaryLoaded());
        }

        [Fact]
        public void DictionaryFileLoadsAndItsEntriesReplaceEqualOnes()
        {
            using (var dictionary = new DcmDataDictionary(false, false))
            {
                // A fresh dictionary built with both flags false holds only its skeleton and
                // counts as not loaded.
                AssertCounts(dictionary, 3, 1, 4, false);
                Assert.True(dictionary.loadDictionary(DictionaryFile));
                AssertCounts(dictionary, 6, 4, 4, true);
                // Loading the same file again leaves the counts at 6 and 4: its entries replace
                // the equal ones already there instead of adding duplicates.
                Assert.True(dictionary.loadDictionary(DictionaryFile));
                AssertCounts(dictionary, 6, 4, 4, true);

                // A bad line makes the load fail; the good lines stay loaded
                var path = Path.GetTempFileName();
                // The first line's element zz10 is not a hexadecimal number; the other two lines
                // define repeating tags over a range of groups.
                File.WriteAllText(path, "(0028,zz10)\tUS\tBroken\t1\tDICOM\n(6000-60FF,3000)\tOB\tOverlayData\t1\tDICOM\n(6001-o-60FF,3000)\tOW\tOddOverlayData\t1\tDICOM\n");
                Assert.False(dictionary.loadDictionary(path));
                // One repeating entry is added even though the load reports failure: the count
                // goes from 4 to 5.
                AssertCounts(dictionary, 6, 5, 4, true);
                Assert.False(dictionary.loadDictionary(path + ".missing"));
                // With false as the second argument, a missing file doesn't fail the load.
                Assert.True(dictionary.loadDictionary(path + ".missing", false));

                using (var vr = new DcmVR(DcmEVR.EVR_SH))
                using (var entry = new DcmDictEntry(0x0029, 0x1011, vr, "AcmeCode", "ACME", "ACME 1.0"))
                {
                    // addEntry raises the normal count from 6 to 7; the getters then read back the
                    // values given to the constructor.
                    dictionary.addEntry(entry);
                    AssertCounts(dictionary, 7, 5, 4, true);
                    Assert.Equal(DcmEVR.EVR_SH, entry.getEVR());
                    Assert.Equal("AcmeCode", entry.getTagName());
                    Assert.Equal("ACME", entry.getStandardVersion());
                    Assert.Equal("ACME 1.0", entry.getPrivateCreator());
                    Assert.Equal(0x1011, entry.getElement());
                    // clear removes the skeleton entries too and resets the loaded flag.
                    dictionary.clear();
                    AssertCounts(dictionary, 0, 0, 0, false);
                }
            }
        }

        [Fact]
        public void ReloadReadsTheFilesOfDcmDictPathAndHasNoBuiltinDictionary()
        {
            using (var dictionary = new DcmDataDictionary(false, true))
            {
                // The second constructor flag set to true loads at construction, giving the same
                // counts as an explicit load of dicom.dic.
                AssertCounts(dictionary, 6, 4, 4, true);
                // With true as the first argument the reload fails and leaves only the skeleton;
                // with both arguments false it succeeds but still loads nothing, so the counts
                // stay at 3, 1 and 4.
                Assert.False(dictionary.reloadDictionaries(true, false));
                AssertCounts(dictionary, 3, 1, 4, false);
                Assert.True(dictionary.reloadDictionaries(false, false));
                AssertCounts(dictionary, 3, 1, 4, false);
            }
        }

        [Fact]
        public void VRNumbersOutsideTheToolkitsTableAreUnknown()
        {
            // 99 lies outside DcmEVR's known values, so the entry reports EVR_UNKNOWN; after
            // setVR, a new entry built from the same DcmVR reports EVR_UN.
            using (var vr = new DcmVR((DcmEVR)99))
            using (var unknown = new DcmDictEntry(0x0010, 0x0010, vr, "A", null, null))
            {
                Assert.Equal(DcmEVR.EVR_UNKNOWN, unknown.getEVR());
                vr.setVR(DcmEVR.EVR_UN);
                using (var known = new DcmDictEntry(0x0010, 0x0010, vr, "A", null, null))
                    Assert.Equal(DcmEVR.EVR_UN, known.getEVR());
            }
        }

        [Fact]
        public void HashDictionaryPutsReplacesIteratesAndClears()
        {
            using (var vr = new DcmVR(DcmEVR.EVR_LO))
            using (var first = new DcmDictEntry(0x0010, 0x0010, vr, "A", null, null))
            using (var second = new DcmDictEntry(0x0010, 0x0020, vr, "B", null, null))
            using (var replacing = new DcmDictEntry(0x0010, 0x0010, vr, "C", null, null))
            using (var otherCreator = new DcmDictEntry(0x0010, 0x0010, vr, "D", null, "X"))
            using (var dict = new DcmHashDict(16))
            {
                dict.put(first);
                dict.put(second);
                // Same tag as first and no private creator: it replaces first, so the size stays
                // 2.
                dict.put(replacing);
                Assert.Equal(2, dict.size());
                // The same tag with private creator X is a different key, so the size becomes 3.
                dict.put(otherCreator);
                Assert.Equal(3, dict.size());

                int count = 0;
                // The iterator built with true is the end position; the loop steps the one built
                // with false until it equals end, counting each of the three entries once.
                using (var end = new DcmHashDictIterator(dict, true))
                    for (var it = new DcmHashDictIterator(dict, false); it != end; it++)
                    {
                        Assert.False(it == end);
                        count++;
                    }
                Assert.Equal(3, count);

                dict.clear();
                Assert.Equal(0, dict.size());
                // After clear, begin and end compare equal under both operators.
                using (var begin = new DcmHashDictIterator(dict, false))
                using (var end = new DcmHashDictIterator(dict, true))
                    Assert.True(begin == end && !(begin != end));
            }
        }

        [Fact]
        public void DicomDirSettersReturnTheModeTheyHad()
        {
            using (var dir = new DicomDirInterface())
            {
                // A new interface starts with all six modes off, all four checks on and no valid
                // DICOMDIR.
                Assert.False(dir.abortMode() || dir.mapFilenamesMode() || dir.inventMode() || dir.inventPatientIDMode() || dir.retiredSOPClassSupport() || dir.iconImageMode());
                Assert.True(dir.encodingCheck() && dir.resolutionCheck() && dir.transferSyntaxCheck() && dir.consistencyCheck());
                Assert.False(dir.isDicomDirValid());

                Func<bool, bool>[] enables = { dir.enableAbortMode, dir.enableMapFilenamesMode, dir.enableInventMode, dir.enableInventPatientIDMode, dir.enableRetiredSOPClassSupport, dir.enableIconImageMode };
                Func<bool>[] modes = { dir.abortMode, dir.mapFilenamesMode, dir.inventMode, dir.inventPatientIDMode, dir.retiredSOPClassSupport, dir.iconImageMode };
                for (int i = 0; i < enables.Length; i++)
                {
                    // Each enable call returns the mode it had before: false when switching on
                    // from off, true when switching back off.
                    Assert.False(enables[i](true));
                    Assert.True(modes[i]());
                    Assert.True(enables[i](false));
                    Assert.False(modes[i]());
                }
                Func<bool, bool>[] disables = { dir.disableEncodingCheck, dir.disableResolutionCheck, dir.disableTransferSyntaxCheck, dir.disableConsistencyCheck };
                Func<bool>[] checks = { dir.encodingCheck, dir.resolutionCheck, dir.transferSyntaxCheck, dir.consistencyCheck };
                // Their argument is stored as given: false turns the check off
                for (int i = 0; i < disables.Length; i++)
                {
                    // Like the enables, they return the previous state: true while the check was
                    // on, false after false has turned it off.
                    Assert.True(disables[i](false));
                    Assert.False(checks[i]());
                    Assert.False(disables[i](true));
                    Assert.True(checks[i]());
                }
                dir.cleanup();
                // cleanup leaves the interface without a valid DICOMDIR, as at the start.
                Assert.False(dir.isDicomDirValid());
            }
        }
    }
}
