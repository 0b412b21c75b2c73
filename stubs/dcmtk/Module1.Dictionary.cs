// Stand-in for the native DCMTK toolkit (see Module1.cs): the hash dictionary, its iterator and the
// data dictionary with its dictionary-file reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

internal static unsafe partial class Module1
{
    private class HashEntry
    {
        public IntPtr Entry;
        public uint Key;        // group << 16 | element, copied at put so that no entry is read again
        public string Creator;
    }

    // DcmHashDict: five int slots; 0 its id, 1 the table length, 2 and 3 the lowest and highest
    // bucket used, 4 the entry count
    private class HashDictState
    {
        public readonly List<HashEntry> Entries = new List<HashEntry>();
    }

    private static readonly Dictionary<int, IntPtr> HashDictIds = new Dictionary<int, IntPtr>();
    private static readonly Dictionary<IntPtr, HashDictState> HashDicts = new Dictionary<IntPtr, HashDictState>();
    private static int _nextHashDictId;

    private static HashDictState HashDictOf(DcmHashDict* dict)
    {
        lock (Sync)
            return HashDicts[(IntPtr)dict];
    }

    internal static void ConstructHashDict(DcmHashDict* dict, int hashTabLen)
    {
        lock (Sync)
        {
            int id = ++_nextHashDictId;
            HashDictIds[id] = (IntPtr)dict;
            HashDicts[(IntPtr)dict] = new HashDictState();
            ((int*)dict)[0] = id;
            ((int*)dict)[1] = hashTabLen > 0 ? hashTabLen : 1;
        }
    }

    private static void UpdateCounters(DcmHashDict* dict, HashDictState state)
    {
        var buckets = state.Entries.Select(e => (int)(e.Key % (uint)((int*)dict)[1])).ToList();
        ((int*)dict)[2] = buckets.Count == 0 ? 0 : buckets.Min();
        ((int*)dict)[3] = buckets.Count == 0 ? 0 : buckets.Max();
        ((int*)dict)[4] = state.Entries.Count;
    }

    // DcmHashDict::put: an entry with the same tag and creator takes the place of the one before
    internal static void AddHashDictEntry(DcmHashDict* dict, DcmDictEntry* entry)
    {
        var state = HashDictOf(dict);
        var creator = Bytestring(*(sbyte**)((byte*)entry + 48));
        var item = new HashEntry { Entry = (IntPtr)entry, Key = (uint)entry->group << 16 | entry->element, Creator = creator };
        int index = state.Entries.FindIndex(e => e.Key == item.Key && e.Creator == creator);
        if (index < 0)
            state.Entries.Add(item);
        else
        {
            ReleaseEntry(dict, state.Entries[index].Entry);
            state.Entries[index] = item;
        }
        UpdateCounters(dict, state);
    }

    // Entries that the stand-in made (from files) belong to their dictionary; others to their wrapper
    private static void ReleaseEntry(void* dict, IntPtr entry)
    {
        bool owned;
        lock (Sync)
            owned = Owned.TryGetValue((IntPtr)dict, out var list) && list.Contains(entry);
        if (owned)
        {
            Disown(dict, entry);
            Free(entry);
        }
    }

    // DcmHashDict::clear
    internal static void ClearHashDict(DcmHashDict* dict)
    {
        var state = HashDictOf(dict);
        state.Entries.ForEach(e => ReleaseEntry(dict, e.Entry));
        state.Entries.Clear();
        UpdateCounters(dict, state);
    }

    // ~DcmHashDict
    internal static void DeleteHashDict(DcmHashDict* dict)
    {
        ClearHashDict(dict);
        lock (Sync)
        {
            HashDictIds.Remove(((int*)dict)[0]);
            HashDicts.Remove((IntPtr)dict);
        }
    }

    // DcmHashDictIterator: slot 0 and 3 the dictionary's id, slot 1 the position, byte 8 set while
    // it walks a dictionary; == compares slots 1 and 3
    internal static void InitHashDictIterator(DcmHashDictIterator* iterator, DcmHashDict* dict, bool atEnd)
    {
        ((int*)iterator)[0] = ((int*)dict)[0];
        ((int*)iterator)[1] = atEnd ? ((int*)dict)[4] : 0;
        ((byte*)iterator)[8] = 1;
        ((int*)iterator)[3] = ((int*)dict)[0];
    }

    // ++: one entry on, up to the end
    internal static void AdvanceHashDictIterator(DcmHashDictIterator* iterator)
    {
        IntPtr dict;
        lock (Sync)
            if (!HashDictIds.TryGetValue(((int*)iterator)[3], out dict))
                return;
        if (((int*)iterator)[1] < ((int*)dict)[4])
            ((int*)iterator)[1]++;
    }

    // !=
    internal static bool HashDictIteratorsDiffer(DcmHashDictIterator* x, DcmHashDictIterator* y) =>
        ((int*)x)[1] != ((int*)y)[1] || ((int*)x)[3] != ((int*)y)[3];

    // DcmDataDictionary: its hash dictionary of normal entries at 0 (count at 16), the repeating
    // entries' list at 20 (count at 28), the skeleton count at 32 and the loaded flag at 36
    private class DataDictState
    {
        public readonly List<TagRange> Repeating = new List<TagRange>();
    }

    // The tag of a dictionary entry: a group and an element, each a value or a range whose members
    // are even ('e'), odd ('o') or all ('u'); a private entry also has its creator
    private class TagRange
    {
        public IntPtr Entry;
        public ushort Group, UpperGroup, Element, UpperElement;
        public char GroupRestriction = 'u', ElementRestriction = 'u';
        public string Creator;

        public bool IsRange => Group != UpperGroup || Element != UpperElement;

        public bool SameAs(TagRange other) => Group == other.Group && UpperGroup == other.UpperGroup && GroupRestriction == other.GroupRestriction
            && Element == other.Element && UpperElement == other.UpperElement && ElementRestriction == other.ElementRestriction && Creator == other.Creator;

        public bool Holds(ushort group, ushort element) =>
            In(group, Group, UpperGroup, GroupRestriction) && In(element, Element, UpperElement, ElementRestriction);

        private static bool In(ushort value, ushort lower, ushort upper, char restriction) =>
            value >= lower && value <= upper && (restriction == 'u' || (value & 1) == (restriction == 'o' ? 1 : 0));
    }

    private static readonly Dictionary<IntPtr, DataDictState> DataDicts = new Dictionary<IntPtr, DataDictState>();

    private static DataDictState DataDictOf(DcmDataDictionary* dict)
    {
        lock (Sync)
        {
            if (!DataDicts.TryGetValue((IntPtr)dict, out var state))
            {
                DataDicts[(IntPtr)dict] = state = new DataDictState();
                ConstructHashDict((DcmHashDict*)dict, 2047);
            }
            return state;
        }
    }

    // The entries that every dictionary holds
    private static readonly string[] Skeleton =
    {
        "(FFFE,E000)\tna\tItem", "(FFFE,E00D)\tna\tItemDelimitationItem", "(FFFE,E0DD)\tna\tSequenceDelimitationItem",
        "(0000-u-FFFF,0000)\tUL\tGenericGroupLength",
    };

    // DcmDataDictionary::reloadDictionaries: the skeleton, then the files that DCMDICTPATH names.
    // There is no built-in dictionary compiled into the stand-in: asking for it fails.
    internal static bool ReloadDictionaries(DcmDataDictionary* dict, bool loadBuiltin, bool loadExternal)
    {
        ClearDictionary(dict);
        foreach (var line in Skeleton)
            AddDictionaryLine(dict, line, false);
        ((int*)dict)[8] = ((int*)dict)[4] + ((int*)dict)[7];
        bool result = !loadBuiltin;
        if (loadExternal)
            foreach (var file in (Environment.GetEnvironmentVariable("DCMDICTPATH") ?? "").Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var name = Marshal.StringToHGlobalAnsi(file);
                result &= ReadDictionaryFile(dict, (sbyte*)name, true);
                Marshal.FreeHGlobal(name);
            }
        return result;
    }

    // DcmDataDictionary::clear
    internal static void ClearDictionary(DcmDataDictionary* dict)
    {
        var state = DataDictOf(dict);
        ClearHashDict((DcmHashDict*)dict);
        state.Repeating.ForEach(e => ReleaseEntry(dict, e.Entry));
        state.Repeating.Clear();
        ((int*)dict)[7] = 0;
        ((int*)dict)[8] = 0;
        ((byte*)dict)[36] = 0;
    }

    // ~DcmDataDictionary
    internal static void DeleteDictionary(DcmDataDictionary* dict)
    {
        ClearDictionary(dict);
        DeleteHashDict((DcmHashDict*)dict);
        lock (Sync)
            DataDicts.Remove((IntPtr)dict);
    }

    internal static void AddDictEntry(DcmDataDictionary* dict, DcmDictEntry* entry)
    {
        DataDictOf(dict);
        AddHashDictEntry((DcmHashDict*)dict, entry);
    }

    // An entry made here from its tag: a range of groups or elements makes it a repeating entry. One
    // with the same tag or range and creator takes the place of the one before.
    private static void AddFileEntry(DcmDataDictionary* dict, TagRange tag, DcmEVR evr, string name, string version)
    {
        var state = DataDictOf(dict);
        var entry = (DcmDictEntry*)@new(56u);
        Own(dict, (IntPtr)entry);
        var vr = (int)evr;
        var texts = new[] { Marshal.StringToHGlobalAnsi(name), Marshal.StringToHGlobalAnsi(version), Marshal.StringToHGlobalAnsi(tag.Creator) };
        ConstructDictEntry(entry, tag.Group, tag.Element, (DcmVR*)&vr, (sbyte*)texts[0], (sbyte*)texts[1], (sbyte*)texts[2]);
        Array.ForEach(texts, Marshal.FreeHGlobal);
        if (!tag.IsRange)
        {
            AddHashDictEntry((DcmHashDict*)dict, entry);
            return;
        }
        tag.Entry = (IntPtr)entry;
        int index = state.Repeating.FindIndex(tag.SameAs);
        if (index < 0)
            state.Repeating.Add(tag);
        else
        {
            ReleaseEntry(dict, state.Repeating[index].Entry);
            state.Repeating[index] = tag;
        }
        ((int*)dict)[7] = state.Repeating.Count;
    }

    // The VR that the dictionary holds for a tag and its private creator (null for none): a normal
    // entry first, then a repeating one. With a creator, the element's low byte alone matches too.
    private static DcmEVR? FindVR(DcmDataDictionary* dict, ushort group, ushort element, string creator)
    {
        var low = creator == null ? element : (ushort)(element & 0xFF);
        var entries = HashDictOf((DcmHashDict*)dict).Entries;
        var normal = entries.Find(e => e.Creator == creator && e.Key == ((uint)group << 16 | element))
            ?? entries.Find(e => e.Creator == creator && e.Key == ((uint)group << 16 | low));
        var entry = normal?.Entry ?? DataDictOf(dict).Repeating.Find(r => r.Creator == creator && (r.Holds(group, element) || r.Holds(group, low)))?.Entry;
        return entry == null ? (DcmEVR?)null : (DcmEVR)(*(int*)((byte*)entry.Value + 16));
    }

    // A group or element part: "gggg", or a range "gggg-gggg" (even members), "gggg-o-gggg" (odd)
    // or "gggg-u-gggg" (all)
    private const string TagPart = "([0-9A-Fa-f]{1,4})(?:-(?:([ou])-)?([0-9A-Fa-f]{1,4}))?";
    private static readonly Regex DictionaryTag = new Regex("^\\(" + TagPart + ",(?:\"([^\"]*)\",)?" + TagPart + "\\)$");

    // DcmDataDictionary::loadDictionary: lines in the toolkit's notation, "Tag<TAB>VR<TAB>Name<TAB>VM<TAB>Version",
    // '#' comments; the tag "(gggg,eeee)", a private one "(gggg,\"CREATOR\",ee)", and either part may be a
    // range. A bad line makes the result false; the good lines stay loaded.
    internal static bool ReadDictionaryFile(DcmDataDictionary* dict, sbyte* fileName, bool errorIfAbsent)
    {
        var path = Bytestring(fileName);
        if (!File.Exists(path))
            return !errorIfAbsent;
        bool good = true;
        foreach (var line in File.ReadAllLines(path))
            good &= AddDictionaryLine(dict, line, true);
        return good;
    }

    private static bool AddDictionaryLine(DcmDataDictionary* dict, string raw, bool loaded)
    {
        var line = raw.Trim();
        if (line.Length == 0 || line[0] == '#')
            return true;
        var fields = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
        var tag = fields.Length >= 3 ? DictionaryTag.Match(fields[0].Trim()) : Match.Empty;
        if (!tag.Success || !Enum.TryParse("EVR_" + fields[1].Trim(), out DcmEVR evr) || !Enum.IsDefined(typeof(DcmEVR), evr))
            return false;
        var groups = tag.Groups;
        var range = new TagRange { Creator = groups[4].Success ? groups[4].Value : null };
        Part(groups[1], groups[2], groups[3], out range.Group, out range.UpperGroup, out range.GroupRestriction);
        Part(groups[5], groups[6], groups[7], out range.Element, out range.UpperElement, out range.ElementRestriction);
        AddFileEntry(dict, range, evr, fields[2].Trim(), fields.Length > 4 ? fields[4].Trim() : null);
        if (loaded)
            ((byte*)dict)[36] = 1;
        return true;
    }

    private static void Part(Group lower, Group restriction, Group upper, out ushort low, out ushort high, out char restrict)
    {
        low = Convert.ToUInt16(lower.Value, 16);
        high = upper.Success ? Convert.ToUInt16(upper.Value, 16) : low;
        restrict = restriction.Success ? restriction.Value[0] : upper.Success ? 'e' : 'u';
    }
}
