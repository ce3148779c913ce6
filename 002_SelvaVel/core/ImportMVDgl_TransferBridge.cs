using MVDgl;

namespace SelvaVel
{
    /// <summary>
    /// Takes over what MVDgl hands on by drag and drop: each MVDgl function becomes a function
    /// (name, definition, its variable as dependency), each data series a computed dataset whose
    /// column 0 holds the x values and column 1 the y values.
    /// </summary>
    public static class ImportMVDgl_TransferBridge
    {
        public enum ImportMVDglError { NO_ERROR, INVALID_NAME, INVALID_DATASET }

        private const int Const_maxSteps = 1000;

        /// <summary>
        /// Adds the elements of source to target. It stops at the first element SelvaVel can't
        /// take; excStr then tells which and why, else it is empty.
        /// </summary>
        public static ImportMVDglError transfer(MCAnaModel target, MVModel source, out string excStr)
        {
            excStr = string.Empty;
            foreach (MVFct f in source.mvFctList)
            {
                if (MCExpression.isValidName(f.name, ref excStr) != MCOptions.MCCheckIdentifierError.NONE) return ImportMVDglError.INVALID_NAME;
                target.mcFctList.Add(new MCFct(f.name, f.fctStr) { dependencyStr = f.variable });
            }
            foreach (MVDataset d in source.mvDatasetList)
            {
                if (!MCDataset.isValidName(d.name, ref excStr)) return ImportMVDglError.INVALID_NAME;
                int n = d.x.Length;
                if (n < 2 || n - 1 > Const_maxSteps || d.x[0] >= d.x[n - 1])
                {
                    excStr += "- Die Datenreihe [" + d.name + "] braucht 2 bis " + (Const_maxSteps + 1) + " Punkte mit aufsteigenden x-Werten!\r\n";
                    return ImportMVDglError.INVALID_DATASET;
                }
                MCDataset ds = new MCDataset(d.name) { x_min = d.x[0], x_max = d.x[n - 1], steps = n - 1 };
                ds.initializeColumnValues();
                ds.column[0].active = ds.column[1].active = true;
                d.x.CopyTo(ds.column[0].d_value, 0);
                d.y.CopyTo(ds.column[1].d_value, 0);
                target.mcDatasetList.Add(ds);
            }
            return ImportMVDglError.NO_ERROR;
        }
    }
}
