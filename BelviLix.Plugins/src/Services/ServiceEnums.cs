using System;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// How a product is inserted: with the insert view (Interactive), or prompted and bound to
    /// the product database as a legacy insert.
    /// </summary>
    public enum InsertMode
    {
        Interactive,
        AnyMode = Interactive,
        PromptAndBinding,
        LegacyModeWithDbConnection = PromptAndBinding,
        InstallAsDeviceWithDbConnection
    }

    /// <summary>
    /// How the user picks rooms. Cancelling the choice (SelectNone) is CANCEL; opening the
    /// selection tool (SelectTool) ends the selection with the rooms picked, as DEFAULT does.
    /// </summary>
    public enum RoomSelectionType
    {
        DEFAULT,
        Default = DEFAULT,
        SelectTool = DEFAULT,
        CANCEL,
        SelectNone = CANCEL,
        RECTANGULAR_SELECTION,
        POLYGON_SELECTION,
        SUCCESSFUL_RUNCOMMAND,
        MEPSpaceSelection,
        MultiSelection,
        MultiSelectionAllBounded,
        MultiSelectionDwgAndRevitSpaces
    }

    [Flags]
    public enum SupportedRoomShapes
    {
        RECTANGULAR = 1,
        POLYGONAL = 2,
        RectangleAndPolygon = RECTANGULAR | POLYGONAL,
        closedpoly = 4,
        AllLines = RectangleAndPolygon | closedpoly
    }
}
