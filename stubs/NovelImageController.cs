// Stand-in for the host's image viewer, a renderer that is not rebuilt here: the drawing window
// keeps the rectangle it is moved to and draws nothing; the controller keeps the tool and the
// image it is given, and its annotation controller adds annotations to that image.
using System.Linq;
using System.Windows;
using NovelAnnoModule;
using NovelImageInterface;
using NovelImageObjectNS;

namespace NovelImageControllerNS
{
    public class NovelDrawingWnd : INovelGeneralDrawingWnd
    {
        public Rect DrawingWndRect { get; private set; } = Rect.Empty;

        public void InvalidateDrawingWnd()
        {
        }

        public void MoveDrawingWnd(double x, double y, double width, double height)
        {
            DrawingWndRect = new Rect(x, y, width, height);
        }
    }

    public class NovelImageController : INovelGeneralDrawingController
    {
        private INovelGeneralDrawingWnd m_drawingWnd = null;
        private NovelInstance m_curImage = null;

        public NovelImageController(INovelGeneralDrawingWnd drawingWnd)
        {
            m_drawingWnd = drawingWnd;
            AnnoController = new NovelAnnoController(this);
        }

        public eMOUSETOOLTYPE LButtonTool { get; set; } = eMOUSETOOLTYPE.TOOLTYPE_NULL;
        public NovelAnnoController AnnoController { get; }

        public void SetDrawingObject(NovelInstance inst)
        {
            m_curImage = inst;
            m_drawingWnd.InvalidateDrawingWnd();
        }

        public NovelInstance GetCurrentImage()
        {
            return m_curImage;
        }
    }

    public class NovelAnnoController
    {
        private NovelImageController m_controller = null;

        public NovelAnnoController(NovelImageController controller)
        {
            m_controller = controller;
        }

        /// <summary>
        /// The drawing tool reports each annotation the user completes or edits here.
        /// </summary>
        public INovelAnnoControllerEvent AnnoControllerEvent { get; set; }

        public NovelAnnoObject AddAnnoObject(eAnnoType type, Point[] ctrlPoints)
        {
            NovelAnnoObject anno = new NovelAnnoObject() { AnnoCtrlPoints = ctrlPoints.ToList() };
            m_controller.GetCurrentImage().AnnoContainer.AnnoObjects.Add(anno);
            return anno;
        }
    }
}
