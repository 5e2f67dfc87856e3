/*
 * Gives managed code direct access to native memory by pointer arithmetic at fixed byte offsets.
 * It has in-place construct and destroy helpers for string, int and pointer elements, and list
 * helpers for strings, ints and 160-byte file-info records. It also has wide-string length,
 * compare, copy, duplicate and format helpers, getters and setters for fields of device and logger
 * objects, and accessors for single-slot COM interface holders. The list helpers share one layout
 * of three pointer slots 4 bytes apart: first element at offset 0, one past the last element at 4,
 * and end of storage at 8. A list is empty when the first two slots are equal.
 */
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    internal static unsafe void ConstructString(std.hg* allocator, std.em* _Ptr, std.em* _Val)
    {
        // A null target means there is nothing to construct, so the method returns before touching
        // memory.
        if (_Ptr == null)
        {
            return;
        }
        // allocated keeps the target address for the cleanup in the finally block.
        std.em* allocated = _Ptr;
        // This flag is set only after every construction step finishes, so the finally block can
        // tell normal exit from an exception.
        bool constructed = false;
        try
        {
            *(int*)((byte*)_Ptr + 16) = 0;
            *(int*)((byte*)_Ptr + 20) = 0;
            // The two ints at offsets 16 and 20 are zeroed before cak and cae run on the element,
            // so those calls never see leftover bytes in those fields.
            cak(_Ptr, false, 0u);
            // Passes 0 and uint.MaxValue as the start and count arguments, so cae is asked for the
            // whole of _Val from its beginning.
            cae(_Ptr, _Val, 0u, uint.MaxValue);
            constructed = true;
        }
        finally
        {
            // This is reached only when cak or cae threw, and then the memory at _Ptr is handed to
            // delete.
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Copies one int into place, with no cleanup path, because a plain int copy has no step that
    /// can fail partway.
    /// </summary>
    internal static unsafe void ConstructInt(std.hl* allocator, int* _Ptr, int* _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    /// <summary>
    /// Same guarded construction as ConstructString, except that the last step calls cac with
    /// source instead of cae with a full range.
    /// </summary>
    internal static unsafe void ConstructStringMove(std.hg* allocator, std.em* _Ptr, std.em* source)
    {
        if (_Ptr == null)
        {
            return;
        }
        std.em* allocated = _Ptr;
        bool constructed = false;
        try
        {
            *(int*)((byte*)_Ptr + 16) = 0;
            *(int*)((byte*)_Ptr + 20) = 0;
            cak(_Ptr, false, 0u);
            cac(_Ptr, source);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Same steps as ConstructString: two fields zeroed, then cak, then cae over source from
    /// position 0 with count uint.MaxValue.
    /// </summary>
    internal static unsafe void ConstructStringCopy(std.hg* allocator, std.em* _Ptr, std.em* source)
    {
        if (_Ptr == null)
        {
            return;
        }
        std.em* allocated = _Ptr;
        bool constructed = false;
        try
        {
            *(int*)((byte*)_Ptr + 16) = 0;
            *(int*)((byte*)_Ptr + 20) = 0;
            cak(_Ptr, false, 0u);
            cae(_Ptr, source, 0u, uint.MaxValue);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Copies one int under the same construct-or-delete guard the string helpers use, so a throw
    /// before the flag is set deletes _Ptr.
    /// </summary>
    internal static unsafe void ConstructIntCopy(std.hl* allocator, int* _Ptr, int* source)
    {
        if (_Ptr == null)
        {
            return;
        }
        int* allocated = _Ptr;
        bool constructed = false;
        try
        {
            *_Ptr = *source;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Copies only the pointer value. The characters it points to are neither copied nor owned by
    /// the new slot.
    /// </summary>
    internal static unsafe void ConstructAnsiStringPointer(std.gs* allocator, sbyte** _Ptr, sbyte** source)
    {
        if (_Ptr == null)
        {
            return;
        }
        sbyte** allocated = _Ptr;
        bool constructed = false;
        try
        {
            *_Ptr = *source;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Does nothing, so destroying a slot leaves the characters it points to untouched.
    /// </summary>
    internal static unsafe void DestroyAnsiStringPointer(std.gs* allocator, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// Wide-character twin of ConstructAnsiStringPointer: only the pointer is copied into the slot.
    /// </summary>
    internal static unsafe void ConstructWideStringPointer(std.ha* allocator, char** _Ptr, char** source)
    {
        if (_Ptr == null)
        {
            return;
        }
        char** allocated = _Ptr;
        bool constructed = false;
        try
        {
            *_Ptr = *source;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)allocated, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void DestroyWideStringPointer(std.ha* allocator, char** _Ptr)
    {
    }

    /// <summary>
    /// Tears down one string element by calling cak with true, where construction passed false.
    /// </summary>
    internal static unsafe void DestroyString(std.hi* allocator, std.em* _Ptr)
    {
        cak(_Ptr, true, 0u);
    }

    internal static unsafe std.em* UncheckedString(std.em* _Src)
    {
        return _Src;
    }

    /// <summary>
    /// Forwards to cjt with a null value pointer and the non-scalar iterator tag, so string ranges
    /// take cjt's element-by-element path rather than a raw byte copy.
    /// </summary>
    internal static unsafe std.em* UninitializedMoveStrings(std.em* _First, std.em* _Last, std.em* _Dest, std.hi* _Al)
    {
        return cjt(_First, _Last, _Dest, _Al, null, default(std._Nonscalar_ptr_iterator_tag));
    }

    internal static unsafe std.em** StoreStringPointer(std.em** _Dest, std.em* _Src)
    {
        *_Dest = _Src;
        return _Dest;
    }

    internal static unsafe int* UncheckedInt(int* _Src)
    {
        return _Src;
    }

    /// <summary>
    /// Byte count is the element count times 4. For example, 3 ints give 12 bytes. memmove stays
    /// correct even when source and destination overlap. The return value is one past the last int
    /// written, here _Dest + 3.
    /// </summary>
    internal static unsafe int* UninitializedCopyInts(int* _First, int* _Last, int* _Dest, std.hn* _Al)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (int*)((byte*)memmove(_Dest, _First, byteCount) + byteCount);
    }

    internal static unsafe int** StoreIntPointer(int** _Dest, int* _Src)
    {
        *_Dest = _Src;
        return _Dest;
    }

    internal static unsafe void DestroyStringWithAllocator(std.hg* _Al, std.em* _Ptr)
    {
        cak(_Ptr, true, 0u);
    }

    /// <summary>
    /// Always returns null, whatever value is passed.
    /// </summary>
    internal static unsafe std.em* StringValueType(std.em* value)
    {
        return null;
    }

    internal static unsafe int* IntValueType(int* value)
    {
        return null;
    }

    /// <summary>
    /// Same byte copy as UninitializedCopyInts. The valueType and iteratorTag arguments only select
    /// this overload and are not read.
    /// </summary>
    internal static unsafe int* CopyIntRange(int* _First, int* _Last, int* _Dest, std.hn* allocator, int* valueType, std._Scalar_ptr_iterator_tag iteratorTag)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (int*)((byte*)memmove(_Dest, _First, byteCount) + byteCount);
    }

    internal static unsafe void DestroyString(std.hg* allocator, std.em* _Ptr)
    {
        cak(_Ptr, true, 0u);
    }

    /// <summary>
    /// Runs the same teardown as DestroyString, then frees the memory only when bit 0 of flags is
    /// set. Flags 1 gives teardown plus free, and flags 0 gives teardown only. The pointer is
    /// returned either way, and after a free it must not be used.
    /// </summary>
    internal static unsafe void* DeleteString(std.em* str, uint flags)
    {
        cak(str, true, 0u);
        if ((flags & 1u) != 0u)
        {
            delete((void*)str);
        }
        return str;
    }

    /// <summary>
    /// Compares up to _N wide chars and stops at the first difference, returning -1 if the first
    /// string's char is lower and 1 if it is higher. For example, "ab" against "ac" with _N 2 gives
    /// -1. With _N 0 the loop never runs and the result is 0.
    /// </summary>
    internal static unsafe int wmemcmp(char* _S1, char* _S2, uint _N)
    {
        while (_N > 0u)
        {
            if (*_S1 != *_S2)
            {
                int result = -1;
                if (*_S1 >= *_S2)
                {
                    result = -result;
                }
                return result;
            }
            _S1++;
            _S2++;
            _N -= 1u;
        }
        return 0;
    }

    /// <summary>
    /// Sorts an error code into four groups. 0 and 80 come back unchanged. 12 passes two codes to
    /// brj, and 22 and 34 pass one, and both groups then return the input. Any other code passes
    /// one code to brj and returns 0.
    /// </summary>
    internal static int CheckCrtError(int nError)
    {
        switch (nError)
        {
            case 0:
            case 80:
                return nError;
            case 12:
                brj(-2147024882);
                brj(-2147024809);
                return nError;
            case 22:
            case 34:
                brj(-2147024809);
                return nError;
            default:
                brj(-2147467259);
                return 0;
        }
    }

    internal static unsafe void CopyWideChars(char* _S1, uint _N1, char* _S2, uint _N)
    {
        // Same grouping of wmemcpy_s results as CheckCrtError, but each failing group ends with
        // the same final brj code, and nothing is returned.
        switch (wmemcpy_s(_S1, _N1, _S2, _N))
        {
            case 0:
            case 80:
                return;
            case 12:
                brj(-2147024882);
                brj(-2147024809);
                brj(-2147467259);
                return;
            case 22:
            case 34:
                brj(-2147024809);
                brj(-2147467259);
                return;
            default:
                brj(-2147467259);
                return;
        }
    }

    /// <summary>
    /// Counts wide chars up to the terminator, not counting it. Null and empty input both give 0.
    /// For example, "abc" gives 3.
    /// </summary>
    internal static unsafe int GetStringLength(char* str)
    {
        if (str == null)
        {
            return 0;
        }
        char* ptr = str;
        if (*str != '\0')
        {
            do
            {
                ptr++;
            }
            while (*ptr != '\0');
        }
        return (int)(ptr - str);
    }

    internal static unsafe ATL.ATLSTRINGRESOURCEIMAGE* FindStringResourceImage(HINSTANCE__* hInstance, uint id)
    {
        // Win32 string tables hold 16 strings per block, with block numbers starting at 1, so the
        // block is id shifted right by 4 plus 1. For example, id 35 gives 35 >> 4 = 2, so block 3.
        // A missing block returns null before ckc is called.
        HRSRC__* ptr = FindResourceW(hInstance, (ushort)((id >> 4) + 1u), 6);
        if (ptr == null)
        {
            return null;
        }
        return ckc(hInstance, ptr, id);
    }

    internal static unsafe ATL.ATLSTRINGRESOURCEIMAGE* FindStringResourceImage(HINSTANCE__* hInstance, uint id, ushort wLanguage)
    {
        // Same block number as the overload above, but the lookup is limited to the resource with
        // language wLanguage.
        HRSRC__* ptr = FindResourceExW(hInstance, 6, (ushort)((id >> 4) + 1u), wLanguage);
        if (ptr == null)
        {
            return null;
        }
        return ckc(hInstance, ptr, id);
    }

    internal static unsafe void RegisterExitHandler()
    {
        _atexit_m(&clq);
    }

    /// <summary>
    /// Returns a copy of the string in COM task memory, which the caller must release with
    /// CoTaskMemFree. It returns null for null input, a byte size over uint range, a failed
    /// allocation or a failed copy.
    /// </summary>
    internal static unsafe char* DuplicateToTaskMemory(char* lpszString)
    {
        if (lpszString == null)
        {
            return null;
        }
        char* ptr = lpszString;
        if (*lpszString != '\0')
        {
            do
            {
                ptr++;
            }
            while (*ptr != '\0');
        }
        int length = (int)(ptr - lpszString);
        if ((uint)(-1 - length) < 1u)
        {
            return null;
        }
        // The count adds one for the terminator, and the size doubles it for 2-byte chars. For
        // example, "abc" gives a count of 4 and a size of 8, so the terminator is copied too.
        uint count = (uint)(length + 1);
        ulong byteCount = count * 2ul;
        // The product is computed in 64 bits so that an oversized string is rejected here instead
        // of wrapping to a small allocation.
        if (byteCount > uint.MaxValue)
        {
            return null;
        }
        uint size = (uint)byteCount;
        char* copy = (char*)CoTaskMemAlloc(size);
        if (copy == null)
        {
            return null;
        }
        if (memcpy_s(copy, size, lpszString, size) != 0)
        {
            // The buffer is freed before returning null, so a failed copy does not leak it.
            CoTaskMemFree(copy);
            return null;
        }
        return copy;
    }

    internal static unsafe void* GetStringDataBuffer(ATL.CStringData* data)
    {
        // The character buffer starts 16 bytes past the start of the header.
        return (byte*)data + 16;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStringDataLocked(ATL.CStringData* data)
    {
        // A negative int at offset 12 counts as locked.
        return *(int*)((byte*)data + 12) < 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStringDataShared(ATL.CStringData* data)
    {
        // A value above 1 at offset 12 counts as shared. A locked header has a negative value
        // there, so it is never reported as shared.
        return *(int*)((byte*)data + 12) > 1;
    }

    internal static unsafe int GetFormattedLength(char* pszFormat, sbyte* args)
    {
        // _vscwprintf returns the formatted length without the terminator, or a negative value on
        // a bad format. A caller sizing a buffer must add 1.
        return _vscwprintf(pszFormat, args);
    }

    internal static unsafe int FormatString(char* pszBuffer, uint nLength, char* pszFormat, sbyte* args)
    {
        return vswprintf_s(pszBuffer, nLength, pszFormat, args);
    }

    /// <summary>
    /// Same count as GetStringLength: null gives 0, and the terminator is not counted.
    /// </summary>
    internal static unsafe int GetBaseTypeLength(char* pszSrc)
    {
        int result;
        if (pszSrc == null)
        {
            result = 0;
        }
        else
        {
            char* ptr = pszSrc;
            if (*pszSrc != '\0')
            {
                do
                {
                    ptr++;
                }
                while (*ptr != '\0');
            }
            result = (int)(ptr - pszSrc);
        }
        return result;
    }

    /// <summary>
    /// Trusts the given length and never reads pszSrc.
    /// </summary>
    internal static unsafe int GetBaseTypeLength(char* pszSrc, int nLength)
    {
        return nLength;
    }

    internal static unsafe void ConvertToBaseType(char* pszDest, int nDestLength, char* pszSrc, int nSrcLength)
    {
        // A source length of -1 means the string must be measured, and the count then includes the
        // terminator. For example, "hi" gives 3.
        if (nSrcLength == -1)
        {
            int num;
            if (pszSrc == null)
            {
                num = 0;
            }
            else
            {
                char* ptr = pszSrc;
                if (*pszSrc != '\0')
                {
                    do
                    {
                        ptr++;
                    }
                    while (*ptr != '\0');
                }
                num = (int)(ptr - pszSrc);
            }
            nSrcLength = num + 1;
        }
        // wmemcpy_s fails rather than overrunning when nSrcLength exceeds nDestLength, and the
        // result goes through the same grouping as CopyWideChars.
        switch (wmemcpy_s(pszDest, (uint)nDestLength, pszSrc, (uint)nSrcLength))
        {
            case 0:
            case 80:
                return;
            case 12:
                brj(-2147024882);
                brj(-2147024809);
                brj(-2147467259);
                return;
            case 22:
            case 34:
                brj(-2147024809);
                brj(-2147467259);
                return;
            default:
                brj(-2147467259);
                return;
        }
    }

    internal static unsafe void InitializeStringManager()
    {
        // The return value of bul is discarded, and only the ams flag records that this ran.
        bul();
        ams = true;
    }

    /// <summary>
    /// Same ordering rule as wmemcmp: at the first differing char the result is -1 or 1, and a zero
    /// count returns 0 at once.
    /// </summary>
    internal static unsafe int CompareChars(char* _First1, char* _First2, uint _Count)
    {
        if (_Count == 0u)
        {
            return 0;
        }
        uint num = _Count;
        char* ptr = _First2;
        char* ptr2 = _First1;
        while (0u < num)
        {
            if (*ptr2 != *ptr)
            {
                int result = -1;
                if (*ptr2 >= *ptr)
                {
                    result = -result;
                }
                return result;
            }
            ptr2++;
            ptr++;
            num -= 1u;
        }
        return 0;
    }

    internal static unsafe void ClearLog(LorveVio.CLogger* logger)
    {
        // The string list sits 4 bytes into the logger.
        std.gm* _Al = (std.gm*)((byte*)logger + 4);
        dxo((std._Container_base0*)_Al);
        // car gets the list's current [first, last) range before last is reset to first. This
        // empties the list, while the end-of-storage slot at offset 8 is left as it was.
        car(_Al, *(std.em**)_Al, *(std.em**)((byte*)_Al + 4));
        *(std.em**)((byte*)_Al + 4) = *(std.em**)_Al;
    }

    internal static unsafe void SetDeviceText(LorveVio.CDevice* device, std.em* value)
    {
        // The text string is stored at offset 36 of the device and is assigned through dzi.
        dzi((std.em*)((byte*)device + 36), value);
    }

    /// <summary>
    /// Writes element iAt of a uint array at offset 84. For example, iAt 2 writes offset 92. iAt is
    /// not range-checked here, so the caller must keep it inside the array.
    /// </summary>
    internal static unsafe void SetParameter(LorveVio.CDevice* device, int iAt, uint dwParam)
    {
        *(uint*)((byte*)device + 84 + iAt * 4) = dwParam;
    }

    /// <summary>
    /// Reads element iAt of a uint array at offset 104. For example, iAt 1 reads offset 108. As
    /// with SetParameter, iAt is not range-checked.
    /// </summary>
    internal static unsafe void GetResponseParameter(LorveVio.CDevice* device, int iAt, uint* dwParam)
    {
        *dwParam = *(uint*)((byte*)device + 104 + iAt * 4);
    }

    internal static unsafe void SetDataSize(LorveVio.CDevice* device, ulong llSize)
    {
        *(ulong*)((byte*)device + 200) = llSize;
    }

    internal static unsafe void SetDataBuffer(LorveVio.CDevice* device, byte* pData)
    {
        *(byte**)((byte*)device + 208) = pData;
    }

    /// <summary>
    /// pPath is dereferenced at once, so it must not be null. An empty path passes a length of 0 to
    /// cae.
    /// </summary>
    internal static unsafe void SetFilePath(LorveVio.CDevice* device, char* pPath)
    {
        char* ptr;
        uint num;
        if (*pPath == '\0')
        {
            num = 0u;
        }
        else
        {
            ptr = pPath;
            do
            {
                ptr++;
            }
            while (*ptr != '\0');
            num = (uint)(ptr - pPath);
        }
        // The measured length is passed to cae together with the characters, so the string stored
        // at offset 224 does not depend on the terminator.
        cae((std.em*)((byte*)device + 224), pPath, num);
    }

    /// <summary>
    /// Copies out the buffer pointer at offset 192 and the int length at offset 188, and returns 0
    /// in every case.
    /// </summary>
    internal static unsafe int GetData(LorveVio.CDevice* device, byte** pData, int* iLength)
    {
        *pData = *(byte**)((byte*)device + 192);
        *iLength = *(int*)((byte*)device + 188);
        return 0;
    }

    internal static unsafe uint GetTotalCount(LorveVio.CDevice* device)
    {
        // Adds the ints at offsets 20, 24 and 28 and returns the sum as uint. A negative sum wraps
        // to a large unsigned value.
        return (uint)(*(int*)((byte*)device + 28) + *(int*)((byte*)device + 24) + *(int*)((byte*)device + 20));
    }

    /// <summary>
    /// The bool at offset 4 holds the cancel flag.
    /// </summary>
    internal static unsafe void SetCancel(LorveVio.CDevice* device, [MarshalAs(UnmanagedType.U1)] bool bCancel)
    {
        object obj = new object();
        Monitor.Enter(obj);
        try
        {
            *(bool*)((byte*)device + 4) = bCancel;
        }
        finally
        {
            Monitor.Exit(obj);
        }
    }

    internal static unsafe ATL.sn* ConstructCString(ATL.sn* str)
    {
        // The manager obtained from bul is what cts ties the new string to, so a CString built
        // here uses that manager.
        ATL.IAtlStringMgr* ptr = bul();
        cts((ATL.so*)str, ptr);
        return str;
    }

    internal static unsafe void DestroyCString(ATL.sn* str)
    {
        ctt((ATL.so*)str);
    }

    /// <summary>
    /// The character pointer is the first field of the string object.
    /// </summary>
    internal static unsafe char* GetCStringBuffer(ATL.so* str)
    {
        return *(char**)str;
    }

    /// <summary>
    /// The begin iterator copies the list's first pointer, and the end iterator copies its last
    /// pointer.
    /// </summary>
    internal static unsafe std.gn* StringListBegin(std.gm* list, std.gn* iterator)
    {
        *(std.em**)iterator = *(std.em**)list;
        return iterator;
    }

    internal static unsafe std.gn* StringListEnd(std.gm* list, std.gn* iterator)
    {
        *(std.em**)iterator = *(std.em**)((byte*)list + 4);
        return iterator;
    }

    internal static unsafe std.em* DereferenceStringIterator(std.gn* iterator)
    {
        return *(std.em**)iterator;
    }

    /// <summary>
    /// Advances one string element, 24 bytes. Iteration is valid only while the iterator differs
    /// from the end iterator.
    /// </summary>
    internal static unsafe std.gn* IncrementStringIterator(std.gn* iterator)
    {
        *(byte**)iterator = *(byte**)iterator + 24;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringIteratorsDiffer(std.go* iterator, std.go* _Right)
    {
        return *(std.em**)iterator != *(std.em**)_Right;
    }

    /// <summary>
    /// All three slots null is the empty state, with no storage yet.
    /// </summary>
    internal static unsafe std.gp* ConstructIntList(std.gp* list)
    {
        *(int**)list = null;
        *(int**)((byte*)list + 4) = null;
        *(int**)((byte*)list + 8) = null;
        return list;
    }

    internal static unsafe void DestroyIntList(std.gp* list)
    {
        cty(list);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIntListEmpty(std.gp* list)
    {
        return *(int**)list == *(int**)((byte*)list + 4);
    }

    /// <summary>
    /// Pointer arithmetic scales _Pos by 4 bytes. _Pos must be below the element count, because it
    /// is not checked.
    /// </summary>
    internal static unsafe int* IntListAt(std.gp* list, uint _Pos)
    {
        return *(int**)list + _Pos;
    }

    /// <summary>
    /// Each COM holder is one pointer slot, and a null slot means no interface is held.
    /// </summary>
    internal static unsafe ATL.sc* InitializeComPointer(ATL.sc* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe ATL.sq* AccessComPointer(ATL.sp* comPointer)
    {
        return *(ATL.sq**)comPointer;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsComPointerNull(ATL.sp* comPointer)
    {
        return *(void**)comPointer == null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComPointerEquals(ATL.sp* comPointer, IPortableDevice* pT)
    {
        return *(IPortableDevice**)comPointer == pT;
    }

    internal static unsafe ATL.sa* InitializeComPointer(ATL.sa* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDeviceValues* GetComInterface(ATL.sr* comPointer)
    {
        return *(IPortableDeviceValues**)comPointer;
    }

    /// <summary>
    /// Returns the address of the slot so that a call with an interface out-parameter can write
    /// into it. A pointer already in the slot is not released here.
    /// </summary>
    internal static unsafe IPortableDeviceValues** GetComPointerAddress(ATL.sr* comPointer)
    {
        return (IPortableDeviceValues**)comPointer;
    }

    internal static unsafe ATL.ss* AccessComPointer(ATL.sr* comPointer)
    {
        return *(ATL.ss**)comPointer;
    }

    internal static unsafe ATL.sd* InitializeComPointer(ATL.sd* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDeviceCapabilities* GetComInterface(ATL.st* comPointer)
    {
        return *(IPortableDeviceCapabilities**)comPointer;
    }

    internal static unsafe IPortableDeviceCapabilities** GetComPointerAddress(ATL.st* comPointer)
    {
        return (IPortableDeviceCapabilities**)comPointer;
    }

    internal static unsafe ATL.su* AccessComPointer(ATL.st* comPointer)
    {
        return *(ATL.su**)comPointer;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsComPointerNull(ATL.st* comPointer)
    {
        return *(void**)comPointer == null;
    }

    internal static unsafe ATL.se* InitializeComPointer(ATL.se* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDeviceKeyCollection* GetComInterface(ATL.sv* comPointer)
    {
        return *(IPortableDeviceKeyCollection**)comPointer;
    }

    internal static unsafe IPortableDeviceKeyCollection** GetComPointerAddress(ATL.sv* comPointer)
    {
        return (IPortableDeviceKeyCollection**)comPointer;
    }

    internal static unsafe ATL.sw* AccessComPointer(ATL.sv* comPointer)
    {
        return *(ATL.sw**)comPointer;
    }

    internal static unsafe ATL.sb* InitializeComPointer(ATL.sb* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDevicePropVariantCollection* GetComInterface(ATL.sx* comPointer)
    {
        return *(IPortableDevicePropVariantCollection**)comPointer;
    }

    internal static unsafe IPortableDevicePropVariantCollection** GetComPointerAddress(ATL.sx* comPointer)
    {
        return (IPortableDevicePropVariantCollection**)comPointer;
    }

    internal static unsafe ATL.sy* AccessComPointer(ATL.sx* comPointer)
    {
        return *(ATL.sy**)comPointer;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsComPointerNull(ATL.sx* comPointer)
    {
        return *(void**)comPointer == null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComPointerDiffers(ATL.sx* comPointer, IPortableDevicePropVariantCollection* pT)
    {
        return *(IPortableDevicePropVariantCollection**)comPointer != pT;
    }

    internal static unsafe ATL.sf* InitializeComPointer(ATL.sf* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDeviceContent* GetComInterface(ATL.sz* comPointer)
    {
        return *(IPortableDeviceContent**)comPointer;
    }

    internal static unsafe IPortableDeviceContent** GetComPointerAddress(ATL.sz* comPointer)
    {
        return (IPortableDeviceContent**)comPointer;
    }

    internal static unsafe ATL.ta* AccessComPointer(ATL.sz* comPointer)
    {
        return *(ATL.ta**)comPointer;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsComPointerNull(ATL.sz* comPointer)
    {
        return *(void**)comPointer == null;
    }

    internal static unsafe std.tb* ConstructFileInfoList(std.tb* list)
    {
        *(void**)list = null;
        *(void**)((byte*)list + 4) = null;
        *(void**)((byte*)list + 8) = null;
        return list;
    }

    internal static unsafe void DestroyFileInfoList(std.tb* list)
    {
        cuk(list);
    }

    /// <summary>
    /// Divides the used bytes by the 160-byte record size. For example, 480 bytes between first and
    /// last gives 3.
    /// </summary>
    internal static unsafe uint FileInfoCount(std.tb* list)
    {
        return (uint)((*(byte**)((byte*)list + 4) - *(byte**)list) / 160);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFileInfoListEmpty(std.tb* list)
    {
        return *(byte**)list == *(byte**)((byte*)list + 4);
    }

    /// <summary>
    /// The offset is _Pos times 160. _Pos is not checked against FileInfoCount.
    /// </summary>
    internal static unsafe LorveVio.CDevice.StFileInfo* FileInfoAt(std.tb* list, uint _Pos)
    {
        return (LorveVio.CDevice.StFileInfo*)(*(byte**)list + _Pos * 160u);
    }

    internal static unsafe void AddFileInfo(std.tb* list, LorveVio.CDevice.StFileInfo* _Val)
    {
        byte* last = *(byte**)((byte*)list + 4);
        // The value being added may itself be an element of this list.
        bool insideList = (byte*)_Val < last && *(byte**)list <= (byte*)_Val;
        LorveVio.CDevice.StFileInfo* source = _Val;
        if (insideList)
        {
            // The element's index, not its address, is kept across the cuj call, and source is
            // rebuilt from the start pointer read after that call. For example, _Val at first +
            // 320 gives index 2.
            long index = ((byte*)_Val - *(byte**)list) / 160;
            // cuj is called only when the last slot has reached the end-of-storage slot.
            if (last == *(byte**)((byte*)list + 8))
            {
                cuj(list, 1u);
            }
            source = (LorveVio.CDevice.StFileInfo*)(*(byte**)list + index * 160);
        }
        else if (last == *(byte**)((byte*)list + 8))
        {
            cuj(list, 1u);
        }
        // The new record is built in place at the address held in the last slot, read again after
        // any cuj call.
        LorveVio.CDevice.StFileInfo* target = *(LorveVio.CDevice.StFileInfo**)((byte*)list + 4);
        if (target != null)
        {
            // Uses the same construct-or-delete guard as the element helpers above, so a throw
            // inside cqa sends target to delete.
            LorveVio.CDevice.StFileInfo* allocated = target;
            bool constructed = false;
            try
            {
                cqa(target, source);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)allocated, (void*)target);
                }
            }
        }
        *(byte**)((byte*)list + 4) = *(byte**)((byte*)list + 4) + 160;
    }

    /// <summary>
    /// Works like ClearLog: cuh gets the [first, last) range, then last is set back to first, and
    /// storage is kept.
    /// </summary>
    internal static unsafe void ClearFileInfoList(std.tb* list)
    {
        dxo((std._Container_base0*)list);
        cuh(list, *(LorveVio.CDevice.StFileInfo**)list, *(LorveVio.CDevice.StFileInfo**)((byte*)list + 4));
        *(LorveVio.CDevice.StFileInfo**)((byte*)list + 4) = *(LorveVio.CDevice.StFileInfo**)list;
    }

    /// <summary>
    /// Starts empty with all three slots null, the same way as ConstructFileInfoList.
    /// </summary>
    internal static unsafe std.tc* ConstructEntryList(std.tc* list)
    {
        *(void**)list = null;
        *(void**)((byte*)list + 4) = null;
        *(void**)((byte*)list + 8) = null;
        return list;
    }

    internal static unsafe void DestroyEntryList(std.tc* list)
    {
        cus(list);
    }

    internal static unsafe ATL.sh* InitializeComPointer(ATL.sh* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    /// <summary>
    /// Exposes the slot's address for an enumerator out-parameter. Any enumerator already held is
    /// not released first.
    /// </summary>
    internal static unsafe IEnumPortableDeviceObjectIDs** GetComPointerAddress(ATL.te* comPointer)
    {
        return (IEnumPortableDeviceObjectIDs**)comPointer;
    }

    internal static unsafe ATL.tf* AccessComPointer(ATL.te* comPointer)
    {
        return *(ATL.tf**)comPointer;
    }

    internal static unsafe ATL.si* InitializeComPointer(ATL.si* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }

    internal static unsafe IPortableDeviceProperties* GetComInterface(ATL.tg* comPointer)
    {
        return *(IPortableDeviceProperties**)comPointer;
    }

    internal static unsafe IPortableDeviceProperties** GetComPointerAddress(ATL.tg* comPointer)
    {
        return (IPortableDeviceProperties**)comPointer;
    }

    internal static unsafe ATL.th* AccessComPointer(ATL.tg* comPointer)
    {
        return *(ATL.th**)comPointer;
    }

    internal static unsafe ATL.sj* InitializeComPointer(ATL.sj* comPointer)
    {
        *(void**)comPointer = null;
        return comPointer;
    }
}
