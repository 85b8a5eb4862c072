using System.Collections.Generic;
using NovelGeneralActivity;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelProtocolInterface;
using TUPTakenCore;
using Xunit;

namespace TUPTakenCore.Tests
{
    /// <summary>
    /// Records what the activity hands to its panel; Core itself is WPF and is not loaded here.
    /// </summary>
    class RecordingWidget : INovelActivityDisplayWidget
    {
        /// <summary>
        /// The activity's calls to the panel are recorded here in order, so the tests can check
        /// which steps ran.
        /// </summary>
        public List<string> Updates = new List<string>();
        public INovelActivity Activity { get; set; }
        public string Title { get; set; }
        public void Show(bool bShow) { }
        public void UpdatePanel(string updateContent) { Updates.Add(updateContent); }
    }

    /// <summary>
    /// Adds a fourth step after the plug-in's three, to see whether the run reaches it.
    /// </summary>
    class ActivityWithProbeStep : TUPTakenCoreActivity
    {
        public List<int> StepsRun = new List<int>();
        public ActivityWithProbeStep()
        {
            // The extra step comes after the three added by the base constructor, so its index is
            // 3.
            _activityProcessingStep.Add(new ActivityProcessingStep("probe"));
        }
        protected override int DataProcessingStep()
        {
            // The index is logged each time the base step runs, so the test can show one Run going
            // through more than one step.
            StepsRun.Add(_currentProcessingStepIndex);
            return base.DataProcessingStep();
        }
    }

    public class ActivityTests
    {
        static TUPTakenCoreActivity CreateThroughHost(object dataBody, RecordingWidget widget)
        {
            var creator = new DllMain().CreateGFCreator();
            Assert.Contains("TUPTakenCoreActivity", creator.GFClassList);
            var activity = (TUPTakenCoreActivity)creator.CreateObject("TUPTakenCoreActivity");
            activity.ActivityDisplayWidget = widget;
            if (dataBody != null)
            {
                activity.Inputers.Add(new NovelActivityDataPipe() { DataSource = new NovelActivityData() { DataBody = dataBody } });
            }
            return activity;
        }

        [Fact]
        public void HostRunsTheThreeStepsWaitingAfterViewAndRoi()
        {
            var widget = new RecordingWidget();
            var insts = new NovelInstance[4];
            var activity = CreateThroughHost(insts, widget);

            // The first Run does the view step and then stops, so the panel gets only
            // "Update_Image".
            activity.Run();
            Assert.Equal(new[] { "Update_Image" }, widget.Updates);
            Assert.Same(insts, activity.Insts);

            activity.Run();
            Assert.Equal(new[] { "Update_Image", "AddRoi_Image" }, widget.Updates);

            // There is no fourth step.
            activity.Run();
            activity.Run();
            Assert.Equal(new[] { "Update_Image", "AddRoi_Image", "Calcute_ThyroidUptake" }, widget.Updates);
        }

        [Fact]
        public void CreatorGivesNullForUnknownName()
        {
            var creator = new DllMain().CreateGFCreator();
            // Names are matched with case, so the all-lowercase name gives null, just as null
            // does.
            Assert.Null(creator.CreateObject("tuptakencoreactivity"));
            Assert.Null(creator.CreateObject(null));
        }

        [Fact]
        public void ViewStepWithoutImagesLeavesPanelAloneAndWaits()
        {
            var noPipe = new RecordingWidget();
            CreateThroughHost(null, noPipe).Run();
            Assert.Empty(noPipe.Updates);

            var wrongData = new RecordingWidget();
            // The data body here is a string, not an image array, so the view step leaves Insts
            // null.
            var activity = CreateThroughHost("not images", wrongData);
            activity.Run();
            Assert.Empty(wrongData.Updates);
            Assert.Null(activity.Insts);

            // Even without images the view step waits, so the next Run goes on to the ROI step.
            activity.Run();
            Assert.Equal(new[] { "AddRoi_Image" }, wrongData.Updates);
        }

        [Fact]
        public void CalculationStepGoesOnWithoutWaiting()
        {
            var activity = new ActivityWithProbeStep() { ActivityDisplayWidget = new RecordingWidget() };
            activity.Run();
            activity.Run();
            Assert.Equal(new[] { 0, 1 }, activity.StepsRun);
            // The calculation step does not wait, so this Run goes through steps 2 and 3.
            activity.Run();
            Assert.Equal(new[] { 0, 1, 2, 3 }, activity.StepsRun);
        }

        [Fact]
        public void CustomPanelCommandGoesToPanel()
        {
            var widget = new RecordingWidget();
            var activity = CreateThroughHost(null, widget);
            // The command returns 0 and reaches the panel unchanged, even with no input pipe.
            Assert.Equal(0, activity.OnCustomPanelCommand("Calcute_ThyroidUptake", null));
            Assert.Equal(new[] { "Calcute_ThyroidUptake" }, widget.Updates);
        }
    }
}
