// Stand-in for the host SDK's activity protocol: the activity, its display widget and the data
// pipes that hand one activity's output to the next.
using System.Collections.Generic;

namespace NovelProtocolInterface
{
    /// <summary>
    /// What the host drives: Init once, connect the input pipes, show the widget, then Run from
    /// the current step each time the user goes on.
    /// </summary>
    public interface INovelActivity
    {
        int Init();
        int Run();
        List<object> Inputers { get; }
        INovelActivityDisplayWidget ActivityDisplayWidget { get; }
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        string Title { get; set; }
        void Show(bool bShow);
        void UpdatePanel(string updateContent);
    }

    public interface INovelActivityDataPipesInterface
    {
        NovelActivityData DataSource { get; }
    }

    public class NovelActivityData
    {
        public object DataBody { get; set; }
    }

    public class NovelActivityDataPipe : INovelActivityDataPipesInterface
    {
        public NovelActivityData DataSource { get; set; }
    }
}
