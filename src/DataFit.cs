/*
 * Provides the shared base for curve fits, which keeps an initial and a fitted parameter list,
 * both indexed by position and by the names a subclass returns from ParameterNames. A subclass
 * supplies the fit itself, its validity checks and its initial-parameter estimate, and it fills
 * fittedParameterSet, ChiSquare and SignificanceLevel. Replacing the whole initial set through
 * InitialParameterSet clears the previous fit, so fitted values never outlive the start values
 * they came from. The nested classes hold sample statistics and fit start settings. The static
 * helpers copy evenly spaced sample points from CNrFitNet into new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NrLibNet;

namespace Robo2Analyzer
{
    public abstract class DataFit
    {
        /// <summary>
        /// Computes mean, sample variance and standard deviation, either in the constructor or
        /// again through CalcForSample, which resets all four values first.
        /// </summary>
        public class DescriptiveSampleStatistics
        {
            public double Mean { get; private set; }
            public double Var { get; private set; }
            public double StdDev { get; private set; }
            public int CountOfSamples { get; private set; }
            public DescriptiveSampleStatistics()
            {
                Mean = 0.0;
                Var = 0.0;
                StdDev = 0.0;
                CountOfSamples = 0;
            }

            public DescriptiveSampleStatistics(List<double> sampleData)
            {
                CalcForSample(sampleData);
            }

            public void CalcForSample(List<double> sampleData)
            {
                Mean = 0.0;
                Var = 0.0;
                StdDev = 0.0;
                CountOfSamples = 0;
                // A null or empty list leaves every statistic at zero, CountOfSamples included.
                if (sampleData == null || sampleData.Count == 0)
                    return;
                CountOfSamples = sampleData.Count;
                // A single sample gives that value as the mean and keeps a variance of zero, which
                // avoids dividing by CountOfSamples - 1 = 0.
                if (CountOfSamples < 2)
                {
                    Mean = sampleData[0];
                    return;
                }
                double sum = 0.0;
                foreach (double v in sampleData)
                    sum += v;
                Mean = (sum / CountOfSamples);
                double sumOfSquares = 0.0;
                sum = 0.0;
                foreach (double v in sampleData)
                {
                    sumOfSquares += Math.Pow((v - Mean), 2.0);
                    sum += (v - Mean);
                }
                // Two-pass variance with a correction term: the sum of deviations is zero in exact
                // arithmetic and only removes rounding error. For 1, 2, 3 the mean is 2,
                // sumOfSquares is 2 and sum is 0, so Var = 2 / 2 = 1 and StdDev = 1.
                Var = (sumOfSquares - Math.Pow(sum, 2.0) / CountOfSamples) / (CountOfSamples - 1);
                StdDev = Math.Sqrt(Var);
            }
        }
        public class StartParameters
        {
            public bool AutoSlopEstimation;
            public double NumStartEndAverage;
            public int FitWidthFraction;
            public StartParameters()
            {
                AutoSlopEstimation = true;
                NumStartEndAverage = 0.0;
                FitWidthFraction = 0;
            }
        }
        public abstract string TypeOfFit { get; }
        public abstract string DescriptionOfFit { get; }
        public abstract IList<string> ParameterNames();

        /// <summary>
        /// ParameterNames is called again on each access, so the count always follows the
        /// subclass's name list.
        /// </summary>
        public int CountOfParameters
        {
            get
            {
                return (ParameterNames().Count);
            }
        }
        public abstract bool Valid { get; }
        protected List<double> initialParameterSet;
        public IList<double> InitialParameterSet
        {
            get
            {
                return (initialParameterSet.AsReadOnly());
            }
            set
            {
                // Stores a copy of the caller's list and then clears the fitted results, so old
                // fitted values never sit beside new start values.
                initialParameterSet = new List<double>(value);
                InvalidateFit();
            }
        }
        public void SetInitialParameter(int paramNumber, double value)
        {
            // If the stored set has the wrong length, it is replaced by zeros of the correct
            // length before the single value is written. Unlike the property setter, this method
            // leaves the fitted results in place.
            if (initialParameterSet.Count != CountOfParameters)
            {
                initialParameterSet = new List<double>(CountOfParameters);
                for (int i = 0; i < CountOfParameters; i++)
                    initialParameterSet.Add(0.0);
            }
            initialParameterSet[paramNumber] = value;
        }
        public double GetInitialParameterNumber(int paramNumber)
        {
            // The bound comes from the name count, not from the list, so an initial set that was
            // never filled still fails in the list indexer.
            if (paramNumber < 0 || paramNumber >= CountOfParameters)
                throw new ArgumentOutOfRangeException("paramNumber", "Only parameter numbers ranging from 0 to " + (CountOfParameters - 1) + " are valid for that fit and " + paramNumber + " is beyond that.");
            return (initialParameterSet[paramNumber]);
        }
        public double GetInitialParameterByName(string paramName)
        {
            IList<string> nameList = ParameterNames();
            if (!nameList.Contains(paramName))
                throw new ArgumentOutOfRangeException("paramName", "The given parameter name " + paramName + " is not valid parameter name for that fit.");
            // The position in ParameterNames is the index into the parameter list.
            return (initialParameterSet[nameList.IndexOf(paramName)]);
        }
        public abstract bool InitialParameterSetValid { get; }
        protected List<double> fittedParameterSet;
        protected DataFit()
        { }
        public delegate List<double> InitialParameterEstimator(List<double> X, List<double> Y);
        public abstract List<double> RoundedInitialParameterSet();

        public abstract List<double> RoundedFittedParameterSet();

        public List<double> FittedParameterSet
        {
            get
            {
                // Callers get a copy, so changing it does not touch the stored fit.
                return (new List<double>(fittedParameterSet));
            }
            protected set
            {
                fittedParameterSet = value;
            }
        }
        public double GetFittedParameterNumber(int paramNumber)
        {
            if (paramNumber < 0 || paramNumber >= CountOfParameters)
                throw new ArgumentOutOfRangeException("paramNumber", "Only parameter numbers ranging from 0 to " + (CountOfParameters - 1) + " are valid for that fit and " + paramNumber + " is beyond that.");
            return (fittedParameterSet[paramNumber]);
        }
        public double GetFittedParameterByName(string paramName)
        {
            IList<string> nameList = ParameterNames();
            if (!nameList.Contains(paramName))
                throw new ArgumentOutOfRangeException("paramName", "The given parameter name " + paramName + " is not valid parameter name for that fit.");
            return (fittedParameterSet[nameList.IndexOf(paramName)]);
        }
        public double ChiSquare { get; protected set; }
        public double SignificanceLevel { get; protected set; }

        public void InvalidateFit()
        {
            // Clears the list in place and marks both quality values as NaN.
            fittedParameterSet.Clear();
            ChiSquare = double.NaN;
            SignificanceLevel = double.NaN;
        }
        public virtual bool FitToData(List<double> X, List<double> Y)
        {
            // Fits only when the stored start values pass the subclass check, and holds no
            // parameter fixed. Otherwise it returns false without fitting.
            return (InitialParameterSetValid ? FitToData(X, Y, initialParameterSet, null) : false);
        }
        public abstract bool FitToData(List<double> X, List<double> Y, List<double> initialParameterSet, List<bool> holdingParameter = null);
        public abstract List<double> GetSamplesOfFittedCurve(List<double> X);
        public abstract List<double> EstimateInitialParameters(List<double> X, List<double> Y);
        public static List<double> EmptyInitialParameterEstimates(List<double> X, List<double> Y, DataFit.StartParameters startParam)
        {
            // Gives a list with count zero; the 4 is only the initial capacity.
            return (new List<double>(4));
        }
        public static List<double> GetIntervalPoints(double xMin, double xMax, int sampleCount)
        {
            return (new List<double>(CNrFitNet.GetEqualyDistributedSamplePoints(xMin, xMax, sampleCount, false)));
        }
        public static List<double> GetIntervalPointsOfLog10Range(double xMin, double xMax, int sampleCount)
        {
            return (new List<double>(CNrFitNet.GetEqualyDistributedLog10SamplePoints(xMin, xMax, sampleCount)));
        }
    }
}
