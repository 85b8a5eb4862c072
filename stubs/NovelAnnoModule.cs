// Stand-in for the host SDK's annotations: polygons and lines drawn on an image, with the
// point-in-polygon test that every ROI pixel sum rests on.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NovelAnnoModule
{
    public enum eAnnoType
    {
        TOOLTYPE_ANNO_POLYGON,
        TOOLTYPE_ANNO_LINE
    }

    public interface INovelAnnoControllerEvent
    {
        void OnAnnoCompleted(NovelAnnoObject anno);
        void OnAnnoUpdated(NovelAnnoObject anno);
        void OnFinishTextEdit(ref string strEditText);
        void OnFreshEdit();
        void OnLBntDbClk(NovelAnnoObject annoObject, Point pt);
        void OnNewEdit(Point ptVP);
    }

    public class NovelAnnoContainer
    {
        public List<NovelAnnoObject> AnnoObjects { get; } = new List<NovelAnnoObject>();
    }

    public class NovelAnnoObject
    {
        public object AnnoUserData { get; set; }
        public List<Point> AnnoCtrlPoints { get; set; } = new List<Point>();
        public Color AnnoColor { get; set; }
        public bool IsSelectedAnno { get; set; }
        public bool IsLockedAnno { get; set; }

        /// <summary>
        /// True for a point on the outline or inside it (even-odd rule over the control points,
        /// taken as a closed polygon).
        /// </summary>
        public bool PtInAnno(Point pt)
        {
            bool bInside = false;
            for (int i = 0, j = AnnoCtrlPoints.Count - 1; i < AnnoCtrlPoints.Count; j = i++)
            {
                Point a = AnnoCtrlPoints[i];
                Point b = AnnoCtrlPoints[j];
                double dCross = (b.X - a.X) * (pt.Y - a.Y) - (b.Y - a.Y) * (pt.X - a.X);
                if (dCross == 0 && pt.X >= Math.Min(a.X, b.X) && pt.X <= Math.Max(a.X, b.X)
                    && pt.Y >= Math.Min(a.Y, b.Y) && pt.Y <= Math.Max(a.Y, b.Y))
                {
                    return true;
                }
                if ((a.Y > pt.Y) != (b.Y > pt.Y) && pt.X < (b.X - a.X) * (pt.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    bInside = !bInside;
                }
            }
            return bInside;
        }
    }
}
