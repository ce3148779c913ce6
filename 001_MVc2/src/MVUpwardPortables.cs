namespace MVc2
{
    /// <summary>
    /// The versions this build writes: the file format, which a reader must not exceed, and the
    /// code.
    /// </summary>
    public static class MVUpwardPortables
    {
        public static readonly MVVersionNumber mvVersionNumber_currentFileFormat = new MVVersionNumber { major = 2, minor = 0, revision = 0 };
        public static readonly MVVersionNumber mvVersionNumber_currentCode = new MVVersionNumber { major = 2, minor = 0, revision = 0 };
    }
}
