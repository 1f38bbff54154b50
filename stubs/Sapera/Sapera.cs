// Stand-in for Teledyne DALSA Sapera (the frame grabber board X64-CL_Express_1 and its native
// classes as the mixed C++/CLI server calls them through Module1; see the README). The board
// grabs from the ICM camera head stand-in: a frame of the set size at the white level of the head
// while LEDs are on, dark while none is, with the fall-off of a line light towards the edges.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SapAcquisition
{
    public int ResourceIndex;
    public int ConfigLoaded;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SapBuffer
{
    public int Width;
    public int Height;
    public byte* Data;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SapTransfer
{
    public SapAcquisition* Acquisition;
    public SapBuffer* Buffer;
    public int FramesGrabbed;
    public long Ready;
}

internal static unsafe partial class Module1
{
    const string Board = "X64-CL_Express_1";

    /// <summary>SapLocation copy constructor.</summary>
    public static void SapLocationCopy(SapLocation* location, SapLocation* source)
    {
        Buffer.MemoryCopy(source, location, 44, 44);
    }

    /// <summary>SapLocation destructor.</summary>
    public static void SapLocationDestroy(SapLocation* location)
    {
        for (int i = 0; i < 44; i++)
            ((byte*)location)[i] = 0;
    }

    /// <summary>SapXferParams destructor.</summary>
    public static void SapXferParamsDestroy(SapXferParams* parameters)
    {
    }

    /// <summary>SapLocation for a server (board) name and resource index: the index, then the
    /// name, at most 39 characters.</summary>
    public static void SapLocationInit(SapLocation* location, sbyte* server, int resourceIndex)
    {
        byte* p = (byte*)location;
        *(int*)p = resourceIndex;
        int i = 0;
        for (; i < 39 && server[i] != 0; i++)
            p[4 + i] = (byte)server[i];
        p[4 + i] = 0;
    }

    static string ServerName(SapLocation* location)
    {
        return new string((sbyte*)location + 4);
    }

    /// <summary>Opens an acquisition on the location with a camera configuration file; null when
    /// there is no such board or the file is no camera configuration.</summary>
    public static SapAcquisition* SapAcquisitionCreate(SapLocation* location, sbyte* configFile)
    {
        string file = new string(configFile);
        if (ServerName(location) != Board || !file.EndsWith(".ccf", StringComparison.OrdinalIgnoreCase))
            return null;
        SapAcquisition* acquisition = (SapAcquisition*)Marshal.AllocHGlobal(sizeof(SapAcquisition));
        acquisition->ResourceIndex = *(int*)location;
        acquisition->ConfigLoaded = 1;
        return acquisition;
    }

    public static void SapAcquisitionDestroy(SapAcquisition* acquisition)
    {
        Marshal.FreeHGlobal((IntPtr)acquisition);
    }

    /// <summary>Resources of the board, one line each.</summary>
    public static string SapResources(sbyte* server)
    {
        return new string(server) == Board ? "Acquisition resource 0: CameraLink Full Color RGB #1" : "";
    }

    /// <summary>Serial number of the board, empty when there is none.</summary>
    public static string SapSerialNumber(sbyte* server)
    {
        return new string(server) == Board ? "H1401234" : "";
    }

    /// <summary>Whether the camera drives the pixel clock (0) or the line valid signal (1).</summary>
    public static bool SapAcquisitionSignalPresent(SapAcquisition* acquisition, int signal)
    {
        return acquisition->ConfigLoaded != 0;
    }

    public static SapBuffer* SapBufferCreate(int width, int height)
    {
        SapBuffer* buffer = (SapBuffer*)Marshal.AllocHGlobal(sizeof(SapBuffer));
        buffer->Width = width;
        buffer->Height = height;
        buffer->Data = (byte*)Marshal.AllocHGlobal(4 * width * height);
        return buffer;
    }

    public static void SapBufferDestroy(SapBuffer* buffer)
    {
        Marshal.FreeHGlobal((IntPtr)buffer->Data);
        Marshal.FreeHGlobal((IntPtr)buffer);
    }

    public static SapTransfer* SapTransferCreate(SapAcquisition* acquisition, SapBuffer* buffer)
    {
        SapTransfer* transfer = (SapTransfer*)Marshal.AllocHGlobal(sizeof(SapTransfer));
        transfer->Acquisition = acquisition;
        transfer->Buffer = buffer;
        transfer->FramesGrabbed = 0;
        return transfer;
    }

    public static void SapTransferDestroy(SapTransfer* transfer)
    {
        Marshal.FreeHGlobal((IntPtr)transfer);
    }

    /// <summary>Grabs one frame into the transfer's buffer, packed 32-bit BGRA.</summary>
    public static void SapTransferSnap(SapTransfer* transfer)
    {
        SapBuffer* buffer = transfer->Buffer;
        // With light, the head's white control holds its white level (470 is 128 here), shaded
        // towards the edges; without, the dark level is 2.
        double white = IcmDevice.Current.LitCurrent() > 0 ? IcmDevice.Current.WhiteLevel * 128.0 / 470 : 0;
        double[] channel = { 0.95, 0.97, 1.0 };             // blue, green, red
        for (int x = 0; x < buffer->Width; x++) {
            double edge = 0.8 + 0.2 * Math.Sin(Math.PI * (x + 0.5) / buffer->Width);
            for (int c = 0; c < 3; c++) {
                byte value = (byte)Math.Min(255.0, Math.Round(2 + white * channel[c] * edge));
                for (int y = 0; y < buffer->Height; y++)
                    buffer->Data[4 * (y * buffer->Width + x) + c] = value;
            }
            for (int y = 0; y < buffer->Height; y++)
                buffer->Data[4 * (y * buffer->Width + x) + 3] = 255;
        }
        transfer->FramesGrabbed++;
        transfer->Ready = DateTime.UtcNow.AddSeconds(buffer->Height * IcmDevice.Current.LinePeriod).Ticks;
    }

    /// <summary>Waits up to timeout ms for the snapped frame; false when none came.</summary>
    public static bool SapTransferWait(SapTransfer* transfer, int timeout)
    {
        // The frame is there once its lines have come at the head's line rate.
        long wait = (transfer->Ready - DateTime.UtcNow.Ticks) / TimeSpan.TicksPerMillisecond;
        if (wait > timeout)
            return false;
        if (wait > 0)
            System.Threading.Thread.Sleep((int)wait);
        return transfer->FramesGrabbed > 0;
    }
}
