using System;
using System.Collections.Generic;
using System.IO;

namespace MVc2
{
    /// <summary>
    /// The document: coordinate system (and the stored ones), constants, functions, datasets,
    /// mappings, settings and comment. A new model has empty lists and the default coordinate
    /// system, so it can be drawn at once.
    /// </summary>
    public class MVModel
    {
        public MVCoordSys cs = new MVCoordSys();
        public List<MVCoordSys> csList = new List<MVCoordSys>();
        public MVTrafo mvTrafo = new MVTrafo();

        public List<MVConstDefinition> mvConstList = new List<MVConstDefinition>();
        public List<MVFctDefinition> mvFctList = new List<MVFctDefinition>();
        public List<MVDatasetDefinition> mvDatasetList = new List<MVDatasetDefinition>();
        public List<MVMapDefinition> mvMapList = new List<MVMapDefinition>();

        public MVSettings mvSettings = new MVSettings();
        public MVComment mvComment = new MVComment();

        public void Clear()
        {
            csList.Clear();
            mvConstList.Clear();
            mvFctList.Clear();
            mvDatasetList.Clear();
            mvMapList.Clear();
        }

        /// <summary>
        /// Expressions refer to constants by name ignoring case, so names that are equal ignoring
        /// case (across constants, functions, datasets and mappings) are reported in message.
        /// </summary>
        public bool checkListsForNonCaseSensitiveDuplicates(out string message)
        {
            List<string> names = new List<string>();
            foreach (MVConstDefinition c in mvConstList) names.Add(c.name);
            foreach (MVFctDefinition f in mvFctList) names.Add(f.name);
            foreach (MVDatasetDefinition d in mvDatasetList) names.Add(d.name);
            foreach (MVMapDefinition m in mvMapList) names.Add(m.name);

            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> doubled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                if (!seen.Add(name)) doubled.Add(name);
            }

            message = "Folgende Namen kommen mehrfach vor (ohne Unterscheidung von Groß- und Kleinschreibung):\n\n" + string.Join(", ", doubled);
            return doubled.Count == 0;
        }

        /// <summary>
        /// Writes the model record: coordinate system, stored coordinate systems, then each list
        /// with its count, settings and comment.
        /// </summary>
        public void writeToFile(BinaryWriter bw)
        {
            cs.writeToFile(bw);
            bw.Write(csList.Count);
            foreach (MVCoordSys c in csList) c.writeToFile(bw);
            bw.Write(mvConstList.Count);
            foreach (MVConstDefinition c in mvConstList) c.writeToFile(bw);
            bw.Write(mvFctList.Count);
            foreach (MVFctDefinition f in mvFctList) f.writeToFile(bw);
            bw.Write(mvDatasetList.Count);
            foreach (MVDatasetDefinition d in mvDatasetList) d.writeToFile(bw);
            bw.Write(mvMapList.Count);
            foreach (MVMapDefinition m in mvMapList) m.writeToFile(bw);
            mvSettings.writeToFile(bw);
            mvComment.writeToFile(bw);
        }

        /// <summary>
        /// Reads a model record. The coordinate system and the comment are replaced by new objects;
        /// the entries of the lists are appended, so that Load merges a second file into the open
        /// one. A negative count means unknown data and gives false.
        /// </summary>
        public bool readFromFile(BinaryReader br)
        {
            int n;

            cs = new MVCoordSys();
            cs.readFromFile(br);

            if ((n = br.ReadInt32()) < 0) return false;
            for (int i = 0; i < n; i++) { MVCoordSys c = new MVCoordSys(); c.readFromFile(br); csList.Add(c); }

            if ((n = br.ReadInt32()) < 0) return false;
            for (int i = 0; i < n; i++) { MVConstDefinition c = new MVConstDefinition(); c.readFromFile(br); mvConstList.Add(c); }

            if ((n = br.ReadInt32()) < 0) return false;
            for (int i = 0; i < n; i++) { MVFctDefinition f = new MVFctDefinition(); f.readFromFile(br); mvFctList.Add(f); }

            if ((n = br.ReadInt32()) < 0) return false;
            for (int i = 0; i < n; i++) { MVDatasetDefinition d = new MVDatasetDefinition(); d.readFromFile(br); mvDatasetList.Add(d); }

            if ((n = br.ReadInt32()) < 0) return false;
            for (int i = 0; i < n; i++) { MVMapDefinition m = new MVMapDefinition(); m.readFromFile(br); mvMapList.Add(m); }

            mvSettings.readFromFile(br);

            mvComment = new MVComment();
            mvComment.readFromFile(br);

            return true;
        }
    }
}
