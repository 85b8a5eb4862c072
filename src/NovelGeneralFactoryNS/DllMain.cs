/*
 * Factory entry point that returns a new NovelGFCreator, typed as INovelGeneralCreator, on every
 * call.
 */
using NovelGeneralCreatorNS;
using TUPTakenCore;

namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        /// <summary>
        /// 创建具体的算法
        /// </summary>
        /// <returns></returns>
        public INovelGeneralCreator CreateGFCreator()
        {
            return new NovelGFCreator();
        }
    }
}
