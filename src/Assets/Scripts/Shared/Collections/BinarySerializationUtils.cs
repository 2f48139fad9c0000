/*
 * Converts layout-declared structs to and from raw bytes through unmanaged memory, sized by
 * Marshal.SizeOf. FromBytes reads exactly SizeOf(T) bytes, so the array must hold at least that
 * many.
 */
using System.Runtime.InteropServices;

public class BinarySerializationUtils
{
    public static byte[] GetBytes(object obj)
    {
        int size = Marshal.SizeOf(obj);
        byte[] bytes = new byte[size];
        System.IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(obj, ptr, false);
        Marshal.Copy(ptr, bytes, 0, size);
        Marshal.FreeHGlobal(ptr);
        return bytes;
    }

    public static int GetSize(object obj)
    {
        return Marshal.SizeOf(obj);
    }

    public static T FromBytes<T>(byte[] bytes)
    {
        T obj = default(T);
        int size = Marshal.SizeOf(obj);
        System.IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.Copy(bytes, 0, ptr, size);
        obj = (T)Marshal.PtrToStructure(ptr, obj.GetType());
        Marshal.FreeHGlobal(ptr);
        return obj;
    }
}
