/*
 * Tests the vector-analysis core by calling its methods, from coordinate systems through fields,
 * grad/div/rot, space curves and volume, curve and surface integrals, to saving and renaming. The
 * helpers build each element, register the coordinate system's scalars into `sl`, `ml` and `fl`,
 * and derive the Cartesian form, so later simplifiers and evaluators over the same lists know x,
 * y, z and the user coordinates. `para` turns (variable, lower, upper) triples into integration
 * parameters: symbolic unless `numeric` is set, with each missing variable added to `sl` first.
 * The constructor resets the options, the cancellation token and the coordinate system list before
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelvaVel;
using Xunit;
using Method = SelvaVel.MCIntegrationParameters.MCIntegrationMethod;
using IntError = SelvaVel.VAVolumeIntegration.VAVolumeIntError;
using IntRc = SelvaVel.MCIntegration.MCIntegrationReturnCode;

/// <summary>
/// Vector analysis: coordinate systems, fields, grad/div/rot, space curves, volume, curve and
/// surface integrals, called as the windows' getDataItem and workers call the core; then the
/// error paths.
/// </summary>
public class VAVectorAnalysisTests
{
    private readonly List<MCScalar> sl = new List<MCScalar>();
    private readonly List<MCMat> ml = new List<MCMat>();
    private readonly List<MCFct> fl = new List<MCFct>();
    /// <summary>
    /// This is the shared Cartesian system from MCVarious, not a copy. Tests register its scalars
    /// into their own lists.
    /// </summary>
    private readonly VACoordSys kart = MCVarious.vaCoordSys_Kartesian;

    public VAVectorAnalysisTests()
    {
        MCOptions.setMainOptionElement(new MCOptions());
        MCTask.resetCtsAndToken();
        // The reset gives each test a fresh coordinate system list. The save/open test reads the
        // system it restored from this list.
        MCVarious.resetVACoordSys_List();
    }

    /// <summary>
    /// The result is null for an unknown name. `para` relies on that to add missing variables.
    /// </summary>
    private MCScalar scalar(string name) { return sl.Find(x => x.name == name); }
    /// <summary>
    /// The first three rows of column 0 are returned as display strings, for comparing whole
    /// vectors as text.
    /// </summary>
    private static string[] texts(MCMat m) { return Enumerable.Range(0, 3).Select(i => m.m[i, 0].getStringValue(MCOptions.MCPrecision.DISPLAY)).ToArray(); }

    /// <summary>
    /// MCWindowVADefCoordSys: getDataItem, then the worker's calcAndAssignValues and isOrthogonal.
    /// </summary>
    private VACoordSys_UserDefined cylinder()
    {
        MCFct[] xyz = { new MCFct("x", "r*cos(phi)"), new MCFct("y", "r*sin(phi)"), new MCFct("z", "z") };
        // rxUserSymbol splits "r phi z" into the three coordinate names.
        VACoordSys_UserDefined cs = new VACoordSys_UserDefined("Zylinder", MCExpression.rxUserSymbol.Matches("r phi z").Select(m => m.Value).ToArray(), xyz);
        cs.registerScalars(sl, ml, fl);
        // This derives the scale factors, unit vectors and volume element that the cylinder test
        // reads.
        cs.calcAndAssignValues();
        return cs;
    }
    /// <summary>
    /// MCWindowVADefVectorField / MCWindowVADefScalarField: getDataItem (and the worker's values).
    /// </summary>
    private VAVectorField vectorField(VACoordSys cs, params string[] v)
    {
        VAVectorField F = new VAVectorField("F", cs);
        for (int i = 0; i < 3; i++) F.v_uvw.m[i, 0] = new MCScalar(new[] { "vu", "vv", "vw" }[i], v[i]);
        // The system's scalars must be in the lists before the simplifier below is built over
        // them. Otherwise the conversion to Cartesian components has no coordinate names.
        cs.registerScalars(sl, ml, fl);
        F.transfer_vUVW_To_vKart(new MCExpressionSimplify(sl, ml, fl));
        return F;
    }
    private VAScalarField scalarField(VACoordSys cs, string def)
    {
        cs.registerScalars(sl, ml, fl);
        // The definition string stays as given, for example "sqr(x)+sqr(y)".
        return new VAScalarField("Om", new MCScalar("ScalarField", def), cs);
    }
    /// <summary>
    /// MCWindowVADefPosVector.getDataItem: the coordinates, then r_kart.
    /// </summary>
    private VAPosVector posVector(VACoordSys cs, params string[] r)
    {
        VAPosVector a = new VAPosVector("r", cs);
        for (int i = 0; i < 3; i++) a.r_uvw.m[i, 0] = new MCScalar(new[] { "ru", "rv", "rw" }[i], r[i]);
        cs.registerScalars(sl, ml, fl);
        // This computes r_kart from the given coordinates. Plausibility then runs on it before the
        // vector is used.
        a.substituteUVWToKartesian();
        new MCExpressionPlausibility(new MCExpressionEval(sl, ml, fl), MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(a.r_kart);
        return a;
    }
    /// <summary>
    /// The integration parameters as the integral windows' getDataItem builds them.
    /// </summary>
    private MCIntegrationParameters[] para(bool numeric, params string[] varLowUp)
    {
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);
        // Each triple describes one integral: "phi","0","2*pi" sets the variable phi, a = 0 and b
        // = 2π.
        MCIntegrationParameters[] p = new MCIntegrationParameters[varLowUp.Length / 3];
        for (int i = 0; i < p.Length; i++)
        {
            // A missing variable is added with value 0, so both `scalar` calls below find it.
            if (scalar(varLowUp[3 * i]) == null) sl.Add(new MCScalar(varLowUp[3 * i], 0.0, MCScalar.MCScalarType.VARIABLE));
            p[i] = new MCIntegrationParameters { variable = scalar(varLowUp[3 * i]) };
            // The bound is evaluated numerically, and `str_value` then gets the form that
            // MCIntegrationParameters builds for symbolic integration.
            p[i].a = eval.eval(varLowUp[3 * i + 1]).mcScalar.getCopy();
            p[i].a.str_value = MCIntegrationParameters.assignStrValue(varLowUp[3 * i + 1]);
            p[i].b = eval.eval(varLowUp[3 * i + 2]).mcScalar.getCopy();
            p[i].b.str_value = MCIntegrationParameters.assignStrValue(varLowUp[3 * i + 2]);
            if (!numeric) p[i].method = Method.symbolisch;
        }
        return p;
    }

    [Fact]
    public void UserDefinedCylinder_ScaleFactorsUnitVectorsAndVolumeElement()
    {
        VACoordSys_UserDefined cs = cylinder();

        // The cylinder's scale factors are (1, r, 1), and its volume element is their product r.
        Assert.Equal(new[] { "1", "r", "1" }, cs.h_uvw.Select(h => h.fctStr));
        Assert.Equal(new[] { "-sin(phi)", "cos(phi)", "0" }, texts(cs.e_uvw[1].v_kart));
        Assert.Equal("r", cs.dVCh.dV.str_value);
        Assert.Equal(VACoordSys.VACoordSys_Orthogonal.RIGHT_HANDED, cs.isOrthogonal());
        // The order of `sl` shows the Cartesian names first, then the new coordinates.
        Assert.Equal(new[] { "x", "y", "z", "r", "phi" }, sl.Select(x => x.name));

        // The u and v lines are not perpendicular here, since ∂(x,y)/∂u = (1,0) and ∂(x,y)/∂v =
        // (1,1).
        MCFct[] skew = { new MCFct("x", "u+v"), new MCFct("y", "v"), new MCFct("z", "w") };
        Assert.Equal(VACoordSys.VACoordSys_Orthogonal.NON_ORTHOGONAL, new VACoordSys_UserDefined("S", new[] { "u", "v", "w" }, skew).isOrthogonal());
        // Swapping x and y reverses the orientation.
        MCFct[] left = { new MCFct("x", "v"), new MCFct("y", "u"), new MCFct("z", "w") };
        Assert.Equal(VACoordSys.VACoordSys_Orthogonal.LEFT_HANDED, new VACoordSys_UserDefined("L", new[] { "u", "v", "w" }, left).isOrthogonal());
    }

    /// <summary>
    /// MCWindowVAOpBasicNabla's worker, symbolic (with simplifier) and numeric (without).
    /// </summary>
    [Fact]
    public void Nabla_GradDivRotAndLaplace()
    {
        VAScalarField Om = scalarField(kart, "pow(x,2)+pow(y,2)+pow(z,2)");
        scalar("x").d_value = 1;
        // z keeps the value 0 from registration, so the numeric gradient 2·(1, 2, 0) is (2, 4, 0).
        scalar("y").d_value = 2;
        MCExpressionSimplify simp = new MCExpressionSimplify(sl, ml, fl);
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);

        VAVectorField grad = VANabla.grad(Om, simp, eval);
        Assert.Equal(new[] { "2*x", "2*y", "2*z" }, texts(grad.v_kart));
        Assert.Equal(new[] { "2", "4", "0" }, texts(VANabla.grad(Om, null, eval).v_uvw));
        // Each coordinate contributes 2 to the Laplacian, so the total is 6.
        Assert.Equal("6", VANabla.laplace(Om, simp, eval).mcScalar.str_value);
        Assert.Equal("3", VANabla.div(vectorField(kart, "x", "y", "z"), simp, eval).mcScalar.str_value);
        VAVectorField F = vectorField(kart, "-y", "x", "0");
        // For (−y, x, 0) the rotation is (0, 0, ∂x/∂x − ∂(−y)/∂y) = (0, 0, 2).
        Assert.Equal(new[] { "0", "0", "2" }, texts(VANabla.rot(F, simp, eval).v_uvw));
        // The components are linear, so their Laplacian vanishes.
        Assert.Equal(new[] { "0", "0", "0" }, texts(VANabla.laplace(F, null, eval).v_kart));

        // in cylindrical coordinates: div(r e_r) = 2, rot(r e_phi) = 2 e_z, Δ pow(r,2) = 4
        VACoordSys_UserDefined cs = cylinder();
        // The simplifier is built again after `cylinder()` has added r and phi to `sl`.
        simp = new MCExpressionSimplify(sl, ml, fl);
        Assert.Equal("2", VANabla.div(vectorField(cs, "r", "0", "0"), simp, eval).mcScalar.str_value);
        Assert.Equal(new[] { "0", "0", "2" }, texts(VANabla.rot(vectorField(cs, "0", "r", "0"), simp, eval).v_uvw));
        Assert.Equal("4", VANabla.laplace(scalarField(cs, "pow(r,2)"), simp, eval).mcScalar.str_value);
    }

    /// <summary>
    /// MCWindowVAOpSpaceCurve: getDataItem sets t, the worker refills the lists and calls
    /// calc_Characteristics. Helix of radius 2 and pitch 1: kappa = 2/5, tau = 1/5.
    /// </summary>
    [Fact]
    public void SpaceCurve_HelixCurvatureAndTorsion()
    {
        // t must be in `sl` before `posVector` evaluates the curve's coordinates.
        sl.Add(new MCScalar("t", 0.0, MCScalar.MCScalarType.VARIABLE));
        VASpaceCurve curve = new VASpaceCurve("Helix") { a = posVector(kart, "2*cos(t)", "2*sin(t)", "t"), rt = "r", t = "t" };
        // This sets t = 0.5, the point where the numeric values below are taken.
        scalar("t").getNumericValueFrom(new MCScalar(0.5));
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);
        eval.fillSymbolList(sl, ml, fl);

        Assert.Equal(VASpaceCurve.VASpaceCurveError.OK, curve.calc_Characteristics(eval, curve.t, out VASpaceCurve.VACharacteristics ch));
        // |r'(t)| = |(−2 sin t, 2 cos t, 1)| = √(4+1) = √5.
        Assert.Equal("sqrt(5)", ch.dsdt.str_value);
        Assert.Equal((0.4, 0.2), (ch.kappa.d_value, ch.tau.d_value));
        Assert.Equal(new[] { "-cos(t)", "-sin(t)", "0" }, texts(ch.N0.v_kart));
        // With T = (−2 sin t, 2 cos t, 1)/√5 and N = (−cos t, −sin t, 0), the y component of T × N
        // is T_z·N_x − T_x·N_z = −cos(t)/√5.
        Assert.Equal(-Math.Cos(0.5) / Math.Sqrt(5), ch.B0.v_kart.m[1, 0].d_value, 12);
        Assert.Equal(2 * Math.Cos(0.5), ch.T.r_kart.m[0, 0].d_value, 12);
    }

    /// <summary>
    /// MCWindowVAOpBasicVolumeIntegral's worker: the unit cube in Cartesian coordinates and a
    /// cylinder (radius 2, height 3) in cylindrical ones, symbolic and numeric.
    /// </summary>
    [Fact]
    public void VolumeIntegral_CubeAndCylinder()
    {
        VACoordSys_UserDefined cs = cylinder();
        // Registering the Cartesian system puts x, y and z in `sl` for the cube integrals.
        kart.registerScalars(sl, ml, fl);
        MCExpressionSimplify simp = new MCExpressionSimplify(sl, ml, fl);
        // Each integral runs twice, first symbolically and then numerically, and both must give
        // the same values.
        foreach (bool numeric in new[] { false, true })
        {
            VAVolume cube = new VAVolume("Volume", kart.r, "x", "y", "z") { vaCh = kart.dVCh };
            Assert.Equal(IntError.NO_ERROR, VAVolumeIntegration.calc_Int_dV(cube, para(numeric, "x", "0", "1", "y", "0", "1", "z", "0", "1"), out MCScalar V, simp, out IntRc[] rc));
            Assert.Equal((IntRc.NO_ERROR, 1.0), (rc[0], V.d_value));

            VAVolume cyl = new VAVolume("Volume", cs.r, "r", "phi", "z") { vaCh = cs.dVCh };
            // ∫₀² r dr · 2π · 3 = 2 · 2π · 3 = 12π.
            Assert.Equal(IntError.NO_ERROR, VAVolumeIntegration.calc_Int_dV(cyl, para(numeric, "r", "0", "2", "phi", "0", "2*pi", "z", "0", "3"), out V, simp, out rc));
            Assert.Equal(12 * Math.PI, V.d_value, 9);
            if (!numeric) Assert.Equal("12*pi", V.str_value);

            // a Cartesian field over the cylinder: ∫ (x²+y²) dV = 24π; ∫ (x,y,z) dV over the cube
            Assert.Equal(IntError.NO_ERROR, VAVolumeIntegration.calc_Int_OmdV(scalarField(kart, "sqr(x)+sqr(y)"), cyl, para(numeric, "r", "0", "2", "phi", "0", "2*pi", "z", "0", "3"), out V, simp, out rc));
            // x² + y² = r², so ∫₀² r³ dr · 2π · 3 = 4 · 6π = 24π.
            Assert.Equal(24 * Math.PI, V.d_value, 9);
            Assert.Equal(IntError.NO_ERROR, VAVolumeIntegration.calc_Int_FdV(vectorField(kart, "x", "y", "z"), cube, para(numeric, "x", "0", "1", "y", "0", "1", "z", "0", "1"), out MCMat I, simp, out rc));
            // Each component integrates one coordinate over [0, 1], giving 1/2.
            Assert.Equal(new[] { 0.5, 0.5, 0.5 }, Enumerable.Range(0, 3).Select(i => Math.Round(I.m[i, 0].d_value, 12)));
        }
        // the volume of the parametrised unit ball r(ρ,θ,φ) by its Jacobian, indefinite in φ
        sl.AddRange(new[] { "rho", "th", "ph" }.Select(n => new MCScalar(n, 0.0, MCScalar.MCScalarType.VARIABLE)));
        VAVolume ball = new VAVolume("Volume", posVector(kart, "rho*sin(th)*cos(ph)", "rho*sin(th)*sin(ph)", "rho*cos(th)"), "rho", "th", "ph");
        MCIntegrationParameters[] p = para(false, "rho", "0", "1", "th", "0", "pi", "ph", "0", "0");
        // This turns the φ integral indefinite, so its bounds "0" and "0" do not enter the result.
        p[2].isBestimmt = false;
        Assert.Equal(IntError.NO_ERROR, VAVolumeIntegration.calc_Int_dV(ball, p, out MCScalar B, new MCExpressionSimplify(sl, ml, fl), out IntRc[] rcB));
        // ∫₀¹ ρ² dρ · ∫₀^π sin θ dθ = (1/3) · 2, times φ from the indefinite integral, gives
        // 2·ph/3.
        Assert.Equal((IntRc.NO_ERROR, "2*ph/3"), (rcB[0], B.str_value));
    }

    /// <summary>
    /// The workers of MCWindowVAOpBasicCurveIntegral and MCWindowVAOpBasicSurfaceIntegral: the
    /// work of (-y, x, 0) around the unit circle is 2π, the flux of (x, y, z) through the unit
    /// sphere 4π, its area too.
    /// </summary>
    [Fact]
    public void CurveAndSurfaceIntegrals_WorkFluxAndArea()
    {
        sl.AddRange(new[] { "t", "th", "ph" }.Select(n => new MCScalar(n, 0.0, MCScalar.MCScalarType.VARIABLE)));
        VAPosVector circle = posVector(kart, "cos(t)", "sin(t)", "0");
        VAPosVector sphere = posVector(kart, "sin(th)*cos(ph)", "sin(th)*sin(ph)", "cos(th)");
        VAVectorField vortex = vectorField(kart, "-y", "x", "0"), radial = vectorField(kart, "x", "y", "z");
        MCExpressionSimplify simp = new MCExpressionSimplify(sl, ml, fl);
        foreach (bool numeric in new[] { false, true })
        {
            // Along (cos t, sin t, 0), F · r' = sin²t + cos²t = 1, so the work is 2π.
            Assert.Equal(IntError.NO_ERROR, VACurveSurfaceIntegration.calc_Int_Fdr(vortex, circle, para(numeric, "t", "0", "2*pi"), out MCScalar W, simp, out IntRc[] rc));
            Assert.Equal(IntRc.NO_ERROR, rc[0]);
            Assert.Equal(2 * Math.PI, W.d_value, 9);
            // On the unit sphere (x, y, z) is the unit normal, so F · n = 1 and the flux equals
            // the area 4π.
            Assert.Equal(IntError.NO_ERROR, VACurveSurfaceIntegration.calc_Int_FdA(radial, sphere, para(numeric, "th", "0", "pi", "ph", "0", "2*pi"), out MCScalar Phi, simp, out rc));
            Assert.Equal(4 * Math.PI, Phi.d_value, 9);
            Assert.Equal(IntError.NO_ERROR, VACurveSurfaceIntegration.calc_Int_OmdA(scalarField(kart, "1"), sphere, para(numeric, "th", "0", "pi", "ph", "0", "2*pi"), out MCScalar A, simp, out rc));
            Assert.Equal(4 * Math.PI, A.d_value, 9);
            if (!numeric) Assert.Equal(("2*pi", "4*pi"), (W.str_value, Phi.str_value));
        }
        // the arc length of the space curve's vector, the curve given in cylindrical coordinates
        VAPosVector arc = posVector(cylinder(), "2", "t", "0");
        Assert.Equal(IntError.NO_ERROR, VACurveSurfaceIntegration.calc_Int_Omds(scalarField(kart, "1"), arc, para(false, "t", "0", "pi"), out MCScalar s, new MCExpressionSimplify(sl, ml, fl), out _));
        Assert.Equal("2*pi", s.str_value);
    }

    /// <summary>
    /// Fields in a system the volume or curve can't express, coordinates that are no scalars,
    /// mixed methods, a point that depends on another coordinate, a parametrised volume without
    /// volume, a coordinate system not computed.
    /// </summary>
    [Fact]
    public void Integrals_ErrorPaths()
    {
        VACoordSys_UserDefined cs = cylinder();
        VAScalarField inCylinder = scalarField(cs, "r");
        MCExpressionSimplify simp = new MCExpressionSimplify(sl, ml, fl);
        VAVolume cube = new VAVolume("Volume", kart.r, "x", "y", "z") { vaCh = kart.dVCh };
        MCIntegrationParameters[] xyz = para(false, "x", "0", "1", "y", "0", "1", "z", "0", "1");

        // The field is given in cylinder coordinates, but the cube is a Cartesian volume.
        Assert.Equal(IntError.COORDSYS_SELECTION_ERROR, VAVolumeIntegration.calc_Int_OmdV(inCylinder, cube, xyz, out _, simp, out _));
        Assert.Equal(IntError.COORDSYS_SELECTION_ERROR, VACurveSurfaceIntegration.calc_Int_Omds(inCylinder, kart.r, para(false, "x", "0", "1"), out _, simp, out _));
        // A simplifier over null lists cannot find x, y and z as scalars.
        Assert.Equal(IntError.COORDSYS_PARAMETER_NOSCALAR_ERROR, VAVolumeIntegration.calc_Int_dV(cube, xyz, out _, new MCExpressionSimplify(null, null, null), out _));
        // One numeric variable among symbolic ones mixes the methods.
        xyz[1].method = Method.Simpson;
        Assert.Equal(IntError.ERROR_IN_NR_OF_NUMERIC_INTEGRATION, VAVolumeIntegration.calc_Int_dV(cube, xyz, out _, simp, out _));
        // The Cartesian position vector is integrated over r, phi and z, which are not its
        // coordinates.
        Assert.Equal(IntError.VOLUME_INTEGRATION_COORDSYSDEF_ERROR, VAVolumeIntegration.calc_Int_OmdV(scalarField(kart, "x"), new VAVolume("Volume", kart.r, "r", "phi", "z"), para(false, "r", "0", "1", "phi", "0", "1", "z", "0", "1"), out _, simp, out _));
        // x and y both equal r, so the position does not vary with phi or z and dV cannot be
        // formed.
        Assert.Equal(IntError.ERROR_IN_CALCULATION_OF_DV, VAVolumeIntegration.calc_Int_dV(new VAVolume("Volume", posVector(kart, "r", "r", "0"), "r", "phi", "z"), para(false, "r", "0", "1", "phi", "0", "1", "z", "0", "1"), out _, simp, out _));

        // This draft system never gets `calcAndAssignValues`, so grad finds its values missing and
        // throws.
        VACoordSys_UserDefined draft = new VACoordSys_UserDefined("Entwurf", new[] { "a", "b", "c" }, new[] { new MCFct("x", "a"), new MCFct("y", "b"), new MCFct("z", "c") }) { isDraft = true };
        Exception e = Assert.ThrowsAny<Exception>(() => VANabla.grad(new VAScalarField("Om", new MCScalar("ScalarField", "a"), draft), simp, new MCExpressionEval(simp)));
        Assert.Contains("nicht berechnet", e.Message);
    }

    /// <summary>
    /// Datei -> Speichern / Öffnen with VA elements: the user-defined system is derived again, the
    /// elements find it by name; then renaming a scalar reaches the curve and the fields.
    /// </summary>
    [Fact]
    public void SaveOpenAndRename_VAElements()
    {
        sl.Add(new MCScalar("t", 0.0, MCScalar.MCScalarType.VARIABLE));
        MCAnaModel model = new MCAnaModel();
        VACoordSys_UserDefined cs = cylinder();
        VAPosVector a = posVector(cs, "2", "t", "0");
        model.mcVAElementList.AddRange(new VAElement[] { cs, a, scalarField(cs, "sin(phi)*t"), vectorField(cs, "t", "0", "0"), new VASpaceCurve("C") { a = a, rt = "r", t = "t" } });
        MemoryStream ms = new MemoryStream();
        // The model is written into memory, then read back from a copy of the bytes.
        model.writeToFile(new BinaryWriter(ms));

        MCAnaModel read = new MCAnaModel();
        Assert.True(read.readFromFile(new BinaryReader(new MemoryStream(ms.ToArray()))));
        // The exception text is the failure message if resolving fails.
        Assert.True(read.resolveConsistency(out _, out string excStr), excStr);
        // The scale factors are derived again after reading, not only restored from the file.
        Assert.Equal(new[] { "1", "r", "1" }, ((VACoordSys)MCVarious.vaCoordSys_List[1]).h_uvw.Select(h => h.fctStr));
        Assert.All(read.mcVAElementList.Skip(1), x => Assert.True(x.referencesCoordSys(cs)));
        // The restored position (2, t, 0) in cylinder coordinates gives r_kart = (2 cos t, 2 sin
        // t, 0).
        Assert.Equal(new[] { "2*cos(t)", "2*sin(t)", "0" }, texts(((VAPosVector)read.mcVAElementList[1]).r_kart));
        // The field's r component t along e_r = (cos phi, sin phi, 0) gives the Cartesian x
        // component cos(phi)·t.
        Assert.Equal("cos(phi)*t", ((VAVectorField)read.mcVAElementList[3]).v_kart.m[0, 0].str_value);

        // The rename runs on every element, and the curve's parameter name and the field
        // expressions follow it.
        read.mcVAElementList.ForEach(x => x.exchangeSymbolFromTo("t", "s"));
        Assert.Equal("s", ((VASpaceCurve)read.mcVAElementList[4]).t);
        Assert.Equal("sin(phi)*s", ((VAScalarField)read.mcVAElementList[2]).mcScalar.str_value);
    }
}
