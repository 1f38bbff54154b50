// Stand-in for the ICM's native serial transfer class CSerTransfer and its Module1 thunks (outside
// code of the mixed C++/CLI server; see the README). The native object is a small block of
// unmanaged memory naming its port; the transfer goes to the ICM device stand-in.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct CSerTransfer
{
    public int Port;
    public int ParametersLoaded;
}

internal static unsafe partial class Module1
{
    /// <summary>Opens the serial interface on COM port number port.</summary>
    public static CSerTransfer* SerTransferOpen(int port)
    {
        if (port < 1)
            return null;
        CSerTransfer* t = (CSerTransfer*)Marshal.AllocHGlobal(sizeof(CSerTransfer));
        t->Port = port;
        t->ParametersLoaded = 0;
        return t;
    }

    public static void SerTransferClose(CSerTransfer* t)
    {
        Marshal.FreeHGlobal((IntPtr)t);
    }

    /// <summary>Loads the interface parameters; 1 on success.</summary>
    public static int SerTransferLoadParameters(CSerTransfer* t, int reload)
    {
        t->ParametersLoaded = reload;
        return 1;
    }

    /// <summary>Resets the interface module; 1 on success.</summary>
    public static int SerTransferReset(CSerTransfer* t)
    {
        t->ParametersLoaded = 0;
        return 1;
    }

    /// <summary>Sends a command frame and returns the number of answer words put into answer.</summary>
    public static int SerTransferSend(CSerTransfer* t, ushort* command, int length, ushort* answer, int capacity)
    {
        ushort[] cmd = new ushort[length];
        for (int i = 0; i < length; i++)
            cmd[i] = command[i];
        IcmDevice.Current.Progress = 0;
        ushort[] reply = IcmDevice.Current.Transfer(cmd);
        int n = Math.Min(reply.Length, capacity);
        for (int i = 0; i < n; i++)
            answer[i] = reply[i];
        return n;
    }

    /// <summary>Progress of a long transfer in percent.</summary>
    public static int SerTransferProgress(CSerTransfer* t)
    {
        return IcmDevice.Current.Progress;
    }
}
