/*
 * Exposes a native library's file and buffer functions through P/Invoke and adds managed overloads
 * that take arrays. Each overload pins its arrays with a GCHandle so the garbage collector cannot
 * move them during the native call. It then passes their addresses, frees the handles and returns
 * the native result unchanged.
 */
using System.Runtime.InteropServices;

public class LZ4Plugin
{
	/// <summary>
	/// The platform loader resolves this name, adding its own prefix and extension.
	/// </summary>
	const string pluginName = "LZ4Plugin";

	[DllImport(pluginName)]
	public static extern int WriteFile(string fileName, System.IntPtr data, int length);

	[DllImport(pluginName)]
	public static extern int LoadFile(string fileName, System.IntPtr dataBuffer, int length);

	[DllImport(pluginName)]
	public static extern int CompressBuffer (System.IntPtr input, int input_length, System.IntPtr output, int output_length);

	[DllImport(pluginName)]
	public static extern int DecompressBuffer (System.IntPtr input, int input_length, System.IntPtr output, int output_length);

	/// <summary>
	/// length is forwarded without checking it against the array, which holds data.Length * 8
	/// bytes.
	/// </summary>
	public static int WriteFile(string fileName, long[] data, int length)
	{
		// A pinned handle has to be freed, or the array stays fixed in memory.
		GCHandle l_handle = GCHandle.Alloc(data, GCHandleType.Pinned); 
		int l_out = WriteFile(fileName, l_handle.AddrOfPinnedObject(), length);

		l_handle.Free();

		return l_out;
	}

	public static int LoadFile(string fileName, long[] dataBuffer, int length)
	{
		GCHandle l_handle = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned); 
		int l_out = LoadFile(fileName, l_handle.AddrOfPinnedObject(), length);
		
		l_handle.Free();

		return l_out;
	}

    public static int CompressBuffer (byte[] input, int inputLength, byte[] output, int outputLength)
    {
		GCHandle l_handle_input = GCHandle.Alloc(input, GCHandleType.Pinned); 
		GCHandle l_handle_output = GCHandle.Alloc(output, GCHandleType.Pinned); 

        // Both arrays stay pinned until the native call returns. Only then are the handles freed.
        int l_out = CompressBuffer(l_handle_input.AddrOfPinnedObject(), inputLength, l_handle_output.AddrOfPinnedObject(), outputLength);
		l_handle_input.Free();
		l_handle_output.Free();
		return l_out;
    }

    public static int DecompressBuffer(byte[] input, int inputLength, byte[] output, int outputLength)
    {
		// The pin and free order differs from CompressBuffer but has no effect, since each handle
		// is independent.
		GCHandle l_handle_output = GCHandle.Alloc(output, GCHandleType.Pinned); 
		GCHandle l_handle_input = GCHandle.Alloc(input, GCHandleType.Pinned); 

        int l_out = DecompressBuffer(l_handle_input.AddrOfPinnedObject(), inputLength, l_handle_output.AddrOfPinnedObject(), outputLength);
		l_handle_output.Free();
		l_handle_input.Free();
		return l_out;
    }
}
