// Stand-in for oleaut32: BSTR allocation and length, and VARIANT initialisation and copy, for the
// simple types. Called members only.
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// A BSTR of bytes bytes: its byte length in the 4 bytes before it, the bytes (copied from src,
    /// zeroed when src is null), then two zero bytes.
    /// </summary>
    internal static unsafe char* SysAllocStringByteLen(byte* src, uint bytes)
    {
        byte* block = (byte*)Marshal.AllocHGlobal((int)bytes + 6);
        *(uint*)block = bytes;
        for (uint i = 0; i < bytes + 2; i++)
        {
            block[4 + i] = src != null && i < bytes ? src[i] : (byte)0;
        }
        return (char*)(block + 4);
    }

    internal static unsafe uint SysStringByteLen(char* bstr)
    {
        return bstr == null ? 0 : *(uint*)((byte*)bstr - 4);
    }

    internal static unsafe void VariantInit(tagVARIANT* variant)
    {
        *(ushort*)variant = 0;
    }

    /// <summary>
    /// VariantCopy for the types without flags up to VT_UINT (23) other than VT_DISPATCH,
    /// VT_VARIANT, VT_UNKNOWN and 15: any other type is DISP_E_BADVARTYPE with dst untouched.
    /// dst is cleared first (its BSTR freed); a BSTR is copied into a new one.
    /// </summary>
    internal static unsafe int VariantCopy(tagVARIANT* dst, tagVARIANT* src)
    {
        ushort vt = *(ushort*)src;
        if (vt > 23 || vt == 9 || vt == 12 || vt == 13 || vt == 15)
        {
            return -2147352568;
        }
        if (dst != src)
        {
            char* old = *(char**)((byte*)dst + 8);
            if (*(ushort*)dst == 8 && old != null)
            {
                Marshal.FreeHGlobal((System.IntPtr)((byte*)old - 4));
            }
            System.Buffer.MemoryCopy(src, dst, 16, 16);
            char* bstr = *(char**)((byte*)src + 8);
            if (vt == 8 && bstr != null)
            {
                *(char**)((byte*)dst + 8) = SysAllocStringByteLen((byte*)bstr, SysStringByteLen(bstr));
            }
        }
        return 0;
    }
}
