using System.IO;

namespace MVc2
{
    /// <summary>
    /// Comments and notes of a model. With openCommentDialogAtLoad set, Open and Load show the
    /// comment dialog after reading the file.
    /// </summary>
    public class MVComment
    {
        public string text = "";
        public bool openCommentDialogAtLoad = false;

        /// <summary>
        /// Appends the text of another comment (from a file loaded in addition) on a new line.
        /// </summary>
        public void extendBy(MVComment other)
        {
            if (other.text.Length == 0) return;

            text = (text.Length > 0) ? text + "\r\n" + other.text : other.text;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(text);
            bw.Write(openCommentDialogAtLoad);
        }

        public void readFromFile(BinaryReader br)
        {
            text = br.ReadString();
            openCommentDialogAtLoad = br.ReadBoolean();
        }
    }
}
