// Stand-in for the host SDK's creator interface: the host asks a plug-in's DllMain for one and
// creates the plug-in's classes through it by name.
namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClassName);
    }
}
