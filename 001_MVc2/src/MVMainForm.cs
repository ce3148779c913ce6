/*
 * Main window of a plotting program. It draws a model made of a coordinate system, formula
 * functions, data files and complex mappings onto a picture box that fills the window, and it
 * reads and writes that model as a tagged binary file. Every render first calls drawingSetup,
 * which loads the model's transformation for the current box size and axis ranges. It then calls
 * drawCoordinateSystem and, for a full picture, drawFunctions, drawMappings, drawDatasets and
 * drawLegend, which place model points through that shared transformation. The same sequence
 * renders to the screen, to a clipboard metafile and to an exported EMF file, while the menu
 * handlers edit mvModel through dialogs and keep savedFlag current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Numerics;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Holds one model at a time in mvModel, and each dialog is built per click from the current
    /// reference, so replacing the model through New or Open needs no rewiring.
    /// </summary>
    public class MVMainForm : Form
    {
        /// <summary>
        /// New and a successful Open replace this object, while Load changes the existing object in
        /// place. Every draw method reads cs and mvTrafo from it.
        /// </summary>
        private MVModel mvModel;
        /// <summary>
        /// Created in the constructor, but it is only docked, wired to its Click, Resize and Paint
        /// events and added to Controls in MVMainForm_Load. Its Width and Height drive every layout
        /// factor below.
        /// </summary>
        private PictureBox pBoxMain;

        private bool _savedFlag;

        /// <summary>
        /// The setter always rebuilds the window title from defaultTitle, adding a '*' when unsaved
        /// and the path when fPath is known. For example, unsaved with fPath plot.mvc2 gives 'MVc2*
        /// - plot.mvc2'. Because the title reads fPath at assignment time, fPath has to be set
        /// before savedFlag, which the constructor, Open and New do.
        /// </summary>
        private bool savedFlag
        {
            get { return _savedFlag; }
            set
            {
                _savedFlag = value;
                this.Text = defaultTitle;
                if (!_savedFlag)
                {
                    this.Text += "*";
                }
                if (fPath != null)
                {
                    this.Text += " - " + fPath;
                }
            }
        }

        private const string defaultTitle = "MVc2";

        /// <summary>
        /// Path of the file last opened or chosen in Save As, or null for a new model; with null,
        /// Save falls through to Save As.
        /// </summary>
        private string fPath;


        // Draw settings

        private const float mvAxis_LineWidth = 1.0f;
        private const float mvGrid_LineWidth = 1.0f;
        private const float mvFct_LineWidth = 1.0f;
        private const float mvData_LineWidth = 1.0f;

        /// <summary>
        /// Tick lengths as fractions of the box: y ticks are 0.005 of the width and x ticks 0.010
        /// of the height. For example, a 1000 by 600 box gives 5 px y ticks and 6 px x ticks.
        /// </summary>
        private const float MVLABEL_MARKS_Y_FACTOR = 0.005f;
        private const float MVLABEL_MARKS_X_FACTOR = 0.010f;
        /// <summary>
        /// A tick label whose G3 text is longer than this many characters is rewritten in the
        /// 0.0E00 format.
        /// </summary>
        private const float MVLABEL_MARKS_TEXT_MAX_LENGTH = 6.0f;
        /// <summary>
        /// A y tick label is moved left by max(length+1, 2) font heights times this factor. For
        /// example, a 3-character label with a 14 px font moves 4*14*0.6 = 33.6 px left of the
        /// axis.
        /// </summary>
        private const float MVLABEL_MARKS_TEXT_MARKS_MULTIPLIER = 0.6f;
        /// <summary>
        /// The y axis label starts this many font heights left of the top of the y axis, but never
        /// left of x = 0.
        /// </summary>
        private const float MVLABEL_MARKS_YLABELTEXT_MULTIPLIER = 5.0f;
        /// <summary>
        /// Per-character shift factor that moves the x axis label leftwards from the right end of
        /// the x axis.
        /// </summary>
        private const float MVLABEL_MARKS_XLABELTEXT_MULTIPLIER = 0.6f;

        /// <summary>
        /// Plot markers scale with the box width: a 1000 px wide box gives a cross half-size of 3
        /// px and a circle radius of 0.005*1000/2 = 2.5 px.
        /// </summary>
        private const float MVSTYLE_CROSS_FACTOR = 0.003f;
        private const float MVSTYLE_CIRCLE_FACTOR = 0.005f;

        /// <summary>
        /// Legend markers scale with the legend row height instead, so their size does not depend
        /// on the width of the box.
        /// </summary>
        private const float MVSTYLE_LEGEND_CROSS_LINE_FACTOR = 0.18f;
        private const float MVSTYLE_LEGEND_CIRCLE_LINE_FACTOR = 0.18f;

        /// <summary>
        /// Legend layout in pixels. The box is offset from the screen point of (xmax, ymax), the
        /// sample is indented by the inner margins, and MVLEGEND_INNER_X_DISTANCE is the gap
        /// between the sample and the text.
        /// </summary>
        private const float MVLEGEND_MARGINOFFSET_X = 10;
        private const float MVLEGEND_MARGINOFFSET_Y = 10;
        private const float MVLEGEND_INNER_X_MARGIN = 7;
        private const float MVLEGEND_INNER_Y_MARGIN = 5;
        private const float MVLEGEND_INNER_X_DISTANCE = 5;

        /// <summary>
        /// The legend box is a fixed 150 px wide, and each sample line is 20 px long.
        /// </summary>
        private const float MVLEGEND_BOX_WIDTH = 150;
        private const float MVLEGEND_LINEPIECE_LENGTH = 20;
        /// <summary>
        /// A legend row is the font height times 1.3; for example, a 14 px font gives 18.2 px rows.
        /// </summary>
        private const float MVLEGEND_LINE_HEIGHT_MULTIPLIER = 1.3f;
        /// <summary>
        /// Number of markers spread along a cross or circle sample.
        /// </summary>
        private const int MVLEGEND_NR_OF_POINTS_IN_LINEPIECE = 3;
        /// <summary>
        /// Horizontal spacing between the bars of a vertical-bar sample.
        /// </summary>
        private const float MVLEGEND_VERTICAL_BAR_WIDTH = 4.0f;
        /// <summary>
        /// Caps on pen width for legend samples. The legend helpers lower penData.Width to these
        /// values, which changes the Pen object they are given.
        /// </summary>
        private const float MVLEGEND_MAX_DIRFIELD_WIDTH = 3.0f;
        private const float MVLEGEND_MAX_LINEAR_WIDTH = 3.0f;
        private const float MVLEGEND_MAX_STAIRS_WIDTH = 2.0f;
        private const float MVLEGEND_MAX_CROSSES_WIDTH = 2.0f;
        private const float MVLEGEND_MAX_CIRCLES_WIDTH = 2.0f;

        //// for calculation of dB-meter:
        public const double MVLOG10DB = 2.16227766;

        /// <summary>
        /// Grid lines and ticks on an axis are left out when the coordinate system reports more
        /// than 400 lines for it, or none.
        /// </summary>
        public const double MVCOORDSYS_GRIDLINES_MAX_X = 400.0;
        public const double MVCOORDSYS_GRIDLINES_MAX_Y = 400.0;


        /// <summary>
        /// Name of the icon resource. It is looked up relative to this form's type, so the .ico
        /// must be embedded under the same namespace.
        /// </summary>
        public const string Const_MVc2DialogIcon = "MVc2_Icon17.ico";

        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem dateiToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem definitionsToolStripMenuItem;
        private ToolStripMenuItem constantsToolStripMenuItem;
        private ToolStripMenuItem functionsToolStripMenuItem;
        private ToolStripMenuItem datasetsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem coSystemToolStripMenuItem;
        private ToolStripMenuItem apperanceToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem calculatorToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem exportEmfToolStripMenuItem;
        private SaveFileDialog saveFileDialog2;
        private ToolStripMenuItem mappingToolStripMenuItem;
        private ToolStripMenuItem legendToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripSeparator toolStripSeparator2;

        /// <summary>
        /// Int32 tags written before each block of the binary file. Save writes the file-version,
        /// code-version and model tags in that order and ends with FID_END, and both readers loop
        /// on tags until FID_END. Any value that a reader's switch does not handle,
        /// FID_MVC_DRAGANDDROP_VERSION included, stops reading as an unknown element.
        /// </summary>
        public enum MVc2FileFid : int
        {
            FID_MVC_DRAGANDDROP_VERSION = -3,
            FID_MVC2_CODE_VERSION = -2,
            FID_MVC2_FILE_VERSION = -1,
            FID_MVC2_MODEL = 1,
            FID_END = 999,
        }

        public MVMainForm()
        {
            InitializeComponent();
            // Loads the embedded icon through the form's type, so a missing resource throws during
            // construction.
            this.Icon = new System.Drawing.Icon(this.GetType(), Const_MVc2DialogIcon);

            fPath = null;

            // Assigned after fPath is cleared, so the setter produces the plain title 'MVc2' and
            // replaces the designer's text.
            savedFlag = true;

            mvModel = new MVModel();

            pBoxMain = new PictureBox();
        }

        private void MVMainForm_Load(object sender, EventArgs e)
        {
            // Set again here so the title is rebuilt once the designer layout is in place.
            savedFlag = true;

            pBoxMain.Dock = DockStyle.Fill;

            pBoxMain.BackColor = Color.White;

            // Only Click renders curves, mappings, datasets and the legend; Resize and Paint draw
            // just the grid and axes.
            pBoxMain.Click += new EventHandler(this.pBoxMain_PaintOnClick);

            pBoxMain.Resize += new EventHandler(this.pBoxMain_PaintOnResize);

            pBoxMain.Paint += new PaintEventHandler(this.pBoxMain_Paint);

            this.Controls.Add(pBoxMain);

            // The open dialog accepts only existing files; both Open and Load share it.
            openFileDialog1.DefaultExt = "mvc2";
            openFileDialog1.Filter = "MVc2Konfiguration (*.mvc2)|*.mvc2|" + "Alle Dateien (*.*)|*.*";
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Title = "Konfigurationsdaten öffnen";

            // Save As uses this dialog; it adds the .mvc2 extension and asks before overwriting.
            saveFileDialog1.DefaultExt = "mvc2";
            saveFileDialog1.Filter = "MVc2Configuration (*.mvc2)|*.mvc2|" + "Alle Dateien (*.*)|*.*";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.ValidateNames = true;
            saveFileDialog1.Title = "Konfigurationsdaten speichern";

            // Separate dialog for the EMF export, so the model path and the export path are
            // remembered independently.
            saveFileDialog2.DefaultExt = "emf";
            saveFileDialog2.Filter = "EnhancedMetaFiles (*.emf)|*.emf|" + "Alle Dateien (*.*)|*.*";
            saveFileDialog2.AddExtension = true;
            saveFileDialog2.OverwritePrompt = true;
            saveFileDialog2.ValidateNames = true;
            saveFileDialog2.Title = "Export Enhanced Meta File";

        }

        /// <summary>
        /// Runs on every invalidation, including the Invalidate(true) calls after dialogs and New.
        /// It recomputes the transformation and draws only the coordinate system onto the supplied
        /// Graphics.
        /// </summary>
        private void pBoxMain_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                g.Clear(Color.White);

                // drawingSetup must run before anything that calls realToScreen, because it stores
                // the transformation for the current box size; skipping it would draw with the
                // previous size.
                drawingSetup(g);

                drawCoordinateSystem(g);

                g.Flush();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Berechnen und Zeichnen!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Full render straight onto the screen through CreateGraphics. Open and Load also call it
        /// directly with null arguments. The order puts grid and axes beneath the curves and draws
        /// the legend last, so its erased box covers whatever lies under it.
        /// </summary>
        private void pBoxMain_PaintOnClick(object sender, EventArgs e)
        {
            try
            {
                Graphics g = pBoxMain.CreateGraphics();

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                g.Clear(Color.White);

                drawingSetup(g);

                drawCoordinateSystem(g);

                drawFunctions(g);

                drawMappings(g);

                drawDatasets(g);

                drawLegend(g);

                g.Flush();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Berechnen und Zeichnen!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Resize keeps only the axes current; curves and the legend appear again on the next
        /// click.
        /// </summary>
        private void pBoxMain_PaintOnResize(object sender, EventArgs e)
        {
            try
            {
                Graphics g = pBoxMain.CreateGraphics();

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                g.Clear(Color.White);

                drawingSetup(g);

                drawCoordinateSystem(g);

                g.Flush();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Berechnen und Zeichnen!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Builds a 4x4 affine matrix from real coordinates to pixels, with a margin of 1/12 of the
        /// width on each side and 1/8 of the height, at least the menu height, at top and bottom.
        /// On a logarithmic axis the bounds enter as log10 values. Example: a 1200x800 box with a
        /// 24 px menu, x 0..10 and y 0..1 gives margins of 100 and 100. The x scale is 1000/10 =
        /// 100, so x=0 lands at 100 and x=10 at 1100. The y scale is 600, so y=0 lands at
        /// 800-100+12 = 712 and y=1 at 112.
        /// </summary>
        private void drawingSetup(Graphics g)
        {
            double[,] trafo = new double[4, 4];
            double[] globFactors = new double[2];

            double feed_x = pBoxMain.Width / 12.0;
            double feed_y = Math.Max(pBoxMain.Height / 8.0, menuStrip1.Height);  // depending whether or not menuStrip is expanded;

            double x, X;
            if (mvModel.cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM)
            {
                x = Math.Log10(mvModel.cs.xmin);
                X = Math.Log10(mvModel.cs.xmax);
            }
            else
            {
                x = mvModel.cs.xmin;
                X = mvModel.cs.xmax;
            }

            double y, Y;
            if (mvModel.cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM)
            {
                y = Math.Log10(mvModel.cs.ymin);
                Y = Math.Log10(mvModel.cs.ymax);
            }
            else
            {
                y = mvModel.cs.ymin;
                Y = mvModel.cs.ymax;
            }

            globFactors[0] = (double)(pBoxMain.Width - 2 * feed_x) / ((double)(X - x));  // x-scale
            globFactors[1] = (double)(pBoxMain.Height - 2 * feed_y) / ((double)(Y - y));  // y-scale

            trafo[0, 0] = globFactors[0]; trafo[0, 1] = 0.0; trafo[0, 2] = 0; trafo[0, 3] = (double)feed_x - globFactors[0] * x;
            // The negative y scale flips the axis because screen y grows downward; the half menu
            // height moves the plot below the menu strip.
            trafo[1, 0] = 0.0; trafo[1, 1] = -globFactors[1]; trafo[1, 2] = 0; trafo[1, 3] = (double)(pBoxMain.Height - feed_y + menuStrip1.Height / 2.0) + globFactors[1] * y;
            trafo[2, 0] = 0.0; trafo[2, 1] = 0.0; trafo[2, 2] = 1; trafo[2, 3] = 0;
            trafo[3, 0] = 0.0; trafo[3, 1] = 0.0; trafo[3, 2] = 0; trafo[3, 3] = 1;

            // The matrix, both scale factors and both axis styles are handed to mvTrafo, and every
            // later realToScreen call relies on them.
            mvModel.mvTrafo.setTrafo(trafo);

            mvModel.mvTrafo.setScale(globFactors);
            mvModel.mvTrafo.setScaleType(mvModel.cs.xStyle, mvModel.cs.yStyle);
        }



    // MVPicBoxPaintHelperFunctions Part I

    private Boolean isScreenPoint(float[] scpt)
        {
            // True only for a point with no NaN coordinate and 0 <= x < Width, 0 <= y < Height.
            // Infinite coordinates fail the range tests as well.
            return (((!Single.IsNaN(scpt[0])) && (!Single.IsNaN(scpt[1])) && (scpt[0] >= 0) && (scpt[0] < pBoxMain.Width) && (scpt[1] >= 0)) && (scpt[1] < pBoxMain.Height));
        }

        /// <summary>
        /// Clamps only the y pixel into [0, Height-1] and leaves x unchanged. A NaN y is returned
        /// as it is, so callers still need isScreenPoint.
        /// </summary>
        private void cutYScreenPoint(float[] scpt)
        {
            // if screenpoint is invalid; then return;
            if (Single.IsNaN(scpt[1])) return;
            
            // else if valid; check for cuttings;
            scpt[1] = Math.Max(scpt[1], 0);
            scpt[1] = Math.Min(scpt[1], pBoxMain.Height - 1);
        }


        /// <summary>
        /// Draws an X from two diagonals reaching shift pixels from the centre in each direction.
        /// Nothing is drawn when the centre is off screen, so markers near an edge are dropped, not
        /// cut.
        /// </summary>
        private void drawCross(Graphics g, Pen penData, float[] scpt0, float shift)
        {
            if (!isScreenPoint(scpt0)) return;

            g.DrawLine(penData, scpt0[0] - shift, scpt0[1] + shift, scpt0[0] + shift, scpt0[1] - shift);

            g.DrawLine(penData, scpt0[0] - shift, scpt0[1] - shift, scpt0[0] + shift, scpt0[1] + shift);
        }
        /// <summary>
        /// Only the centre is tested, so a circle whose centre is inside the box can still extend
        /// past its edge by up to the radius.
        /// </summary>
        private void drawCircle(Graphics g, Pen penData, float[] scpt0, float radius)
        {
            if (!isScreenPoint(scpt0)) return;

            g.DrawEllipse(penData, scpt0[0] - radius, scpt0[1] - radius, 2 * radius, 2 * radius);
        }
        
        /// <summary>
        /// Draws a vertical bar from the point down (or up) to the x axis, i.e. to the screen point
        /// of (pt0[0], 0). Points off screen are skipped. The foot is held inside the picture box;
        /// on a logarithmic y axis 0 lies infinitely far below, so the foot is the lower edge.
        /// </summary>
        private void drawVerticalBar(Graphics g, Pen penData, float[] scpt0, double[] pt0)
        {
            if (!isScreenPoint(scpt0)) return;

            float[] scptFoot = new float[2];
            // The foot is the real point (x, 0) mapped to the screen, so bars stand on y = 0 even
            // when the x axis is drawn at another height x0[1].
            mvModel.mvTrafo.realToScreen(new double[] { pt0[0], 0.0 }, scptFoot);
            if (mvModel.cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM) scptFoot[1] = Single.PositiveInfinity;
            cutYScreenPoint(scptFoot);

            g.DrawLine(penData, scpt0[0], scpt0[1], scpt0[0], scptFoot[1]);
        }
        /// <summary>
        /// A segment is dropped as a whole when either end is off screen rather than clipped at the
        /// border, so curves end one segment short of the edge.
        /// </summary>
        private void drawLine(Graphics g, Pen penData, float[] scpt0, float[] scpt1)
        {
            if (!isScreenPoint(scpt0) || !isScreenPoint(scpt1)) return;

            g.DrawLine(penData, scpt0[0], scpt0[1], scpt1[0], scpt1[1]);
        }
        /// <summary>
        /// Draws a horizontal line at the previous point's height to the new x, then a vertical
        /// line to the new point. For example, from (10,50) to (20,30) it draws (10,50)-(20,50) and
        /// then (20,50)-(20,30).
        /// </summary>
        private void drawStair(Graphics g, Pen penData, float[] scpt0, float[] scpt1)
        {
            if (!isScreenPoint(scpt0) || !isScreenPoint(scpt1)) return;

            g.DrawLine(penData, scpt0[0], scpt0[1], scpt1[0], scpt0[1]);
            g.DrawLine(penData, scpt1[0], scpt0[1], scpt1[0], scpt1[1]);
        }

    // Draw ItemsInLegend

    private void drawDirectionFieldInLegend(Graphics g, Pen penData, float[] left, float shift, float legendLinePieceLength, float legendLineHeight, int nrOfPointsInLegend, int entryNr)
        {
            // Legend sample of short rising slashes at 0.40 of the row, spaced
            // legendLinePieceLength / nrOfPointsInLegend apart and starting 1.5 shift in from the
            // inner margin. Capping Width changes the caller's pen.
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_DIRFIELD_WIDTH);

            float[] scpt0 = new float[2];
            float[] scpt = new float[2];

            scpt0[0] = left[0] + MVLEGEND_INNER_X_MARGIN;
            scpt0[1] = left[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.40f) * legendLineHeight;

            scpt0[0] = scpt0[0] + shift * 1.5f;

            for (int i = 0; i < nrOfPointsInLegend; i++)
            {
                scpt[0] = scpt0[0] + i * legendLinePieceLength / nrOfPointsInLegend;
                scpt[1] = scpt0[1];

                g.DrawLine(penData, scpt[0] - shift, scpt[1] + shift, scpt[0] + shift, scpt[1] - shift);
            }

        }
        /// <summary>
        /// Rows start at scpt0[1] + MVLEGEND_INNER_Y_MARGIN and are legendLineHeight tall. Entry
        /// entryNr gets a line at half its row, from the inner margin over legendLinePieceLength
        /// px. For example, top 100, row 15.6 and entry 2 give y = 100 + 5 + 2.5*15.6 = 144.
        /// </summary>
        private void drawLinearInLegend(Graphics g, Pen penData, float[] scpt0, int entryNr, float legendLinePieceLength, float legendLineHeight)
        {
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_LINEAR_WIDTH);

            float yH;

            yH = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.50f) * legendLineHeight;
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN, yH, scpt0[0] + MVLEGEND_INNER_X_MARGIN + legendLinePieceLength, yH);
        }

        /// <summary>
        /// The three thirds of the sample sit at 0.55, 0.35 and 0.55 of the row, so low, high, low,
        /// joined by risers at 1/3 and 2/3 of the piece. This imitates the drawStair shape.
        /// </summary>
        private void drawStairsInLegend(Graphics g, Pen penData, float[] scpt0, int entryNr, float legendLinePieceLength, float legendLineHeight)
        {
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_STAIRS_WIDTH);

            float yH;

            yH = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.55f) * legendLineHeight;
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN, yH, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (legendLinePieceLength / 3), yH);

            yH = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.35f) * legendLineHeight;
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (legendLinePieceLength / 3), yH, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (2 * legendLinePieceLength / 3), yH);

            yH = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.55f) * legendLineHeight;
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (2 * legendLinePieceLength / 3), yH, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (3 * legendLinePieceLength / 3), yH);

            yH = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.35f) * legendLineHeight;
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (legendLinePieceLength / 3), scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.55f) * legendLineHeight, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (legendLinePieceLength / 3), yH);
            g.DrawLine(penData, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (2 * legendLinePieceLength / 3), scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.55f) * legendLineHeight, scpt0[0] + MVLEGEND_INNER_X_MARGIN + (2 * legendLinePieceLength / 3), yH);
        }
        /// <summary>
        /// Legend sample for vertical bars: one bar every MVLEGEND_VERTICAL_BAR_WIDTH pixels across
        /// the piece, on a common foot (0.75 of the row), alternately reaching up to 0.25 and 0.45.
        /// </summary>
        private void drawVerticalBarsInLegend(Graphics g, Pen penData, float[] scpt0, int entryNr, float legendLinePieceLength, float legendLineHeight)
        {
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_LINEAR_WIDTH);

            float yFoot = scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.75f) * legendLineHeight;
            float xH;

            for (int i = 0; i * MVLEGEND_VERTICAL_BAR_WIDTH <= legendLinePieceLength; i++)
            {
                xH = scpt0[0] + MVLEGEND_INNER_X_MARGIN + i * MVLEGEND_VERTICAL_BAR_WIDTH;
                g.DrawLine(penData, xH, yFoot, xH, scpt0[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + ((i % 2 == 0) ? 0.25f : 0.45f)) * legendLineHeight);
            }
        }
        /// <summary>
        /// Crosses are centred at 0.50 of the row. With a 20 px piece and three points they sit
        /// 6.67 px apart, and the first one lies 1.5 shift right of the inner margin so its left
        /// arm stays inside the box.
        /// </summary>
        private void drawCrossesInLegend(Graphics g, Pen penData, float[] left, int entryNr, float legendLinePieceLength, float legendLineHeight, int nrOfPointsInLegend, float shift)
        {
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_CROSSES_WIDTH);

            float[] scpt0 = new float[2];
            float[] scpt = new float[2];

            scpt0[0] = left[0] + MVLEGEND_INNER_X_MARGIN;
            scpt0[1] = left[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.50f) * legendLineHeight;

            scpt0[0] = scpt0[0] + shift * 1.5f;

            for (int i = 0; i < nrOfPointsInLegend; i++)
            {
                scpt[0] = scpt0[0] + i * legendLinePieceLength / nrOfPointsInLegend;
                scpt[1] = scpt0[1];

                drawCross(g, penData, scpt, shift);
            }

        }
        /// <summary>
        /// Same layout as drawCrossesInLegend but with circles of the given radius; its width cap
        /// uses MVLEGEND_MAX_CROSSES_WIDTH.
        /// </summary>
        private void drawCirclesInLegend(Graphics g, Pen penData, float[] left, int entryNr, float legendLinePieceLength, float legendLineHeight, int nrOfPointsInLegend, float radius)
        {
            penData.Width = Math.Min(penData.Width, MVLEGEND_MAX_CROSSES_WIDTH);

            float[] scpt0 = new float[2];
            float[] scpt = new float[2];

            scpt0[0] = left[0] + MVLEGEND_INNER_X_MARGIN;
            scpt0[1] = left[1] + MVLEGEND_INNER_Y_MARGIN + (entryNr + 0.50f) * legendLineHeight;

            scpt0[0] = scpt0[0] + radius * 1.5f;

            for (int i = 0; i < nrOfPointsInLegend; i++)
            {
                scpt[0] = scpt0[0] + i * legendLinePieceLength / nrOfPointsInLegend;
                scpt[1] = scpt0[1];

                drawCircle(g, penData, scpt, radius);
            }
        }
        private void drawLegendTextStringInLegend(Graphics g, float[] scpt0, int entryNr, float legendLinePieceLength, float legendLineHeight, Font f, SolidBrush br, string legendStr)
        {
            // The text starts right of the sample at margin + piece + gap, which is left + 7 + 20
            // + 5 = left + 32, and its top is the row top.
            g.DrawString(legendStr, f, br, scpt0[0] + MVLEGEND_INNER_X_MARGIN + legendLinePieceLength + MVLEGEND_INNER_X_DISTANCE, scpt0[1] + MVLEGEND_INNER_Y_MARGIN + entryNr * legendLineHeight);
        }

    // DrawSets, DrawFct, DrawMap

    private void drawDatasets(Graphics g)
        {
            // Plots each visible dataset from a text file, one point per line. Column omega_column
            // gives t, and x_column and y_column give a complex value w; cs.csType picks the
            // plotted pair as it does for functions. The first line places the start point, and
            // later lines add markers or connect to the previous point. A missing file gives a
            // warning and skips the dataset; a bad first line skips it; a short or unreadable
            // later line ends it.
            StreamReader sr = null;
            string inStr;
            // Tab, space and semicolon all split fields. Adjacent separators produce empty fields
            // that still count as columns, so two spaces in a row shift the column numbers of
            // everything after them.
            char[] trenner = { '\t', ' ', ';' };
            string[] tl;
            Pen penData;


            double t;
            Complex w;
            double[] dkt = new double[2];
            double[] dkt0 = new double[2];

            float[] scpt = new float[2];
            float[] scpt0 = new float[2];


            if (mvModel.cs.csType == MVCoordSys.mvCSType.MAPPING) return;  // mappings are drawn in drawMappings();

            // Marker sizes come from the box width once per call, so all datasets share them.
            float crossShift = MVSTYLE_CROSS_FACTOR * pBoxMain.Width;
            float circleRadius = MVSTYLE_CIRCLE_FACTOR * pBoxMain.Width / 2.0f;


            foreach (MVDatasetDefinition fct in mvModel.mvDatasetList)
            {
                if (!fct.visible) continue;

                if (!File.Exists(fct.path))
                {
                    MessageBox.Show("Fehler beim Lesen der Datenreihen-Datei [" + fct.path + "] ! - Datei nicht gefunden!" + "\r\n\r\n" + "Deaktivieren Sie die Checkbox 'visible' - oder - wählen Sie eine korrekte Datei aus!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    continue;
                }
                try
                {
                    // The reader is closed in the finally block, which also runs when one of the
                    // continue statements below leaves the try block.
                    sr = File.OpenText(fct.path);
                    if ((inStr = sr.ReadLine()) != null)
                    {
                        // read first line;
                        tl = inStr.Split(trenner, fct.total_columns);

                        // Columns are numbered from 1. If the first line has fewer fields than any
                        // configured column, the whole dataset is skipped. Splitting with the
                        // count total_columns leaves any further text inside the last field.
                        if ((tl.Length < fct.omega_column) || (tl.Length < fct.x_column) || (tl.Length < fct.y_column)) continue;

                        try
                        {
                            t = MVExpression.getDoubleFromString(tl[fct.omega_column - 1]);
                            w = new Complex(MVExpression.getDoubleFromString(tl[fct.x_column - 1]), MVExpression.getDoubleFromString(tl[fct.y_column - 1]));
                        }
                        catch
                        {
                            MessageBox.Show("Datenreihe \"" + fct.name + "\":\n" + "Fehler beim Lesen der Datei \"" + fct.path + "\"!" + "\n" + "Überprüfen Sie die Spaltenanzahl!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                            continue;
                        }
                        // ABSOLUTE_VALUE plots (t, |w|), ARGUMENT plots (t, phase of w in radians,
                        // between -pi and pi), and PLOT plots w itself as (re, im). For example, w
                        // = 3+4i gives 5, about 0.927, and (3, 4).
                        switch (mvModel.cs.csType)
                        {
                            case MVCoordSys.mvCSType.ABSOLUTE_VALUE:
                                dkt[0] = t; dkt[1] = w.Magnitude;
                                break;
                            case MVCoordSys.mvCSType.ARGUMENT:
                                dkt[0] = t; dkt[1] = w.Phase;
                                break;
                            case MVCoordSys.mvCSType.PLOT:
                                dkt[0] = w.Real; dkt[1] = w.Imaginary;
                                break;
                        }

                        mvModel.mvTrafo.realToScreen(dkt, scpt);

                        // One pen per dataset, built from the colour name, width and dash style;
                        // an unknown colour name gives Color.FromName's empty colour.
                        penData = new Pen(Color.FromName(fct.mvPen.color), fct.mvPen.width);
                        penData.DashStyle = fct.mvPen.dashStyle;

                        // Only the marker styles draw the first point on its own; line and stair
                        // styles need a predecessor, so they start with the second line of the
                        // file.
                        if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                        {
                            drawCross(g, penData, scpt, crossShift);
                        }
                        else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                        {
                            drawCircle(g, penData, scpt, circleRadius);
                        }
                        else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                        {
                            drawVerticalBar(g, penData, scpt, dkt);
                        }
                        while ((inStr = sr.ReadLine()) != null)
                        {
                            tl = inStr.Split(trenner, fct.total_columns);
                            // A short line, such as an empty trailing line, ends the dataset
                            // instead of being skipped.
                            if ((tl.Length < fct.omega_column) || (tl.Length < fct.x_column)) break;
                            if ((tl.Length < fct.y_column)) break;

                            try
                            {
                                t = MVExpression.getDoubleFromString(tl[fct.omega_column - 1]);
                                w = new Complex(MVExpression.getDoubleFromString(tl[fct.x_column - 1]), MVExpression.getDoubleFromString(tl[fct.y_column - 1]));
                            }
                            catch
                            {
                                MessageBox.Show("Datenreihe \"" + fct.name + "\":\n" + "Fehler beim Lesen der Datei \"" + fct.path + "\"!" + "\n" + "Überprüfen Sie die Spaltenanzahl!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                break;
                            }
                            switch (mvModel.cs.csType)
                            {
                                case MVCoordSys.mvCSType.ABSOLUTE_VALUE:
                                    dkt0[0] = t; dkt0[1] = w.Magnitude;
                                    break;
                                case MVCoordSys.mvCSType.ARGUMENT:
                                    dkt0[0] = t; dkt0[1] = w.Phase;
                                    break;
                                case MVCoordSys.mvCSType.PLOT:
                                    dkt0[0] = w.Real; dkt0[1] = w.Imaginary;
                                    break;
                            }

                            mvModel.mvTrafo.realToScreen(dkt0, scpt0);

                            if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                            {
                                drawCross(g, penData, scpt0, crossShift);
                            }
                            else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                            {
                                drawCircle(g, penData, scpt0, circleRadius);
                            }
                            else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                            {
                                drawVerticalBar(g, penData, scpt0, dkt0);
                            }
                            else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVLINEAR)
                            {
                                drawLine(g, penData, scpt, scpt0);
                            }
                            else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVSTAIRS)
                            {
                                drawStair(g, penData, scpt, scpt0);
                            }

                            // The current point becomes the previous point for the next line or
                            // stair segment.
                            dkt[0] = dkt0[0]; dkt[1] = dkt0[1];
                            scpt[0] = scpt0[0]; scpt[1] = scpt0[1];
                        }
                    }
                }
                finally
                {
                    if (sr != null) sr.Close();
                    sr = null;
                }
            }  // foreach
        }


    /// <summary>
    /// Samples each visible function at steps+1 values of t from xmin to xmax and evaluates it with
    /// MVCalculator after resetTo has loaded the function and the constants. It plots (t, |w|), (t,
    /// arg w) or (re w, im w) according to cs.csType. Consecutive samples are joined in the pen's
    /// curve style; the first sample is drawn only as a marker.
    /// </summary>
    private void drawFunctions(Graphics g)
        {
            Pen penFunction;


            double t, tmin;
            double tstep;
            int numberOfsteps;
            Complex w;
            double[] dkt = new double[2];
            double[] dkt0 = new double[2];


            float[] scpt = new float[2];
            float[] scpt0 = new float[2];


            if (mvModel.cs.csType == MVCoordSys.mvCSType.MAPPING) return; // mappings are drawn in drawMappings();

            float crossShift = MVSTYLE_CROSS_FACTOR * pBoxMain.Width;
            float circleRadius = MVSTYLE_CIRCLE_FACTOR * pBoxMain.Width / 2.0f;


            foreach (MVFctDefinition fct in mvModel.mvFctList)
            {
                if (!fct.visible) continue;


                // On a logarithmic x axis, a function whose range starts at or below zero is
                // skipped completely. drawLegend applies the same test, so the legend entries
                // match the drawn curves.
                if ((mvModel.cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM) && (fct.xmin <= 0)) continue;


                tmin = fct.xmin;
                tstep = ((double)(fct.xmax - fct.xmin)) / fct.steps;
                numberOfsteps = fct.steps;

                // If resetTo returns false the function is skipped. MVCalculator holds the state,
                // so Calc below always evaluates the function most recently passed to resetTo.
                if (!MVCalculator.resetTo(fct, mvModel.mvConstList)) continue;

                t = tmin; w = MVCalculator.Calc(t);
                switch (mvModel.cs.csType)
                {
                    case MVCoordSys.mvCSType.ABSOLUTE_VALUE:
                        dkt[0] = t; dkt[1] = w.Magnitude;
                        break;
                    case MVCoordSys.mvCSType.ARGUMENT:
                        dkt[0] = t; dkt[1] = w.Phase;
                        break;
                    case MVCoordSys.mvCSType.PLOT:
                        dkt[0] = w.Real; dkt[1] = w.Imaginary;
                        break;
                }
                mvModel.mvTrafo.realToScreen(dkt, scpt);

                penFunction = new Pen(Color.FromName(fct.mvPen.color), fct.mvPen.width);
                penFunction.DashStyle = fct.mvPen.dashStyle;

                if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                {
                    drawCross(g, penFunction, scpt, crossShift);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                {
                    drawCircle(g, penFunction, scpt, circleRadius);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                {
                    drawVerticalBar(g, penFunction, scpt, dkt);
                }

                for (int i = 1; i <= numberOfsteps; i++)
                {
                    // Log x axes and PLOT mode space the samples geometrically: xmin 1, xmax 1000
                    // and 3 steps give 10, 100 and 1000. Otherwise the spacing is even, so 0..10
                    // in 5 steps gives 2, 4, 6, 8 and 10.
                    t = ((mvModel.cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM) || (mvModel.cs.csType == MVCoordSys.mvCSType.PLOT)) ?
                        fct.xmin * Math.Pow(10.0, i * Math.Log10(fct.xmax / fct.xmin) / fct.steps) : t = fct.xmin + i * tstep;

                    w = MVCalculator.Calc(t);
                    switch (mvModel.cs.csType)
                    {
                        case MVCoordSys.mvCSType.ABSOLUTE_VALUE:
                            dkt0[0] = t; dkt0[1] = w.Magnitude;
                            break;
                        case MVCoordSys.mvCSType.ARGUMENT:
                            dkt0[0] = t; dkt0[1] = w.Phase;
                            break;
                        case MVCoordSys.mvCSType.PLOT:
                            dkt0[0] = w.Real; dkt0[1] = w.Imaginary;
                            break;
                    }
                    mvModel.mvTrafo.realToScreen(dkt0, scpt0);

                    if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                    {
                        drawCross(g, penFunction, scpt0, crossShift);
                    }
                    else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                    {
                        drawCircle(g, penFunction, scpt0, circleRadius);
                    }
                    else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                    {
                        drawVerticalBar(g, penFunction, scpt0, dkt0);
                    }
                    else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVLINEAR)
                    {
                        drawLine(g, penFunction, scpt, scpt0);
                    }
                    else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVSTAIRS)
                    {
                        drawStair(g, penFunction, scpt, scpt0);
                    }

                    // The current sample becomes the previous sample for the next segment.
                    dkt[0] = dkt0[0]; dkt[1] = dkt0[1];
                    scpt[0] = scpt0[0]; scpt[1] = scpt0[1];
                }
            }
        }

        /// <summary>
        /// Draws each visible mapping as the image of a grid under its complex function. In polar
        /// notation a source point is s*(cos u + i sin u); otherwise it is s + iu, with s taken
        /// from the re range and u from the im range. Two families of lines are drawn, each as a
        /// polyline whose segments are dropped when an end leaves the screen.
        /// </summary>
        private void drawMappings(Graphics g)
        {
            Pen penMapping;

            Complex w;
            double[] dkt = new double[2];
            double[] dkt0 = new double[2];
            float[] scpt = new float[2];
            float[] scpt0 = new float[2];

            if (!(mvModel.cs.csType == MVCoordSys.mvCSType.MAPPING)) return;
            
            double t0, t1, s, u;
            int i, nh;
            foreach (MVMapDefinition fct in mvModel.mvMapList)
            {
                if (!fct.visible) continue;

                if (!MVCalculator.resetTo(fct, mvModel.mvConstList)) continue;



                // lines with constant first coordinate
                penMapping = new Pen(Color.FromName(fct.mvPenUConst.color), fct.mvPenUConst.width);
                penMapping.DashStyle = fct.mvPenUConst.dashStyle;

                // First family: re.gridSteps+1 lines of constant s, each followed across the im
                // range in im.steps segments. For example, re 0..2 with 4 grid steps gives s = 0,
                // 0.5, 1, 1.5 and 2.
                t0 = (fct.re.max - fct.re.min) / fct.re.gridSteps;
                t1 = (fct.im.max - fct.im.min) / fct.im.steps;

                for (i = 0; i <= fct.re.gridSteps; i++)
                {
                    s = fct.re.min + i * t0;
                    u = fct.im.min;

                    if (fct.notation == MVMapDefinition.mvMapNotation.POLAR)
                    {
                        w = s * Math.Cos(u) + Complex.ImaginaryOne * s * Math.Sin(u);
                    }
                    else
                    {
                        w = s + Complex.ImaginaryOne * u;
                    }

                    // Calc takes the complex source point and returns its image, which is plotted
                    // directly as (re, im).
                    w = MVCalculator.Calc(w);
                    dkt[0] = w.Real; dkt[1] = w.Imaginary;
                    mvModel.mvTrafo.realToScreen(dkt, scpt);
                    for (nh = 1; nh <= fct.im.steps; nh++)
                    {
                        u = fct.im.min + nh * t1;
                        if (fct.notation == MVMapDefinition.mvMapNotation.POLAR)
                        {
                            w = s * Math.Cos(u) + Complex.ImaginaryOne * s * Math.Sin(u);
                        }
                        else
                        {
                            w = s + Complex.ImaginaryOne * u;
                        }
                        w = MVCalculator.Calc(w);
                        dkt0[0] = w.Real; dkt0[1] = w.Imaginary;

                        mvModel.mvTrafo.realToScreen(dkt0, scpt0);

                        if (isScreenPoint(scpt) && isScreenPoint(scpt0))
                        {
                            g.DrawLine(penMapping, scpt[0], scpt[1], scpt0[0], scpt0[1]);
                        }

                        dkt[0] = dkt0[0]; dkt[1] = dkt0[1];
                        scpt[0] = scpt0[0]; scpt[1] = scpt0[1];
                    }
                }

                penMapping = new Pen(Color.FromName(fct.mvPenVConst.color), fct.mvPenVConst.width);        // another pen for VConst-Lines;
                penMapping.DashStyle = fct.mvPenVConst.dashStyle;

                t0 = (fct.re.max - fct.re.min) / fct.re.steps;   // now 'step'
                t1 = (fct.im.max - fct.im.min) / fct.im.gridSteps;   // now 'gridSteps'

                // Second family: im.gridSteps+1 lines of constant u, each followed across the re
                // range in re.steps segments with the second pen.
                for (int j = 0; j <= fct.im.gridSteps; j++)
                {
                    s = fct.re.min;

                    if (fct.notation == MVMapDefinition.mvMapNotation.POLAR)
                    {
                        w = s * Math.Cos(fct.im.min + j * t1) + Complex.ImaginaryOne * s * Math.Sin(fct.im.min + j * t1);
                    }
                    else
                    {
                        w = s + Complex.ImaginaryOne * (fct.im.min + j * t1);
                    }

                    w = MVCalculator.Calc(w);
                    dkt[0] = w.Real; dkt[1] = w.Imaginary;
                    mvModel.mvTrafo.realToScreen(dkt, scpt);
                    for (i = 1; i <= fct.re.steps; i++)
                    {
                        s = fct.re.min + i * t0;
                        if (fct.notation == MVMapDefinition.mvMapNotation.POLAR)
                        {
                            w = s * Math.Cos(fct.im.min + j * t1) + Complex.ImaginaryOne * s * Math.Sin(fct.im.min + j * t1);
                        }
                        else
                        {
                            w = s + Complex.ImaginaryOne * (fct.im.min + j * t1);
                        }

                        w = MVCalculator.Calc(w);
                        dkt0[0] = w.Real; dkt0[1] = w.Imaginary;

                        mvModel.mvTrafo.realToScreen(dkt0, scpt0);

                        if (isScreenPoint(scpt) && isScreenPoint(scpt0))
                        {
                            g.DrawLine(penMapping, scpt[0], scpt[1], scpt0[0], scpt0[1]);   // Mapping..
                        }

                        dkt[0] = dkt0[0]; dkt[1] = dkt0[1];
                        scpt[0] = scpt0[0]; scpt[1] = scpt0[1];
                    }
                }
            }
        }

        // DrawLegend

        private void drawLegend(Graphics g)
        {
            //// General Definitions;

            if (!mvModel.mvSettings.legendVisible) return;

            // Collects the visible entries with an active legend and sizes a box left of and below
            // the screen point of (xmax, ymax). It cuts the entry count to the rows that fit,
            // erases the box, and writes the entries in mvLegend.position order. A mapping takes
            // three rows: its own text, then a sample for each of its two line families.
            Pen penData;

            Pen penFrame = new Pen(Color.Black, 1.0f);
            Font font = new Font("Arial", 9.0F);
            SolidBrush sBrushBlack = new SolidBrush(Color.Black);

            string legendStr;

            int globEntryNr = 0;

            int nrOfEntries = 0;
            double[] dkt = new double[2];
            double[] dkt0 = new double[2];

            float[] left = new float[2];
            float[] right = new float[2];

            List<MVMapDefinition> listOfMapsForLegend = new List<MVMapDefinition>();
            List<MVFctDefinition> listOfFctsForLegend = new List<MVFctDefinition>();
            List<MVDatasetDefinition> listOfDatasetsForLegend = new List<MVDatasetDefinition>();

            float legendLinePieceLength;
            float legendLineHeight;
            float legendWidthPixel;
            float legendHeightPixel;

            float metaheightMargin = MVLEGEND_MARGINOFFSET_Y;


            int nrOfPointsInLegend;
            Region wholeLegendRegion, innerLegendRegion, rememberOldRegion;

            float[] shownLegendHeight = new float[2];

            float crossShift;
            float circleRadius;

            // In mapping mode only mappings are listed; otherwise functions come first, then
            // datasets, matching the plot mode that drew them.
            if (mvModel.cs.csType == MVCoordSys.mvCSType.MAPPING)
            {

                foreach (MVMapDefinition fct in mvModel.mvMapList)   // Mapping-Case;
                {
                    if ((!fct.visible) || (!fct.mvLegend.active)) continue;

                    listOfMapsForLegend.Add(fct);
                }
                nrOfEntries = 3 * listOfMapsForLegend.Count;
            }
            else
            {

                foreach (MVFctDefinition fct in mvModel.mvFctList)   // Resp. Fct-Case;
                {
                    if ((!fct.visible) || (!fct.mvLegend.active)) continue;

                    // Same logarithmic-axis test as drawFunctions, so skipped functions get no
                    // entry.
                    if ((mvModel.cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM) && (fct.xmin <= 0)) continue;

                    listOfFctsForLegend.Add(fct);
                }

                foreach (MVDatasetDefinition fct in mvModel.mvDatasetList)   // Resp. Datasets-Case 
                {
                    // Datasets whose file is missing get no entry, in line with drawDatasets,
                    // which skips them after a warning.
                    if ((!fct.visible) || (!fct.mvLegend.active) || (!File.Exists(fct.path))) continue;

                    listOfDatasetsForLegend.Add(fct);
                }

                nrOfEntries = listOfFctsForLegend.Count + listOfDatasetsForLegend.Count;

            }

            if (nrOfEntries == 0) return;  // no content for legend in current settings;



            legendLinePieceLength = MVLEGEND_LINEPIECE_LENGTH;

            // With a font height of 14 px a row is 18.2 px, so four entries make a box 10 + 72.8 =
            // 82.8 px tall.
            legendLineHeight = font.GetHeight() * MVLEGEND_LINE_HEIGHT_MULTIPLIER;
            legendWidthPixel = MVLEGEND_BOX_WIDTH;
            legendHeightPixel = metaheightMargin + nrOfEntries * legendLineHeight;

            nrOfPointsInLegend = MVLEGEND_NR_OF_POINTS_IN_LINEPIECE;

            // The box is anchored at the screen position of the top-right corner of the coordinate
            // range.
            dkt[0] = mvModel.cs.xmax; dkt[1] = mvModel.cs.ymax;
            mvModel.mvTrafo.realToScreen(dkt, left);

            left[0] -= MVLEGEND_MARGINOFFSET_X;
            left[1] += MVLEGEND_MARGINOFFSET_Y;

            right[0] = left[0];
            // The box extends 150 px leftwards, so its right edge lies 10 px left of the xmax end
            // of the plot.
            left[0] -= legendWidthPixel;
            right[1] = left[1] + legendHeightPixel;
            // Entries are cut to the rows that fit between the box top and 10 px above the bottom
            // of the picture box. For example, top 112, height 800 and rows of 18.2 px give
            // floor(678/18.2) = 37.
            nrOfEntries = Math.Min((int)Math.Floor((pBoxMain.Height - left[1] - MVLEGEND_MARGINOFFSET_Y) / legendLineHeight), nrOfEntries);

            if (nrOfEntries < 0) return;

            // Room for 7 rows in mapping mode becomes 6, which is two complete mappings.
            if (mvModel.cs.csType == MVCoordSys.mvCSType.MAPPING)
            {
                nrOfEntries = nrOfEntries - (nrOfEntries % 3);  // each mapping needs three entries;
            }

            legendHeightPixel = metaheightMargin + nrOfEntries * legendLineHeight;
            right[1] = left[1] + legendHeightPixel;

            // If either corner falls outside the box, nothing of the legend is drawn.
            if (!(isScreenPoint(left) && isScreenPoint(right))) return;


            if (mvModel.mvSettings.legendFrameDraw)
            {
                g.DrawRectangle(penFrame, left[0], left[1], legendWidthPixel, legendHeightPixel);
            }
            wholeLegendRegion = g.Clip;   // remember clipping area and narrow to legend box;
            // The region lies one pixel inside the frame, so Clear erases the curves under the
            // legend without wiping the frame line.
            innerLegendRegion = new Region(new RectangleF(left[0] + 1, left[1] + 1, legendWidthPixel - 2, legendHeightPixel - 2));
            g.Clip = innerLegendRegion;

            g.Clear(Color.White);

            // This narrower clip stops text and samples short of the right and bottom inner
            // margins, so long legend text is cut off at the box.
            rememberOldRegion = new Region(new RectangleF(left[0] + 1, left[1] + 1, legendWidthPixel - MVLEGEND_INNER_X_MARGIN, legendHeightPixel - MVLEGEND_INNER_Y_MARGIN));

            g.Clip = (rememberOldRegion);


            // List.Sort is not stable, so entries with equal positions may appear in any order.
            listOfMapsForLegend.Sort(delegate (MVMapDefinition x, MVMapDefinition y) {
                if (x.mvLegend.position == y.mvLegend.position) return 0;
                else if (x.mvLegend.position > y.mvLegend.position) return 1;
                else return -1;
            });


            foreach (MVMapDefinition fct in listOfMapsForLegend)     // Mapping-Case;
            {
                // A mapping is drawn only when all three of its rows fit.
                if (globEntryNr + 2 >= nrOfEntries) break;

                legendStr = fct.mvLegend.text;
                // The title row of a mapping has no sample; its text is indented by margin plus
                // gap.
                g.DrawString(legendStr, font, sBrushBlack, left[0] + MVLEGEND_INNER_X_MARGIN + MVLEGEND_INNER_X_DISTANCE, left[1] + MVLEGEND_INNER_Y_MARGIN + globEntryNr * legendLineHeight);
                globEntryNr = globEntryNr + 1;


                penData = new Pen(Color.FromName(fct.mvPenUConst.color), fct.mvPenUConst.width);
                penData.DashStyle = fct.mvPenUConst.dashStyle;
                legendStr = (fct.notation == MVMapDefinition.mvMapNotation.POLAR ? "r = konst." : "u = konst.");
                drawLinearInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                drawLegendTextStringInLegend(g, left, globEntryNr, legendLinePieceLength, legendLineHeight, font, sBrushBlack, legendStr);
                globEntryNr = globEntryNr + 1;


                penData = new Pen(Color.FromName(fct.mvPenVConst.color), fct.mvPenVConst.width);
                penData.DashStyle = fct.mvPenVConst.dashStyle;
                legendStr = (fct.notation == MVMapDefinition.mvMapNotation.POLAR ? "phi = konst." : "v = konst.");
                drawLinearInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                drawLegendTextStringInLegend(g, left, globEntryNr, legendLinePieceLength, legendLineHeight, font, sBrushBlack, legendStr);
                globEntryNr = globEntryNr + 1;
            }

            // The box corner is kept here, and each function and dataset entry starts again from
            // it.
            shownLegendHeight[0] = left[0];
            shownLegendHeight[1] = left[1];

            //// cross-shifts and circle-radii for functions and datasets;
            crossShift = MVSTYLE_LEGEND_CROSS_LINE_FACTOR * legendLineHeight;
            // Legend markers come from the row height; for example, 0.18 * 18.2 gives about 3.3
            // px.
            circleRadius = MVSTYLE_LEGEND_CIRCLE_LINE_FACTOR * legendLineHeight;

            listOfFctsForLegend.Sort(delegate (MVFctDefinition x, MVFctDefinition y) {
                if (x.mvLegend.position == y.mvLegend.position) return 0;
                else if (x.mvLegend.position > y.mvLegend.position) return 1;
                else return -1;
            });


            foreach (MVFctDefinition fct in listOfFctsForLegend)   // Resp. Fct-Case;
            {
                // Functions follow the mapping rows, and globEntryNr keeps counting across all
                // three lists.
                if (globEntryNr >= nrOfEntries) break;

                penData = new Pen(Color.FromName(fct.mvPen.color), fct.mvPen.width);
                penData.DashStyle = fct.mvPen.dashStyle;

                left[0] = shownLegendHeight[0];
                left[1] = shownLegendHeight[1];

                legendStr = fct.mvLegend.text;

                // A curve style not listed here gets only its text and no sample.
                if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVLINEAR)
                {
                    drawLinearInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVSTAIRS)
                {
                    drawStairsInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                {
                    drawVerticalBarsInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                {
                    drawCrossesInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight, nrOfPointsInLegend, crossShift);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                {
                    drawCirclesInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight, nrOfPointsInLegend, circleRadius);
                }

                drawLegendTextStringInLegend(g, left, globEntryNr, legendLinePieceLength, legendLineHeight, font, sBrushBlack, legendStr);
                globEntryNr = globEntryNr + 1;


            }

            // Datasets
            listOfDatasetsForLegend.Sort(delegate (MVDatasetDefinition x, MVDatasetDefinition y) {
                if (x.mvLegend.position == y.mvLegend.position) return 0;
                else if (x.mvLegend.position > y.mvLegend.position) return 1;
                else return -1;
            });

            foreach (MVDatasetDefinition fct in listOfDatasetsForLegend)     // Resp. Datasets-Case 
            {
                if (globEntryNr >= nrOfEntries) break;

                penData = new Pen(Color.FromName(fct.mvPen.color), fct.mvPen.width);
                penData.DashStyle = fct.mvPen.dashStyle;

                left[0] = shownLegendHeight[0];
                left[1] = shownLegendHeight[1];

                legendStr = fct.mvLegend.text;

                if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVLINEAR)
                {
                    drawLinearInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVSTAIRS)
                {
                    drawStairsInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVBARS_VERTICAL)
                {
                    drawVerticalBarsInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCROSSES)
                {
                    drawCrossesInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight, nrOfPointsInLegend, crossShift);
                }
                else if (fct.mvPen.curveStyle == MVPen.MVCurveStyle.MVCIRCLES)
                {
                    drawCirclesInLegend(g, penData, left, globEntryNr, legendLinePieceLength, legendLineHeight, nrOfPointsInLegend, circleRadius);
                }

                drawLegendTextStringInLegend(g, left, globEntryNr, legendLinePieceLength, legendLineHeight, font, sBrushBlack, legendStr);
                globEntryNr = globEntryNr + 1;
            }

            // Ending Part;           
            listOfFctsForLegend.Clear();
            listOfDatasetsForLegend.Clear();
            listOfMapsForLegend.Clear();

            
            // Restores the clip saved before the legend, so later drawing on this Graphics is not
            // confined to the box.
            g.Clip = wholeLegendRegion;   // restore old clipping area;
        }


        /// <summary>
        /// Draws dotted grid lines, the two axes through the origin x0, the axis labels, and tick
        /// marks with value labels. The grid and tick loops share one stepping rule. A linear axis
        /// adds grid_xdelta or grid_ydelta. A logarithmic axis adds the power of ten of the current
        /// decade. A logarithmic y axis in dB mode multiplies by 1 + MVLOG10DB.
        /// </summary>
        private void drawCoordinateSystem(Graphics g)
        {
            Pen penAxis = new Pen(Color.Black, 1.0f);
            Pen penGrid = new Pen(Color.DarkGray, 1.0f);
            Font font = new Font("Arial", 9.0F);
            SolidBrush sBrushBlack = new SolidBrush(Color.Black);

            double[] dkt_1 = new double[2];
            double[] dkt_2 = new double[2];
            float[] scpt_1 = new float[2];
            float[] scpt_2 = new float[2];

            // origin of the coordinate system;
            double[] dkt_org = new double[2];
            float[] scpt_org = new float[2];

            penGrid.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

            double t;
            string str;

            MVCoordSys cs = mvModel.cs;
            double ngridx, ngridy;

            // These counts only decide whether grid lines and ticks are drawn at all; the loops
            // step by the values in cs.
            ngridx = cs.getNrOfGrid_xLines();
            ngridy = cs.getNrOfGrid_yLines();

            if (cs.grid_LinesVisible && ngridx > 0 && ngridx <= MVCOORDSYS_GRIDLINES_MAX_X)
            {
                // The end is widened slightly so the line at xmax survives rounding: by 0.01% of
                // xmax on a log axis and by a tenth of a step on a linear axis. For example, xmax
                // 10 with delta 2 gives a bound of 10.2.
                double last = (cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM ?
                  cs.xmax * (1.0 + 1E-4) : cs.xmax + 0.1 * cs.grid_xdelta);

                // On a log axis the step is 10^floor(log10 t), so from 1 the lines fall at 1, 2,
                // ..., 9, 10, 20 and so on. The factor 1.0001 moves a t that rounded to just under
                // 10 into the next decade, so it steps by 10 instead of 1.
                for (t = cs.grid_xstart; t <= last; t = t + (cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM ? Math.Pow(10.0, Math.Floor(Math.Log10(t * (1.0 + 1E-4)))) : cs.grid_xdelta))
                {
                    // Lines start at grid_xstart, which may lie below xmin; those values are
                    // stepped through but not drawn.
                    if (t >= cs.xmin)
                    {
                        dkt_1[0] = t; dkt_1[1] = cs.ymin;
                        dkt_2[0] = t; dkt_2[1] = cs.ymax;
                        mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);
                        mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);
                        g.DrawLine(penGrid, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);
                    }
                }
            }

            if (cs.grid_LinesVisible && ngridy > 0 && ngridy <= MVCOORDSYS_GRIDLINES_MAX_Y)
            {

                double last = (cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM ?
                   cs.ymax * (1.0 + 1E-4) : cs.ymax + 0.1 * cs.grid_ydelta);


                // In dB mode each step multiplies t by 1 + MVLOG10DB = 3.16227766, giving 1,
                // 3.162, about 10, about 31.6 and so on.
                for (t = cs.grid_ystart; t <= last; t = t + (cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM ?
                  (cs.yStyle_dB ? t * MVLOG10DB : Math.Pow(10.0, Math.Floor(Math.Log10(t * (1.0 + 1E-4))))) : cs.grid_ydelta))
                {
                    if (t >= cs.ymin)
                    {
                        dkt_1[0] = cs.xmin; dkt_1[1] = t;
                        dkt_2[0] = cs.xmax; dkt_2[1] = t;
                        mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);
                        mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);
                        g.DrawLine(penGrid, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);
                    }
                }
            }



            // X-coordinate Axis

            dkt_1[0] = cs.xmin; dkt_1[1] = cs.x0[1];
            // The x axis is drawn at height x0[1] across the whole x range, not necessarily at y =
            // 0.
            dkt_2[0] = cs.xmax; dkt_2[1] = cs.x0[1];
            mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);
            mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);
            g.DrawLine(penAxis, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);

            if (cs.labelx.Length > 0)
            {
                dkt_1[0] = cs.xmax; dkt_1[1] = cs.x0[1];
                mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);

                scpt_2[0] = scpt_1[0];
                scpt_2[1] = scpt_1[1] + (MVLABEL_MARKS_X_FACTOR) * pBoxMain.Height;
                // The x label goes below the right end of the axis. It is kept inside the box
                // horizontally and one font height above the bottom edge. Its left shift uses its
                // own length.
                g.DrawString(cs.labelx, font, sBrushBlack, Math.Min(scpt_2[0] - cs.labelx.Length * font.GetHeight() * MVLABEL_MARKS_XLABELTEXT_MULTIPLIER, pBoxMain.Width - g.MeasureString(cs.labelx, font).Width), Math.Min(scpt_2[1] + (1.0f) * font.GetHeight(), pBoxMain.Height - (1.0f) * font.GetHeight()));
            }

            // Y-coordinate Axis

            dkt_1[0] = cs.x0[0]; dkt_1[1] = cs.ymin;
            // The y axis is drawn at x0[0] across the whole y range.
            dkt_2[0] = cs.x0[0]; dkt_2[1] = cs.ymax;
            mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);
            mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);
            g.DrawLine(penAxis, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);

            if (cs.labely.Length > 0)
            {
                dkt_2[0] = cs.x0[0]; dkt_2[1] = cs.ymax;
                mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);

                scpt_1[0] = scpt_2[0] - (MVLABEL_MARKS_Y_FACTOR) * pBoxMain.Width;
                scpt_1[1] = scpt_2[1];
                // The y label starts five font heights left of the top of the y axis, clamped at
                // 0, and 1.5 font heights below that top.
                g.DrawString(cs.labely, font, sBrushBlack, Math.Max(scpt_2[0] - font.GetHeight() * MVLABEL_MARKS_YLABELTEXT_MULTIPLIER, 0), scpt_2[1] + 1.5f * font.GetHeight());
            }

            // Point of Origin

            dkt_org[0] = cs.x0[0]; dkt_org[1] = cs.x0[1];
            // The screen position of the origin is used below to recognise the tick that falls on
            // it.
            mvModel.mvTrafo.realToScreen(dkt_org, scpt_org);

            // Markings X-Grid

            if (ngridx > 0 && ngridx <= MVCOORDSYS_GRIDLINES_MAX_X)
            {
                double last = (cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM ?
                cs.xmax * (1.0 + 1E-4) : cs.xmax + 0.1 * cs.grid_xdelta);


                for (t = cs.grid_xstart; t <= last; t = t + (cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM ? Math.Pow(10.0, Math.Floor(Math.Log10(t * (1.0 + 1E-4)))) : cs.grid_xdelta))
                {
                    if (t >= cs.xmin)
                    {
                        dkt_1[0] = t; dkt_1[1] = cs.x0[1];
                        mvModel.mvTrafo.realToScreen(dkt_1, scpt_1);

                        scpt_2[0] = scpt_1[0];
                        // X ticks point downward from the x axis by 1% of the box height.
                        scpt_2[1] = scpt_1[1] + MVLABEL_MARKS_X_FACTOR * pBoxMain.Height;
                        g.DrawLine(penAxis, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);

                        str = MVExpression.getValueString(t, "G3");
                        if(str.Length > MVLABEL_MARKS_TEXT_MAX_LENGTH) str = MVExpression.getValueString(t, "0.0E00");
                        // A tick within half a pixel of the origin is labelled with x0[0] itself,
                        // so the origin shows its exact value rather than a rounded sum of steps.
                        if (Math.Abs(scpt_1[0] - scpt_org[0]) < 0.5) str = MVExpression.getValueString(cs.x0[0], "G3");

                        if (cs.xStyle == MVCoordSys.mvCSStyle.LOGARITHM)
                        {
                            // On a log axis only ticks within 0.02 of a whole power of ten get a
                            // label; for example, 100 is labelled, but 200, with log10 2.30, is
                            // not.
                            if (Math.Abs(Math.Round(Math.Log10(t)) - Math.Log10(t)) < 0.02)
                            {
                                g.DrawString(str, font, sBrushBlack, scpt_2[0], scpt_2[1]);
                            }
                        }
                        else
                        {
                            g.DrawString(str, font, sBrushBlack, scpt_2[0], scpt_2[1]);
                        }
                    }
                }
            }

            // Markings Y-Grid

            if (ngridy > 0 && ngridy <= MVCOORDSYS_GRIDLINES_MAX_Y)
            {
                double last = (cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM ?
                cs.ymax * (1.0 + 1E-4) : cs.ymax + 0.1 * cs.grid_ydelta);


                for (t = cs.grid_ystart; t <= last;
                  t = t + (cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM ? (cs.yStyle_dB ? t * MVMainForm.MVLOG10DB : Math.Pow(10.0, Math.Floor(Math.Log10(t * (1.0 + 1E-4))))) : cs.grid_ydelta))
                {
                    if (t >= cs.ymin)
                    {
                        dkt_2[0] = cs.x0[0]; dkt_2[1] = t;
                        mvModel.mvTrafo.realToScreen(dkt_2, scpt_2);

                        scpt_1[0] = scpt_2[0] - MVLABEL_MARKS_Y_FACTOR * pBoxMain.Width;
                        scpt_1[1] = scpt_2[1];
                        // Y ticks point left from the y axis by 0.5% of the box width.
                        g.DrawLine(penAxis, scpt_1[0], scpt_1[1], scpt_2[0], scpt_2[1]);

                        str = MVExpression.getValueString(t, "G3");

                        if (str.Length > MVLABEL_MARKS_TEXT_MAX_LENGTH) str = MVExpression.getValueString(t, "0.0E00");
                        if (Math.Abs(scpt_2[1] - scpt_org[1]) < 0.5) str = MVExpression.getValueString(cs.x0[1], "G3");

                        // In dB mode the label is 20*log10 t rounded; for example, t = 100 gives
                        // 40 and t = 3.162 gives 10.
                        if ((cs.yStyle == MVCoordSys.mvCSStyle.LOGARITHM) && (cs.yStyle_dB)) str = MVExpression.getValueString(Math.Round(20.0 * Math.Log10(t)), "G3");

                        // The label is right-aligned by an estimate of its width to the left of
                        // the tick, never left of 0, and it is raised by one font height.
                        g.DrawString(str, font, sBrushBlack, Math.Max(0, scpt_2[0] - Math.Max(str.Length + 1, 2) * font.GetHeight() * MVLABEL_MARKS_TEXT_MARKS_MULTIPLIER), (float)(scpt_2[1] - 1.0 * font.GetHeight()));
                    }
                }
            }
        }

        



    /// <summary>
    /// A single handler serves eight menu items, and the sender picks which dialog is built; each
    /// dialog receives the parts of mvModel it edits. When the dialog returns OK, the model is
    /// marked unsaved and the form and its children are invalidated, which repaints the axes only.
    /// </summary>
    private void definitionsMenuItems_Click(object sender, EventArgs e)
        {
            try
            {
                Form form = null;

                if (sender == functionsToolStripMenuItem)
                {
                    form = new MVFunctionForm(this, mvModel, mvModel.mvFctList);
                }
                else if (sender == calculatorToolStripMenuItem)
                {
                    form = new MVCalculatorForm(this, mvModel, mvModel.mvFctList, mvModel.mvMapList);
                }
                else if (sender == coSystemToolStripMenuItem)
                {
                    form = new MVCosysForm(this, mvModel, mvModel.cs, mvModel.csList);
                }
                else if (sender == constantsToolStripMenuItem)
                {
                    form = new MVConstantsForm(this, mvModel, mvModel.mvConstList);
                }
                else if (sender == datasetsToolStripMenuItem)
                {
                    form = new MVDatasetForm(this, mvModel.mvDatasetList);
                }
                else if (sender == apperanceToolStripMenuItem)
                {
                    form = new MVAppearanceForm(this, mvModel.mvFctList, mvModel.mvDatasetList, mvModel.mvMapList);
                }
                else if (sender == legendToolStripMenuItem)
                {
                    form = new MVLegendForm(this, mvModel.mvFctList, mvModel.mvDatasetList, mvModel.mvMapList, mvModel.mvSettings);
                }
                else if (sender == mappingToolStripMenuItem)
                {
                    form = new MVMappingForm(this, mvModel, mvModel.mvMapList);
                }

                // A sender that matches none of the items leaves form null, so no dialog opens and
                // nothing changes.
                if (form?.ShowDialog() == DialogResult.OK)
                {
                    savedFlag = false;

                    this.Invalidate(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\n\nMessage: [" + ex.Message + "]\n", "Exception!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Reads a tagged binary file into a fresh MVModel, so the current model survives any
        /// failure that happens before the model block is read. Each Int32 tag is followed by its
        /// block, and reading stops at FID_END. A file that ends early makes ReadInt32 throw, which
        /// lands in the catch. A file of length zero changes nothing.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BinaryReader br = null;

            try
            {
                if (!savedFlag)
                {
                    if (MessageBox.Show("Datei noch nicht gespeichert! Fortfahren?", "Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                }

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The stream is closed through the BinaryReader in the finally block.
                    FileStream fileStream = new FileStream(openFileDialog1.FileName, FileMode.OpenOrCreate, FileAccess.Read);

                    br = new BinaryReader(fileStream);

                    // clear before reading new file;
                    MVModel readModel = new MVModel();

                    if (fileStream.Length > 0)
                    {
                        MVc2FileFid fileEntryId = (MVc2FileFid)br.ReadInt32();

                        while (fileEntryId != MVc2FileFid.FID_END)
                        {
                            switch (fileEntryId)
                            {
                                case MVc2FileFid.FID_END:
                                    break;
                                case MVc2FileFid.FID_MVC2_FILE_VERSION:
                                    MVVersionNumber fileFormatVersion = new MVVersionNumber();
                                    // A version block that cannot be read, that belongs to another
                                    // application, or whose format version compares greater than
                                    // the current one aborts the open with a message.
                                    if (!fileFormatVersion.readFromFile(br))
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    if (!fileFormatVersion.isThisApplication())
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei!\n\nDie Datei ist nicht für diese Anwendung!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    if (MVVersionNumber.VersionCompare(fileFormatVersion, MVUpwardPortables.mvVersionNumber_currentFileFormat) > 0)
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei!\n\nDas Dateiformat ist von einer neueren, höheren Version und kann nicht eingelesen werden. Installieren Sie zuerst eine neuere Version von MVc2, mindestens aber " + fileFormatVersion.getVersionString() + ", um diese Datei lesen zu können.", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                                        return;
                                    }
                                    break;
                                case MVc2FileFid.FID_MVC2_CODE_VERSION:
                                    MVVersionNumber codeVersion = new MVVersionNumber();   // read but not used;
                                    if (!codeVersion.readFromFile(br))
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    break;
                                case MVc2FileFid.FID_MVC2_MODEL:
                                    if (!readModel.readFromFile(br))
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - unbekanntes Datenformat!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }

                                    // Only here does the read model replace the current one. A
                                    // later bad tag still returns without updating fPath or
                                    // savedFlag.
                                    mvModel = readModel;

                                    break;
                                default:
                                    MessageBox.Show("Fehler beim Lesen der Datei!" + "\r\n" + "Unbekanntes Datenelement!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                    return;
                            }

                            fileEntryId = (MVc2FileFid)br.ReadInt32();
                        }

                        // Reached after FID_END even when the file had no model block; in that
                        // case the previous model keeps its data but takes the new path.
                        fPath = openFileDialog1.FileName;
                        savedFlag = true;

                        string caseSensitiveDuplicatesErrorMessage;
                        // Duplicate names only produce a warning; the model stays loaded.
                        if (!mvModel.checkListsForNonCaseSensitiveDuplicates(out caseSensitiveDuplicatesErrorMessage))
                        {
                            MessageBox.Show(caseSensitiveDuplicatesErrorMessage, "Hinweis!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        }
                        // Full render, because Paint alone would show only the axes.
                        pBoxMain_PaintOnClick(this, null);

                        if (mvModel.mvComment.openCommentDialogAtLoad) commentToolStripMenuItem_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Öffnen der Datei!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
            finally
            {
                if (br != null) br.Close();
                br = null;
            }
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog starts at the current path; cancelling it leaves both fPath and savedFlag
            // unchanged.
            saveFileDialog1.FileName = fPath;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                fPath = saveFileDialog1.FileName;
                // Saves through the normal Save path, which now has a file name and so writes
                // directly.
                this.saveToolStripMenuItem_Click(sender, e);
            }
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // An unsaved model is replaced only after the user confirms.
                if (!savedFlag)
                {
                    if (MessageBox.Show("Datei noch nicht gespeichert! Fortfahren?", "Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                }

                // Clears the old model before dropping it, so any other holder of that object also
                // sees it empty.
                mvModel.Clear();
                mvModel = new MVModel();

                fPath = null;
                savedFlag = true;

                this.Invalidate(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anlegen eines neuen Modells!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Writes the file as tag/block pairs: file format version, code version, model, then
        /// FID_END, which is the order both readers accept. FileMode.Create truncates an existing
        /// file. savedFlag becomes true only after every block has been written; on an exception it
        /// stays as it was, and the writer is still closed.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BinaryWriter bw = null;
            try
            {
                if (fPath != null)
                {
                    bw = new BinaryWriter(new FileStream(fPath, FileMode.Create, FileAccess.Write));
                    bw.Write((int)MVc2FileFid.FID_MVC2_FILE_VERSION);
                    MVUpwardPortables.mvVersionNumber_currentFileFormat.writeToFile(bw);

                    bw.Write((int)MVc2FileFid.FID_MVC2_CODE_VERSION);
                    MVUpwardPortables.mvVersionNumber_currentCode.writeToFile(bw);

                    bw.Write((int)MVc2FileFid.FID_MVC2_MODEL);
                    mvModel.writeToFile(bw);

                    bw.Write((int)MVc2FileFid.FID_END);

                    bw.Flush();
                    savedFlag = true;
                }
                else
                {
                    // Without a path, Save As asks for one and then calls back into this method.
                    saveAsToolStripMenuItem_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Speichern!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
            finally
            {
                if(bw!=null) bw.Close();
                bw = null;
            }
        }
        
        /// <summary>
        /// OK marks the model unsaved; the drawing does not depend on the comment, so no repaint
        /// follows.
        /// </summary>
        private void commentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MVCommentForm form = new MVCommentForm(this, mvModel.mvComment);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    savedFlag = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!savedFlag)
            {
                if (MessageBox.Show("Datei noch nicht gespeichert! Fortfahren?", "Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            }

            // Set to true after the user confirms, so FormClosing, raised by Close, does not ask a
            // second time.
            savedFlag = true;

            Close();
            Application.Exit();
        }

        /// <summary>
        /// Merges a second file into the current model. The existing mvModel reads the model block,
        /// but its coordinate system and coordinate-system list are swapped for fresh ones during
        /// the read and restored afterwards, so the file's coordinate data is discarded. The file's
        /// comment is appended to the current one through extendBy. The model is marked changed,
        /// and fPath is kept.
        /// </summary>
        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BinaryReader br = null;

            try
            {
                // The current comment object is held here because reading the model block can
                // replace mvModel.mvComment.
                MVComment mvCommentSave = mvModel.mvComment;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileStream fileStream = new FileStream(openFileDialog1.FileName, FileMode.OpenOrCreate, FileAccess.Read);

                    br = new BinaryReader(fileStream);

                    if (fileStream.Length > 0)
                    {
                        MVc2FileFid fileEntryId = (MVc2FileFid)br.ReadInt32();

                        while (fileEntryId != MVc2FileFid.FID_END)
                        {
                            switch (fileEntryId)
                            {
                                case MVc2FileFid.FID_END:
                                    break;
                                case MVc2FileFid.FID_MVC2_FILE_VERSION:
                                    MVVersionNumber fileFormatVersion = new MVVersionNumber();
                                    if (!fileFormatVersion.readFromFile(br))
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    if (!fileFormatVersion.isThisApplication())
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei!\n\nDie Datei ist nicht für diese Anwendung!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    if (MVVersionNumber.VersionCompare(fileFormatVersion, MVUpwardPortables.mvVersionNumber_currentFileFormat) > 0)
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei!\n\nDas Dateiformat ist von einer neueren, höheren Version und kann nicht eingelesen werden. Installieren Sie zuerst eine neuere Version von MVc2, mindestens aber " + fileFormatVersion.getVersionString() + ", um diese Datei lesen zu können.", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                                        return;
                                    }
                                    break;
                                case MVc2FileFid.FID_MVC2_CODE_VERSION:
                                    MVVersionNumber codeVersion = new MVVersionNumber();
                                    if (!codeVersion.readFromFile(br))
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    break;
                                case MVc2FileFid.FID_MVC2_MODEL:
                                    List<MVCoordSys> csListSave = mvModel.csList;
                                    MVCoordSys csSave = mvModel.cs;
                                    // Fresh objects take whatever coordinate data the file
                                    // carries, so the saved ones are not overwritten during the
                                    // read.
                                    mvModel.cs = new MVCoordSys();
                                    mvModel.csList = new List<MVCoordSys>();
                                    bool modelRead = false;
                                    // Put back also when the read fails or throws.
                                    try { modelRead = mvModel.readFromFile(br); }
                                    finally { mvModel.csList = csListSave; mvModel.cs = csSave; }
                                    if (!modelRead)
                                    {
                                        MessageBox.Show("Fehler beim Lesen der Datei! - unbekanntes Datenformat!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                        return;
                                    }
                                    break;
                                default:
                                    MessageBox.Show("Fehler beim Lesen der Datei!" + "\r\n" + "Unbekanntes Datenelement!", "Fehler", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                    return;
                            }

                            fileEntryId = (MVc2FileFid)br.ReadInt32();
                        }

                        savedFlag = false;

                        string caseSensitiveDuplicatesErrorMessage;
                        if (!mvModel.checkListsForNonCaseSensitiveDuplicates(out caseSensitiveDuplicatesErrorMessage))
                        {
                            MessageBox.Show(caseSensitiveDuplicatesErrorMessage, "Hinweis!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        }


                        // The loaded comment is added to the saved one, which then goes back into
                        // the model; the flag for opening the dialog is taken from the loaded
                        // file.
                        mvCommentSave.extendBy(mvModel.mvComment);
                        bool openCommentDialogAtLoad = mvModel.mvComment.openCommentDialogAtLoad;
                        mvModel.mvComment = mvCommentSave;
                        pBoxMain_PaintOnClick(this, null);

                        if (openCommentDialogAtLoad) commentToolStripMenuItem_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Laden zusätzlicher Daten!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
            finally
            {
                if (br != null) br.Close();
                br = null;
            }
        }

        /// <summary>
        /// Renders the full picture into an enhanced metafile and puts its handle on the clipboard
        /// through native calls. Both the owner window handle and the metafile handle are cut to 32
        /// bits, so each is first checked with isCompatible32BitClipboardHandle. The form handle
        /// falls back to the picture box handle, and the metafile is rebuilt up to six times until
        /// its handle passes.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy to clipboard

            try
            {
                PictureBox source = this.pBoxMain;

                UInt32 hwnd = (UInt32)this.Handle.ToInt32();
                if (!NativeMethods.isCompatible32BitClipboardHandle(hwnd))   // if form handle not applicable for copy then take the picture box handle;
                {
                    hwnd = (UInt32)source.Handle.ToInt32();
                }

                UInt32 hMeta;
                int f = 0;

                Metafile metafile = null;

                do
                {
                    metafile?.Dispose();   // delete old metafile if not NULL;


                    Graphics sourceGraphics = source.CreateGraphics();
                    IntPtr sourceHdc = sourceGraphics.GetHdc();
                    // The metafile takes its reference resolution from the picture box's device
                    // context, so it matches the screen rendering.
                    metafile = new Metafile(sourceHdc, EmfType.EmfPlusDual);
                    Graphics metafileGraphics = Graphics.FromImage(metafile);

                    metafileGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    metafileGraphics.Clear(Color.White);

                    drawingSetup(metafileGraphics);

                    drawCoordinateSystem(metafileGraphics);

                    drawFunctions(metafileGraphics);

                    drawMappings(metafileGraphics);

                    drawDatasets(metafileGraphics);

                    drawLegend(metafileGraphics);

                    // The recording Graphics is disposed before GetHenhmetafile is called, so the
                    // metafile is complete when its handle is taken.
                    metafileGraphics.Dispose();

                    sourceGraphics.ReleaseHdc(sourceHdc);
                    sourceGraphics.Dispose();

                    hMeta = (UInt32)metafile.GetHenhmetafile().ToInt32();

                    if (NativeMethods.isCompatible32BitClipboardHandle(hMeta)) break;

                    f = f + 1;

                } while (f < 6);


                // f stays below 6 only when the loop ended through break, that is, when hMeta
                // passed the check.
                if (f < 6)  // then hMeta should be valid
                {
                    NativeMethods.OpenClipboard(hwnd);
                    NativeMethods.EmptyClipboard();
                    // The metafile is registered under the clipboard format id that Windows Forms
                    // reports for EnhancedMetafile.
                    NativeMethods.SetClipboardData((uint)DataFormats.GetFormat(DataFormats.EnhancedMetafile).Id, hMeta);
                    NativeMethods.CloseClipboard();
                }
                else  // no valid handle
                {
                    metafile.Dispose();
                    throw new System.Exception("\r\nDatenfehler beim Transfer in die Zwischenablage!" + "\r\n" + "Abhilfe schafft evtl. ein nochmaliger Kopier-Versuch!" + "\r\n");
                }

                metafile.Dispose();  // dispose the metafile of the successful iteration f;;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Kopieren!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, "MVc2Help.chm");
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MVAboutForm form = new MVAboutForm();
            form.ShowDialog();
        }

        /// <summary>
        /// Writes the same full render to the chosen EMF file, framed by the picture box client
        /// rectangle in pixels and tagged with the given description string. Disposing the
        /// recording Graphics and then the Metafile finishes the file.
        /// </summary>
        private void exportEmfToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Save graphics as EMF file.

            try
            {
                if (saveFileDialog2.ShowDialog() == DialogResult.OK)
                {
                    IntPtr hdc;

                    Graphics iGraphics = pBoxMain.CreateGraphics();

                    hdc = iGraphics.GetHdc();

                    Metafile metafile = new Metafile
                            (saveFileDialog2.FileName, hdc, pBoxMain.ClientRectangle, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual, "MVGraphics_2.0");

                    Graphics oGraphics = Graphics.FromImage(metafile);

                    oGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    oGraphics.Clear(Color.White);

                    drawingSetup(oGraphics);
                    drawCoordinateSystem(oGraphics);
                    drawFunctions(oGraphics);
                    drawMappings(oGraphics);
                    drawDatasets(oGraphics);
                    drawLegend(oGraphics);

                    oGraphics.Dispose();

                    iGraphics.ReleaseHdc(hdc);
                    iGraphics.Dispose();

                    metafile.Dispose();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Exportieren!\n\nMessage: [" + ex.Message + "]\n", "Fehler!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
        }



        /// <summary>
        /// Asks again for as long as the model is unsaved. Yes opens Save As, No closes without
        /// saving, and Cancel keeps the window open.
        /// </summary>
        private void MVMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            while (!savedFlag)
            {
                DialogResult result = MessageBox.Show("Datei noch nicht gespeichert! Speichern?", "Exit", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // This always goes through Save As, even when fPath is set. Cancelling that
                    // dialog leaves savedFlag false, so the question is asked again.
                    this.saveAsToolStripMenuItem_Click(sender, e);
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the picture box is released with the
            // form's other Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four top-level menus. All Definitionen entries share
        /// definitionsMenuItems_Click, and the comments entry opens commentToolStripMenuItem_Click.
        /// Load and FormClosing are wired here, so the picture box only appears once
        /// MVMainForm_Load has run.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.dateiToolStripMenuItem = new ToolStripMenuItem();
            this.newToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.loadToolStripMenuItem = new ToolStripMenuItem();
            this.saveToolStripMenuItem = new ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.toolStripMenuItem4 = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.exportEmfToolStripMenuItem = new ToolStripMenuItem();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.definitionsToolStripMenuItem = new ToolStripMenuItem();
            this.constantsToolStripMenuItem = new ToolStripMenuItem();
            this.functionsToolStripMenuItem = new ToolStripMenuItem();
            this.datasetsToolStripMenuItem = new ToolStripMenuItem();
            this.mappingToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripSeparator();
            this.coSystemToolStripMenuItem = new ToolStripMenuItem();
            this.apperanceToolStripMenuItem = new ToolStripMenuItem();
            this.legendToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.calculatorToolStripMenuItem = new ToolStripMenuItem();
            this.infoToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.saveFileDialog2 = new SaveFileDialog();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.dateiToolStripMenuItem,
            this.editToolStripMenuItem,
            this.definitionsToolStripMenuItem,
            this.infoToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(1080, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // dateiToolStripMenuItem
            // 
            this.dateiToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.newToolStripMenuItem,
            this.toolStripMenuItem1,
            this.openToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toolStripMenuItem4,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.dateiToolStripMenuItem.Name = "dateiToolStripMenuItem";
            this.dateiToolStripMenuItem.Size = new Size(46, 20);
            this.dateiToolStripMenuItem.Text = "Datei";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.N)));
            this.newToolStripMenuItem.ShowShortcutKeys = false;
            this.newToolStripMenuItem.Size = new Size(220, 22);
            this.newToolStripMenuItem.Text = "Neu";
            this.newToolStripMenuItem.Click += new EventHandler(this.newToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(217, 6);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.O)));
            this.openToolStripMenuItem.ShowShortcutKeys = false;
            this.openToolStripMenuItem.Size = new Size(220, 22);
            this.openToolStripMenuItem.Text = "Öffnen...";
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Size = new Size(220, 22);
            this.loadToolStripMenuItem.Text = "Laden...";
            this.loadToolStripMenuItem.Click += new EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.S)));
            this.saveToolStripMenuItem.Size = new Size(220, 22);
            this.saveToolStripMenuItem.Text = "Speichern";
            this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new Size(220, 22);
            this.saveAsToolStripMenuItem.Text = "Speichern unter...";
            this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(217, 6);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new Size(220, 22);
            this.toolStripMenuItem4.Text = "Kommentare und Notizen...";
            this.toolStripMenuItem4.Click += new EventHandler(this.commentToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(217, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Alt | Keys.F4)));
            this.exitToolStripMenuItem.Size = new Size(220, 22);
            this.exitToolStripMenuItem.Text = "Beenden";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.exportEmfToolStripMenuItem,
            this.copyToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(75, 20);
            this.editToolStripMenuItem.Text = "Bearbeiten";
            // 
            // exportEmfToolStripMenuItem
            // 
            this.exportEmfToolStripMenuItem.Name = "exportEmfToolStripMenuItem";
            this.exportEmfToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.E)));
            this.exportEmfToolStripMenuItem.Size = new Size(165, 22);
            this.exportEmfToolStripMenuItem.Text = "Export...";
            this.exportEmfToolStripMenuItem.Click += new EventHandler(this.exportEmfToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.C)));
            this.copyToolStripMenuItem.Size = new Size(165, 22);
            this.copyToolStripMenuItem.Text = "Kopieren";
            this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // definitionsToolStripMenuItem
            // 
            this.definitionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.constantsToolStripMenuItem,
            this.functionsToolStripMenuItem,
            this.datasetsToolStripMenuItem,
            this.mappingToolStripMenuItem,
            this.toolStripMenuItem3,
            this.coSystemToolStripMenuItem,
            this.apperanceToolStripMenuItem,
            this.legendToolStripMenuItem,
            this.toolStripSeparator1,
            this.calculatorToolStripMenuItem});
            this.definitionsToolStripMenuItem.Name = "definitionsToolStripMenuItem";
            this.definitionsToolStripMenuItem.Size = new Size(84, 20);
            this.definitionsToolStripMenuItem.Text = "Definitionen";
            // 
            // constantsToolStripMenuItem
            // 
            this.constantsToolStripMenuItem.Name = "constantsToolStripMenuItem";
            this.constantsToolStripMenuItem.Size = new Size(185, 22);
            this.constantsToolStripMenuItem.Text = "Konstanten...";
            this.constantsToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // functionsToolStripMenuItem
            // 
            this.functionsToolStripMenuItem.Name = "functionsToolStripMenuItem";
            this.functionsToolStripMenuItem.Size = new Size(185, 22);
            this.functionsToolStripMenuItem.Text = "Funktionen...";
            this.functionsToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // datasetsToolStripMenuItem
            // 
            this.datasetsToolStripMenuItem.Name = "datasetsToolStripMenuItem";
            this.datasetsToolStripMenuItem.Size = new Size(185, 22);
            this.datasetsToolStripMenuItem.Text = "Datenreihen...";
            this.datasetsToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // mappingToolStripMenuItem
            // 
            this.mappingToolStripMenuItem.Name = "mappingToolStripMenuItem";
            this.mappingToolStripMenuItem.Size = new Size(185, 22);
            this.mappingToolStripMenuItem.Text = "Abbildungen...";
            this.mappingToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new Size(182, 6);
            // 
            // coSystemToolStripMenuItem
            // 
            this.coSystemToolStripMenuItem.Name = "coSystemToolStripMenuItem";
            this.coSystemToolStripMenuItem.Size = new Size(185, 22);
            this.coSystemToolStripMenuItem.Text = "Koordinatensystem...";
            this.coSystemToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // apperanceToolStripMenuItem
            // 
            this.apperanceToolStripMenuItem.Name = "apperanceToolStripMenuItem";
            this.apperanceToolStripMenuItem.Size = new Size(185, 22);
            this.apperanceToolStripMenuItem.Text = "Zeichenstile...";
            this.apperanceToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // legendToolStripMenuItem
            // 
            this.legendToolStripMenuItem.Name = "legendToolStripMenuItem";
            this.legendToolStripMenuItem.Size = new Size(185, 22);
            this.legendToolStripMenuItem.Text = "Legende...";
            this.legendToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(182, 6);
            // 
            // calculatorToolStripMenuItem
            // 
            this.calculatorToolStripMenuItem.Name = "calculatorToolStripMenuItem";
            this.calculatorToolStripMenuItem.Size = new Size(185, 22);
            this.calculatorToolStripMenuItem.Text = "Online-Rechner...";
            this.calculatorToolStripMenuItem.Click += new EventHandler(this.definitionsMenuItems_Click);
            // 
            // infoToolStripMenuItem
            // 
            this.infoToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.helpToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            this.infoToolStripMenuItem.Size = new Size(44, 20);
            this.infoToolStripMenuItem.Text = "Hilfe";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.ShortcutKeys = Keys.F1;
            this.helpToolStripMenuItem.Size = new Size(127, 22);
            this.helpToolStripMenuItem.Text = "Hilfe...";
            this.helpToolStripMenuItem.Click += new EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(127, 22);
            this.aboutToolStripMenuItem.Text = "Über...";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // MVMainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1080, 581);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new Size(350, 250);
            this.Name = "MVMainForm";
            this.Text = "MVc2 Start";
            this.FormClosing += new FormClosingEventHandler(this.MVMainForm_FormClosing);
            this.Load += new EventHandler(this.MVMainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
