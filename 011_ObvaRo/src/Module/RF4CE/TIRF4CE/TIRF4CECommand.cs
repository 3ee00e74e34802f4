namespace ObvaRo.Module.RF4CE.TIRF4CE
{
	using Structs;

	/// <summary>
	/// Enum of TI RF4CE commands.
	/// </summary>
	public enum TIRF4CECommand
	{
		/// <summary>
		/// Start the node identification request.
		/// </summary>
		StartIdentify,

		/// <summary>
		/// Stop the node identification request.
		/// </summary>
		StopIdentify,

		/// <summary>
		/// End the node identification request.
		/// </summary>
		EndIdentify,

		/// <summary>
		/// Start the node locate request.
		/// </summary>
		StartLocate,

		/// <summary>
		/// Stop the node locate request.
		/// </summary>
		StopLocate,

		/// <summary>
		/// Start the node binding request.
		/// </summary>
		StartBind,

		/// <summary>
		/// Start the trial pair request.
		/// </summary>
		StartTrialPair,

		/// <summary>
		/// Stop the trial pair request.
		/// </summary>
		StopTrialPair,

        /// <summary>
        /// Clears the trial pair information during a trial pair operation.
        /// </summary>
        ClearTrialState,

        /// <summary>
        /// End the trial pair request.
        /// </summary>
        EndTrialPair,

        /// <summary>
        /// Start the user control pressed action request.
        /// </summary>
        StartSendingUserControlPressed,

		/// <summary>
		/// Stop the user control pressed action request.
		/// </summary>
		StopSendingUserControlPressed,

		/// <summary>
		/// Release the user control pressed action request.
		/// </summary>
		ReleaseSendingUserControl,

		/// <summary>
		/// Start a send user control repeat pressed request.
		/// </summary>
		StartSendingUserControlRepeat,

		/// <summary>
		/// Stop a send user control repeat pressed request.
		/// </summary>
		StopSendingUserControlRepeat,

		/// <summary>
		/// Reset the node to factory settings.
		/// </summary>
		Reset,

		/// <summary>
		/// Start a binary data transfer request.
		/// </summary>
		StartSendingData,

		/// <summary>
		/// Stop a binary data transfer request.
		/// </summary>
		StopSendingData,

		/// <summary>
		/// Get the node frame counter.
		/// </summary>
		GetFrameCounter,

		/// <summary>
		/// Start a voice transfer request.
		/// </summary>
		StartSendingVoice,

		/// <summary>
		/// Stop a voice transfer request.
		/// </summary>
		StopSendingVoice,

		/// <summary>
		/// Remove a pairing record.
		/// </summary>
		RemovePairingRecord,

		/// <summary>
		/// Start send MonoVolt message.
		/// </summary>
		StartSendingMonoVolt,

		/// <summary>
		/// Stop send MonoVolt message.
		/// </summary>
		StopSendingMonoVolt,

		/// <summary>
		/// Start send Red button press message.
		/// </summary>
		StartSendingRedPress,

		/// <summary>
		/// Stop send Red button press message.
		/// </summary>
		StopSendingRedPress,

		/// <summary>
		/// Start send Scroll message.
		/// </summary>
		StartSendingScroll,

		/// <summary>
		/// Stop send Scroll message.
		/// </summary>
		StopSendingScroll,

		/// <summary>
		/// Start send Trackpad message.
		/// </summary>
		StartSendingTrackpad,

		/// <summary>
		/// Stop send Trackpad message.
		/// </summary>
		StopSendingTrackpad,

		/// <summary>
		/// Start send Hold Focus message.
		/// </summary>
		StartSendingHoldFocus,

		/// <summary>
		/// Stop send Hold Focus message.
		/// </summary>
		StopSendingHoldFocus,

		/// <summary>
		/// Start send Start Focus message.
		/// </summary>
		StartSendingStartFocus,

		/// <summary>
		/// Stop send Start Focus message.
		/// </summary>
		StopSendingStartFocus,

		/// <summary>
		/// Start send VUI Key.
		/// </summary>
		StartSendingVUIKeyPressed,
		/// <summary>
		/// These two members have no summary. Like every member, their values are positional, so
		/// inserting a member renumbers all those after it.
		/// </summary>
		StartSendingVUIKeyRepeat,
		StopSendingVUIKeyPressed,

		/// <summary>
		/// Start packaged data message.
		/// </summary>
		StartSendingPackagedData,

        /// <summary>
        /// Stop sending packaged data message.
        /// </summary>
        StopSendingPackagedData,

		/// <summary>
		/// Power state message.
		/// </summary>
		StartSendingPowerState,

		/// <summary>
		/// Stop sending power state message.
		/// </summary>
		StopSendingPowerState,

		/// <summary>
		/// Start sending Generic RC Profile remote control command pressed.
		/// </summary>
		StartSendingGenericUserControl,

		/// <summary>
		/// Stop sending Generic RC Profile remote control command pressed.
		/// </summary>
		StopSendingGenericUserControl,

		/// <summary>
		/// Start sending Generic RC Profile remote control command repeat.
		/// </summary>
		StartSendingGenericUserControlRepeat,

		/// <summary>
		/// Stop sending Generic RC Profile remote control command repeat.
		/// </summary>
		StopSendingGenericUserControlRepeat,

		/// <summary>
		/// Release sending Generic RC Profile remote control command.
		/// </summary>
		ReleaseSendingGenericUserControl,

        /// <summary>
        /// Sending RF4CE message on ZID for R10 module.
        /// </summary>
        StartSendingZIDReportData,

        /// <summary>
        /// Sending RF4CE message for ZID for R10 module.
        /// </summary>
        StartSendingR10ReportData
	}
}
