/*
 * Builds objects by class name, answering only for the name "TUPTakenCoreActivity".
 */
using NovelGeneralCreatorNS;

namespace TUPTakenCore
{
    /// <summary>
    /// Novel一般 物件建構器
    /// </summary>
    public class NovelGFCreator : INovelGeneralCreator
    {
        /// <summary>
        /// Each name listed here needs a matching case in CreateObject.
        /// </summary>
        private string[] SupportClassNames = new string[]{
            "TUPTakenCoreActivity",
        };

        public string[] GFClassList
        {
            get { return SupportClassNames; }
            // Assigned values are discarded, so the list stays fixed.
            set
            {
            }
        }

        public object CreateObject(string strClassName)
        {
            object objReturn = null;
            switch (strClassName)
            {
            case "TUPTakenCoreActivity":
                objReturn = new TUPTakenCoreActivity();
                break;
            }
            // Any name without a case, including null, yields null.
            return objReturn;
        }
    }
}
