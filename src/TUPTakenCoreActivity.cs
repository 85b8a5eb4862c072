/*
 * Defines a three-step thyroid-uptake activity on the NovelGeneralActivity framework, running the
 * view-image, add-ROI and calculate steps in that order. Init builds the control panel and a Core
 * display widget linked back to this activity. DataProcessingStep dispatches on the current step
 * index and tells the widget which panel to update. It calls Suspend after steps 0 and 1 but not
 * after step 2. Custom panel commands are forwarded to the widget as panel IDs.
 */
using NovelGeneralActivity;
using NovelImageObjectNS;
using NovelUILib;
using NovelProtocolInterface;
namespace TUPTakenCore
{
    public class TUPTakenCoreActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        public override string ActivityName { get { return "TUPTakenCoreActivity"; } }

        /// <summary>
        /// The setter ignores its value; m_insts changes only in step 0.
        /// </summary>
        public NovelInstance[] Insts { set { } get { return m_insts; } }


        /// <summary>
        /// Starts as an empty four-slot array. Step 0 replaces it with the input's DataBody, or
        /// with null when DataBody is not a NovelInstance[].
        /// </summary>
        NovelInstance[] m_insts = new NovelInstance[4];

        public TUPTakenCoreActivity()
        {
            this.ActivityDisplayName = "甲状腺摄取处理";
            this._activityProcessingStep.Add(new ActivityProcessingStep(CoreActivityDefine.ViewImage));
            this._activityProcessingStep.Add(new ActivityProcessingStep(CoreActivityDefine.AddRoiImage));
            this._activityProcessingStep.Add(new ActivityProcessingStep(CoreActivityDefine.CalculateWork));
        }

        override public int Init()
        {
            // The panel and widget are created only when the base Init returns 0; any other code
            // is passed back unchanged.
            int nRet = base.Init();
            if (nRet == 0)
            {
                _ActivityPanel = new NovelCustomControlPanel(this, this.CustomPanelCommands);
                this._ActivityDisplayWidget = new Core();
                this._ActivityDisplayWidget.Activity = this;
            }
            return nRet;
        }
        protected override int DataProcessingStep()
        {
            switch (this._currentProcessingStepIndex)
            {
                case 0:
                    // Without an input pipe that has a data source, m_insts keeps its previous
                    // value, no image update is sent, and the step still suspends.
                    if (base.Inputers.Count > 0 && ((INovelActivityDataPipesInterface)base.Inputers[0]).DataSource != null)
                    {
                        m_insts = ((INovelActivityDataPipesInterface)base.Inputers[0]).DataSource.DataBody as  NovelInstance[];
                        if (m_insts != null)
                        {
                            base.ActivityDisplayWidget.UpdatePanel(CoreActivityDefine.UpdateImage);
                        }
                    }
                    this.Suspend();
                    break;
                case 1:
                    base.ActivityDisplayWidget.UpdatePanel(CoreActivityDefine.AddRoiImage);
                    this.Suspend();
                    break;
                case 2:
                    base.ActivityDisplayWidget.UpdatePanel(CoreActivityDefine.CalculateWork);
                    break;
            }
            return base.DataProcessingStep();
        }
        //通过给_activityProcessingStep添加多个ActivityProcessingStep，并且实现此函数，来处理多个步骤。

        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // The command ID is passed straight through as the panel ID, and 0 is returned
            // whatever the widget does.
            base.ActivityDisplayWidget.UpdatePanel(strCommandID);
            return 0;
        }
    }
}
