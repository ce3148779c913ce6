using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// The whole document: options, user settings and the lists of scalars, matrices, functions,
    /// datasets and vector-analysis elements. Scalars, matrices and functions share one name
    /// space. A new model does not register its options globally; the main window does that for
    /// the model it shows.
    /// </summary>
    public class MCAnaModel
    {
        /// <summary>
        /// Tags of the model block of a project file. Each tag is followed by its element; the
        /// block ends with FID_END, so the main window's reader goes on with its next tag.
        /// </summary>
        private enum MCAnaModelFid
        {
            FID_OPTIONS = 1,
            FID_SETTINGS = 2,
            FID_SCALAR = 3,
            FID_MATRIX = 4,
            FID_FCT = 5,
            FID_DATASET = 6,
            FID_VAELEMENT = 7,

            FID_END = 999
        };

        public MCOptions mcOptions;
        public MCSettings mcSettings;
        public List<MCScalar> mcScalarList;
        public List<MCMat> mcMatList;
        public List<MCFct> mcFctList;
        public List<MCDataset> mcDatasetList;
        public List<VAElement> mcVAElementList;

        public MCAnaModel()
        {
            this.mcOptions = new MCOptions();
            this.mcSettings = new MCSettings();
            this.mcScalarList = new List<MCScalar>();
            this.mcMatList = new List<MCMat>();
            this.mcFctList = new List<MCFct>();
            this.mcDatasetList = new List<MCDataset>();
            this.mcVAElementList = new List<VAElement>();
        }

        public void Clear()
        {
            mcScalarList.Clear();
            mcMatList.Clear();
            mcFctList.Clear();
            mcDatasetList.Clear();
            mcVAElementList.Clear();
        }

        public bool hasConstants() { return mcScalarList.Count > 0; }
        public bool hasMatrices() { return mcMatList.Count > 0; }
        public bool hasFcts() { return mcFctList.Count > 0; }
        public bool hasDatasets() { return mcDatasetList.Count > 0; }
        public bool hasVAElements() { return mcVAElementList.Count > 0; }
        public bool hasDragAndDropData() { return hasConstants() || hasMatrices() || hasFcts() || hasDatasets() || hasVAElements(); }

        #region file
        public void writeToFile(BinaryWriter bw)
        {
            writeToFile(bw, mcVAElementList);
        }
        /// <summary>
        /// The same block as writeToFile; a dragged VA element takes the user-defined coordinate
        /// system it is given in along.
        /// </summary>
        public void writeToTempFileForDragAndDrop(BinaryWriter bw)
        {
            List<VAElement> vaList = new List<VAElement>(mcVAElementList);
            foreach (VAElement element in mcVAElementList)
            {
                if (element.vaCoordSys?.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED && !vaList.Contains(element.vaCoordSys)) vaList.Insert(0, element.vaCoordSys);
            }
            writeToFile(bw, vaList);
        }
        private void writeToFile(BinaryWriter bw, List<VAElement> vaList)
        {
            bw.Write((int)MCAnaModelFid.FID_OPTIONS);
            mcOptions.writeToFile(bw);
            bw.Write((int)MCAnaModelFid.FID_SETTINGS);
            mcSettings.writeToFile(bw);
            mcScalarList.ForEach(x => { bw.Write((int)MCAnaModelFid.FID_SCALAR); x.writeToFile(bw); });
            mcMatList.ForEach(x => { bw.Write((int)MCAnaModelFid.FID_MATRIX); x.writeToFile(bw); });
            mcFctList.ForEach(x => { bw.Write((int)MCAnaModelFid.FID_FCT); x.writeToFile(bw); });
            mcDatasetList.ForEach(x => { bw.Write((int)MCAnaModelFid.FID_DATASET); x.writeToFile(bw); });
            vaList.ForEach(x => { bw.Write((int)MCAnaModelFid.FID_VAELEMENT); VAElement.writeElementToFile(bw, x); });
            bw.Write((int)MCAnaModelFid.FID_END);
        }
        /// <summary>
        /// Reads the block writeToFile wrote, up to and including FID_END. False on an unknown tag
        /// or element. Coordinate systems are linked by resolveConsistency or AddAndMerge.
        /// </summary>
        public bool readFromFile(BinaryReader br)
        {
            for (MCAnaModelFid fileID = (MCAnaModelFid)br.ReadInt32(); fileID != MCAnaModelFid.FID_END; fileID = (MCAnaModelFid)br.ReadInt32())
            {
                bool ok;
                switch (fileID)
                {
                    case MCAnaModelFid.FID_OPTIONS:
                        ok = mcOptions.readFromFile(br);
                        break;
                    case MCAnaModelFid.FID_SETTINGS:
                        ok = mcSettings.readFromFile(br);
                        break;
                    case MCAnaModelFid.FID_SCALAR:
                        MCScalar mcScalar = new MCScalar();
                        ok = mcScalar.readFromFile(br);
                        mcScalarList.Add(mcScalar);
                        break;
                    case MCAnaModelFid.FID_MATRIX:
                        MCMat mcMat = new MCMat();
                        ok = mcMat.readFromFile(br);
                        mcMatList.Add(mcMat);
                        break;
                    case MCAnaModelFid.FID_FCT:
                        MCFct mcFct = new MCFct();
                        ok = mcFct.readFromFile(br);
                        mcFctList.Add(mcFct);
                        break;
                    case MCAnaModelFid.FID_DATASET:
                        MCDataset mcDataset = new MCDataset();
                        ok = mcDataset.readFromFile(br);
                        mcDatasetList.Add(mcDataset);
                        break;
                    case MCAnaModelFid.FID_VAELEMENT:
                        VAElement vaElement = VAElement.readElementFromFile(br);
                        ok = vaElement != null;
                        if (ok) mcVAElementList.Add(vaElement);
                        break;
                    default:
                        return false;
                }
                if (!ok) return false;
            }
            return true;
        }
        #endregion file

        #region merge and consistency
        /// <summary>
        /// Adds the elements of other. An element whose name is taken is skipped, or, with
        /// replaceElementsAtLoad, replaces the element of that name (of any kind among scalars,
        /// matrices and functions). Options and settings stay. Coordinate systems join
        /// MCVarious.vaCoordSys_List; false if one would replace a shipped system, or an element's
        /// coordinate system is not found.
        /// </summary>
        public bool AddAndMerge(MCAnaModel other, bool replaceElementsAtLoad)
        {
            foreach (MCScalar s in other.mcScalarList.Where(x => replaceElementsAtLoad || !hasScalarMatOrFctName(x.name))) MCVarious.placeMCScalarInList(mcScalarList, mcMatList, mcFctList, s);
            foreach (MCMat m in other.mcMatList.Where(x => replaceElementsAtLoad || !hasScalarMatOrFctName(x.name))) MCVarious.placeMCMatInList(mcScalarList, mcMatList, mcFctList, m);
            foreach (MCFct f in other.mcFctList.Where(x => replaceElementsAtLoad || !hasScalarMatOrFctName(x.name))) MCVarious.placeMCFctInList(mcScalarList, mcMatList, mcFctList, f);
            foreach (MCDataset d in other.mcDatasetList)
            {
                int i = mcDatasetList.IndexOf(d);
                if (i < 0) mcDatasetList.Add(d);
                else if (replaceElementsAtLoad) mcDatasetList[i] = d;
            }
            bool ok = true;
            foreach (VAElement e in other.mcVAElementList)
            {
                int i = mcVAElementList.IndexOf(e);
                if (i >= 0 && !replaceElementsAtLoad) continue;
                if (e.isCoordSys() && !registerCoordSys((VACoordSys)e))
                {
                    ok = false;
                    continue;
                }
                if (i < 0) mcVAElementList.Add(e); else mcVAElementList[i] = e;
            }
            foreach (VAElement e in mcVAElementList) ok &= e.attachToNewCoordSys();
            return ok;
        }
        private bool hasScalarMatOrFctName(string name)
        {
            return mcScalarList.Contains(new MCScalar(name)) || mcMatList.Contains(new MCMat(name)) || mcFctList.Contains(new MCFct(name));
        }
        /// <summary>
        /// Puts a user-defined coordinate system into MCVarious.vaCoordSys_List, in place of one of
        /// the same name; false if a shipped system has that name.
        /// </summary>
        private static bool registerCoordSys(VACoordSys cs)
        {
            int i = MCVarious.vaCoordSys_List.IndexOf(cs);
            if (i < 0) MCVarious.vaCoordSys_List.Add(cs);
            else if (MCVarious.vaCoordSys_List[i].getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED) MCVarious.vaCoordSys_List[i] = cs;
            else return false;
            return true;
        }

        /// <summary>
        /// AddAndMerge, then resolveConsistency. The result is that of the merge; excStr tells the
        /// consistency faults and is empty when there are none.
        /// </summary>
        public bool AddMergeAndCheckForDragAndDrop(MCAnaModel other, out string[] cycDefinedVariables, out string excStr, bool replaceElementsAtLoad)
        {
            bool ok = AddAndMerge(other, replaceElementsAtLoad);
            resolveConsistency(out cycDefinedVariables, out excStr);
            return ok;
        }

        /// <summary>
        /// After reading: registers the model's coordinate systems in MCVarious.vaCoordSys_List,
        /// links every element to its system, then runs consistencyCheck.
        /// </summary>
        public bool resolveConsistency(out string[] cycDefinedVariables, out string excStr)
        {
            string linkErrors = string.Empty;
            foreach (VAElement cs in mcVAElementList.Where(x => x.isCoordSys()))
            {
                if (!registerCoordSys((VACoordSys)cs)) linkErrors += "- Das Koordinatensystem [" + cs.name + "] trägt den Namen eines mitgelieferten Koordinatensystems!\r\n";
            }
            foreach (VAElement e in mcVAElementList)
            {
                if (!e.attachToNewCoordSys()) linkErrors += "- Das Koordinatensystem [" + e.vaCoordSys?.name + "] des Elements [" + e.name + "] ist nicht vorhanden!\r\n";
            }
            bool ok = consistencyCheck(out cycDefinedVariables, out excStr) && linkErrors.Length == 0;
            excStr = linkErrors + excStr;
            return ok;
        }

        /// <summary>
        /// Looks for cyclic definitions among scalars, matrices and functions (a = b, b = a);
        /// cycDefinedVariables gets every name on a cycle, excStr the message.
        /// </summary>
        public bool consistencyCheck(out string[] cycDefinedVariables, out string excStr)
        {
            Dictionary<string, HashSet<string>> deps = MCVarious.getDependencies(mcScalarList, mcMatList, mcFctList);
            cycDefinedVariables = deps.Keys.Where(x => MCVarious.isCyclic(deps, x)).ToArray();
            excStr = cycDefinedVariables.Length == 0 ? string.Empty :
                "Folgende Elemente sind zyklisch (kritisch rekursiv) definiert:\r\n\n" + string.Concat(cycDefinedVariables.Select(x => "\t[" + x + "]\r\n"));
            return cycDefinedVariables.Length == 0;
        }
        #endregion merge and consistency
    }
}
