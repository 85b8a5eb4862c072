/*
 * Holds an optionally named 2-D segment between two WPF points and reports its Euclidean length.
 * Both ends start at (0,0) unless the constructor or the setters supply them, and the name starts
 * empty. Point is a value type, so callers get copies and can change the segment only through the
 * From and To setters.
 */
using System;
using System.Linq;
using System.Windows;

namespace TUPTakenCore
{
    class LineSeg
    {
        private Point m_ptFrom = new Point(0, 0);
        private Point m_ptTo = new Point(0, 0);
        private string m_strName = "";
        public LineSeg(Point from, Point to)
        {
            m_ptFrom = new Point(from.X, from.Y);
            m_ptTo = new Point(to.X, to.Y);
        }
        public LineSeg() { }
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
        public Point From
        {
            set
            {
                m_ptFrom = new Point(value.X, value.Y);
            }
            get
            {
                return new Point(m_ptFrom.X, m_ptFrom.Y);
            }
        }
        public Point To
        {
            set
            {
                m_ptTo = new Point(value.X, value.Y);
            }
            get
            {
                return new Point(m_ptTo.X, m_ptTo.Y);
            }
        }
        public double Length
        {
            get
            {
                // For example, from (0,0) to (3,4) gives sqrt(9 + 16) = 5, and a
                // default-constructed segment has length 0.
                return Math.Sqrt(Math.Pow(m_ptFrom.X - m_ptTo.X, 2) + Math.Pow(m_ptFrom.Y - m_ptTo.Y, 2));
            }
        }
    }
}
