// Stand-in for the native DCMTK toolkit (see Module1.cs): elements, items, sequences and the file
// input stream, read in the little endian implicit and explicit VR transfer syntaxes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

internal static unsafe partial class Module1
{
    private const uint UndefinedLength = 0xFFFFFFFF;
    private static readonly string[] StringVRs = { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT" };
    // The string VRs that the specific character set affects
    private static readonly string[] CharacterSetVRs = { "PN", "LO", "LT", "SH", "ST", "UC", "UT" };
    // With the 32-bit length in the explicit syntax; ox and lt are written as OB or OW
    private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OW", "SQ", "UC", "UN", "UR", "UT", "ox", "lt" };
    // The global data dictionary, loaded at first use from the files that DCMDICTPATH names
    private static DcmDataDictionary* _dataDictionary;

    private abstract class DataObject
    {
        public ushort Group, Element;
        public uint Length;   // the length to read, as constructed or as read from the stream
        public bool Ready;    // its whole value has been read
    }

    private class ElementState : DataObject
    {
        public string VR;
        public byte[] Value = new byte[0];
    }

    private class ItemState : DataObject
    {
        public readonly List<IntPtr> Elements = new List<IntPtr>();
    }

    private class SequenceState : DataObject
    {
        public readonly List<IntPtr> Items = new List<IntPtr>();
    }

    private class StreamState
    {
        public byte[] Data;   // null when the file can't be read
        public long Position;
    }

    private static T Construct<T>(void* block, DcmTag* tag, uint length, T state) where T : DataObject
    {
        state.Group = tag == null ? (ushort)0xFFFE : tag->group;
        state.Element = tag == null ? (ushort)0xE000 : tag->element;
        state.Length = length;
        Set(block, state);
        return state;
    }

    internal static DcmItem* ConstructItem(DcmItem* item)
    {
        Construct(item, null, UndefinedLength, new ItemState());
        return item;
    }

    internal static DcmLongString* ConstructLongString(DcmLongString* element, DcmTag* tag, uint len)
    {
        Construct(element, tag, len, new ElementState { VR = "LO" });
        return element;
    }

    internal static DcmUnsignedShort* ConstructUnsignedShort(DcmUnsignedShort* element, DcmTag* tag, uint len)
    {
        Construct(element, tag, len, new ElementState { VR = "US" });
        return element;
    }

    /// <summary>
    /// The readAsUN argument goes unused here. In DCMTK it makes the sequence's content be read as
    /// implicit VR little endian, as for a sequence that arrived with the VR UN.
    /// </summary>
    internal static DcmSequenceOfItems* ConstructSequenceOfItems(DcmSequenceOfItems* sequence, DcmTag* tag, uint len, bool readAsUN)
    {
        Construct(sequence, tag, len, new SequenceState());
        return sequence;
    }

    // The virtual destructor of DcmObject and its subclasses: what it read goes with it
    internal static void DeleteObject(DcmObject* obj) => Free((IntPtr)obj);

    internal static DcmInputFileStream* ConstructInputFileStream(DcmInputFileStream* stream, sbyte* fileName, long offset)
    {
        var path = Bytestring(fileName);
        Set(stream, new StreamState { Data = File.Exists(path) ? File.ReadAllBytes(path) : null, Position = offset });
        return stream;
    }

    internal static void DeleteInputStream(DcmInputStream* stream) => Free((IntPtr)stream);

    // OFCondition: status at 0 (0 good, 2 error) and the code at 4
    private static OFCondition* Condition(bool good)
    {
        var condition = (OFCondition*)@new(8u);
        ((int*)condition)[0] = good ? 0 : 2;
        ((int*)condition)[1] = good ? 0 : 1;
        return condition;
    }

    /// <summary>
    /// Only explicit VR little endian is read as such here. Every other transfer syntax, big endian
    /// explicit included, is read as implicit VR little endian, whereas DCMTK reads big endian data
    /// in its own byte order. maxReadLength goes unused, so every value is loaded at once. DCMTK
    /// instead leaves values longer than maxReadLength in the file until they are first accessed.
    /// </summary>
    internal static OFCondition* ReadObject(DcmObject* obj, DcmInputStream* stream, E_TransferSyntax xfer, E_GrpLenEncoding glenc, uint maxReadLength)
    {
        var input = Get<StreamState>(stream);
        var state = Get<DataObject>(obj);
        return Condition(input?.Data != null && state != null && (state.Ready || Read(obj, state, input, xfer == E_TransferSyntax.EXS_LittleEndianExplicit)));
    }

    // The VR of an element read in the implicit syntax: the one the global data dictionary holds for
    // it and its private creator, else UN
    private static string DictionaryVR(ushort group, ushort element, string creator)
    {
        lock (Sync)
            if (_dataDictionary == null)
            {
                _dataDictionary = (DcmDataDictionary*)@new(40u);
                ReloadDictionaries(_dataDictionary, true, true);
            }
        return FindVR(_dataDictionary, group, element, creator)?.ToString().Substring(4) ?? "UN";
    }

    // The creator of a private tag (gggg,xxee): the value of its reservation (gggg,00xx) that the item read before it
    private static string PrivateCreator(List<IntPtr> elements, ushort group, ushort element)
    {
        var block = (ushort)(element >> 8);
        var reservation = new DcmTagKey { group = group, element = block };
        if (!IsPrivateReservation(&reservation))
            return null;
        var creator = elements.Select(e => Get<ElementState>((void*)e)).LastOrDefault(e => e != null && e.Group == group && e.Element == block);
        return creator == null ? null : Encoding.ASCII.GetString(creator.Value).TrimEnd(' ', '\0');
    }

    private static bool Read(void* block, DataObject state, StreamState input, bool explicitVR)
    {
        var data = input.Data;
        long end = state.Length == UndefinedLength ? data.Length : Math.Min(data.Length, input.Position + state.Length);
        if (state is ElementState element)
        {
            if (input.Position + state.Length > data.Length)
                return false;
            element.Value = data.Skip((int)input.Position).Take((int)state.Length).ToArray();
            input.Position += state.Length;
            return element.Ready = true;
        }
        bool isItem = state is ItemState;
        var children = isItem ? ((ItemState)state).Elements : ((SequenceState)state).Items;
        while (input.Position + 8 <= end)
        {
            ushort group = BitConverter.ToUInt16(data, (int)input.Position), tag = BitConverter.ToUInt16(data, (int)input.Position + 2);
            input.Position += 4;
            string vr = null;
            uint length;
            if (explicitVR && group != 0xFFFE)
            {
                vr = Encoding.ASCII.GetString(data, (int)input.Position, 2);
                bool longVR = LongVRs.Contains(vr);
                length = longVR ? BitConverter.ToUInt32(data, (int)input.Position + 4) : BitConverter.ToUInt16(data, (int)input.Position + 2);
                input.Position += longVR ? 8 : 4;
            }
            else
            {
                length = BitConverter.ToUInt32(data, (int)input.Position);
                input.Position += 4;
                if (group != 0xFFFE)
                    vr = DictionaryVR(group, tag, PrivateCreator(children, group, tag));
            }
            if (group == 0xFFFE && (tag == 0xE00D || tag == 0xE0DD))
                break;
            DataObject child;
            if (!isItem)
            {
                if (group != 0xFFFE || tag != 0xE000)
                    return false;
                child = new ItemState();
            }
            else if (vr == "SQ" || length == UndefinedLength)
                child = new SequenceState();
            else
                child = new ElementState { VR = vr };
            child.Group = group;
            child.Element = tag;
            child.Length = length;
            var childBlock = @new(64u);
            Set(childBlock, child);
            Own(block, (IntPtr)childBlock);
            children.Add((IntPtr)childBlock);
            if (!Read(childBlock, child, input, explicitVR))
                return false;
        }
        return state.Ready = true;
    }

    private static uint Length(void* block, DataObject state, bool explicitVR, bool undefined)
    {
        switch (state)
        {
            case ElementState element:
                return (uint)element.Value.Length;
            case ItemState item:
                return (uint)item.Elements.Sum(e => (long)EncodedLength((void*)e, explicitVR, undefined));
            default:
                return (uint)((SequenceState)state).Items.Sum(i => 8L + Length((void*)i, Get<DataObject>((void*)i), explicitVR, undefined) + (undefined ? 8 : 0));
        }
    }

    // An element of an item with its header and, for a sequence of undefined length, its delimitation
    private static uint EncodedLength(void* block, bool explicitVR, bool undefined)
    {
        var state = Get<DataObject>(block);
        bool sequence = state is SequenceState;
        string vr = sequence ? "SQ" : (state as ElementState)?.VR;
        uint header = explicitVR && LongVRs.Contains(vr) ? 12u : 8u;
        return header + Length(block, state, explicitVR, undefined) + (sequence && undefined ? 8u : 0u);
    }

    internal static uint GetObjectLength(DcmObject* obj, E_TransferSyntax xfer, E_EncodingType enctype) =>
        Length(obj, Get<DataObject>(obj), xfer == E_TransferSyntax.EXS_LittleEndianExplicit, enctype == E_EncodingType.EET_UndefinedLength);

    private static bool IsEmpty(DataObject state, bool normalize)
    {
        switch (state)
        {
            case ElementState element:
                return element.Value.Length == 0 || normalize && StringVRs.Contains(element.VR) && element.Value.All(b => b == ' ' || b == 0);
            case ItemState item:
                return item.Elements.Count == 0;
            default:
                return ((SequenceState)state).Items.Count == 0;
        }
    }

    internal static bool IsObjectEmpty(DcmObject* obj, bool normalize) => IsEmpty(Get<DataObject>(obj), normalize);

    private static bool HasExtendedCharacters(DataObject state, bool checkAllStrings)
    {
        switch (state)
        {
            case ElementState element:
                return (checkAllStrings ? StringVRs : CharacterSetVRs).Contains(element.VR) && element.Value.Any(b => b > 127);
            case ItemState item:
                return item.Elements.Any(e => HasExtendedCharacters(Get<DataObject>((void*)e), checkAllStrings));
            default:
                return ((SequenceState)state).Items.Any(i => HasExtendedCharacters(Get<DataObject>((void*)i), checkAllStrings));
        }
    }

    internal static bool ContainsExtendedCharacters(DcmObject* obj, bool checkAllStrings) => HasExtendedCharacters(Get<DataObject>(obj), checkAllStrings);

    // DcmSequenceOfItems::insert: before or after the item at where; past the end, appended. The
    // sequence owns the item from then on.
    internal static OFCondition* InsertItem(DcmSequenceOfItems* sequence, DcmItem* item, uint where, bool before)
    {
        var state = Get<SequenceState>(sequence);
        if (state == null || Get<ItemState>(item) == null)
            return Condition(false);
        int index = where >= state.Items.Count ? state.Items.Count : (int)where + (before ? 0 : 1);
        state.Items.Insert(index, (IntPtr)item);
        Own(sequence, (IntPtr)item);
        return Condition(true);
    }
}
