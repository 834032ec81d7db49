using System;
using System.Runtime.InteropServices;

// Copies structs to and from byte buffers in their marshalled layout (Marshal.SizeOf bytes, as PacketSendHandler counts them)
public static class StructToBytes
{
	// Writes the value at offset and returns the number of bytes written
	public static int WriteStructToBytes<T>(T value, byte[] bytes, int offset) where T : struct
	{
		int size = Marshal.SizeOf<T>();
		CheckRange(bytes, offset, size);

		GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
		try
		{
			Marshal.StructureToPtr(value, handle.AddrOfPinnedObject() + offset, false);
		}
		finally
		{
			handle.Free();
		}
		return size;
	}

	public static T ReadStructFromBytes<T>(byte[] bytes, int offset) where T : struct
	{
		CheckRange(bytes, offset, Marshal.SizeOf<T>());

		GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
		try
		{
			return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
		}
		finally
		{
			handle.Free();
		}
	}

	private static void CheckRange(byte[] bytes, int offset, int size)
	{
		if (bytes == null)
			throw new ArgumentNullException(nameof(bytes));
		if (offset < 0 || offset > bytes.Length - size)
			throw new ArgumentOutOfRangeException(nameof(offset), "StructToBytes: " + size + " bytes at " + offset + " do not fit in " + bytes.Length);
	}
}
