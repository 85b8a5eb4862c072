// Stand-in for the host SDK's activity base class. Steps run as the host runs them: Run goes on
// from the current step until a step suspends or the last step is done.
using System.Collections.Generic;
using NovelProtocolInterface;
using NovelUILib;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string strName)
        {
            Name = strName;
        }
        public string Name { get; }
    }

    public class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;
        protected NovelCustomControlPanel _ActivityPanel = null;
        private bool m_bSuspended = false;

        public virtual string ActivityName { get { return "NovelGeneralActivity"; } }
        public string ActivityDisplayName { get; set; }
        public List<string> CustomPanelCommands { get; } = new List<string>();
        public List<object> Inputers { get; } = new List<object>();
        public INovelActivityDisplayWidget ActivityDisplayWidget
        {
            get { return _ActivityDisplayWidget; }
            set { _ActivityDisplayWidget = value; }
        }

        /// <summary>
        /// 0 means ready.
        /// </summary>
        public virtual int Init()
        {
            return 0;
        }

        /// <summary>
        /// Runs the steps from the current one; a step that called Suspend ends the run, and the
        /// next call goes on from the step after it, or from where Restart or RestartStep put it.
        /// </summary>
        public int Run()
        {
            m_bSuspended = false;
            int nRet = 0;
            while (nRet == 0 && !m_bSuspended && _currentProcessingStepIndex < _activityProcessingStep.Count)
            {
                nRet = DataProcessingStep();
            }
            return nRet;
        }

        /// <summary>
        /// Moves on to the next step.
        /// </summary>
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        public void Suspend()
        {
            m_bSuspended = true;
        }

        /// <summary>
        /// The next Run starts again from the first step.
        /// </summary>
        public void Restart()
        {
            _currentProcessingStepIndex = 0;
        }

        /// <summary>
        /// Goes back to step nStep as it stands once it has run and waits: the next Run goes on
        /// from the step after it. (The plug-in calls RestartStep(0) while its view step loads the
        /// image, and when a later step fails so that the user can mend and go on.)
        /// </summary>
        public void RestartStep(int nStep)
        {
            _currentProcessingStepIndex = nStep + 1;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }
    }
}
