/*
 * Enumerates what a signal event can report: signal kinds, an exception, detector toggles, signal
 * list changes and cancelled input. The values are implicit, so SELF_DETERMINE is 0 and the
 * default, and inserting a member renumbers every member after it.
 */
namespace ObvaRo
{
    #region Enums
    public enum SignalEventAction { SELF_DETERMINE,
                                    MODULATED_SIGNAL,
                                    IRDA_PACKET,
                                    FLASH_CODE_SIGNAL,
                                    EXCEPTION,
                                    RC_DETECTOR_ENABLED,
                                    RC_DETECTOR_DISABLED,
                                    SIGNAL_ADDED,
                                    SIGNAL_REMOVED,
                                    SIGNAL_UPDATED,
                                    INPUT_CANCELLED};
    #endregion


}
