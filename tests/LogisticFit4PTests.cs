/*
 * Checks LogisticFit4P and DataFit against noiseless data: 12 points evenly spaced in log10 from
 * 0.1 to 100, sampled from parameters 10, 110, 5 and 1.5. Fits from estimated or given start
 * values must return these parameters after rounding. Refused start values and too few iterations
 * must make the fit fail. The estimators, rounding, sample statistics and interval points are
 * checked on small hand-made inputs.
 */
using System;
using System.Collections.Generic;
using Robo2Analyzer;
using Xunit;

namespace Robo2Analyzer.Tests
{
    public class LogisticFit4PTests
    {
        /// <summary>
        /// Going by the assertions below, index 2 is the one named Midpoint and index 3 is the
        /// slope.
        /// </summary>
        private static readonly List<double> Parameters = new List<double> { 10, 110, 5, 1.5 };
        private static readonly List<double> X = DataFit.GetIntervalPointsOfLog10Range(0.1, 100, 12);
        /// <summary>
        /// Static initialisers run in textual order, so X already exists when Y is sampled from it.
        /// </summary>
        private static readonly List<double> Y = LogisticFit4P.sampleLogisticCurve(X, Parameters);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FitFromEstimatedStartValuesGivesTheParametersBack(bool fixedOneThird)
        {
            LogisticFit4P fit = new LogisticFit4P();
            if (fixedOneThird)
                fit.ParameterEstimator = LogisticFit4P.InitialParameterEstimatesWithFixedOneThird;
            fit.InitialParameterSet = fit.EstimateInitialParameters(X, Y);

            Assert.True(fit.FitToData(X, Y));
            Assert.True(fit.Valid);
            // The comparison is exact, which works because fitted values close to 10, 110, 5 and
            // 1.5 round to exactly these at three significant digits.
            Assert.Equal(Parameters, fit.RoundedFittedParameterSet());
            Assert.Equal(5.0, fit.GetFittedParameterByName("Midpoint"), 6);
            Assert.Equal(1.5, fit.GetFittedParameterNumber(3), 6);
            // The data have no noise, so the residual sum of squares of a correct fit is almost
            // zero.
            Assert.True(fit.ChiSquare < 1e-9);
            Assert.Equal(Y[6], fit.GetSamplesOfFittedCurve(X)[6], 6);
        }

        [Fact]
        public void EstimatorsFollowTheirRules()
        {
            // Y from 2 to 10 puts the asymptotes at 1 and 11, and these points lie on that curve
            // with midpoint 4 and slope 2.
            List<double> regression = LogisticFit4P.InitialParameterEstimatesWithLinearRegression(new List<double> { 4.0 / 3.0, 4, 12 }, new List<double> { 2, 6, 10 });
            // Worked check: at x = 4/3, (4 / x)^2 = 9, so 1 + 10 / (1 + 9) = 2. At x = 12 the term
            // is 1/9, which gives 1 + 10 / (10/9) = 10.
            Assert.Equal(new List<double> { 1, 11 }, regression.GetRange(0, 2));
            Assert.Equal(4.0, regression[2], 9);
            Assert.Equal(2.0, regression[3], 9);

            List<double> x = new List<double> { 1, 2, 3, 4, 5, 6 };
            // The start curves rise and fall with the data, e.g. slope 30 for the rising points.
            Assert.Equal(new List<double> { 0, 20, 4, 30 }, LogisticFit4P.InitialParameterEstimatesWithFixedOneThird(x, new List<double> { 0, 0, 5, 10, 20, 20 }));
            // The first two values are the smallest and the largest y in both cases, and the
            // midpoint is 4 in both. Only the sign of the last value follows whether y falls or
            // rises.
            Assert.Equal(new List<double> { 10, 30, 4, -10 }, LogisticFit4P.InitialParameterEstimatesWithFixedOneThird(x, new List<double> { 30, 30, 20, 15, 10, 10 }));
        }

        [Fact]
        public void FitRefusesInvalidStartValuesAndReportsRunningOutOfIterations()
        {
            LogisticFit4P fit = new LogisticFit4P();
            fit.InitialParameterSet = fit.EstimateInitialParameters(new List<double> { 1 }, new List<double> { 2 });
            // A single point gives an estimate flagged invalid, and FitToData then returns false.
            Assert.False(fit.InitialParameterSetValid);
            Assert.False(fit.FitToData(X, Y));
            fit.InitialParameterSet = new List<double> { 110, 10, 5, 1.5 };
            // Swapped asymptotes with a positive slope fail too, unlike the mirrored set tried
            // below, whose slope is negative as well.
            Assert.False(fit.FitToData(X, Y));

            fit.MaxCountOfIteration = 1;
            // Setting 1 reads back as 5.
            Assert.Equal(5, fit.MaxCountOfIteration);
            // A start this far off (midpoint 50, slope 0.3) cannot be fitted within the few
            // iterations allowed.
            fit.InitialParameterSet = new List<double> { 0, 200, 50, 0.3 };
            Assert.False(fit.FitToData(X, Y));
            Assert.False(fit.Valid);
            // A failed fit leaves ChiSquare at NaN rather than at some partial value.
            Assert.True(double.IsNaN(fit.ChiSquare));
        }

        [Fact]
        public void AMirroredFitIsTurnedSoTheLowerAsymptoteComesFirst()
        {
            LogisticFit4P fit = new LogisticFit4P();

            // In the form p0 + (p1 - p0) / (1 + (p2 / x)^p3), swapping p0 with p1 and negating p3
            // gives the same curve, so this start describes the right curve written the other way
            // round.
            Assert.True(fit.FitToData(X, Y, new List<double> { 110, 10, 5, -1.5 }));
            Assert.Equal(Parameters, fit.RoundedFittedParameterSet());
        }

        [Fact]
        public void ParametersRoundAndUnknownOnesAreRejected()
        {
            LogisticFit4P fit = new LogisticFit4P();
            fit.InitialParameterSet = new List<double> { 0, 12.345, 0.012345, -1.23456 };

            // Three significant digits, with 0 unchanged and the sign kept: -1.23456 becomes
            // -1.23.
            Assert.Equal(new List<double> { 0, 12.3, 0.0123, -1.23 }, fit.RoundedInitialParameterSet());
            // Only indices 0..3 exist, and names are looked up in the same way.
            Assert.Throws<ArgumentOutOfRangeException>(() => fit.GetInitialParameterNumber(4));
            Assert.Throws<ArgumentOutOfRangeException>(() => fit.GetInitialParameterByName("Height"));
        }

        [Fact]
        public void DescriptiveSampleStatisticsOfASample()
        {
            DataFit.DescriptiveSampleStatistics stats = new DataFit.DescriptiveSampleStatistics(new List<double> { 1, 2, 3, 4 });
            Assert.Equal(2.5, stats.Mean, 12);
            // The sample variance divides by n - 1. The squared deviations are 2.25, 0.25, 0.25
            // and 2.25, which sum to 5, and 5 / 3 is the expected value.
            Assert.Equal(5.0 / 3.0, stats.Var, 12);
            Assert.Equal(Math.Sqrt(5.0 / 3.0), stats.StdDev, 12);
            Assert.Equal(4, stats.CountOfSamples);

            // The same object is reused; one value gives variance 0 rather than a division by
            // zero.
            stats.CalcForSample(new List<double> { 7 });
            Assert.Equal(7, stats.Mean);
            Assert.Equal(0, stats.Var);
            stats.CalcForSample(new List<double>());
            Assert.Equal(0, stats.Mean);
            Assert.Equal(0, stats.CountOfSamples);
        }

        [Fact]
        public void IntervalPointsAreEquallySpacedLinearlyAndInLog10()
        {
            // Both ends are included, so 5 points over 0..10 are 2.5 apart.
            Assert.Equal(new List<double> { 0, 2.5, 5, 7.5, 10 }, DataFit.GetIntervalPoints(0, 10, 5));
            List<double> log10Points = DataFit.GetIntervalPointsOfLog10Range(1, 1000, 4);
            Assert.Equal(4, log10Points.Count);
            // Evenly spaced in log10, so each point is ten times the one before.
            Assert.Equal(10, log10Points[1], 9);
            Assert.Equal(1000, log10Points[3], 9);
        }
    }
}
