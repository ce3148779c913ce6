using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// Version number of a file format, a drag-and-drop format or the code, with the identifier
    /// of the application that wrote it (SelvaVel, or the sister applications MVDgl and MTu).
    /// </summary>
    public class MCVersionNumber
    {
        public const string SELVAVEL_APPLICATION_ID = "SelvaVel";
        public const string MVDGL_APPLICATION_ID = "MVDgl";
        public const string MTU_APPLICATION_ID = "MTu";

        public string applicationId = SELVAVEL_APPLICATION_ID;
        public int major = 0;
        public int minor = 0;
        public int revision = 0;

        public bool isThisApplication() { return applicationId == SELVAVEL_APPLICATION_ID; }
        public bool isMVDglApplication() { return applicationId == MVDGL_APPLICATION_ID; }
        public bool isMTuApplication() { return applicationId == MTU_APPLICATION_ID; }

        /// <summary>
        /// Greater than 0 if a is newer than b, 0 if equal, less than 0 if older.
        /// </summary>
        public static int VersionCompare(MCVersionNumber a, MCVersionNumber b)
        {
            if (a.major != b.major) return a.major.CompareTo(b.major);
            if (a.minor != b.minor) return a.minor.CompareTo(b.minor);
            return a.revision.CompareTo(b.revision);
        }

        public string getVersionString()
        {
            return major + "." + minor + "." + revision;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(applicationId);
            bw.Write(major);
            bw.Write(minor);
            bw.Write(revision);
        }
        /// <summary>
        /// Reads what writeToFile wrote. A negative number means the data is no version number.
        /// </summary>
        public bool readFromFile(BinaryReader br)
        {
            applicationId = br.ReadString();
            major = br.ReadInt32();
            minor = br.ReadInt32();
            revision = br.ReadInt32();
            return (major >= 0) && (minor >= 0) && (revision >= 0);
        }
    }
}
