using System;
namespace BRIVONOR.Lib.MachineIO
{
    /// <summary>
    /// This defines the IWebSynch interface. This interface is used to
    /// provide real-time spatial synchronization of the IO. 
    /// </summary>
    public interface IWebSync
    {
        /// <summary>
        /// Get whether the synchronization is ready 
        /// </summary>
        bool Ready { get; }

        /// <summary>
        /// Returns or sets the synchronization status.
        /// </summary>
        SynchronizationStatus SyncStatus { get; set; }

        /// <summary>
        /// Gets or sets the current adjustment offset. This is the calculated
        /// encoder resolution per roll (when positive resolution &lt; 360)
        /// </summary>
        double AdjustmentOffset { get; set; }

        /// <summary>
        /// Gets or sets the encoder resolution in counts/degrees
        /// </summary>
        double EncoderResolution { get; set; }

        /// <summary>
        /// Sets the frequency at which the web position event is triggered. The
        /// correct time to call this function is between the call to Ready and Start.
        /// </summary>
        TimeSpan WebPositionEventPeriod { get; set; }

        /// <summary>
        /// Get or set the current web position in mm.
        /// If absolute web position is not activated in the
        /// parameter file, this can be used to manually update
        /// the position to activate updates for the event output.
        /// </summary>
        double WebPosition { get; set; }
        /// <summary>
        /// Get the last error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Register an event handler for the web position changed event.
        /// </summary>
        event EventHandler<WebPositionChangedEventArgs> WebPositionChanged;

        /// <summary>
        /// Start the IO operation. The Ready property must first read as
        /// true prior to making this call. This method will start the WebSync
        /// operation. Will restart the webSync operation if it is running.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the WebSync IO operation.
        /// </summary>
        void Stop();
    }
}
