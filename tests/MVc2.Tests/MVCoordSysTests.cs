/*
 * Checks the count of vertical grid lines: the default system gives 1 to 400, and a log axis whose
 * grid starts at 0 must give no count in that range.
 */
using MVc2;
using Xunit;

namespace MVc2.Tests
{
    public class MVCoordSysTests
    {
        [Fact]
        public void GridCountOnLogAxisFromZeroIsOutsideTheDrawnRange()
        {
            MVCoordSys cs = new MVCoordSys();
            Assert.InRange(cs.getNrOfGrid_xLines(), 1, 400);

            cs.xStyle = MVCoordSys.mvCSStyle.LOGARITHM;
            cs.xmin = 0.1;
            cs.xmax = 100;
            cs.grid_xstart = 0;
            double n = cs.getNrOfGrid_xLines();
            Assert.False(n > 0 && n <= 400);
        }
    }
}
