// Stand-in for the outside program MVDgl: only the model classes that SelvaVel's drag-and-drop
// import reads (MVModel, MVOptions, MVVersionNumber), with the members SelvaVel calls. It is not
// MVDgl. Its model holds named functions and data series and writes and reads them in one
// layout, so that SelvaVel's import can be run and tested without MVDgl.
using System.Collections.Generic;
using System.IO;

namespace MVDgl
{
    /// <summary>
    /// A function of MVDgl: its name, its variable and its definition in SelvaVel's syntax.
    /// </summary>
    public class MVFct
    {
        public string name = string.Empty;
        public string variable = string.Empty;
        public string fctStr = string.Empty;
    }

    /// <summary>
    /// A data series of MVDgl: points (x[i], y[i]) with ascending x.
    /// </summary>
    public class MVDataset
    {
        public string name = string.Empty;
        public double[] x = new double[0];
        public double[] y = new double[0];
    }

    /// <summary>
    /// The data MVDgl hands on by drag and drop. The block is tagged and ends with FID_END.
    /// </summary>
    public class MVModel
    {
        private enum MVModelFid
        {
            FID_FCT = 1,
            FID_DATASET = 2,

            FID_END = 999
        };

        public List<MVFct> mvFctList = new List<MVFct>();
        public List<MVDataset> mvDatasetList = new List<MVDataset>();

        public bool hasDragAndDropData()
        {
            return mvFctList.Count > 0 || mvDatasetList.Count > 0;
        }

        public void writeToFile(BinaryWriter bw)
        {
            foreach (MVFct f in mvFctList)
            {
                bw.Write((int)MVModelFid.FID_FCT);
                bw.Write(f.name);
                bw.Write(f.variable);
                bw.Write(f.fctStr);
            }
            foreach (MVDataset d in mvDatasetList)
            {
                bw.Write((int)MVModelFid.FID_DATASET);
                bw.Write(d.name);
                bw.Write(d.x.Length);
                for (int i = 0; i < d.x.Length; i++)
                {
                    bw.Write(d.x[i]);
                    bw.Write(d.y[i]);
                }
            }
            bw.Write((int)MVModelFid.FID_END);
        }
        /// <summary>
        /// Reads the block writeToFile wrote, up to and including FID_END, and adds its elements.
        /// combinedFctDim gets the sizes read: functions, data series and points of all series.
        /// False on an unknown tag or a negative number of points.
        /// </summary>
        public bool readFromFile(BinaryReader br, int[] combinedFctDim)
        {
            for (MVModelFid fileID = (MVModelFid)br.ReadInt32(); fileID != MVModelFid.FID_END; fileID = (MVModelFid)br.ReadInt32())
            {
                switch (fileID)
                {
                    case MVModelFid.FID_FCT:
                        mvFctList.Add(new MVFct { name = br.ReadString(), variable = br.ReadString(), fctStr = br.ReadString() });
                        combinedFctDim[0]++;
                        break;
                    case MVModelFid.FID_DATASET:
                        MVDataset d = new MVDataset { name = br.ReadString() };
                        int n = br.ReadInt32();
                        if (n < 0) return false;
                        d.x = new double[n];
                        d.y = new double[n];
                        for (int i = 0; i < n; i++)
                        {
                            d.x[i] = br.ReadDouble();
                            d.y[i] = br.ReadDouble();
                        }
                        mvDatasetList.Add(d);
                        combinedFctDim[1]++;
                        combinedFctDim[2] += n;
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// The options of MVDgl; the application registers one as the main option element.
    /// </summary>
    public class MVOptions
    {
        private static MVOptions mainOptionElement = null;

        public static void setMainOptionElement(MVOptions mvOptions)
        {
            mainOptionElement = mvOptions;
        }
    }

    /// <summary>
    /// Version number of MVDgl's code: the application id and three numbers, the layout SelvaVel
    /// reads its drag-and-drop header in.
    /// </summary>
    public class MVVersionNumber
    {
        public const string MVDGL_APPLICATION_ID = "MVDgl";

        public string applicationId = MVDGL_APPLICATION_ID;
        public int major = 1;
        public int minor = 0;
        public int revision = 0;

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(applicationId);
            bw.Write(major);
            bw.Write(minor);
            bw.Write(revision);
        }
        /// <summary>
        /// False if the data is no version number of MVDgl.
        /// </summary>
        public bool readFromFile(BinaryReader br)
        {
            applicationId = br.ReadString();
            major = br.ReadInt32();
            minor = br.ReadInt32();
            revision = br.ReadInt32();
            return applicationId == MVDGL_APPLICATION_ID && major >= 0 && minor >= 0 && revision >= 0;
        }
    }
}
