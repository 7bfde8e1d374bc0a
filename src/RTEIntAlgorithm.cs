/*
 * Finds, integrates and orders peaks in a one-dimensional signal read through RTEIntegrableData,
 * where YDATA and XDATA turn an index into an intensity and an x value. int_VCmd drives automatic
 * integration. msint_intgr walks the data with a filtered derivative to open and close peaks, and
 * is retried with doubled thresholds while the peak limit is hit. msint_new_b then redraws each
 * peak's baseline from its neighbours, and the peaks are rescaled, heap sorted by corrected area,
 * cut by the area threshold and heap sorted back by apex. mi_it instead integrates one peak
 * between two given x values. All of these share the where array of peak records, and both paths
 * call GetPeakRetentionTimes last because it turns the stored scan numbers into rounded x values.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  public class RTEIntAlgorithm
  {
    /// <summary>
    /// Every trace line in this class needs this switch at Verbose level, and each call is also
    /// wrapped in a TraceVerbose check so the strings are not built otherwise.
    /// </summary>
    private static TraceSwitch ts = new TraceSwitch("CoreAlgorithms", "RTE " +
    "debugging");

    /// <summary>
    /// Capacity of the where array; maxpk and the tagging loop in int_VCmd index into it, so a
    /// maxpk above this value would run past the end of the array.
    /// </summary>
    public const
    int MSINT_RSLT_SIZE =  250;

    /// <summary>
    /// Codes for userParams.digital_filter, which int_VCmd maps to point counts 0, 5, 7 and 9; a
    /// count of 0 is turned into the 5-point filter inside msint_intgr.
    /// </summary>
    public const Byte MSINT_DFILTER_OFF = 0;
    public const Byte MSINT_5POINT      = 1;
    public const Byte MSINT_7POINT      = 2;
    public const Byte MSINT_9POINT      = 3;

    public const Byte MSINT_TANSKIM   = 1;
    public const Byte MSINT_CENTROID  = 1;

    public const int MSINT_MAX_SMOOTH = 9; // maximum data points used for filtering (9-point)
    /// <summary>
    /// int_VCmd adds n times this value to s_start before the retention-time sort, and
    /// GetPeakRetentionTimes removes it with a modulo, which gives back the scan number only while
    /// scan numbers stay below this value.
    /// </summary>
    public const int MSINT_REKEYVAL   = 1000000; // peaks are integers not doubles now.
    /// <summary>
    /// Slots of the ten-entry resp window in msint_intgr: after each shift, resp[k] holds the
    /// sample (k - 4) bunches away from the current index when start is 0, as int_VCmd passes, so
    /// ZERO is the current point and PLUS1 the next one.
    /// </summary>
    public const int MINUS4 = 0;
    public const int MINUS3 = 1;
    public const int MINUS2 = 2;
    public const int MINUS1 = 3;
    public const int ZERO = 4;
    public const int PLUS1 = 5;
    public const int PLUS2 = 6;
    public const int PLUS3 = 7;
    public const int PLUS4 = 8;
    public const int PLUS5 = 9;
    public const int NUMAHEAD = 5;

    /// <summary>
    /// msint_intgr returns only the first two codes; int_VCmd turns a too-many-peaks result that
    /// survives every retry into IDS_MSINT_BUF_OVERFLOW, and a peak with zero height or zero width
    /// gives IDS_MSINT_ZERODIV.
    /// </summary>
    public const int NO_ERROR = 0;
    public const int IDS_MSINT_TOO_MANY_PEAKS = 1;
    public const int IDS_MSINT_BUF_OVERFLOW = 2;
    public const int IDS_MSINT_ZERODIV = 3;

    /// <summary>
    /// Peak records shared by the methods below; the integration and baseline methods use 1-based
    /// peak numbers and read where[j - 1], while the sort, centroid and retention-time code index
    /// it from 0.
    /// </summary>
    public WhereBuffer[] where = new WhereBuffer[MSINT_RSLT_SIZE];

    /// <summary>
    /// Derivative weights for Deriv; each set is antisymmetric with a zero centre, so a constant
    /// run gives 0, and for the five-point set a ramp 0, 1, 2, 3, 4 gives -0.667 + 2.0 - 0.333 = 1.
    /// </summary>
    public double[] coeff5pt  = {
          0.08333333333333333,
         -0.6666666666666666,
          0.0,
          0.6666666666666666,
         -0.08333333333333333
    };

    public double[] coeff7pt = {     
          0.0873015873015873,
         -0.26587301587301587,
         -0.23015873015873015,
         0.0,
         0.23015873015873015,
         0.26587301587301587,
         -0.0873015873015873
    };

    public double[] coeff9pt = {       
          0.0723905723905724,
         -0.11952861952861953,
         -0.16245791245791247,
         -0.10606060606060606,
         0.0,
         0.10606060606060606,
         0.16245791245791247,
         0.11952861952861953,
         -0.0723905723905724
    };

   /// <summary>
   /// Truncates the number toward zero
   /// </summary>
   /// <param name="x"></param>
   /// <returns></returns>
   public int Truncate(double x)      // TRUNC: move x toward zero to nearest integer
   {
     // Clamps x into the int range before converting, then floors positive values and ceils the
     // rest, so 2.7 gives 2, -2.7 gives -2 and anything above Int32.MaxValue gives Int32.MaxValue.
     int result;
     double d1;
     d1 = Math.Max(Int32.MinValue, x);

     if (d1 > Int32.MaxValue)
     {
       d1 = Int32.MaxValue;
     }     

     if (d1 > 0)
     {
        result = (int)Math.Floor(d1);
     }
     else
     {
        result = (int)Math.Ceiling(d1);
     }
      
     return result;
   }

   /// <summary>
   /// Rounds half away from zero by pushing 0.5 outward and truncating: 2.5 gives 3, -2.5 gives -3
   /// and -2.4 gives -2.
   /// </summary>
   public int Round(double x )
   {
      return ((x >= 0) ? (Truncate(x + 0.5)) : (Truncate(x - 0.5)));
   }

  /// <summary>
  /// Zeroes the eight integration fields of peak j, which is 1-based; any other fields of the
  /// record keep their values.
  /// </summary>
  public void ClearPkBuf(Int16 j)
  {
    where[j - 1].s_start = 0;
    where[j - 1].s_max = 0;
    where[j - 1].s_stop = 0;
    where[j - 1].s_raw = 0;
    where[j - 1].s_corr = 0;
    where[j - 1].s_trap = 0;
    where[j - 1].s_bl_d = 0;
    where[j - 1].s_pkht = 0;
  }

  /// <summary>
  /// Weighted sum of m consecutive values of dArr starting at iStartOffset. It uses the 9- or
  /// 7-point weights when m is 9 or 7 and the 5-point weights for any other m, including 0, so the
  /// caller must leave that many values available from the offset.
  /// </summary>
  public void Deriv(
    UInt16 m, 
    double[] dArr,
    int iStartOffset,
    ref double result)
  {
    result = 0;
    UInt16 i, loopEnd;
    double aCoeff;

    switch (m)
    {
      case 9:
        {
          loopEnd = 9;
          i = 0; //coeff[0].
          while (i < loopEnd)
          {
            aCoeff = coeff9pt[i];
            result = result + (aCoeff * dArr[i + iStartOffset]);
            i++;
          }
        }
        break;

      case 7:
        {
          loopEnd = 7;
          i = 0; //coeff[0].
          while (i < loopEnd)
          {
            aCoeff = coeff7pt[i];
            result = result + (aCoeff * dArr[i + iStartOffset]);
            i++;
          }
        }
        break;

      default: // 5
        {
          loopEnd = 5;
          i = 0; //coeff[0].
          while (i < loopEnd)
          {
            aCoeff = coeff5pt[i];
            result = result + (aCoeff * dArr[i + iStartOffset]);
            i++;
          }
        }
        break;
      
    }
  }

  // * calculate s_trap, s_bl_d,s_pkht, s_corr   
  internal void trap_area(
    Int16 i, 
    int ioff, 
    RTEIntegrableData obj, 
    double valley, 
    bool switch_bl,
    ref double result)
  {
    // Computes the corrected area of peak i (1-based) from the intensities at its start, stop and
    // apex, turning scan numbers into data indices with -ioff + 1. It subtracts from s_raw either
    // a flat baseline at the lower end or a straight line between both ends. Example: ends 10 and
    // 30, apex 110 and width 20 give mina 20 / 100 = 0.2, trap 200 and trap2 400; with valley 0.5
    // the flat 200 is subtracted.
    double mina, whatever1, trap, trap2;

    double bl_d_pt = obj.GetData(obj.YDATA(where[i - 1].s_start-ioff+1));
    double bl_r_pt = obj.GetData(obj.YDATA(where[i - 1].s_stop-ioff+1));

    double s_pkht = obj.GetData(obj.YDATA(where[i - 1].s_max-ioff+1));

    double num, _denom, denom;


    int width = where[i - 1].s_stop - where[i - 1].s_start;

    // it's easier to calculate the raw below, just do corrected here.

    denom = Math.Min(bl_d_pt, bl_r_pt);
    num = Math.Abs(bl_d_pt - bl_r_pt);
    _denom = bl_d_pt + bl_r_pt;

    whatever1 = s_pkht - denom;

    // An apex level with the lower end would divide by zero below, so the result is 0 and s_trap,
    // s_bl_d and s_pkht are left unfilled.
    if (whatever1 == 0)
    {
      result = 0;
      return;
    }

    // mina is the difference between the two end levels as a fraction of the apex height above the
    // lower end.
    mina = num / whatever1;
    // Width is counted in scans, so both areas are sums over that many scans: trap under a flat
    // line at the lower end, trap2 under the straight line joining the ends.
    trap = denom * width;
    trap2 = _denom * width / 2;
    
    //
    // The algorithm is switched, i.e. the valley is replaced by the
    // mina pointed.
    if (switch_bl)
    {
      // The swap makes the test below read valley < mina, so switch_bl reverses which baseline is
      // chosen; only the local parameter copies change.
      whatever1 = valley;
      valley = mina;
      mina = whatever1;
    }

    // msint_intgr passes where[i - 1].s_corr by ref, so the area lands there directly. The three
    // stores below keep the left, right and apex levels that msint_new_b and msint_Set_Tangent
    // read later.
    result = 
      where[i - 1].s_raw - Round(
                       (mina < valley ? 
                        trap :
                        trap2));

    where[i - 1].s_trap = bl_d_pt;
    where[i - 1].s_bl_d = bl_r_pt;
    where[i - 1].s_pkht = s_pkht;

    if (ts.TraceVerbose)
    {
      Trace.WriteLineIf(ts.TraceVerbose, " trap_:o: " +
        result.ToString() + ' ' +
        where[i - 1].s_raw.ToString() + ' ' +
        trap.ToString() + ' ' +
        trap2.ToString() + ' ' + 
        where[i - 1].s_max.ToString() + ' ' + 
        valley.ToString() + ' ' + 
        mina.ToString()); 
    }

  }

 

  /// <summary>
  /// Scans the indices from start + 2*bunch to stop - 5*bunch - 1. A peak opens when the previous
  /// point's slope exceeds a start threshold scaled by the current height. The descent begins once
  /// the slope is no longer positive, and the peak closes when the falling slope is no steeper than
  /// the stop threshold or the last index is reached. Peaks whose corrected area is not above
  /// r_area, or whose apex is their stop, are dropped. output_j is the number of peaks kept.
  /// </summary>
  internal
  int msint_intgr(  // NEW INTEGRATION ALGORITHM
    bool fNewThreshMeth,
    RTEIntegrableData obj,
    int start,
    int stop,
    int ioff,            // difference between scan # and dVal/lVal index
    double r_thresh,     // get percentage start_thresh
    double r_area,       // get per-unit-scan area_reject
    int bunch,
    Int16 maxpk,        // max number of peaks
    double e_thresh,    //get percent stop_thresh,
    out Int16 output_j,
    double valley,    //  get percent
    double scsmallamt,
    UInt16 fil_points,
    bool switch_bl)
{
    Int16 j, ireturn = 0;
    double _slope_st, slope_st, thresh, threshlim, peak_thresh, area;
    double[] resp = new double[10]; //double resp[MAXFIL];
    int bh;
    int index, v;
    double its1;
    int its2;  
    bool fStart, fStop;
    double[] workBuff = new double[10]; // such that we can summon 9 points
    
    fStart = fStop = false;
    _slope_st = 0;
    area = 0.0;

    // Derivatives are taken only at indices that are multiples of bh, on samples bh apart; a bunch
    // of 0 counts as 1, and a negative bunch uses its magnitude and also switches to averaged
    // points for the 5-point filter.
    bh = ((bunch != 0) ? Math.Abs(bunch) : 1);

    // Seeds the window before the loop: slots 0 to 2 are zero, slot 3 is the first sample and
    // slots 4 to 9 are the next six samples bh apart, so the first shift leaves the current index
    // in slot ZERO.
    resp[2] = 0.0;
    resp[3] = obj.GetData(obj.YDATA(start));
    resp[0] = resp[1] = resp[2];



    resp[4] = obj.GetData(obj.YDATA(start + bh));
    resp[5] = obj.GetData(obj.YDATA(start + 2 * bh));
    resp[6] = obj.GetData(obj.YDATA(start + 3 * bh));
    resp[7] = obj.GetData(obj.YDATA(start + 4 * bh));
    resp[8] = obj.GetData(obj.YDATA(start + 5 * bh));
    resp[9] = obj.GetData(obj.YDATA(start + 6 * bh));
    
    if (ts.TraceVerbose)
    {
      Trace.WriteLineIf(ts.TraceVerbose, start.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        stop.ToString(System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        r_thresh.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        r_area.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        e_thresh.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        bunch.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        valley.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        maxpk.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        ioff.ToString(
        System.Globalization.CultureInfo.CurrentUICulture) + ' ' +
        bh.ToString(
        System.Globalization.CultureInfo.CurrentUICulture)
        );
    }
    
    // Both thresholds are halved before use; thresh feeds the start test and threshlim the stop
    // test of the new threshold method.
    thresh = r_thresh / 2.0;
    threshlim = e_thresh / 2.0;  
    
    //!!!   integration area
    
    its1 = 0.0;
   // its1 and its2 follow the highest sample seen and its scan number; they are reset when a peak
   // opens, so at closing its2 is that peak's apex scan.
   its2 = ioff;
   j = 0;
    
    // The loop stops 5*bh short of stop so that the lookahead index v = index + 5*bh stays below
    // stop. x is the scan number, and YDATA(x - ioff + 1) reads the same sample as YDATA(index).
    for (index = start + 2 * bh; index < stop - 5L * bh; index++)
    {
      v = index + 5 * bh;
      int x = index + ioff - 1;
      
      double y = obj.GetData(obj.YDATA(index));
      // area sums every sample since its last reset, so each consolidation point hands the samples
      // since the previous one to the open peak.
      area = area + y;
    
     if (y > its1)
     {
       its1 = y;
       its2 = x;
     }
      
     // the derivatives are evaluated only at the "consolidation" points.
    
     if (index % bh == 0)
     {
       // Shifts the window by one bunch and reads the lookahead sample at v into slot PLUS5.
       resp[0] = resp[1];
       resp[1] = resp[2];
       resp[2] = resp[3];
       resp[3] = resp[4];
       resp[4] = resp[5];
       resp[5] = resp[6];
       resp[6] = resp[7];
       resp[7] = resp[8];
       resp[8] = resp[9];
       resp[9] = obj.GetData(obj.YDATA(v));
       
       // slope_st keeps the slope from the previous consolidation point for the start test, while
       // the apex and stop tests use the fresh _slope_st.
       slope_st = _slope_st;
       
       // double check filter points
       switch (fil_points)
       {
         case 5:  // 5pt fil
           break;
    
         case 7:  // 7pt fil
           break;

         case 9:  // 9pt fil
           break;

         // Any count other than 7 or 9 becomes 5, including the 0 that int_VCmd passes when
         // filtering is off; the change holds for the later points too.
         default: // default 5pt fil
           fil_points = 5;
           break;
       }
    
    
       // With a negative bunch and the 5-point filter, the derivative runs over resp[3..7] with
       // the second and fourth points replaced by two- and three-point averages, still centred on
       // resp[5].
       if (bunch < 0 && fil_points ==  5)
       {
         workBuff[0] = resp[3];
         workBuff[1] = (resp[3] + resp[4]) / 2;
         workBuff[2] = resp[5];
         workBuff[3] = (resp[5] + resp[6] + resp[7]) / 3;
         workBuff[4] = resp[7];
         
         Deriv(fil_points, 
            workBuff, 0, ref _slope_st);
       }
       else       
       {
         // The offset 5 - (fil_points - 1)/2 is 3, 2 or 1 for 5, 7 or 9 points, so each filter
         // centres on resp[PLUS1], the sample one bunch ahead.
         Deriv(
            fil_points, resp,
            5 - (fil_points - 1) / 2,       /// tricky little indexing tweak
            ref _slope_st);

       }

       // reference slope for the current point
       peak_thresh = thresh * (resp[ZERO] - scsmallamt);

       // Outside a peak, a previous slope at or below peak_thresh, the start threshold times the
       // current height above scsmallamt, discards the gathered area and moves on.
       if (!fStart)
       {
         /// not in an area and the slope is not steep enough
         if (slope_st <= peak_thresh)
         {
           area = 0.0;
           continue;
         }

         /// beginning of asending, in an area
         if (j >= maxpk)
         {
           // Returns before touching the buffer when another peak would exceed maxpk; output_j is
           // the count so far, and int_VCmd reacts by raising its thresholds.
           ireturn = IDS_MSINT_TOO_MANY_PEAKS;
           output_j = j;
           return ireturn;
         }
         // Opens peak j. If the sample one bunch back is lower, the start moves back one bunch and
         // raw starts at 0. Otherwise raw starts at -area, so the addition just below cancels and
         // the current chunk is not counted.
         j++;
         fStart = true;
         its2 = x;
         its1 = resp[4];
           
         /// start only wrong if // * a \ shape
         if (resp[3] < resp[4])
         {
           where[j - 1].s_raw = 0;
           where[j - 1].s_start = x - bh;
         }
         else
         {
           where[j - 1].s_raw = Round(-area);  /// fencepost, see below
           where[j - 1].s_start = x;
         }
       }

       /// considered in an area
       where[j - 1].s_raw = where[j - 1].s_raw + Round(area); 

       // While the slope is still positive the peak is rising; once it is not, fStop stays set and
       // the descent is followed to its end.
       if (! fStop)
       { 
        /// looking for end of peak
        if (_slope_st  > 0)
        {
           area = 0.0;
           continue;
        }
        fStop = true;
      }

      /// careful start...  at the end of integration, guess that's necessary

      if (index !=  stop - 1 - 5L * bh)
      {
        // Stays in the peak while the slope falls more steeply than the stop threshold. The old
        // method scales peak_thresh by e_thresh / r_thresh, and the new one uses threshlim times
        // the next sample's height. The test is skipped on the last index so that a descending
        // peak is closed there.
        if (fNewThreshMeth ? 
         _slope_st  < -(threshlim*(resp[PLUS1]-scsmallamt))
               :
         _slope_st  < -peak_thresh*e_thresh/r_thresh )
        {
          area = 0.0;
          continue;
        }
      }

      // If the next sample is still lower, the stop moves one bunch on and the bh samples after
      // the current index are added to raw; otherwise the stop is the current scan.
      if (resp[PLUS1] < resp[ZERO])
      {
         /// NOT an ending minimum

         where[j - 1].s_stop = x + bh;

         for (Int16 m = 1; m <= bh; m++)
         {
           where[j - 1].s_raw += obj.GetData(obj.YDATA(x + m - ioff + 1));
         }
      }
      else
      {
        where[j - 1].s_stop = x;
      }
      where[j - 1].s_max = its2;

      // Fills s_corr and the end and apex levels of the closed peak before the size test below
      // reads s_corr.
      trap_area(j, ioff, obj, valley, switch_bl, 
        ref where[j - 1].s_corr);
      
      // Clearing both flags lets the next rising slope open a new peak, and its1 = 0 restarts the
      // maximum search.
      fStart = false;
      fStop = false;
      its1 = 0.0;

      if (ts.TraceVerbose)
      {
        Trace.WriteLineIf(ts.TraceVerbose, " ALL_THRU  :" +
          resp[4].ToString() + ' ' +
          slope_st.ToString() + ' ' +
          _slope_st.ToString());
      }


      //  Eliminate little peaks
      if (!(where[j - 1].s_corr > r_area) ||
        where[j - 1].s_max == where[j - 1].s_stop)
      {
      
        if (ts.TraceVerbose)
        {
          Trace.WriteLineIf(ts.TraceVerbose, " TOO_SMALL :" +
              where[j - 1].s_corr.ToString() + ' ' + r_area.ToString());
        }
      
        // The peak just closed is dropped when its corrected area is not above r_area or its apex
        // equals its stop; j-- lets the next peak reuse the slot.
        ClearPkBuf(j);
      
        j--;
      }
      
      area = 0.0;
     }
    }
    
      
    // A peak still open when the data run out has no stop, so it is cleared and not counted.
    if (fStart)
    {
      /// end of file.  A little tricky still...
      
      ClearPkBuf(j);
      j--;
    }

    ireturn = NO_ERROR;
    output_j = j;

    return ireturn;

  }

  //**************** msint_Lbase *****************
  public void msint_Lbase(Int16 j, Int16 bl_scan, 
    ref int left_s, ref double left_a)
  {

    /// just start out this way
    /// nothing off the end of the list
    left_s = where[0].s_start;
    // Finds the left end of the group of peaks containing peak j (1-based). Walking back from j,
    // the first peak whose start is more than bl_scan - 1 scans after the previous peak's stop
    // begins the group, and peak 1 does if none is. Example: with bl_scan 6, a stop at 100 and a
    // next start at 103 are 3 apart, so those peaks share a group.
    left_a = where[0].s_trap;

    if (j != 1)
    { 
      for (Int16 i = j; i >= 2; i--)
      {
        short iback=(short) (i-1);
        if (where[i - 1].s_start - where[iback - 1].s_stop >
         (bl_scan - 1))
        {
        
          left_s = where[i - 1].s_start;
          left_a = where[i - 1].s_trap;

          break;
        }
      }
    }

    if (ts.TraceVerbose)
    {
      Trace.WriteLineIf(ts.TraceVerbose, " Lbase: " +
        j.ToString() + ' ' +
        (left_s + 1).ToString() + ' ' +
        left_a.ToString());
    }
  }

  // was v_msint_Rbase
  public void msint_Rbase(
      Int16 j, 
      Int16 max, 
      Int16 bl_scan,
      ref int right_s, 
      ref double right_a)
  {
    
    // Finds the right end of peak j's group the same way, walking forward. The first peak i whose
    // successor starts at least bl_scan - 1 scans after i's stop ends the group, and peak max does
    // otherwise; right_a is that peak's right level, s_bl_d.
    right_s = where[max - 1].s_stop;
    right_a = where[max - 1].s_bl_d;
    
    if (j != max)
    {
      
      for (Int16 i = j; i < max; i++) {
        short iplus = (short) (i+1);
        if (where[iplus - 1].s_start - where[i - 1].s_stop >= bl_scan - 1)
        {
          right_s = where[i - 1].s_stop;
          right_a = where[i - 1].s_bl_d;
      
          
          break;
        }
      }
    }
    
    
    if (ts.TraceVerbose)
    {
      Trace.WriteLineIf(ts.TraceVerbose, " Rbase: " +
        j.ToString() + ' ' +
        (right_s + 1).ToString() + ' ' +
        right_a.ToString());
    }
  }

  //**************** slpin_8 ****************
  // 	line through two points: slope and intercept
  public void slpin_8(
    long x1, 
    double y1, 
    long x2, 
    double y2,
    ref double slope, 
    ref double interc )
  {
    // Equal x values would divide by zero, so they give the fixed line with slope 1 and intercept
    // 0.
    long _dx = x2 - x1;
    double _dy = y2 - y1;

    if ( _dx == 0 ) {  // dx should never be 0.
      slope = 1.0;
      interc = 0.0;
    }
    else {
      slope = _dy / _dx;
      interc = y1 - ( slope * x1 );
    }
  }

  /// <summary>
  /// Evaluates at x the line that slpin_8 produced.
  /// </summary>
  public double MSINT_FITLN_8( double x, double slope, double interc )
  {
    return ( slope * x ) + interc;
  }

  //**************** Set_Tangent ****************
  internal void msint_Set_Tangent(
      Int16 j, 
      int ioff,
      RTEIntegrableData pSignal, 
      ref double slope,
      ref double intercept)
{
    /// basically we pick a point and draw a line to the high/low
    /// of the peak.  Then we find a point of adjacent data that is above (below) the
    /// point that the test line intersects.  The adjacent data that is above the point
    /// becomes the new point.  (We basically take the tangent of the peak
    /// to determine a new baseline.)
    /// we iterate until we come down, toward the apex.

    Int16 increment;
    int didx;
    int i = where[j - 1].s_start;
    int max = where[j - 1].s_max;
    int stop = where[j - 1].s_stop;

    int lpoint, adj_dpoint;
    double adj_data, tan_data;

    bool left_right;
    double  start_a = where[j - 1].s_trap;
    double stop_a = where[j - 1].s_bl_d;
    
    // Works from the higher end of peak j (1-based) toward its apex. When the start level is above
    // the stop level, the scans from stop - 1 back toward the apex are tested and the stop moves
    // left. Otherwise the scans from start + 1 toward the apex are tested and the start moves
    // right.
    if (start_a > stop_a)
    {
      didx = stop - 1;
      increment = -1;
      left_right = true;
    }
    else
    {
      didx = i + 1;
      increment = 1;
      left_right = false;
    }
    
    bool restart = true;
    while (restart)
    {
      restart = false;

      // already have start & stop point, peak area still needs
    
      slpin_8(
        i, start_a,  // x=start scan, y=start scan amt
        stop, stop_a, 
        ref slope, ref intercept);

      if (ts.TraceVerbose)
      {
        Trace.WriteLineIf(ts.TraceVerbose, " set_tangent: in " +
          (i + 1).ToString() + ' ' +
          (max + 1).ToString() + ' ' +
          (stop + 1).ToString() + ' ' +
          start_a.ToString() + ' ' +
          stop_a.ToString()
        );
      }

      // Only scans strictly between the moving end and the apex are tested; x values on the line
      // are scan numbers, and the data sits at scan - ioff + 1.
      for (Int32 i8 = didx; increment == 1 ?
        i8 <= max - increment : i8 >= max - increment; i8 += increment) {
      
        lpoint = i8;
        tan_data = MSINT_FITLN_8(lpoint, slope, intercept);

        adj_dpoint = lpoint - ioff + 1;
        adj_data = pSignal.GetData(pSignal.YDATA(adj_dpoint));

        if (ts.TraceVerbose)
        {
          Trace.WriteLineIf(ts.TraceVerbose, " set_tangent : " +
                           tan_data.ToString() + ' ' +
                           adj_data.ToString() + ' ' +
                           (adj_dpoint + 1).ToString());
        }
      
        // A tested point below the line moves the end one scan inward and takes that scan's
        // intensity as the new level, and the old end's intensity is taken out of s_raw. The test
        // then restarts with the new line and ends when no tested point lies below it, leaving
        // slope and intercept for that final line.
        if (tan_data > adj_data)  /// When the tan line is above the data, replace the end point
        {
          if (left_right)
          {
            adj_data = pSignal.GetData(pSignal.YDATA(where[j - 1].s_stop - ioff + 1));

            where[j - 1].s_stop--;
            where[j - 1].s_bl_d = pSignal.GetData(pSignal.YDATA(where[j - 1].s_stop - ioff + 1));
            stop = where[j - 1].s_stop;
            stop_a = where[j - 1].s_bl_d;
            didx--;
          }
          else
          {
            adj_data = pSignal.GetData(pSignal.YDATA(where[j - 1].s_start - ioff + 1));

            where[j - 1].s_start++;
            where[j - 1].s_trap = pSignal.GetData(pSignal.YDATA(where[j - 1].s_start - ioff + 1));
            i = where[j - 1].s_start;
            start_a = where[j - 1].s_trap;
            didx++;
          }
          where[j - 1].s_raw -= adj_data;
          restart = true;
          break;
        }
      }
    }
}
  //**************** msint_new_b ****************
  //
  //	procedure new_b: returns NO_ERROR, or IDS_MSINT_ZERODIV if a peak
  //		has no height.
  //		calc new left,right base lines(s_trap,s_bl_d);
  ///
  /// This whole thing changes the model for the integration, with an additional
  /// processing step
  /// 


  internal Int16 msint_new_b(
      Int16 max_j, 
      Int16 bl_scan, 
      RTEIntegrableData obj,
      int ioff, 
      double valley, 
      Int16 bunch, 
      bool switch_bl)
{
    Int16 i;
    double mina, old_l, old_r, xnew_l, xnew_r, fit_l, fit_r;
    double slope = 0.0;
    double intercept = 0.0;
    double new_l = 0.0;
    double new_r = 0.0;
    double apex_val, floor_val, vert_rise, apex_corr;
    char new_ltype, new_rtype;
    int left_s = 0;
    int right_s = 0;
    int apex_scan;

    // For each peak, draws the line across its group from msint_Lbase and msint_Rbase and then
    // picks the peak's baseline. When mina is below valley (above it with switch_bl), both ends
    // drop to the lowest of the two old levels and the group line at that end, marked 'V' unless
    // unchanged. Otherwise the old ends are kept, marked 'B', and msint_Set_Tangent may pull them
    // in.
    for (i = 1; i <= max_j; ++i)
    {
        msint_Lbase(i, bl_scan, ref left_s, ref new_l);
        msint_Rbase(i, max_j, bl_scan, ref right_s, ref new_r);
        
        slpin_8(left_s, new_l, right_s, new_r,
         ref slope, ref intercept
        );

        old_l = where[i - 1].s_trap;
        old_r = where[i - 1].s_bl_d;
        apex_val = where[i - 1].s_pkht;
        floor_val = Math.Min(old_l, old_r);
        vert_rise = apex_val - floor_val;

        // Returns IDS_MSINT_ZERODIV at the first peak with no height; the peaks before it have
        // already been rewritten.
        if (vert_rise == 0.0)
        {
          return IDS_MSINT_ZERODIV;
        }
        
        mina = Math.Abs(old_l - old_r) / vert_rise;

        int s_start = where[i - 1].s_start;
        xnew_l = old_l;
        fit_l = MSINT_FITLN_8(s_start, slope, intercept);
        
        int s_stop = where[i - 1].s_stop;
        xnew_r = old_r;
        fit_r = MSINT_FITLN_8(s_stop, slope, intercept);
        
        if (ts.TraceVerbose)
        {
        Trace.WriteLineIf(ts.TraceVerbose, "OLD_S1,OLD_L: " +
          s_start.ToString() + ' ' + xnew_l.ToString());
        Trace.WriteLineIf(ts.TraceVerbose, "OLD_S2,OLD_R,slope,intercept: " +
          s_stop.ToString() + ' ' + xnew_r.ToString() + ' ' +
          slope.ToString() + ' ' +
          intercept.ToString());
        Trace.WriteLineIf(ts.TraceVerbose, "ratio:valley:new_l,new_r " +
          mina.ToString() + ' ' +
          valley.ToString() + ' ' +
          fit_l.ToString() + ' ' +
          fit_r.ToString()
          );
        }
        if (switch_bl)
        {
          double x2 = valley;
          
          valley = mina;
          mina = x2;
        }
        if (mina < valley)
        {
        
          where[i - 1].s_trap = Round(
                          Math.Min(xnew_l, Math.Min(xnew_r, fit_l)));
          where[i - 1].s_bl_d = Round(
                          Math.Min(xnew_l, Math.Min(xnew_r, fit_r)));

          new_l = where[i - 1].s_trap;
          new_r = where[i - 1].s_bl_d;
          new_rtype = new_ltype = 'V';
          if (old_l == where[i - 1].s_trap)
          {
            new_ltype = 'B';
          }
          if (old_r == where[i - 1].s_bl_d)
          {
            new_rtype = 'B';
          }
          // The line used for the apex correction runs from the group's start scan to its stop
          // scan at this peak's new levels.
          slpin_8(
            left_s, new_l,
            right_s, new_r,
            ref slope, ref intercept);
        }
        else
        {
          where[i - 1].s_trap = old_l;
          where[i - 1].s_bl_d = old_r;
          new_rtype = new_ltype = 'B';

          // If our method requires a baseline re-evaluation, 
          // we do it here.  Here we choose both end-points of
          // the integration and determine a new slope
           
          msint_Set_Tangent(i, ioff, obj, ref slope, ref intercept);
        }

        // Undoes the swap made before the test, so valley holds its passed value again for the
        // next peak.
        if (switch_bl)
        {
          double x2 = valley;
          
          valley = mina;
          mina = x2;
        }
          
        // s_pkht becomes the apex intensity minus the chosen line at the apex scan, and s_corr is
        // raw minus the trapezoid under the new levels; levels 10 and 30 over 20 scans take off
        // 400.
        apex_scan = where[i - 1].s_max;

        /* adjust peak height with respect to new base lines */
        
       
        apex_corr = MSINT_FITLN_8(apex_scan, slope, intercept);

        where[i - 1].s_pkht = Round(where[i - 1].s_pkht - apex_corr);

        if (ts.TraceVerbose)
        {
          Trace.WriteLineIf(ts.TraceVerbose, "apex_scan,apex_corr:where(8,i) " +
            apex_scan.ToString() + ' ' +
            apex_corr.ToString() + ' ' +
            where[i - 1].s_pkht.ToString()
            );
          Trace.WriteLineIf(ts.TraceVerbose, " L " +
                            xnew_l.ToString() + ' ' +
                            xnew_r.ToString() + ' ' +
                            fit_l.ToString() + ' ' +
                            MSINT_FITLN_8(s_start, slope, intercept).ToString()
            );
          Trace.WriteLineIf(ts.TraceVerbose, " R " +
                            xnew_l.ToString() + ' ' +
                            xnew_r.ToString() + ' ' +
                            fit_r.ToString() + ' ' +
                            MSINT_FITLN_8(s_stop, slope, intercept).ToString()
            );
        }
        where[i - 1].s_corr = where[i - 1].s_raw -
           ((where[i - 1].s_trap +
            where[i - 1].s_bl_d) * (where[i - 1].s_stop - where[i - 1].s_start)) / 2.0;
        where[i - 1].lType = new_ltype;
        where[i - 1].rType = new_rtype;
    }
    return NO_ERROR;
  }



  //***************** v_msint_findmaxarea *****************
//       procedure: find max corr area of one trace
// 			output:	parameter is the (1-based) index; return the max
//******************************************************
  public double FindMaxArea(Int16 usCount, ref UInt16 pMaxIndex)
{
    // Returns the largest s_corr among the first usCount records and its 1-based position; if none
    // is positive, or usCount is 0, it returns 0 and pMaxIndex stays 0.
    double dMax=0;
    pMaxIndex = 0;

    for (UInt16 i = 0; i < usCount; i++)
    {
      if (where[i].s_corr > dMax)
      {
       pMaxIndex = (UInt16)(i+1);
       dMax = where[i].s_corr;
      }
    }
    return dMax;
}
  /// <summary>
  /// Comparison 1 for sift; the way sift uses it keeps the smallest area on top of the heap, so
  /// sort_HeapSort orders areas from largest to smallest.
  /// </summary>
  public bool CompareByCorrArea(ref WhereBuffer a, ref WhereBuffer b)
  {
    if (a.s_corr >= b.s_corr)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  /// <summary>
  /// Comparison 2 for sift; the way sift uses it keeps the latest apex on top of the heap, so
  /// sort_HeapSort orders apexes in ascending order.
  /// </summary>
  public bool CompareByRT(ref WhereBuffer a, ref WhereBuffer b)
  {
    if (a.s_max < b.s_max)
    {
      return true;
    }
    else
    {
      return false;
    }
  }


  /// <summary>
  /// Sift-down for a heap stored 1-based, with element k at pSortBuf[k - 1] and its children at 2k
  /// and 2k + 1, over positions ulLeft to ulRight. The element at ulLeft waits in pSortTempRec
  /// while children that belong above it move up, and is then written into the hole;
  /// iSortCompareFunction picks comparison 1 or 2.
  /// </summary>
  public void sift(
    ref WhereBuffer[] pSortBuf,     // : PSortBufVariant;     {Buf formed as heap}
    ref WhereBuffer pSortTempRec,   // : PSortVariant;  {Ptr to Record of Element Type}
    UInt64 ulLeft,
    UInt64 ulRight,
    Int32 iSortCompareFunction
    )
  {

    UInt64 ulIndexI = ulLeft;
    UInt64 ulIndexJ = ulIndexI << 1;

    //move arrays to sorted position
    pSortTempRec = pSortBuf[ulIndexI - 1];

    while (ulIndexJ <= ulRight)
    {
      // When both children exist, the one that should rise is taken: the smaller area for
      // comparison 1, the later apex for comparison 2.
      if (ulIndexJ < ulRight) //test two sons
      {
        if (1 == iSortCompareFunction)
        {
          if (CompareByCorrArea( ref pSortBuf[ulIndexJ - 1], ref 
            pSortBuf[ulIndexJ]))
          {
            ulIndexJ++;
          }
        }
        else if (2 == iSortCompareFunction)
        {
          if (CompareByRT(ref pSortBuf[ulIndexJ - 1], ref 
            pSortBuf[ulIndexJ]))
          {
            ulIndexJ++;
          }
        }
      }

      if (2 == iSortCompareFunction)
      {
        if (false == CompareByRT(ref pSortTempRec, ref pSortBuf[ulIndexJ - 1]))
          break;
      }
      else if (1 == iSortCompareFunction)
      {
        if (false == CompareByCorrArea( ref 
          pSortTempRec, ref 
          pSortBuf[ulIndexJ - 1]))
          break;
      }

      pSortBuf[ulIndexI - 1] = pSortBuf[ulIndexJ - 1];
      ulIndexI = ulIndexJ;
      ulIndexJ = ulIndexI << 1;
    }
    pSortBuf[ulIndexI - 1] = pSortTempRec;
  }



  /// <summary>
  /// Sorts the first ulNumElements records in place. The first loop builds the heap from the last
  /// parent down to the root, and the second swaps the root to the end of the shrinking range and
  /// sifts the new root down. Example: with 5 elements ulLeft starts at 3, so sift runs at
  /// positions 2 and then 1.
  /// </summary>
  public void sort_HeapSort(
    ref WhereBuffer[] pSortBuf, 
    ref WhereBuffer pSortTempRec,     
    UInt32 ulNumElements, 
    Int32 iCompareFunction)
{
    UInt64 ulLeft, ulRight;

    ulLeft = (ulNumElements >> 1) + 1;
    ulRight = ulNumElements;

    while (ulLeft > 1)
    {
      ulLeft--;
      sift(ref pSortBuf, ref pSortTempRec, ulLeft, ulRight,
      iCompareFunction);
    }
    while (ulRight > 1)
    {
      pSortTempRec = pSortBuf[0];
      pSortBuf[0] = pSortBuf[ulRight - 1]; //move smallest to end
      pSortBuf[ulRight-1] = pSortTempRec;
      ulRight--;
      sift(ref pSortBuf, ref pSortTempRec, ulLeft, ulRight,
        iCompareFunction);
    }
    return;
  }


  /// <summary>
  /// Centroid of the part of peak i (0-based) above a cutoff. The cutoff is the lower end level
  /// plus dParam times the apex height above it, raised to either end level if that is higher. Each
  /// scan above the cutoff weights its x value by its excess; centroid stays 0 if none is above. It
  /// reads the apex from max_scan, so the scan fields must already be set. Example: ends 10 and 30,
  /// apex 110 and dParam 0.5 give a cutoff of 60.
  /// </summary>
  internal void CentroidAtHeight(
  ref WhereBuffer[] where,
  Int16 i,     // the peak number
  RTEIntegrableData pSignal,
  ref int centroid,
  double dParam)
  {
    // centroid of the part of the peak above a given fraction of its height
    double dPeakArea, dPeakXTotalArea, dp1;
    double dMaxY = pSignal.GetData(pSignal.YDATA(where[i].max_scan));
    
    double dMaxBaseline = Math.Min(where[i].s_trap, where[i].s_bl_d);

    double dPeakHeightLine = ((dMaxY - dMaxBaseline) * dParam) + dMaxBaseline;
    
    if (where[i].s_trap > dPeakHeightLine)
    {
      dPeakHeightLine = where[i].s_trap;
    }

    if (where[i].s_bl_d > dPeakHeightLine)
    {
      dPeakHeightLine = where[i].s_bl_d;
    }

    centroid = 0;
    dPeakArea = 0;
    dPeakXTotalArea = 0;


    /* for all points on peak */
    for (UInt16 j = where[i].first_scan; j <= where[i].last_scan; ++j)
    {
      double dScanIntensity = pSignal.GetData(pSignal.YDATA(j));

      if (dScanIntensity > dPeakHeightLine)
      {
        dp1 = dScanIntensity - dPeakHeightLine;
        dPeakArea += dp1;
        
        dPeakXTotalArea += dp1 * pSignal.GetData(pSignal.XDATA(j));

        if(dPeakArea!=0)
        {
          centroid = Round(dPeakXTotalArea / dPeakArea);
        }
      }
    }    
  }

  // bascially filled in the MINT algorithm result with more actionable
  // values units consistent w acquistion, integration ranges, etc
    internal void GetPeakRetentionTimes(RTEIntegrableData pSignal, 
                                       Int16 nPeaks, bool findCentroid, 
                                       int iCentroidFunctionIndicator,
                                       double dParam)
  {
    double pos;
    // For each of the first nPeaks records, removes the index tag from s_start and saves the
    // start, apex and stop scans in first_scan, max_scan and last_scan. It then replaces s_start,
    // s_max and s_stop by the rounded x values at those indices. The optional centroid, indicator
    // 1 or 2, runs after this and writes into s_max.
    for(Int16 i=0; i<nPeaks; i++)
    {
      where[i].s_start = where[i].s_start%MSINT_REKEYVAL;

      pos = pSignal.GetData(pSignal.XDATA(where[i].s_start));
      where[i].first_scan = (UInt16) where[i].s_start;
      where[i].s_start = Round(pos);

      pos = pSignal.GetData(pSignal.XDATA(where[i].s_max));
      where[i].max_scan = (UInt16)where[i].s_max;
      where[i].s_max = Round(pos);

      pos = pSignal.GetData(pSignal.XDATA(where[i].s_stop));
      where[i].last_scan = (UInt16) where[i].s_stop;
      where[i].s_stop = Round(pos);

      if(findCentroid)
      {
        if(iCentroidFunctionIndicator==1)
        {
          peak_centroid(ref where, i, pSignal, ref where[i].s_max);
        }
        else if(iCentroidFunctionIndicator==2)
        {
          CentroidAtHeight(ref where, i, pSignal, 
            ref where[i].s_max, dParam);
        }
      }
    }
  }

  //**************** msint_centroid ****************
  //
  //	procedure centroid
  // tries to find some more accurate time (w/out shifting base)
  // the base line between the peak endpoints is subtracted

  internal void peak_centroid(ref WhereBuffer[] where,
                              Int16 i,  // the peak number
                              RTEIntegrableData pSignal, 
                              ref int centroid)
{
    // Centroid of peak i (0-based) with the straight line from (s_start, s_trap) to (s_stop,
    // s_bl_d) taken off each sample; s_start and s_stop are x values here because
    // GetPeakRetentionTimes has already converted them. The rounded weighted mean of x goes to
    // centroid, which stays 0 when the weights sum to 0, and equal start and stop use slope 1 and
    // intercept 0.
    double middle, slope, intercept, y, xValue, bottom=0.0;
    UInt16 ticks;

    middle = ((where[i].s_stop-where[i].s_start));
 
    if (middle != 0.0)
    {
      slope = ((where[i].s_bl_d-where[i].s_trap)/middle);
      intercept = (where[i].s_trap-(slope*where[i].s_start));
    }
    else
    {
      slope = 1;
      intercept = 0;
    }

    centroid = 0;
    middle = bottom = 0.0;
    /* for all points on peak */
    for (ticks = where[i].first_scan; ticks <= where[i].last_scan; 
      ++ticks)
    {
      xValue = (pSignal.GetData(pSignal.XDATA(ticks)));
      y = pSignal.GetData(pSignal.YDATA(ticks))-MSINT_FITLN_8(xValue, slope, 
        intercept);
      bottom+=y;
      middle+=y*xValue;
    }

    
    if (bottom != 0.0)
    {
      centroid = (Round(middle/bottom))        //rounded
               ;

    }
}

  //**************** v_msint_intgr ****************
  //
  //*/
  internal int int_VCmd(
      RTEIntegrableData pSignal, 
      Int32 numsc,
      Int32 sclow, 
      double sclargstamt, 
      double scsmallamt,
      double rthigh, 
      double rtlow, 
      MSINT_PARAMS userParams,
      Int16 maxpk, 
      ref Int16 new_j,
      int iCentroidFunctionIndicator,
      double dParam)
{
    // Turns userParams into integration settings, runs msint_intgr and msint_new_b, and leaves the
    // kept peaks in where[0..new_j - 1] ordered by apex.
    short j, max_j, bl_scan, v_bunch;
    UInt16 dig_fil = 0;
    double start_thresh, area_thresh, stop_thresh;
    double valley, limit;
    
    double amt;
    Int16 n;
    char percent_thresh;
    bool _baselineTangent;
    UInt16 maxFound = 0;
    double maxArea = 0;
    double scaleFactor = 1;
    
    int recallCount=0;
    int result;

    /* Get the integration parameters */
    
    // area_thresh is either a percentage (positive) or an absolute
    // area (negative).
    percent_thresh = userParams.percent_thresh;
    // A positive percent_thresh keeps area_threshold as a percentage; otherwise it is negated so
    // that its sign marks an absolute area, and the tests below branch on that sign.
    area_thresh = (percent_thresh > '\0' ? userParams.area_threshold : 
      -userParams.area_threshold);
    
    // bl_scan is the gap that splits baseline groups in msint_Lbase and msint_Rbase: bline_reset +
    // 1, except that -1 gives 1 and 0 gives 6.
    bl_scan = (Int16) ( userParams.bline_reset + 1);
    v_bunch = userParams.bunch;
    
    
    start_thresh = userParams.start_dthresh;
    stop_thresh = userParams.stop_dthresh;
    valley = userParams.valley;
    
    max_j = userParams.max_peaks;
    
    if (userParams.bline_reset == -1)
    {
      bl_scan = 1;
    }
    
    if (userParams.bline_reset == 0)
    {
      bl_scan = 6;
    }
    
    /* v.bunch default is no averaging */
    if (v_bunch == 0)
    {
        v_bunch = 1;
    }

    // valley arrives as a percentage: values below 1 become 100, and the division makes it a
    // fraction, so 50 becomes 0.5.
    if (valley < 1.0)
    {
        valley = 100.0;
    }
    valley /= 100.0;

    /* stop_thresh defaults to negative */
    stop_thresh = -stop_thresh;

    switch (userParams.digital_filter)
    {
      case MSINT_DFILTER_OFF: // none
        dig_fil = 0;
        break;
      
      case MSINT_5POINT: // 5pt fil
        dig_fil = 5;
        break;
      
      case MSINT_7POINT: // 7pt fil
        dig_fil = 7;
        break;
      
      case MSINT_9POINT: // 9pt fil
        dig_fil = MSINT_MAX_SMOOTH;
        break;
    }
    
    // baseline_pref 1 sets switch_bl, which reverses the valley test in trap_area and msint_new_b.
    _baselineTangent = (userParams.baseline_pref == 1);

    // area reject: percentage of the amount range, or an absolute area
    if (area_thresh >= 0)
    {
      // A percentage of the amount range: 2 percent of a range from 0 to 5000 gives amt 100.
      amt = area_thresh * (sclargstamt - scsmallamt) / 100.0;
    }
    else
    {
      amt = -area_thresh;
    }

    do
    {
      // A single scan, an empty time range, or fewer scans than the 6*|bunch| + 1 window yields no
      // peaks rather than an error.
      if (numsc == 1 || rthigh == rtlow || numsc < 
       Math.Abs(v_bunch) * 6 + 1)
      {
        new_j = 0;
        return NO_ERROR;
      }
      
      // 0.95 makes the threshold slightly less; per-unit-scan area reject

      limit = amt * 0.95 / (((rthigh - rtlow) * 60.0)/(numsc-1));

      // limit spreads 95 percent of amt over the scans: with amt 100, a time range of 1 and 61
      // scans the divisor is 60 / 60 = 1, so limit is 95.
      result=msint_intgr(
            false,
            pSignal,
            0, numsc,
            sclow, start_thresh,
            limit,
            v_bunch,
            maxpk, stop_thresh, out j,
            valley, scsmallamt,
            dig_fil, _baselineTangent);
      
      //result now contains error status codes now.
      
      if(result!=NO_ERROR && result!=IDS_MSINT_TOO_MANY_PEAKS)
      {
        return result;
      }
      
      // Each retry doubles the start and stop thresholds and the area reject. After nine calls in
      // all, an overflow that persists leaves the loop with result still IDS_MSINT_TOO_MANY_PEAKS.
      if (result != IDS_MSINT_TOO_MANY_PEAKS)
      {
        break;
      }

      // too many peaks: raise the thresholds and try again
      start_thresh *= 2.0;
      stop_thresh *= 2.0;
      amt *= 2.0;
      recallCount++;
    }
    while (recallCount < 9);

    if (j == 0) // We get no peaks
    {
      new_j = 0;
      return NO_ERROR;
    }
    
    // Tested after the zero-peak case, so an overflow with no peaks recorded still reports no
    // peaks.
    if (result == IDS_MSINT_TOO_MANY_PEAKS)
    { 
        return IDS_MSINT_BUF_OVERFLOW; // peak overload
    }
    result = msint_new_b(j, bl_scan, pSignal, sclow, valley, v_bunch, 
        _baselineTangent);

    if (result != NO_ERROR)
    {
        return result;
    }

    new_j = j;

    // get area under the max peak
    maxArea = FindMaxArea(j,  ref maxFound);

    // get scaled area value for this max peak
    limit = maxArea/100;

    // The scale is scale_factor * x range / 1000 / scans: scale_factor 1000 with an x range of 30
    // over 15 scans gives 2. The largest peak's factor scales the limit, and the loop below scales
    // each peak by its own factor.
    if (maxFound > 0)
    {
      double xValRange = 
        pSignal.GetData(pSignal.XDATA(where[maxFound - 1].s_stop - sclow+1)) 
        -
        pSignal.GetData(pSignal.XDATA(where[maxFound - 1].s_start-sclow+1));

      scaleFactor = (userParams.scale_factor == 0 ? 1 :
      userParams.scale_factor * xValRange/1000.0/
        (where[maxFound - 1].s_stop - where[maxFound - 1].s_start));

      limit = limit*scaleFactor;
    }

    // rescale all areas and find the area ratios
    for (n = 0; n < new_j; n++)
    {
      double xValRange = 
        pSignal.GetData(pSignal.XDATA(where[n].s_stop-sclow+1)) - 
        pSignal.GetData(pSignal.XDATA(where[n].s_start-sclow+1));

      // Equal start and stop would divide by zero, so IDS_MSINT_ZERODIV is returned with the
      // earlier peaks already rescaled.
      if (where[n].s_stop == where[n].s_start)
      {
        return IDS_MSINT_ZERODIV;
      }

      double scale_factor = (userParams.scale_factor == 0 ? 1 :
      userParams.scale_factor * xValRange/1000.0/
        (where[n].s_stop - where[n].s_start));

      where[n].s_raw = Round(where[n].s_raw*scale_factor);
      where[n].s_corr = Round(where[n].s_corr*scale_factor);
    }    

    // sorting
    WhereBuffer WhereBufferTemp = new WhereBuffer(0);

    // Orders peaks by corrected area, largest first, so the cut-off loops below can stop at the
    // first peak that fails.
    sort_HeapSort(ref where,
         ref WhereBufferTemp,
         (uint)j,
         1);



    // If threshold is set, reset j to reflect # of peaks with area
    // greater than threshold

    new_j = j;

    // If no cut-off loop runs, n stays j + 1 and all j peaks are kept.
    n = (short)(j + 1);

    if (area_thresh > 0)
    {
      UInt16 actMaxRec = 0;
      double actMaxAreaFound;

      // maxArea becomes one percent of the largest area, or the scaled limit if that is larger, so
      // s_corr / maxArea is a percentage: with a largest area of 5000 and a threshold of 10, peaks
      // under 500 are cut. Thresholds of 100 or more are capped just below 100, so the largest
      // peak, at 100 when the limit is not larger, is kept.
      actMaxAreaFound = FindMaxArea(j, ref actMaxRec) / 100.0;

      maxArea  = Math.Max(actMaxAreaFound, limit);
      
      if (area_thresh >= 100)
      {
        area_thresh = 99.999;
      }

      if (limit != 0)
      {
        for (n = 1; n <= j; ++n)
        {
          if (where[n - 1].s_corr / maxArea < area_thresh)
          {
            break; // lopped off, found end
          }
        }
      }
    }
    else
    {
      // Absolute threshold (area_thresh at or below 0): peaks with corrected area below
      // -area_thresh are cut, so a threshold of 0 cuts only negative areas.
      for (n = 1; n <= j; ++n)
      {
        if (where[n - 1].s_corr < -area_thresh)
        {
          break;
        }
      }
    }


    // new_j counts the peaks before the first cut, capped at max_peaks from userParams.
    new_j = (short)(n-1);
    
    if (new_j > max_j)
    {
      new_j = max_j;
    }
    
    // the index is kept in the start field so the peaks can be sorted back

    for (n = 0; n < maxpk; n++)
    {

      where[n].s_start = where[n].s_start + n*MSINT_REKEYVAL;
    }

    // The tag has been added to every start up to maxpk, including records past new_j; the sort
    // below orders only the kept peaks, and GetPeakRetentionTimes strips the tag from those.
    WhereBuffer whereBufferT = new WhereBuffer(0);       

    // Comparison 2 puts the kept peaks in ascending apex order.
    sort_HeapSort(ref where, ref whereBufferT, (uint)new_j, 2);

    /// get final values so graphical interface can render the new values
    
    
    GetPeakRetentionTimes(pSignal, new_j, 
      userParams.peak_location == 1, iCentroidFunctionIndicator, dParam);
    
    return NO_ERROR;
  } //msintcmd (int_VCmd)
  
  //**************** mi_it ****************
  // 	manual integration between two times: calc raw, corr
  internal void mi_it(
    MSINT_PARAMS pParams,
    RTEIntegrableData pSignal,
    int timeLo,
    int timeHi,
    int lYBaselineLeft,
    int lYBaselineRight,
    Int16 ytype,
    bool checkBaseline,
    int iCentroidFunctionIndicator,
    UInt32 ulParam
    )
  {
    // Integrates one peak into where[0] between the scans picked near timeLo and timeHi. The
    // baseline uses lYBaselineLeft and lYBaselineRight when ytype is non-zero, and otherwise lies
    // flat at the lower end intensity. When checkBaseline is set and either end lies below its
    // given value, ArgumentOutOfRangeException is thrown.
    int i = 0;
    int j = 0;
    int l = 0;
    int scans;
    double amt;
    double x, y;
    double max_val = 0;
    double baselineLeft_y = 0;
    double baselineLeft_x = 0;
    double baselineRight_y = 0;
    double baselineRight_x = 0;
    double scale_factor, xValRange;

    UInt32 xvalScans = (UInt32)pSignal.GetSize();
    int base_start, base_end;

    // Finds the first scan whose x value reaches timeLo; if none does, the last scan is used, and
    // an empty signal falls back to scan 0.
    for (i = 0; i < xvalScans; i++)
    {
      y = pSignal.GetData(pSignal.XDATA(i));
      if (y >= timeLo)
      {
        break;
      }
    }

    /* end of array */
    if (i == xvalScans)
    {
      // we want a scan right at least
      i--;
    }

    if (i<0)
    {
      i = 0;
    }
    // begin backward
    SelectDataXVal(pSignal, i, timeLo, lYBaselineLeft, out base_start);

    // The timeHi search continues from the scan found for timeLo, so a timeHi that is not later
    // stops at that same scan.
    for (; i < xvalScans; i++)
    {
      y = (int)pSignal.GetData(pSignal.XDATA(i));
      if (y >= timeHi)
      {
        break;
      }
    }

    /* end of array */
    if (i == xvalScans) 
    {
      // we want a scan right at least
      i--;
    }

    if (i<0)
    {
      i = 0;
    }
    SelectDataXVal(pSignal, i, timeHi, lYBaselineRight, out base_end);
    
    
    /* check the base line */
    baselineLeft_y = pSignal.GetData(pSignal.YDATA(base_start));
    baselineRight_y = pSignal.GetData(pSignal.YDATA(base_end));

    if(
      baselineLeft_y < lYBaselineLeft ||
      baselineRight_y < lYBaselineRight
      )
    {
      if(checkBaseline)
      {
        throw new ArgumentOutOfRangeException("Illegal Manual Integration");
      }
    }

    where[0].s_start = base_start;
    where[0].s_stop = base_end;
    where[0].s_max = base_start;
    baselineLeft_y = (int)pSignal.GetData(pSignal.YDATA(base_start));
    baselineRight_y = (int)pSignal.GetData(pSignal.YDATA(base_end));
    
    where[0].s_raw = -1.0 * baselineLeft_y;

    max_val = 0.0;

    // Raw area starts at minus the integer part of the left end intensity and adds each sample
    // from base_start to base_end inclusive, so the left end is in effect not counted; the highest
    // sample and its scan become the apex.
    for (j = base_start; j <= base_end; j++)
    {
      double local_max;
      x = j;
      local_max = pSignal.GetData(pSignal.YDATA(j));
      if(local_max>max_val)
      {
          max_val = local_max;
          where[0].s_max = (int)Math.Round(x);
      }
      where[0].s_raw += local_max;
    }

    // amt, the lower end intensity, serves as both baseline levels when ytype is 0; s_corr
    // subtracts the trapezoid under the levels over the scan count, so levels 10 and 30 over 20
    // scans take off 400.
    amt = Math.Min(baselineLeft_y, baselineRight_y);
    
    l = where[0].s_stop - where[0].s_start;  // number of scans
    where[0].s_trap = ((ytype != 0) ? (lYBaselineLeft) : (amt));
    where[0].s_bl_d = ((ytype != 0) ? (lYBaselineRight) : (amt));
    
    where[0].s_corr = where[0].s_raw - ((((where[0].s_trap)
        + (where[0].s_bl_d)) / 2.0) * l);

    baselineLeft_x = (int)pSignal.GetData(pSignal.XDATA(where[0].s_start));
    baselineRight_x = (int)pSignal.GetData(pSignal.XDATA(where[0].s_stop));
    xValRange = baselineRight_x - baselineLeft_x;

    scans = where[0].s_stop - where[0].s_start;
    // A zero-width range gets a scale factor of 0, so both areas become 0 instead of dividing by
    // zero.
    if (scans == 0)
    {
        scale_factor = 0;
    }
    else
    {
        scale_factor = pParams.scale_factor == 0 ? 1 :
          pParams.scale_factor * xValRange/1000.0/scans;
    }
    

    where[0].s_raw = Round(where[0].s_raw*scale_factor);
    where[0].s_corr = Round(where[0].s_corr*scale_factor);

    // Peak height is the maximum minus the line through the two given baseline values taken at the
    // apex x value; with a zero x range nothing is subtracted.
    x = (int)pSignal.GetData(pSignal.XDATA(where[0].s_max));
    where[0].s_pkht = max_val - (xValRange == 0 ? 0 : Round(
          lYBaselineLeft 
          // slope
          +
          ((x - baselineLeft_x)/xValRange
      * (lYBaselineRight - lYBaselineLeft)
          )));

    // Turns the scan numbers into x values and optionally centroids the apex, with ulParam used as
    // the height fraction.
    GetPeakRetentionTimes(pSignal, 1, 
      pParams.peak_location == 1, iCentroidFunctionIndicator, ulParam);
  }

  //**************** SelectDataXVal ****************
  //
  // picks the scan next to the given x value, depending on the baseline point

  internal void SelectDataXVal(
    RTEIntegrableData pSignal,
    int i,
    int xBlinePoint,
    int yBlinePoint,  // doesn't need to be an int now...
    out int rsltX)
  {
    // Chooses scan i - 1 or scan i around xBlinePoint: the nearer one, unless its intensity is
    // below yBlinePoint, in which case the other, and a tie goes to scan i. Index 0 returns 0.
    // Example: x values 10 and 14 with target 11 favour scan i - 1, but an intensity of 5 there
    // against a baseline of 8 selects scan i.
    double x1,y1,x2,y2;

    // just set it to ZERO if it does not exist
    if (i == 0)
    {
      rsltX = 0;
      return;
    }

    x1 = pSignal.GetData(pSignal.XDATA( i-1));
    y1 = pSignal.GetData(pSignal.YDATA( i-1));

    x2 = pSignal.GetData(pSignal.XDATA( i));
    y2 = pSignal.GetData(pSignal.YDATA( i));

    Int16 k = -1;

    if ((x2 - xBlinePoint) > (xBlinePoint - x1))
    {
      if (y1 < yBlinePoint)
      {
        k++;
      }
  }
  else if (y2 >= yBlinePoint)
  {
    k++;
  }

  rsltX = i + k;
  }

  //end v_Select_Xvalue
}
}
