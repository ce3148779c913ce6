namespace SelvaVel
{
    /// <summary>
    /// The parameters of the iterative solvers of A*x = B (Jacobi, Gauss-Seidel, SOR): maximal
    /// number of steps, the change between two steps in % that ends the iteration, and ω of SOR.
    /// Fields, as the parameter window reads into them with out.
    /// </summary>
    public class MCSolvingAxbIterativeParameters
    {
        public int maxSteps;
        public double deltaPercentage;
        public double sorOmega;

        public MCSolvingAxbIterativeParameters()
        {
            getIterativeParametersFromOptions(new MCOptions());
        }
        public MCSolvingAxbIterativeParameters(MCSolvingAxbIterativeParameters other)
        {
            other.copyTo(this);
        }

        public void getIterativeParametersFromOptions(MCOptions o)
        {
            maxSteps = o.iterativeSteps;
            deltaPercentage = o.iterativeDeltaPercentage;
            sorOmega = o.iterativeRelaxationFactor;
        }
        public void copyTo(MCSolvingAxbIterativeParameters dest)
        {
            dest.maxSteps = maxSteps;
            dest.deltaPercentage = deltaPercentage;
            dest.sorOmega = sorOmega;
        }
    }
}
