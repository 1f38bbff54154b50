using BRIVONOR.Lib.Configuration;

namespace BRIVONOR.Product.Lector.Business.RewinderControl
{
    /// <summary>
    /// The numeric values are used by position, so new events go before AtUserButton, which must
    /// stay last at 12.
    /// </summary>
    public enum RewindingEventType
    {
        AtBeginOfDefectiveRange = 0,  // don't change order
        AtEndOfDefectiveRange,        // don't change order
        AtDefect,                     // don't change order
        AtLaneActivated,              // don't change order
        AtLaneDeactivated,            // don't change order
        AtDefectDetectionStart,       // don't change order
        AtDefectDetectionStop,        // don't change order
        AtDefectDetectionPaused,      // don't change order
        AtDefectDetectionContinued,   // don't change order
        AtControlIntermission_ControlPaused, // don't change order
        AtControlIntermission_ControlContinued, // don't change order
        AtManualMarker, // don't change order
        AtUserButton // don't change order, 12, keep at the end. 
    }

    public enum RewindingButton
    {
        Start = 0,
        Jog = 1,
        Slow = 2,
        Stop = 3
    }

    public enum SignalPolarity
    {
        Positive = 0,
        Negative = 1
    }
}
