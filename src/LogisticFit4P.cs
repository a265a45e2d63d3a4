/*
 * Fits a four-parameter logistic curve, ordered lower asymptote, upper asymptote, midpoint and
 * slope, through CNrFitNet. A start set comes from the pluggable ParameterEstimator, by default a
 * regression on log-transformed data. FitToData stores the start set, runs the iterative fit with
 * at most MaxCountOfIteration iterations and normalises the result so the lower asymptote comes
 * first. After a successful fit, Valid turns true and the curve can be sampled or its parameters
 * rounded for display. A failed fit leaves an empty fitted set and NaN quality values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NrLibNet;
using RoboTools;

namespace Robo2Analyzer
{
    public class LogisticFit4P : DataFit
    {
        public static readonly string Type = "Logistic4P";
        public static readonly string Description = "Four Parametric Logistic Fit";
        /// <summary>
        /// This order fixes each parameter's index throughout the class and in the array passed to
        /// CNrFitNet.
        /// </summary>
        public static readonly List<string> ParameterDescription = new List<string>() {"Lower-Asymptote","Upper-Asymptote","Midpoint","Slope"};
        private int maxCountOfIteration;
        /// <summary>
        /// Defaults to the regression estimator. InitialParameterEstimatesWithFixedOneThird has the
        /// same signature and can be assigned in its place.
        /// </summary>
        public Func<List<double>, List<double>, List<double>> ParameterEstimator;
        public static List<double> sampleLogisticCurve(List<double> X, List<double> functionParams)
        {
            return (new List<double>(CNrFitNet.GetLogisticCurve(X.ToArray(), functionParams.ToArray())));
        }
        public override string TypeOfFit
        {
            get
            {
                return (Type);
            }
        }
        public override string DescriptionOfFit
        {
            get
            {
                return (Description);
            }
        }
        public override IList<string> ParameterNames()
        {
            return (ParameterDescription);
        }

        public override bool Valid
        {
            get 
            {
                // A fit counts as present only when all four fitted values exist. A failed fit
                // empties the list.
                return (fittedParameterSet.Count == CountOfParameters) ;
            }
        }
        public override bool InitialParameterSetValid
        {
            get 
            {
                // List.Contains uses double.Equals, which treats NaN as equal to NaN, so the NaN
                // sets from the estimator are caught here. Lower must also be strictly below
                // upper.
                if (initialParameterSet.Count == CountOfParameters)
                    return (initialParameterSet[0] < initialParameterSet[1] && (!initialParameterSet.Contains(double.NaN)) && (!initialParameterSet.Contains(double.NegativeInfinity)) && (!initialParameterSet.Contains(double.PositiveInfinity)));
                return (false) ;
            }
        }
        public int MaxCountOfIteration
        {
            get
            {
                return (maxCountOfIteration);
            }
            set
            {
                // The limit is clamped to 5..10000, so 3 becomes 5 and 20000 becomes 10000. The
                // default of 50 is set in the constructor.
                if (value < 5)
                    maxCountOfIteration = 5;
                else if (value > 10000)
                    maxCountOfIteration = 10000;
                else
                    maxCountOfIteration = value;
            }
        }
        public LogisticFit4P()
        {
            ParameterEstimator = InitialParameterEstimatesWithLinearRegression;
            initialParameterSet = new List<double>();
            fittedParameterSet = new List<double>();
            maxCountOfIteration = 50;
        }
        public static List<double> InitialParameterEstimatesWithLinearRegression(List<double> X, List<double> Y)
        {
            List<double> initialParamSet = new List<double>(4);
            // With fewer than two points, all four values are NaN, which InitialParameterSetValid
            // rejects.
            if (X.Count < 2 || Y.Count < 2)
            {
                initialParamSet.Add(double.NaN);
                initialParamSet.Add(double.NaN);
                initialParamSet.Add(double.NaN);
                initialParamSet.Add(double.NaN);
                return(initialParamSet);
            }
            double minY = Y.Min();
            double maxY = Y.Max();
            // Widening the range by 10 % of |maxY| keeps the extreme Y values strictly inside the
            // bounds, so the log ratio below stays finite. For Y from 0 to 100, the bounds are -10
            // and 110.
            initialParamSet.Add(minY - 0.1 * Math.Abs(maxY));
            initialParamSet.Add(maxY + 0.1 * Math.Abs(maxY));
            List<double> dataXVals = new List<double>(X.Count);
            List<double> dataYVals = new List<double>(Y.Count);
            for (int i = 0; i < X.Count; i++)
            {
                dataXVals.Add(Math.Log(X[i]));
                // Linearises the data: ln of the distance ratio to the two bounds is regressed
                // against ln X, so X values must be positive for Math.Log to give a number.
                dataYVals.Add(Math.Log((initialParamSet[1] - Y[i]) / (Y[i] - initialParamSet[0])));
            }
            CFitResultNet fitRes = CNrFitNet.LinearRegressionFit(dataXVals.ToArray(), dataYVals.ToArray(), true);
            // The ratio is 1 and its log is 0 where Y lies halfway between the bounds, so the
            // line's zero crossing, x = exp(-ordinate / slope), is the midpoint estimate.
            initialParamSet.Add(Math.Exp(-fitRes.Ordinate / fitRes.Slope));
            initialParamSet.Add(-fitRes.Slope);
            return (initialParamSet);
        }
        public static List<double> InitialParameterEstimatesWithFixedOneThird(List<double> X, List<double> Y)
        {
            double[] initialParamSet = new double[4];
            int countOfData = X.Count;
            int middleIndex = countOfData / 2;
            // Treats the first and last thirds by index as the plateaus, so the points must be
            // ordered by X. With 9 points, the lower value is the mean of Y[0..2], the upper is
            // the mean of Y[6..8], the midpoint is X[4] and the secant runs from index 3 to index
            // 6.
            int fitRange = countOfData / 3;
            for (int i = 0; i < fitRange; i++)
            {
                initialParamSet[0] += Y[i] / fitRange;
                initialParamSet[1] += Y[countOfData - 1 - i] / fitRange;
            }
            initialParamSet[2] = X[middleIndex];
            initialParamSet[3] = (Y[2 * fitRange] - Y[fitRange]) / (X[2 * fitRange] - X[fitRange]);
            // Scales the mid-third secant slope by 4·upper/(upper-lower) to match the curve's slope
            // parameter.
            initialParamSet[3] = initialParamSet[3] * 4.0 * initialParamSet[1] / (initialParamSet[1] - initialParamSet[0]);
            // Lower must be below upper, as InitialParameterSetValid requires; the slope is negated
            // with the swap so the start curve stays the same.
            if (initialParamSet[0] > initialParamSet[1])
            {
                double h = initialParamSet[0];
                initialParamSet[0] = initialParamSet[1];
                initialParamSet[1] = h;
                initialParamSet[3] = -initialParamSet[3];
            }
            return (new List<double>(initialParamSet));
        }

        public override bool FitToData(List<double> X, List<double> Y, List<double> initialParameterSet, List<bool> holdingParameter = null)
        {
            double funcValue = 0.0;
            CFitStartParametersNet startP = new CFitStartParametersNet();
            startP.AutoCalcSlope = true;
            // Both settings use a third of the point count. Integer division gives 3 for 10
            // points.
            startP.FitWidthFraction = X.Count / 3;
            startP.NumStartEndAverage = X.Count / 3;
            // Keeps a copy of the start values the fit used, so RoundedInitialParameterSet reports
            // them.
            this.initialParameterSet = new List<double>(initialParameterSet);
            double[] fitParams = initialParameterSet.ToArray();
            // fitParams goes in as the start values and comes back holding the fitted values.
            // funcValue returns the fit residual stored as ChiSquare.
            bool fitRes = CNrFitNet.FitIOCurve(X.ToArray(), Y.ToArray(), EnFitFunctionNet.Logistic4P, startP, ref fitParams, ref funcValue, maxCountOfIteration);
            if (fitRes)
            {
                fittedParameterSet = CheckForMirroredFunction(fitParams);
                ChiSquare = funcValue;
                SignificanceLevel = double.NaN;
                return (true);
            }
            fittedParameterSet = new List<double>();
            ChiSquare = double.NaN;
            SignificanceLevel = double.NaN;
            return (false);
        }
        private List<double> CheckForMirroredFunction(double[] fitParams)
        {
            // If lower exceeds upper, the asymptotes swap places and the slope changes sign, so
            // results are always reported with lower first. A NaN comparison is false, so such
            // values pass through unchanged.
            if (!(fitParams[0] > fitParams[1]))
                return (new List<double>(fitParams));
            List<double> newFitParams = new List<double>(fitParams);
            newFitParams[0] = fitParams[1];
            newFitParams[1] = fitParams[0];
            newFitParams[2] = fitParams[2];
            newFitParams[3] = -fitParams[3];
            return (newFitParams);
        }
        public override List<double> EstimateInitialParameters(List<double> X, List<double> Y)
        {
           // Runs whichever estimator is currently assigned. The result is not stored; pass it to
           // InitialParameterSet or FitToData.
           return (ParameterEstimator.Invoke(X, Y));
        }
        public override List<double> GetSamplesOfFittedCurve(List<double> X)
        {
            // Uses the current fitted set, so it is only meaningful while Valid is true.
            return (LogisticFit4P.sampleLogisticCurve(X, fittedParameterSet));
        }
        private double RoundParameter(double param, int decimalDigit = 1, int significantDigits = 3)
        {
            // Values above 1 in magnitude are rounded to decimal places away from zero, so 2.25
            // becomes 2.3. Smaller values go to NumericTools.RoundSignificantDigits instead.
            if (Math.Abs(param) > 1.0)
                return (Math.Round(param, decimalDigit, MidpointRounding.AwayFromZero));
            return (NumericTools.RoundSignificantDigits(param, significantDigits));
        }
        public override List<double> RoundedInitialParameterSet()
        {
            // The slope keeps two decimals when its magnitude exceeds 1, and the other parameters
            // keep one. Both rounded methods require a full four-value set.
            return (new List<double>(4) { RoundParameter(initialParameterSet[0]), RoundParameter(initialParameterSet[1]), RoundParameter(initialParameterSet[2]), RoundParameter(initialParameterSet[3], 2, 3) });
        }
        public override List<double> RoundedFittedParameterSet()
        {
            return (new List<double>(4) { RoundParameter(fittedParameterSet[0]), RoundParameter(fittedParameterSet[1]), RoundParameter(fittedParameterSet[2]), RoundParameter(fittedParameterSet[3], 2, 3) });
        }
    }
}
