/*
 * Checks the main window in two ways: saving a model through the Save handler, and drawing the
 * model with the steps the picture box click runs. drawRed renders those steps into a 400 by 300
 * bitmap and counts clearly red pixels. Each case therefore gives its curves a red pen and asserts
 * only a lower bound on that count.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MVc2;
using Xunit;
using static MVc2.Tests.Ui;

namespace MVc2.Tests
{
    public class MVMainFormTests
    {
        private readonly MVMainForm main = new MVMainForm();

        [Fact]
        public void SaveSetsTheTitleAndASmallerModelShrinksTheFile()
        {
            string path = Path.GetTempFileName();
            MVModel m = get<MVModel>(main, "mvModel");
            for (int i = 0; i < 20; i++) m.mvFctList.Add(new MVFctDefinition { name = "F" + i, expression = "w" });
            set(main, "fPath", path);
            call(main, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
            long big = new FileInfo(path).Length;
            // Saving puts the path into the window title.
            Assert.Equal("MVc2 - " + path, main.Text);

            m.mvFctList.RemoveRange(1, 19);
            call(main, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
            byte[] data = File.ReadAllBytes(path);
            // The second save overwrites rather than appends, so one function instead of twenty
            // gives a shorter file.
            Assert.True(data.Length < big);
            // The file ends with the FID_END tag as its last Int32.
            Assert.Equal((int)MVMainForm.MVc2FileFid.FID_END, BitConverter.ToInt32(data, data.Length - 4));
            File.Delete(path);
        }

        /// <summary>
        /// The steps of the click handler, drawn into a bitmap; counts the red pixels of the curves.
        /// </summary>
        private int drawRed(MVModel m)
        {
            Bitmap b = new Bitmap(400, 300);
            using (Graphics g = Graphics.FromImage(b))
            {
                foreach (string step in new[] { "drawingSetup", "drawCoordinateSystem", "drawFunctions", "drawMappings", "drawDatasets", "drawLegend" }) call(main, step, g);
            }
            int n = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                {
                    Color c = b.GetPixel(x, y);
                    // Red here means R above 200, with G and B both below 60.
                    if (c.R > 200 && c.G < 60 && c.B < 60) n++;
                }
            return n;
        }

        [Fact]
        public void ClickDrawsFunctionOrMappingInEveryPlotTypeAndOnLogAxesInDB()
        {
            MVModel m = get<MVModel>(main, "mvModel");
            // The picture box is sized like the bitmap.
            get<PictureBox>(main, "pBoxMain").Size = new Size(400, 300);
            // The legend is off so that its samples are not counted.
            m.mvSettings.legendVisible = false;
            m.mvConstList.Add(new MVConstDefinition { name = "T", value = 0.5 });
            m.mvFctList.Add(new MVFctDefinition { name = "F", expression = "1/(1+j*w*T)", xmin = 0.01, mvPen = new MVPen { color = "Red", width = 2 } });
            m.mvMapList.Add(new MVMapDefinition { name = "M", expression = "z*z", mvPenUConst = new MVPen { color = "Red" }, mvPenVConst = new MVPen { color = "Red" } });
            m.cs.xmin = -2;
            m.cs.ymin = -2;
            m.cs.ymax = 2;
            foreach (MVCoordSys.mvCSType type in Enum.GetValues(typeof(MVCoordSys.mvCSType)))
            {
                m.cs.csType = type;
                // Every plot type must draw more than 100 red pixels.
                Assert.True(drawRed(m) > 100, type.ToString());
            }

            m.cs.csType = MVCoordSys.mvCSType.ABSOLUTE_VALUE;
            m.cs.xStyle = m.cs.yStyle = MVCoordSys.mvCSStyle.LOGARITHM;
            m.cs.yStyle_dB = true;
            // Log axes need positive bounds, grid starts and origin, so each of them is set to
            // 0.01.
            m.cs.xmin = m.cs.ymin = m.cs.grid_xstart = m.cs.grid_ystart = m.cs.x0[0] = m.cs.x0[1] = 0.01;
            Assert.True(drawRed(m) > 100);
        }

        [Fact]
        public void VerticalBarsReachFromEachSampleToTheXAxisOnLinearAndLogAxesAndHaveALegendSample()
        {
            MVModel m = get<MVModel>(main, "mvModel");
            get<PictureBox>(main, "pBoxMain").Size = new Size(400, 300);
            m.mvSettings.legendVisible = false;
            m.mvFctList.Add(new MVFctDefinition { name = "F", expression = "1/(1+j*w)", xmin = 0.1, steps = 20, mvPen = new MVPen { color = "Red", curveStyle = MVPen.MVCurveStyle.MVBARS_VERTICAL } });
            m.cs.xmin = 0;
            m.cs.ymin = 0;
            m.cs.ymax = 1;
            int bars = drawRed(m);
            // Bars that reach from each sample down to the axis must cover more than 1000 red
            // pixels.
            Assert.True(bars > 1000, bars.ToString());

            m.mvSettings.legendVisible = true;
            // The legend adds its red sample, so the count grows.
            Assert.True(drawRed(m) > bars);

            m.cs.yStyle = MVCoordSys.mvCSStyle.LOGARITHM;
            // A log y axis needs a positive ymin, grid start and origin.
            m.cs.ymin = m.cs.grid_ystart = m.cs.x0[1] = 0.01;
            m.mvSettings.legendVisible = false;
            Assert.True(drawRed(m) > 1000);
        }
    }
}
