namespace Fenreria.Interfaces.BeamDisplay
{
    /// <summary>
    /// MAX_PALETTE_SCALE is 0 and SHOW_REFERENCE_PROFILES is 5. Any value stored as a number
    /// depends on this order.
    /// </summary>
    public enum BeamDisplay2DSate
    {
        MAX_PALETTE_SCALE,
        MIN_PALETTE_SCALE,
        PALETTE,
        PAN_ZOOM,
        SHOW_DISPLAY_PROFILES,
        SHOW_REFERENCE_PROFILES,
    }
    /// <summary>
    /// Only the 3D state has RESOLUTION and backplane entries; the 2D state has palette and profile
    /// entries instead.
    /// </summary>
    public enum BeamDisplay3DState
    {
        PAN_ZOOM_ROTATE,
        RESOLUTION,
        SHOW_2D_ELEMENTS,
        SHOW_3D_BACKPLANE,
    }
    public enum BeamDisplayColorBarPrivileges
    {
        COLORPALETTE_PRIVILEGE,
        ZSCALE_PRIVILEGE,
        COLORBAR_PRIVILEGE,
    }
    public enum BeamDisplayCursorPrivileges
    {
        CURSORTRACKING_PRIVILEGE, // Access to Cursor Tracking
        CURSORX_PRIVILEGE, // Access to Cursor X and R
        CURSORY_PRIVILEGE, // Access to Cursor Y and R
    }
    /// <summary>
    /// Rotate and tilt appear only for 3D. There are no 2D members for them.
    /// </summary>
    public enum BeamDisplayInterfaces
    {
        BEAM_DISPLAY_TRUNK,
        BEAM_DISPLAY_2D,
        BEAM_DISPLAY_3D,
        PAN2D,
        ZOOM2D,
        PAN3D,
        ZOOM3D,
        ROTATE3D,
        TILT3D,
    }
    /// <summary>
    /// The last member has no trailing comma, so appending one means adding a comma to the line
    /// above.
    /// </summary>
    public enum BeamDisplayPrivileges
    {
        BEAMDISPLAY_RIBBONTAB_PRIVILEGE, // Access to Beam Display tab
        COLORBAR_RIBBONBAR_PRIVILEGE, // Access to RibbonBar item with access to selecting color bar mode
        PROPERTIES_RIBBONBAR_PRIVILEGE,
        CURSOR_RIBBONBAR_PRIVILEGE, // Access to RibbonBar item with access to Cursor item
        CROSSHAIR_RIBBONBAR_PRIVILEGE, // Access to RibbonBar item with Crosshair items
        PANZOOM2D_RIBBONBAR_PRIVILEGE, // Access to RibbonBar item with Pan & Zoom 2D items
        PANZOOMROTATETILE3D_RIBBONBAR_PRIVILEGE // Access to RibbonBar item with Pan, Zoom, Rotate, Tilt 3D items
    }
    public enum BeamDisplayUIInterfaces
    {
        RIBBON_DOCK_UI,
        COLOR_DISPLAY,
        BEAM_DISPLAY_2D_DOCK_WINDOW,
        BEAM_DISPLAY_3D_DOCK_WINDOW,
    }
}
