// Stand-in for the native DCMTK toolkit that the original mixed-mode DCMTK.NET assembly linked.
// Module1 holds the native functions that the wrapper calls and does their work plainly, in managed
// code, on blocks allocated here. The wrapper reads some places of those blocks itself (the tag key's
// group and element, a dictionary entry's fields, the counters of the dictionaries, an iterator's
// slots, DicomImage's interpretation and image handle, DICOMDIR's mode bytes), so they are kept there;
// any other state lives in managed tables keyed by the block's address.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static unsafe partial class Module1
{
    private static readonly object Sync = new object();
    private static readonly Dictionary<IntPtr, object> State = new Dictionary<IntPtr, object>();
    // Blocks that a block owns and frees with it: copied strings, entries and elements made here
    private static readonly Dictionary<IntPtr, List<IntPtr>> Owned = new Dictionary<IntPtr, List<IntPtr>>();

    internal static void* @new(uint size)
    {
        var block = Marshal.AllocHGlobal((int)Math.Max(size, 1u));
        for (int i = 0; i < size; i++)
            ((byte*)block)[i] = 0;
        return (void*)block;
    }

    internal static void delete(void* block, uint size) => Free((IntPtr)block);

    private static void Free(IntPtr block)
    {
        if (block == IntPtr.Zero)
            return;
        List<IntPtr> owned;
        lock (Sync)
        {
            State.Remove(block);
            if (Owned.TryGetValue(block, out owned))
                Owned.Remove(block);
        }
        if (owned != null)
            owned.ForEach(Free);
        Marshal.FreeHGlobal(block);
    }

    private static void Own(void* owner, IntPtr block)
    {
        lock (Sync)
        {
            if (!Owned.TryGetValue((IntPtr)owner, out var list))
                Owned[(IntPtr)owner] = list = new List<IntPtr>();
            list.Add(block);
        }
    }

    private static void Disown(void* owner, IntPtr block)
    {
        lock (Sync)
            if (Owned.TryGetValue((IntPtr)owner, out var list))
                list.Remove(block);
    }

    private static T Get<T>(void* block) where T : class
    {
        lock (Sync)
            return State.TryGetValue((IntPtr)block, out var value) ? value as T : null;
    }

    private static void Set(void* block, object value)
    {
        lock (Sync)
            State[(IntPtr)block] = value;
    }

    // A copy of the string that the owner frees with itself; null stays null
    private static sbyte* CopyString(void* owner, sbyte* text)
    {
        if (text == null)
            return null;
        var copy = Marshal.StringToHGlobalAnsi(Marshal.PtrToStringAnsi((IntPtr)text));
        Own(owner, copy);
        return (sbyte*)copy;
    }

    internal static string Bytestring(sbyte* text) => text == null ? null : Marshal.PtrToStringAnsi((IntPtr)text);

    // std::exception_ptr: one pointer to a shared, counted exception record
    internal static void __ExceptionPtrCopy(std.exception_ptr* target, std.exception_ptr* source)
    {
        var record = *(IntPtr*)source;
        if (record != IntPtr.Zero)
            (*(int*)record)++;
        *(IntPtr*)target = record;
    }

    internal static void __ExceptionPtrDestroy(std.exception_ptr* target)
    {
        var record = *(IntPtr*)target;
        if (record != IntPtr.Zero && --(*(int*)record) == 0)
            Free(record);
        *(IntPtr*)target = IntPtr.Zero;
    }

    // DcmTagKey::isGroupLength: (gggg,0000)
    internal static bool IsGroupLength(DcmTagKey* key) => key->element == 0;

    // DcmTagKey::isPrivate: odd group above 7, not 0xFFFF
    internal static bool IsPrivate(DcmTagKey* key) => (key->group & 1) != 0 && key->group > 7 && key->group != 0xFFFF;

    // DcmTagKey::isPrivateReservation: private, element 0x0010 to 0x00FF
    internal static bool IsPrivateReservation(DcmTagKey* key) => IsPrivate(key) && key->element >= 0x10 && key->element <= 0xFF;

    internal static DcmTag* ConstructTag(DcmTag* tag, ushort g, ushort e)
    {
        tag->group = g;
        tag->element = e;
        return tag;
    }

    // The virtual destructor of DcmTagKey and its subclasses
    internal static void DeleteTagKey(DcmTagKey* key) => Free((IntPtr)key);

    // DcmVR::setVR: a number outside the toolkit's VR table (44 entries) gives EVR_UNKNOWN
    internal static void SetVRType(DcmVR* vr, DcmEVR evr) => *(int*)vr = (int)evr >= 0 && (int)evr < 44 ? (int)evr : (int)DcmEVR.EVR_UNKNOWN;

    // DcmDictEntry: EVR at 16, tag name at 20, standard version at 32, private creator at 48
    internal static DcmDictEntry* ConstructDictEntry(DcmDictEntry* entry, ushort g, ushort e, DcmVR* vr, sbyte* name, sbyte* version, sbyte* creator)
    {
        entry->group = g;
        entry->element = e;
        *(int*)((byte*)entry + 16) = *(int*)vr;
        *(sbyte**)((byte*)entry + 20) = CopyString(entry, name);
        *(sbyte**)((byte*)entry + 32) = CopyString(entry, version);
        *(sbyte**)((byte*)entry + 48) = CopyString(entry, creator);
        return entry;
    }

    // DicomDirInterface: the DICOMDIR held (a pointer at 8, none yet) and the mode bytes 16 to 25
    internal static DicomDirInterface* ConstructDicomDirInterface(DicomDirInterface* dir)
    {
        for (int i = 21; i <= 24; i++)
            ((byte*)dir)[i] = 1;
        return dir;
    }

    internal static void ClearDicomDirInterface(DicomDirInterface* dir)
    {
        Free(*(IntPtr*)((byte*)dir + 8));
        *(IntPtr*)((byte*)dir + 8) = IntPtr.Zero;
    }

    internal static bool IsDicomDirValid(DicomDirInterface* dir) => *(IntPtr*)((byte*)dir + 8) != IntPtr.Zero;

    private static bool SwapMode(DicomDirInterface* dir, int offset, bool value)
    {
        bool old = ((byte*)dir)[offset] != 0;
        ((byte*)dir)[offset] = (byte)(value ? 1 : 0);
        return old;
    }

    internal static bool EnableAbortMode(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 16, newMode);
    internal static bool EnableMapFilenamesMode(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 17, newMode);
    internal static bool EnableInventMode(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 18, newMode);
    internal static bool EnableInventPatientIDMode(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 19, newMode);
    internal static bool EnableRetiredSOPClassSupport(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 20, newMode);
    internal static bool EnableIconImageMode(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 25, newMode);
    // The disable setters store newMode as given: the check is off when it is false, on when it is true
    internal static bool DisableEncodingCheck(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 21, newMode);
    internal static bool DisableResolutionCheck(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 22, newMode);
    internal static bool DisableTransferSyntaxCheck(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 23, newMode);
    internal static bool DisableConsistencyCheck(DicomDirInterface* dir, bool newMode) => SwapMode(dir, 24, newMode);
}
