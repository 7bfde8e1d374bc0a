using System;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Integrable data.
    /// </summary>
    public class RTEIntegrableData
    {
        #region Data members
        public double[] myData;
        public int m_nSize;
        #endregion

        #region Interface

        /// <summary>
        /// Interleaved layout: point a has its X at index 2a+1 and its Y at 2a+2, so point 0 is at
        /// indices 1 and 2 and point 3 at 7 and 8.
        /// </summary>
        public int XDATA(int a)
        {
            return ((a << 1) + 1);
        }

        public int YDATA(int a)
        {
            return ((a << 1) + 2);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nSize">Size.</param>
        public RTEIntegrableData(int nSize)
        {
            m_nSize = nSize;
            myData = new double[nSize];
        }

        /// <summary>
        /// Get data.
        /// </summary>
        /// <param name="i">Data index.</param>
        /// <returns>Double data.</returns>
        public double GetData(int i)
        {
            // The index is one-based: GetData(1) returns myData[0]. Pair it with XDATA/YDATA,
            // which give one-based positions.
            return myData[i-1];
        }

        /// <summary>
        /// Return size/2.
        /// </summary>
        /// <returns>Size.</returns>
        public long GetSize()
        {
            // Integer division: a size of 7 gives 3 pairs, and the odd element is ignored.
            return m_nSize / 2;
        }

        /// <summary>
        /// Set iIndex'th element of myData to d
        /// </summary>
        /// <param name="iIndex">Index.</param>
        /// <param name="d">Value.</param>
        public void PokeData(int iIndex, double d)
        {
            // Zero-based, unlike GetData; PokeData(0, d) is read back by GetData(1).
            myData[iIndex] = d;
        }
        #endregion
    }
}
