/*
 * Adds a current position snapshot, diagnostic events, encoder direction, sync mark mode, default
 * repeat length and a counter reset to the web sync contract.
 */
using System;
namespace BRIVONOR.Lib.MachineIO
{
    public interface IExtendedWebSync : IWebSync
    {
        /// <summary>
        /// Uses the same args type that WebPositionChanged raises.
        /// </summary>
        WebPositionChangedEventArgs CurrentPositionInformation { get; }

        event EventHandler<SyncronisationDiagnostics> DiagnosticInformationChanged;

        bool InverseEncoderDirection { get; set; }

        int SyncMarkMode { get; set; }

        double DefaultRepeatLength { get; set; }

        void CounterReset();
    }
}
