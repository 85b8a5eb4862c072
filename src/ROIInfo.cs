/*
 * Internal record for one region of interest: a name, a list of control-point arrays, the points
 * inside the region, the points that passed thresholding, and max, min and total pixel values.
 * Every point property copies on both set and get through the private setPoints and getPoints
 * helpers. As a result, callers never share arrays or elements with the stored state. A null or
 * zero-length array is stored as null and read back as null, so readers must test for null rather
 * than for Length == 0.
 */
using System.Collections.Generic;
using ROIAssistWrapper;
using System.Windows;
namespace TUPTakenCore
{
    // for internal use
    class ROIInfo
    {
        /// <summary>
        /// Each inner array is one set of control points. An empty inner array is kept as a null
        /// entry, so the list's count always matches what was set.
        /// </summary>
        List<Point[]> m_ctrlPoints = null;
        MyPoint[] m_internalPoints = null;
        MyPoint[] m_thresholdedPoints = null;
        /// <summary>
        /// The pixel statistics are stored exactly as given; nothing here derives them from the
        /// point arrays or checks that min ≤ max.
        /// </summary>
        double m_dMaxPixelVal = 0;
        double m_dMinPixelVal = 0;
        double m_dTotalPixelVal = 0;
        string m_strName = "";
        public ROIInfo()
        {

        }
        /// <summary>
        /// Goes through the property setters, so the caller's arrays are copied rather than kept.
        /// ctrlPts must not be null, because the ControlPoints setter enumerates it. Omitted
        /// statistics default to 0.
        /// </summary>
        public ROIInfo(string strName, List<Point[]> ctrlPts, MyPoint[] insiders, MyPoint[] ptsPassThresholding, double dMaxPixelVal = 0, double dMinPixelVal = 0, double dTotalPixelval = 0)
        {
            m_strName = strName;
            ControlPoints = ctrlPts;
            InternalPoints = insiders;
            ThresholdedPoints = ptsPassThresholding;
            m_dMaxPixelVal = dMaxPixelVal;
            m_dMinPixelVal = dMinPixelVal;
            m_dTotalPixelVal = dTotalPixelval;
        }

        public List<Point[]> ControlPoints
        {
            get
            {
                // Rebuilds the list on every read, so editing the returned list or its arrays
                // leaves this ROI unchanged. On a default-constructed instance m_ctrlPoints is
                // null and this foreach throws, so ControlPoints must be set before it is read.
                List<Point[]> ptLstLst = new List<Point[]>();
                foreach (Point[] ptLst in m_ctrlPoints)
                {
                    Point[] pts = getPoints(ptLst);
                    ptLstLst.Add(pts);
                }
                return ptLstLst;

            }
            set
            {
                // Replaces rather than appends: the old list is dropped and one copied entry is
                // added per input array.
                m_ctrlPoints = new List<Point[]>();
                foreach (Point[] v in value)
                {
                    Point[] tmp = null;
                    setPoints(v, ref tmp);
                    m_ctrlPoints.Add(tmp);
                }
            }
        }
        public MyPoint[] InternalPoints
        {
            get
            {
                return getPoints(m_internalPoints);
            }
            set
            {
                setPoints(value, ref m_internalPoints);
            }
        }
        public MyPoint[] ThresholdedPoints
        {
            get
            {
                return getPoints(m_thresholdedPoints);
            }
            set
            {
                setPoints(value, ref m_thresholdedPoints);
            }
        }
        public double MaxPixelVal
        {
            get
            {
                return m_dMaxPixelVal;
            }
            set
            {
                m_dMaxPixelVal = value;
            }
        }
        public double MinPixelVal
        {
            get
            {
                return m_dMinPixelVal;
            }
            set
            {
                m_dMinPixelVal = value;
            }
        }
        public double TotalPixelVal
        {
            get
            {
                return m_dTotalPixelVal;
            }
            set
            {
                m_dTotalPixelVal = value;
            }
        }
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }
        /// <summary>
        /// Writes through ref so one helper can fill whichever field is passed. Null or empty input
        /// clears that field to null.
        /// </summary>
        void setPoints(MyPoint[] src, ref MyPoint[] dst)
        {
            if (src == null || src.Length == 0)
            {
                dst = null;
                return;
            }
            dst = new MyPoint[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = new MyPoint();
                dst[i].dX = src[i].dX;
                dst[i].dY = src[i].dY;
            }
        }
        /// <summary>
        /// Returns a new array of new elements with dX and dY copied; for example, two stored
        /// points yield a fresh two-element array. Null or empty storage yields null.
        /// </summary>
        MyPoint[] getPoints(MyPoint[] src)
        {
            if (src == null || src.Length == 0)
            {
                return null;
            }
            MyPoint[] dst = new MyPoint[src.Length];
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = new MyPoint();
                dst[i].dX = src[i].dX;
                dst[i].dY = src[i].dY;
            }
            return dst;
        }
        /// <summary>
        /// Point overload of the same copy rule, used for each control-point array.
        /// </summary>
        void setPoints(Point[] src, ref Point[] dst)
        {
            if (src == null || src.Length == 0)
            {
                dst = null;
                return;
            }
            dst = new Point[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = new Point();
                dst[i].X = src[i].X;
                dst[i].Y = src[i].Y;
            }
        }
        Point[] getPoints(Point[] src)
        {
            if (src == null || src.Length == 0)
            {
                return null;
            }
            Point[] dst = new Point[src.Length];
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = new Point();
                dst[i].X = src[i].X;
                dst[i].Y = src[i].Y;
            }
            return dst;
        }
    }
}
