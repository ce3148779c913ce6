/*
 * Checks the binary model file. Reading back the output of writeToFile with readFromFile must give
 * the same bytes and values. Reading into a model that already holds entries appends the new ones.
 */
using System.IO;
using MVc2;
using Xunit;

namespace MVc2.Tests
{
    public class MVModelTests
    {
        private static byte[] write(MVModel m)
        {
            // write serializes into memory and returns the bytes, so that whole files can be
            // compared.
            MemoryStream ms = new MemoryStream();
            m.writeToFile(new BinaryWriter(ms));
            return ms.ToArray();
        }

        [Fact]
        public void WrittenModelReadsBackTheSameAndASecondReadAppends()
        {
            MVModel m = new MVModel();
            m.cs.csType = MVCoordSys.mvCSType.PLOT;
            m.mvConstList.Add(new MVConstDefinition { name = "T", value = 2.0 });
            m.mvFctList.Add(new MVFctDefinition { name = "F", expression = "1/(1+j*w*T)" });
            m.mvDatasetList.Add(new MVDatasetDefinition { name = "D", path = "d.txt", y_column = 4 });
            m.mvMapList.Add(new MVMapDefinition { name = "M", expression = "z^2", notation = MVMapDefinition.mvMapNotation.POLAR });
            m.mvComment.text = "Notiz";
            byte[] data = write(m);

            MVModel r = new MVModel();
            MVComment commentBefore = r.mvComment;
            Assert.True(r.readFromFile(new BinaryReader(new MemoryStream(data))));
            // Writing the read model again gives identical bytes, so every written field is read
            // back.
            Assert.Equal(data, write(r));
            Assert.Equal(MVCoordSys.mvCSType.PLOT, r.cs.csType);
            Assert.Equal(2.0, r.mvConstList[0].value);
            Assert.Equal("1/(1+j*w*T)", r.mvFctList[0].expression);
            Assert.Equal(4, r.mvDatasetList[0].y_column);
            Assert.Equal(MVMapDefinition.mvMapNotation.POLAR, r.mvMapList[0].notation);
            Assert.Equal("Notiz", r.mvComment.text);
            // Load extends the comment it held before by the one read.
            Assert.NotSame(commentBefore, r.mvComment);

            // Datei > Laden reads into the open model: entries are appended, and the names are then doubled.
            Assert.True(r.readFromFile(new BinaryReader(new MemoryStream(data))));
            // Each list now holds two entries.
            Assert.Equal(new[] { 2, 2, 2, 2 }, new[] { r.mvConstList.Count, r.mvFctList.Count, r.mvDatasetList.Count, r.mvMapList.Count });
            // The doubled names make the duplicate check fail, and its message names the constant
            // T.
            Assert.False(r.checkListsForNonCaseSensitiveDuplicates(out string message));
            Assert.Contains("T", message);
        }
    }
}
