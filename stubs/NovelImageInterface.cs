// Stand-in for the host SDK's drawing interfaces: a drawing window and the controller that puts
// an image and its annotations on it.
using System.Windows;
using NovelImageObjectNS;

namespace NovelImageInterface
{
    public enum eMOUSETOOLTYPE
    {
        TOOLTYPE_NULL,
        TOOLTYPE_ANNO_POLYGON,
        TOOLTYPE_ANNO_LINE
    }

    public interface INovelGeneralDrawingWnd
    {
        Rect DrawingWndRect { get; }
        void InvalidateDrawingWnd();
        void MoveDrawingWnd(double x, double y, double width, double height);
    }

    public interface INovelGeneralDrawingController
    {
        eMOUSETOOLTYPE LButtonTool { get; set; }
        void SetDrawingObject(NovelInstance inst);
    }
}
