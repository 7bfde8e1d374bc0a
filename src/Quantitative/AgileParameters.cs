/*
 * Holds the settings used for peak finding: an array of time segments and a smoothing kernel size,
 * both fixed at construction and exposed through get-only properties, plus a peak filter reached
 * only through the IFindPeaksParameters interface. When arguments are left out, the chained
 * constructors supply an empty segment array and a kernel size of zero.
 */
using System;
using System.Collections.Generic;

using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class AgileParameters : IFindPeaksParameters
    {
        double[] m_timeSegments;
        int m_smoothingKernelSize;
        /// <summary>
        /// Starts null, and only the explicit IFindPeaksParameters.PeakFilterParameters accessor
        /// reads or writes it.
        /// </summary>
        IPSetPeakFilter m_peakFilterParams;

        public AgileParameters() : this(new double[0], 0) { }
        public AgileParameters(double[] timeSegments) : this(timeSegments, 0) { }
        public AgileParameters(double[] timeSegments, int smoothingKernelSize)
        {
            // The array reference is stored, not copied, so later edits to the caller's array show
            // through TimeSegments.
            m_timeSegments = timeSegments;
            m_smoothingKernelSize = smoothingKernelSize;
        }

        /// <summary>
        /// TimeSegments
        /// </summary>
        public double[] TimeSegments
        {
            get { return m_timeSegments; }
        }

        /// <summary>
        /// SmoothingKernelSize
        /// </summary>
        public int SmoothingKernelSize
        {
            get { return m_smoothingKernelSize; }
        }

        IParameterSet IFindPeaksParameters.ParameterSetByType(Type desiredType)
        {
            throw new NotImplementedException();
        }

        List<IParameterSet> IFindPeaksParameters.ParameterSets
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        IPSetPeakFilter IFindPeaksParameters.PeakFilterParameters
        {
            get { return m_peakFilterParams; }
            set { m_peakFilterParams = value; }
        }
    }

}
