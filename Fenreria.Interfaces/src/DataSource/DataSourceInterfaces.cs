namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Keys that name the data-source interfaces. Members take implicit values from 0 in
    /// declaration order, so inserting or reordering shifts every later value.
    /// </summary>
    public enum DataSourceInterfaces
    {
        DATA_SOURCE_TRUNK,
        DATA_SOURCE_MANAGER,
        CAPTURE,
        FRAMEBUFFER,
        FRAME_COMPUTER_MANAGER,
        PROCESSOR,
        START_STOP_SOURCE,
        CONSUMER,
        SOURCE_SELECT_CONNECT,
        SUBSCRIPTION_RATE,
        CAPTURE_RATE,
        ULTRACAL,
        ULTRACAL_CLIENT,
        REFERENCE_SUBTRACT,
        SETUP_EGB,
        SETUP_EGB_CLIENT,
        AUTOX,
        AUTOX_CLIENT,
        VIDEO_TRIGGER,
        DATA_SOURCE_FINDER,
        EXECUTABLE_LAUNCHER,
        GAIN_CORRECTION,
        BAD_PIXEL_CORRECTION,
        CUSTOM_ROI,
        BEAM_DETECTOR,
        CONSOLE_CHANNEL,
        CHANNEL_BUILDER,
        SMEAR_CORRECTOR,
        VERTICAL_LINE_FIT,
        HORIZONTAL_LINE_FIT,
        SMEAR_CORRECTION_COORDINATOR,
        BLOOMING_CORRECTION,
        BLOOMING_CORRECTOR,
        POINT_SPREAD_COORDINATOR,
        EG_CALCULATOR,

        // The name under which the Pyrocam III's raw data source (111) adds itself to its trunk.
        NotUsed,
    }

    /// <summary>
    /// Declaration order gives FRAME 0, RESULT 1 and DISPLAY 2. Reordering changes any comparison
    /// or stored value based on these numbers.
    /// </summary>
    public enum FrameComputingPriority
    {
        FRAME,
        RESULT,
        DISPLAY,
        /// <summary>
        /// A consumer that takes frames without asking for them to be computed (039's single frame grabber).
        /// </summary>
        Ignore,
    }

    /// <summary>
    /// Keys for frame buffer state entries.
    /// </summary>
    public enum FrameBufferState
    {
        NUM_FRAMES,
        COMMENT,
        COMMENTING
    }

    /// <summary>
    /// Ribbon panel keys for the data source. Values follow declaration order, so append new panels
    /// at the end.
    /// </summary>
    public enum DataSourceRibbonPanels
    {
        CONTROLS_RIBBON_PANEL_RESIDENT,
        CONTROLS_RIBBON_PANEL,
        CONTROLS_RIBBON_CAPTURE,
        STARTSTOP_RIBBON_PANEL,
        ULTRACAL_RIBBON_PANEL,
        AUTO_EXPOSURE_RIBBON_PANEL,
        POWER_METER_RIBBON_PANEL,
        VIDEO_TRIGGER_RIBBON_PANEL,
        CONTROLS_RIBBON_SOURCE_RESIDENT,
        MASTER_SLAVE_RIBBON_PANEL,
        LICENSE_RIBBON_PANEL,
        FRAME_FORMAT_RIBBON_PANEL,

        // The keys under which the data source manager (086) offers its source and capture panels.
        SOURCE_SELECT_CONNECT,
        SOURCE_SELECT_CONNECT_RIBBON,
        CAPTURE_RIBBON,
        CAPTURE,
    }

    /// <summary>
    /// State keys, one per data-source area. Values are implicit and follow declaration order.
    /// </summary>
    public enum DataSourceState
    {
        SOURCE_SELECT_CONNECT,
        START_STOP,
        ULTRACAL,
        AUTO_EXPOSURE,
        POWER_METER_SELECT,
        FRAMEBUFFER,
        PROCESSOR,
        CAPTURE,
        VIDEO_TRIGGER,
        AUTOX,
        SMEAR_CORRECTION,
        BLOOMING_CORRECTION,

        // The crop states that a minimal setup leaves as they are (086).
        CROP,
        CROP_RECTANGLE,
    }

    /// <summary>
    /// Privilege keys. The implicit numbering depends on member order, so add new entries at the
    /// end.
    /// </summary>
    public enum DataSourcePrivileges
    { 
        SOURCESELECTCONNECT_RIBBONBAR_PRIVILEGE,
        LOCAL_PRIVILEGE,
        FILECONSOLE_PRIVILEGE,
        BEAMMAKER_PRIVILEGE,
        POWERMETER_PRIVILEGE,
        STARTSTOP_PRIVILEGE,
        ULTRACAL_PRIVILEGE,
        AUTOEXPOSURE_RIBBONBAR_PRIVILEGE,
        AUTOSETUP_PRIVILEGE,
        AUTOX_PRIVILEGE,
        VIDEOTRIGGER_PRIVILEGES,
        MASTER_SLAVE_PRIVILEGE,
        FRAMEFORMAT_PRIVILEGE
    }
    /// <summary>
    /// These are the frame kinds accepted by IFrameBuffer.SetSpecialFrame.
    /// </summary>
    public enum SpecialFrame
    {
        Ultracal,
        Reference,
        GainCorrect
    }
}
