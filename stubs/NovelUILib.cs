// Stand-in for the host SDK's panel of command buttons; the host program draws it, so here it
// only keeps what it is given.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelUILib
{
    public class NovelCustomControlPanel
    {
        public NovelCustomControlPanel(INovelActivity activity, List<string> commands)
        {
            Activity = activity;
            Commands = commands;
        }
        public INovelActivity Activity { get; }
        public List<string> Commands { get; }
    }
}
