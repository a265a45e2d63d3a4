// Stand-in for the numerics library NrLibNet, which can't be had: only the members this project
// calls, handing the numerical work on to MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace NrLibNet
{
    public enum EnFitFunctionNet { Logistic4P }

    public class CFitResultNet
    {
        public double Ordinate;
        public double Slope;
    }

    public class CFitStartParametersNet
    {
        public bool AutoCalcSlope;
        public int FitWidthFraction;
        public double NumStartEndAverage;
    }

    public static class CNrFitNet
    {
        /// <summary>
        /// count points from xMin to xMax in equal steps; with excludeEnd the step is the one of
        /// count + 1 points and xMax is left out.
        /// </summary>
        public static double[] GetEqualyDistributedSamplePoints(double xMin, double xMax, int count, bool excludeEnd)
        {
            return (Generate.LinearSpaced(excludeEnd ? count + 1 : count, xMin, xMax).Take(count).ToArray());
        }

        public static double[] GetEqualyDistributedLog10SamplePoints(double xMin, double xMax, int count)
        {
            return (Generate.LogSpaced(count, Math.Log10(xMin), Math.Log10(xMax)));
        }

        /// <summary>
        /// p0 + (p1 - p0) / (1 + (p2 / x)^p3): p0 lower, p1 upper asymptote, p2 midpoint, and the
        /// curve rises with x for p3 > 0.
        /// </summary>
        public static double[] GetLogisticCurve(double[] x, double[] p)
        {
            return (x.Select(xi => Logistic(p, xi)).ToArray());
        }

        private static double Logistic(IList<double> p, double x)
        {
            return (p[0] + (p[1] - p[0]) / (1.0 + Math.Pow(p[2] / x, p[3])));
        }

        public static CFitResultNet LinearRegressionFit(double[] x, double[] y, bool withOrdinate)
        {
            CFitResultNet fitResult = new CFitResultNet();
            if (withOrdinate)
            {
                var line = Fit.Line(x, y);
                fitResult.Ordinate = line.A;
                fitResult.Slope = line.B;
            }
            else
            {
                fitResult.Slope = Fit.LineThroughOrigin(x, y);
            }
            return (fitResult);
        }

        /// <summary>
        /// Levenberg–Marquardt from the start values in p. On convergence p holds the fitted
        /// parameters and chiSquare the sum of squared residuals; false when the fit ran out of
        /// iterations or met invalid values.
        /// </summary>
        public static bool FitIOCurve(double[] x, double[] y, EnFitFunctionNet fitFunction, CFitStartParametersNet startParameters, ref double[] p, ref double chiSquare, int maxIterations)
        {
            IObjectiveModel model = ObjectiveFunction.NonlinearModel(
                (Vector<double> pv, double xi) => Logistic(pv, xi),
                Vector<double>.Build.DenseOfArray(x),
                Vector<double>.Build.DenseOfArray(y));
            NonlinearMinimizationResult result = new LevenbergMarquardtMinimizer(maximumIterations: maxIterations).FindMinimum(model, p);
            double[] fitted = result.MinimizingPoint.ToArray();
            if (result.ReasonForExit == ExitCondition.ExceedIterations || result.ReasonForExit == ExitCondition.InvalidValues || !fitted.All(double.IsFinite))
                return (false);
            double[] curve = GetLogisticCurve(x, fitted);
            chiSquare = y.Select((yi, i) => (yi - curve[i]) * (yi - curve[i])).Sum();
            p = fitted;
            return (true);
        }
    }
}
