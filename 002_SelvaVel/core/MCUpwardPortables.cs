namespace SelvaVel
{
    /// <summary>
    /// The versions this build writes: the project file format and the drag-and-drop format, which
    /// a reader must not exceed, and the code.
    /// </summary>
    public static class MCUpwardPortables
    {
        public static readonly MCVersionNumber mcVersionNumber_currentFileFormat = new MCVersionNumber { major = 1, minor = 0, revision = 0 };
        public static readonly MCVersionNumber mcVersionNumber_currentCode = new MCVersionNumber { major = 1, minor = 0, revision = 0 };
        public static readonly MCVersionNumber mvctVersionNumber_currentDragAndDropFormat = new MCVersionNumber { major = 1, minor = 0, revision = 0 };
    }
}
