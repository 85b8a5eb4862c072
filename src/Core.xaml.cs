/*
 * Runs a thyroid uptake workflow inside a WPF control. It loads four nuclear-medicine images: the
 * main thyroid image (m_instAnt), a full syringe, an empty syringe and an injection site. The left
 * and right lobe, background and axis annotations on the main image are drawn by hand or derived
 * automatically, then turned into uptake, size and weight result rows. The hosting activity calls
 * UpdatePanel with three step codes in turn (load images, check ROIs, calculate); each step runs
 * on the dispatcher and restarts a step when it fails. Annotations are tied to the ROIInfo and
 * LineSeg fields only through their AnnoUserData label strings, which match the names set in Init.
 * Edits set UpdateUPTaken and UpdateWeight on the shared SettingParams, so CalculateWork
 * recomputes only stale result rows, and a successful calculation sets bCalculateOK, which blocks
 * the settings handler and tab-switch regeneration until Init runs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NovelImageInterface;
using NovelImageControllerNS;
using NovelImageObjectNS;
using NovelAnnoModule;
using NovelProtocolInterface;
using OpenCvSharp;
using System.Runtime.CompilerServices;

namespace TUPTakenCore
{
    /// <summary>
    /// Core.xaml 的交互逻辑
    /// </summary>
    public partial class Core : UserControl,INovelActivityDisplayWidget, INovelAnnoControllerEvent
    {
        /// <summary>
        /// Holds settings and measured inputs and serves as the DataContext for the XAML bindings;
        /// its Update* flags record which result sections or generated ROIs are stale.
        /// </summary>
        private SettingParams m_settingParams = null;

        /// <summary>
        /// Each drawing window is paired with the controller built on it in the constructor; in
        /// this code only the m_instAnt pair carries annotations, while the other three pairs just
        /// display their images.
        /// </summary>
        private INovelGeneralDrawingWnd m_wnd4Ant = null;
        private INovelGeneralDrawingController m_ctrl4Ant = null;

        private INovelGeneralDrawingWnd m_wnd4Full = null;
        private INovelGeneralDrawingController m_ctrl4Full = null;

        private INovelGeneralDrawingWnd m_wnd4Empty = null;
        private INovelGeneralDrawingController m_ctrl4Empty = null;

        private INovelGeneralDrawingWnd m_wnd4InjectionSite = null;
        private INovelGeneralDrawingController m_ctrl4InjectionSite = null;


        /// <summary>
        /// Set by LoadImage from the first four entries of the activity's instance array, in this
        /// order.
        /// </summary>
        NovelInstance m_instAnt = null;
        NovelInstance m_instFull = null;
        NovelInstance m_instEmpty = null;
        NovelInstance m_instInjectionSite = null;
        /// <summary>
        /// Injected reference activity that uptake is divided by; one of the calcInjectionActivity
        /// methods computes it just before the uptake rows, and it keeps its last value when
        /// neither source is selected.
        /// </summary>
        private double m_dStdInjectionActivity = 0;

        /// <summary>
        /// Label of the selected radio button; OnAnnoCompleted gives it to the next finished
        /// annotation and uses it to pick the target field.
        /// </summary>
        private string m_strCheckedROIBtnName = "";
        /// <summary>
        /// Left-lobe state: the lobe and background regions plus the two axes that feed size and
        /// weight.
        /// </summary>
        private ROIInfo m_leftRoi = null;
        private ROIInfo m_leftBkRoi = null;
        private LineSeg m_leftShortAxis = null;
        private LineSeg m_leftLongAxis = null;

        private ROIInfo m_rightRoi = null;
        private ROIInfo m_rightBkRoi = null;
        private LineSeg m_rightShortAxis = null;
        private LineSeg m_rightLongAxis = null;

        /// <summary>
        /// bDrawRoi turns true once DrawRoi succeeds, which lets resize and tab changes regenerate
        /// automatic ROIs; bCalculateOK turns true after a successful calculation and then blocks
        /// tab-change regeneration and the settings handler.
        /// </summary>
        private bool bDrawRoi = false;
        private bool bCalculateOK = false;

        /// <summary>
        /// Cached from Activity on each UpdatePanel call so the settings handler can restart a
        /// step.
        /// </summary>
        private TUPTakenCoreActivity coreActivity = null;

        public Core()
        {
            InitializeComponent();

            m_settingParams = new SettingParams();
            // Changes made through the bound controls reach onSettingPropertyChanged, which reacts
            // to the ROI mode switches.
            m_settingParams.PropertyChanged += onSettingPropertyChanged;
            this.DataContext = m_settingParams;

            // One window/controller pair per image; the controller draws into the window it is
            // given.
            m_wnd4Ant = new NovelDrawingWnd();
            m_ctrl4Ant = new NovelImageController(m_wnd4Ant);
            m_wnd4Full = new NovelDrawingWnd();
            m_ctrl4Full = new NovelImageController(m_wnd4Full);
            m_wnd4Empty = new NovelDrawingWnd();
            m_ctrl4Empty = new NovelImageController(m_wnd4Empty);
            m_wnd4InjectionSite = new NovelDrawingWnd();
            m_ctrl4InjectionSite = new NovelImageController(m_wnd4InjectionSite);

            Init();
        }

        /// <summary>
        /// Resets per-study state: fresh ROI and axis objects, their label names and both workflow
        /// flags. These names are the AnnoUserData labels that every lookup in this class matches
        /// against, and onRadioButtonClicked compares them to the radio button content, so the
        /// button content and these names must stay equal.
        /// </summary>
        private void Init()
        {
            m_dStdInjectionActivity = 0;
            m_strCheckedROIBtnName = "";

            m_leftRoi = new ROIInfo();
            m_leftBkRoi = new ROIInfo();
            m_leftShortAxis = new LineSeg();
            m_leftLongAxis = new LineSeg();

            m_rightRoi = new ROIInfo();
            m_rightBkRoi = new ROIInfo();
            m_rightShortAxis = new LineSeg();
            m_rightLongAxis = new LineSeg();

            m_leftRoi.Name = "Thyroid L";
            m_leftBkRoi.Name = "Thyroid L Background";
            m_leftShortAxis.Name = "Thyroid L ShortAxis";
            m_leftLongAxis.Name = "Thyroid L LongAxis";

            m_rightRoi.Name = "Thyroid R";
            m_rightBkRoi.Name = "Thyroid R Background";
            m_rightShortAxis.Name = "Thyroid R ShortAxis";
            m_rightLongAxis.Name = "Thyroid R LongAxis";

            // Clearing bCalculateOK here is what lifts the post-calculation block; since
            // onSettingPropertyChanged returns early while it is set, in practice this happens
            // through LoadImage.
            bDrawRoi = false;
            bCalculateOK = false;
        }

        /// <summary>
        /// Reacts to the three ROI mode switches on the settings. After a successful calculation it
        /// ignores every change, so switching modes no longer touches annotations or results.
        /// </summary>
        private void onSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(this.bCalculateOK) return;

            if(e.PropertyName == "AutoROI") //自动ROI
            {
                // Turning automatic ROI on unchecks the six lobe and axis buttons; turning it off
                // changes nothing here.
                if (m_settingParams.AutoROI)
                {
                    this.ThyroidL.IsChecked = false;
                    this.ThyroidLLongAxis.IsChecked = false;
                    this.ThyroidLShortAxis.IsChecked = false;
                    this.ThyroidR.IsChecked = false;
                    this.ThyroidRLongAxis.IsChecked = false;
                    this.ThyroidRShortAxis.IsChecked = false;
                }
            }
            else if(e.PropertyName == "AutoBKROI") //自动本底ROI
            {
                if (m_settingParams.AutoBKROI)
                {
                    this.ThyroidLBackground.IsChecked = false;
                    this.ThyroidRBackground.IsChecked = false;
                }
                else
                {
                    // Turning automatic background off removes the background polygons of both
                    // sides by label. They are gathered into a second list first, because removing
                    // from a List while enumerating it with foreach throws.
                    List<NovelAnnoObject> curAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
                    List<NovelAnnoObject> bkAnnoes = new List<NovelAnnoObject>();
                    foreach (var annoObj in curAnnoes)
                    {
                        if ((annoObj.AnnoUserData as string) == m_leftBkRoi.Name || (annoObj.AnnoUserData as string) == m_rightBkRoi.Name)
                        {
                            bkAnnoes.Add(annoObj);
                        }
                    }

                    foreach (var a in bkAnnoes)
                    {
                        curAnnoes.Remove(a);
                    }

                    // The annotation list was changed directly rather than through the controller,
                    // so the window is repainted by hand.
                    this.m_wnd4Ant.InvalidateDrawingWnd();
                }
            }
            else if(e.PropertyName == "ManualROI") //手动ROI设置
            {
                // Any ManualROI change, to either value, resets all ROI state, clears every
                // annotation and the result table, and restarts the activity from step 0 so the
                // ROI step runs again.
                Init();
                (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects.Clear();
                this.calcedResults.ItemsSource = null;
                this.m_wnd4Ant.InvalidateDrawingWnd();
                this.coreActivity?.RestartStep(0);
            }
        }

        /// <summary>
        /// Assigned by the host; UpdatePanel uses it only when it is a TUPTakenCoreActivity.
        /// </summary>
        public INovelActivity Activity { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Called by the annotation controller when a manual drawing finishes; onRadioButtonClicked
        /// attaches this control as the event sink, and CalculateWork and OnDisableROIDrawing
        /// detach it. Earlier annotations with the selected label are removed before the new one is
        /// labelled, because labelling first would make removeAnnoesByName delete the new one too;
        /// so finishing a drawing replaces every earlier annotation with that label.
        /// </summary>
        public void OnAnnoCompleted(NovelAnnoObject anno)
        {
            removeAnnoesByName(this.m_strCheckedROIBtnName);
            anno.AnnoUserData = this.m_strCheckedROIBtnName;

            switch (this.m_strCheckedROIBtnName)
            {
                // Lobe polygons refresh their pixel statistics at once. With automatic background
                // the companion background is then regenerated from the new thresholded pixels,
                // which is why collectPixelsInROI must come first.
                case "Thyroid R":
                    this.m_rightRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    collectPixelsInROI(m_rightRoi);
                    if (m_settingParams.AutoBKROI)
                    {
                        autoGenBKROI(m_rightRoi);
                    }
                    // Colours follow the scheme autoGenROI uses: lobes red, backgrounds yellow,
                    // short axes blue, long axes cyan.
                    if (anno.AnnoColor != Colors.Red) anno.AnnoColor = Colors.Red;
                    break;
                case "Thyroid R Background":
                    this.m_rightBkRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    if (anno.AnnoColor != Colors.Yellow) anno.AnnoColor = Colors.Yellow;
                    break;
                case "Thyroid L":
                    this.m_leftRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    collectPixelsInROI(m_leftRoi);
                    if (m_settingParams.AutoBKROI)
                    {
                        autoGenBKROI(m_leftRoi);
                    }
                    if (anno.AnnoColor != Colors.Red) anno.AnnoColor = Colors.Red;
                    break;
                case "Thyroid L Background":
                    this.m_leftBkRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    if (anno.AnnoColor != Colors.Yellow) anno.AnnoColor = Colors.Yellow;
                    break;
                // Axis lines take the first two control points as their ends.
                case "Thyroid R ShortAxis":
                    this.m_rightShortAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_rightShortAxis.To = anno.AnnoCtrlPoints[1];
                    if (anno.AnnoColor != Colors.Blue) anno.AnnoColor = Colors.Blue;
                    break;
                case "Thyroid R LongAxis":
                    this.m_rightLongAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_rightLongAxis.To = anno.AnnoCtrlPoints[1];
                    if (anno.AnnoColor != Colors.Cyan) anno.AnnoColor = Colors.Cyan;
                    break;
                case "Thyroid L ShortAxis":
                    this.m_leftShortAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_leftShortAxis.To = anno.AnnoCtrlPoints[1];
                    if (anno.AnnoColor != Colors.Blue) anno.AnnoColor = Colors.Blue;
                    break;
                case "Thyroid L LongAxis":
                    this.m_leftLongAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_leftLongAxis.To = anno.AnnoCtrlPoints[1];
                    if (anno.AnnoColor != Colors.Cyan) anno.AnnoColor = Colors.Cyan;
                    break;
                // An unknown label returns without marking results stale, although the annotation
                // already carries that label.
                default:
                    return;
            }

            // Both result sections are marked stale so the next CalculateWork recomputes them
            // instead of reusing table rows.
            this.m_settingParams.UpdateUPTaken = true;
            this.m_settingParams.UpdateWeight = true;
        }

        /// <summary>
        /// Called by the annotation controller for an existing annotation. It finds the target by
        /// the stored label rather than by the selected button, and it leaves colours alone. Unlike
        /// OnAnnoCompleted it has no default branch, so a change to an unlabelled annotation still
        /// marks both result sections stale.
        /// </summary>
        public void OnAnnoUpdated(NovelAnnoObject anno)
        {
            switch (anno.AnnoUserData as string)
            {
                case "Thyroid R":
                    this.m_rightRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    collectPixelsInROI(m_rightRoi);
                    if (m_settingParams.AutoBKROI)
                    {
                        autoGenBKROI(m_rightRoi);
                    }
                    break;
                case "Thyroid R Background":
                    this.m_rightBkRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    break;
                case "Thyroid L":
                    this.m_leftRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    collectPixelsInROI(m_leftRoi);
                    if (m_settingParams.AutoBKROI)
                    {
                        autoGenBKROI(m_leftRoi);
                    }
                    break;
                case "Thyroid L Background":
                    this.m_leftBkRoi.ControlPoints = new List<System.Windows.Point[]>() { anno.AnnoCtrlPoints.ToArray() };
                    break;
                case "Thyroid R ShortAxis":
                    this.m_rightShortAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_rightShortAxis.To = anno.AnnoCtrlPoints[1];
                    break;
                case "Thyroid R LongAxis":
                    this.m_rightLongAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_rightLongAxis.To = anno.AnnoCtrlPoints[1];
                    break;
                case "Thyroid L ShortAxis":
                    this.m_leftShortAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_leftShortAxis.To = anno.AnnoCtrlPoints[1];
                    break;
                case "Thyroid L LongAxis":
                    this.m_leftLongAxis.From = anno.AnnoCtrlPoints[0];
                    this.m_leftLongAxis.To = anno.AnnoCtrlPoints[1];
                    break;
            }

            this.m_settingParams.UpdateUPTaken = true;
            this.m_settingParams.UpdateWeight = true;
        }

        /// <summary>
        /// The remaining controller callbacks need no action in this control.
        /// </summary>
        void INovelAnnoControllerEvent.OnFinishTextEdit(ref string strEditText)
        {
        }

        void INovelAnnoControllerEvent.OnFreshEdit()
        {
        }

        void INovelAnnoControllerEvent.OnLBntDbClk(NovelAnnoObject annoObject, System.Windows.Point pt)
        {
        }

        void INovelAnnoControllerEvent.OnNewEdit(System.Windows.Point ptVP)
        {
        }

        /// <summary>
        /// Off the UI thread the visibility change is queued with BeginInvoke and takes effect
        /// after this call returns. Hidden keeps the control's layout space, unlike Collapsed.
        /// </summary>
        void INovelActivityDisplayWidget.Show(bool bShow)
        {
            if (!Thread.CurrentThread.Equals(this.Dispatcher.Thread))
            {
                if (bShow)
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = Visibility.Visible; }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = Visibility.Hidden; }));
                }
            }
            else
            {
                if (bShow)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
        }
        private delegate void ShowDelegate();

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selections in nested selectors also
        /// arrive here; their OriginalSource is not a TabControl, the header resolves to null, and
        /// the switch falls to the default return.
        /// </summary>
        private void onPageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tab = e.OriginalSource as TabControl;
            var item = tab?.SelectedItem as TabItem;
            var strTabItemName = item?.Header as string;
            switch (strTabItemName)
            {
                case "设置":
                    return;
                case "甲状腺摄取":
                    // While the drawing window has no usable size (below one unit or NaN) nothing
                    // is regenerated. Otherwise, pending automatic ROIs are rebuilt once DrawRoi
                    // has succeeded and until a calculation is done.
                    if (m_wnd4Ant.DrawingWndRect.Height < 1 || m_wnd4Ant.DrawingWndRect.Width < 1 || double.IsNaN(m_wnd4Ant.DrawingWndRect.Height) || double.IsNaN(m_wnd4Ant.DrawingWndRect.Width))
                    {

                    }
                    else if(this.bDrawRoi && !this.bCalculateOK)
                    {
                        // Lobes come before backgrounds because each background is seeded from its
                        // lobe's thresholded pixels. Each Update flag is cleared whatever the
                        // generator returns, so the work is not repeated on the next tab switch.
                        if (m_settingParams.AutoROI && m_settingParams.UpdateROI)
                        {
                            this.autoGenROI();
                            m_settingParams.UpdateROI = false;

                        }

                        if (m_settingParams.AutoBKROI && m_settingParams.UpdateBKROI)
                        {
                            this.autoGenBKROI(this.m_leftRoi);
                            this.autoGenBKROI(this.m_rightRoi);
                            m_settingParams.UpdateBKROI = false;
                        }
                        
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Step entry point for the hosting activity. Each step is queued on the dispatcher at
        /// Background priority, so it runs on the UI thread after pending input and rendering work,
        /// and this method returns before it does. Nothing happens when Activity is not a
        /// TUPTakenCoreActivity or has no instances.
        /// </summary>
        void INovelActivityDisplayWidget.UpdatePanel(string updateContent)
        {
            coreActivity = Activity as TUPTakenCoreActivity;
            if (coreActivity == null || coreActivity.Insts == null)
            {
                return;
            }

            switch (updateContent)
            {
                // A failed load restarts the whole activity.
                case CoreActivityDefine.UpdateImage:
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!LoadImage(coreActivity.Insts))
                        {
                            coreActivity.Restart();
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    break;

                // A failed ROI check restarts from step 0; success enables regeneration on resize
                // and tab change.
                case CoreActivityDefine.AddRoiImage:
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!this.DrawRoi())
                        {
                            coreActivity.RestartStep(0);
                        }
                        else
                        {
                            this.bDrawRoi = true;
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    break;

                // A failed calculation restarts from step 1. Success sets bCalculateOK, clears the
                // mouse tool, detaches the annotation callbacks and checks the disable button to
                // match that state.
                case CoreActivityDefine.CalculateWork:
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!CalculateWork())
                        {
                            coreActivity.RestartStep(1);
                        }
                        else
                        {
                            this.bCalculateOK = true;
                            this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_NULL;
                            (this.m_ctrl4Ant as NovelImageController).AnnoController.AnnoControllerEvent = null;
                            this.btnDisableROIDrawing.IsChecked = true;
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    break;
            }
        }

        /// <summary>
        /// Resets all state and annotations, then validates and adopts the four instances. It fills
        /// patient, isotope, syringe and timing fields in the settings and hands each image to its
        /// controller. The array is read by position: main image, full syringe, empty syringe,
        /// injection site; later entries may be null and are handled below. Returns false only when
        /// the first image is missing or is not a static NM image.
        /// </summary>
        private bool LoadImage(NovelInstance[] arrInstance)
        {
            Init();
            m_settingParams?.Init();
            (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects.Clear();
            this.calcedResults.ItemsSource = null;

            // Modality must be NM and the third ImageType value must be STATIC; only the first
            // image is checked.
            if (arrInstance[0] == null || arrInstance[0].DcmFileObj.Modality != "NM" || arrInstance[0].DcmFileObj.ImageType[2] != "STATIC")
            {
                MessageBox.Show(@"请正确加载甲状腺静态图像");
                return false;
            }

            //read image's info
            this.m_instAnt = arrInstance[0];
            this.m_instFull = arrInstance[1];
            this.m_instEmpty = arrInstance[2];
            this.m_instInjectionSite = arrInstance[3];

            // Patient data comes from the container two levels above the image, which the cast
            // expects to be a NovelStudy.
            var curStudy = ((NovelImageContainer)this.m_instAnt).ParentImageContainer.ParentImageContainer as NovelStudy;
            this.m_settingParams.PatientID = curStudy.patientModule.PatientID;
            this.m_settingParams.PatientName = curStudy.patientModule.PatientName;
            this.m_settingParams.Birthday = curStudy.patientModule.PatientBirthDate;
            this.m_settingParams.Gender = curStudy.patientModule.PatientSex;


            // The isotope becomes the first mapper entry whose full name or code value matches the
            // image's radionuclide; without a match it is not changed here.
            var tmpInfo = Utils2020.utils.getNuclideInfo(this.m_instAnt);
            if (tmpInfo != null)
            {
                foreach (var p in this.m_settingParams.Name2IsotopeMapper)
                {
                    if (p.Value.fullName == tmpInfo.strCodeMeaning || p.Value.codeValue == tmpInfo.strCodeVal)
                    {
                        m_settingParams.Isotope = p.Key;
                        break;
                    }
                }
            }

            //injectedActivity
            double dFullSyringeCounts = Utils2020.utils.getCounts(this.m_instFull);
            // Raw counts fill the table of the three syringe and site images; the full-syringe
            // count is reused below as SyringImageCounts.
            double dEmptySyringeCounts = Utils2020.utils.getCounts(this.m_instEmpty);
            List<PreInjectCoutsInfo> preInjectionInfoes = new List<PreInjectCoutsInfo>() {
                new PreInjectCoutsInfo("注射前/满注射器计数", dFullSyringeCounts),
                new PreInjectCoutsInfo("注射后/空注射器计数", dEmptySyringeCounts),
                new PreInjectCoutsInfo("肘前图像计数", Utils2020.utils.getCounts(this.m_instInjectionSite))
            };

            // The table must be assigned on the UI thread. When this method is called from
            // UpdatePanel it already runs there, so the direct branch is taken.
            if (!Thread.CurrentThread.Equals(this.Dispatcher.Thread))
            {
                this.Dispatcher.BeginInvoke(new ShowDelegate(() => {
                    calcedPrevInjectionInfo.ItemsSource = preInjectionInfoes;
                }));
            }
            else
            {
                calcedPrevInjectionInfo.ItemsSource = preInjectionInfoes;
            }

            
            if (this.m_instFull != null)
            {
                DateTime dtFrame = Utils2020.utils.getAcquisitionDateTime(this.m_instFull);
                int nFrameDuration = Utils2020.utils.getActualFrameDuration(this.m_instFull);
                // Measurement times are frame mid-points. nFrameDuration/2 is integer division, so
                // an odd millisecond is dropped.
                this.m_settingParams.PreInjectionTime = dtFrame.AddMilliseconds(nFrameDuration / 2);

                tmpInfo = Utils2020.utils.getNuclideInfo(this.m_instFull);
                // The dose stored in MBq is converted to mCi through the shared factor table, and
                // the unit field is set to match. An image that names no radionuclide gives 0.
                this.m_settingParams.PreInjectionActivity = (tmpInfo?.dDoseInMbq ?? 0.0) * SettingParams.m_dictConversionFactors2Millicuries["MBq"];
                this.m_settingParams.PreInjectionUnit = "mCi";


                // Integer division gives whole seconds, so 59999 ms becomes 59.
                this.m_settingParams.InjectionDuration = nFrameDuration / 1000;
                // InjectorActivity, its unit and SyringImageCounts are set before
                // updateActivityCorrectionFactor runs, so that call sees this image's values.
                this.m_settingParams.InjectorActivity = this.m_settingParams.PreInjectionActivity;
                this.m_settingParams.InjectorActivityUnit = "mCi";
                this.m_settingParams.SyringImageCounts = dFullSyringeCounts;
                this.m_settingParams.updateActivityCorrectionFactor();
            }

            if (this.m_instEmpty != null)
            {
                DateTime dtFrame = Utils2020.utils.getAcquisitionDateTime(this.m_instEmpty);
                int nFrameDuration = Utils2020.utils.getActualFrameDuration(this.m_instEmpty);
                this.m_settingParams.PostInjectionTime = dtFrame.AddMilliseconds(nFrameDuration / 2);

                tmpInfo = Utils2020.utils.getNuclideInfo(this.m_instEmpty);
                this.m_settingParams.PostInjectionActivity = (tmpInfo?.dDoseInMbq ?? 0.0) * SettingParams.m_dictConversionFactors2Millicuries["MBq"];
                this.m_settingParams.PostInjectionUnit = "mCi";
            }
            else
            {
                // Without an empty-syringe image, the post-injection time falls back to the main
                // image's mid-frame time and the activity to 0. The activity-meter path then
                // counts the whole decayed pre-injection activity as injected, with no further
                // decay to the image time.
                DateTime dtFrame = Utils2020.utils.getAcquisitionDateTime(this.m_instAnt);
                int nFrameDuration = Utils2020.utils.getActualFrameDuration(this.m_instAnt);
                this.m_settingParams.PostInjectionTime = dtFrame.AddMilliseconds(nFrameDuration / 2);
                this.m_settingParams.PostInjectionActivity = 0.0;
                this.m_settingParams.PostInjectionUnit = "mCi";
            }

            // UseSyringeImage is switched on only when both syringe images exist; nothing here
            // switches it off.
            if (this.m_instFull != null && this.m_instEmpty != null)
            {
                this.m_settingParams.UseSyringeImage = true;
            }

            // Each controller receives its instance as loaded, which may be null for the three
            // optional images.
            this.m_ctrl4Ant?.SetDrawingObject(m_instAnt);
            this.m_ctrl4Full?.SetDrawingObject(m_instFull);
            this.m_ctrl4Empty?.SetDrawingObject(m_instEmpty);
            this.m_ctrl4InjectionSite?.SetDrawingObject(m_instInjectionSite);

            this.m_wnd4Ant?.InvalidateDrawingWnd();
            this.m_wnd4Full?.InvalidateDrawingWnd();
            this.m_wnd4Empty?.InvalidateDrawingWnd();
            this.m_wnd4InjectionSite?.InvalidateDrawingWnd();

            return true;
        }

        /// <summary>
        /// ROI step check run by UpdatePanel. In manual mode it requires all eight labelled
        /// annotations; in automatic mode it regenerates lobes and backgrounds when their Update
        /// flags are set. A false result makes UpdatePanel restart from step 0.
        /// </summary>
        private bool DrawRoi()
        {
            if (this.m_instAnt == null) return false;

            if(!IsManualRoiOK()) return false;

            // A failed automatic lobe search returns before UpdateROI is cleared, so the next
            // attempt tries again.
            if (m_settingParams.AutoROI && m_settingParams.UpdateROI)
            {
                if (!this.autoGenROI()) return false;
                m_settingParams.UpdateROI = false;
            }

            // The automatic background needs both lobe polygons present, checked by label, because
            // each background is seeded from its lobe's pixels; a missing right lobe is reported
            // first.
            if (m_settingParams.AutoBKROI && m_settingParams.UpdateBKROI)
            {
                bool isRightRoiOk = false;
                bool isLeftRoiOk = false;
                List<NovelAnnoObject> curAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
                foreach (var annoObj in curAnnoes)
                {
                    if ((annoObj.AnnoUserData as string) == this.m_rightRoi.Name)
                    {
                        isRightRoiOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_leftRoi.Name)
                    {
                        isLeftRoiOk = true;
                    }
                }
                if (!isRightRoiOk)
                {
                    MessageBox.Show("请先绘制右甲状腺ROI");
                    return false;
                }
                if (!isLeftRoiOk)
                {
                    MessageBox.Show("请先绘制左甲状腺ROI");
                    return false;
                }
                // Both sides are regenerated and the flag is cleared whatever they return.
                autoGenBKROI(this.m_rightRoi);
                autoGenBKROI(this.m_leftRoi);
                m_settingParams.UpdateBKROI = false;
            }

            return true;
        }

        /// <summary>
        /// Builds the seven result rows: two uptake rows followed by five weight rows. A section
        /// whose Update flag is clear is copied from the current table when that table holds
        /// exactly seven rows, and the ranges 0..1 and 2..6 depend on this order. A flag is cleared
        /// only after its section is recomputed, so a failed uptake leaves UpdateUPTaken set and
        /// returns false.
        /// </summary>
        private bool CalculateWork()
        {
            List<ResultParams> lstResults = new List<ResultParams>();

            List<ResultParams> dataSource = this.calcedResults.ItemsSource as List<ResultParams>;

            if (this.m_settingParams.UpdateUPTaken)
            {
                if (!updateUpTaken(lstResults)) return false;
                this.m_settingParams.UpdateUPTaken = false;
            }
            else if (dataSource?.Count == 7)
            {
                lstResults.AddRange(dataSource.GetRange(0,2));
            }

            if (this.m_settingParams.UpdateWeight)
            {
                updateWeight(lstResults);
                this.m_settingParams.UpdateWeight = false;
            }
            else if (dataSource?.Count == 7)
            {
                lstResults.AddRange(dataSource.GetRange(2, 5));
            }

            // An empty list leaves the previous table in place.
            if(lstResults.Count > 0)
            {
                this.calcedResults.ItemsSource = lstResults;
            }

            // Every annotation on the main image is locked once the results are in.
            var currentAnnoes = (this.m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;

            foreach (NovelAnnoObject annoObj in currentAnnoes)
            {
                annoObj.IsLockedAnno = true;
            }

            return true;
        }

        /// <summary>
        /// In manual mode, checks that each of the eight labels has at least one annotation and
        /// reports the first missing one in a fixed order: right lobe, right background, right long
        /// axis, right short axis, then the same for the left. Outside manual mode it returns true
        /// without looking.
        /// </summary>
        private bool IsManualRoiOK()
        {
            var currentAnnoes = (this.m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;

            if (this.m_settingParams.ManualROI)
            {
                bool isRightRoiOk = false;
                bool isRightBkRoiOk = false;
                bool isRightLongAxisOk = false;
                bool isRightShortAxisOk = false;
                bool isLeftRoiOk = false;
                bool isLeftBkRoiOk = false;
                bool isLeftLongAxisOk = false;
                bool isLeftShortAxisOk = false;

                foreach (var annoObj in currentAnnoes)
                {
                    if ((annoObj.AnnoUserData as string) == this.m_rightRoi.Name)
                    {
                        isRightRoiOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_rightBkRoi.Name)
                    {
                        isRightBkRoiOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_rightLongAxis.Name)
                    {
                        isRightLongAxisOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_rightShortAxis.Name)
                    {
                        isRightShortAxisOk = true;
                    }

                    if ((annoObj.AnnoUserData as string) == this.m_leftRoi.Name)
                    {
                        isLeftRoiOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_leftBkRoi.Name)
                    {
                        isLeftBkRoiOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_leftLongAxis.Name)
                    {
                        isLeftLongAxisOk = true;
                    }
                    if ((annoObj.AnnoUserData as string) == this.m_leftShortAxis.Name)
                    {
                        isLeftShortAxisOk = true;
                    }
                }

                if (!isRightRoiOk)
                {
                    MessageBox.Show("请先绘制右甲状腺ROI");
                    return false;
                }
                if (!isRightBkRoiOk)
                {
                    MessageBox.Show("请先绘制右甲状腺本底ROI");
                    return false;
                }
                if (!isRightLongAxisOk)
                {
                    MessageBox.Show("请先绘制右甲状腺长轴ROI");
                    return false;
                }
                if (!isRightShortAxisOk)
                {
                    MessageBox.Show("请先绘制右甲状腺短轴ROI");
                    return false;
                }

                if (!isLeftRoiOk)
                {
                    MessageBox.Show("请先绘制左甲状腺ROI");
                    return false;
                }
                if (!isLeftBkRoiOk)
                {
                    MessageBox.Show("请先绘制左甲状腺本底ROI");
                    return false;
                }
                if (!isLeftLongAxisOk)
                {
                    MessageBox.Show("请先绘制左甲状腺长轴ROI");
                    return false;
                }
                if (!isLeftShortAxisOk)
                {
                    MessageBox.Show("请先绘制左甲状腺短轴ROI");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accept closes the popup and recomputes the correction factor from the current settings;
        /// cancel only closes it.
        /// </summary>
        private void onAccepted(object sender, RoutedEventArgs e) 
        {
            this.aPopup.IsOpen = false;

            this.m_settingParams.updateActivityCorrectionFactor();
        }

        private void onCanceled(object sender, RoutedEventArgs e) 
        { 
            this.aPopup.IsOpen = false;
        }

        private void onReCalcCorrectionCoeffClicked(object sender, RoutedEventArgs e)
        {
            this.aPopup.IsOpen = true;
        }

        /// <summary>
        /// Keeps each drawing window the size of its host panel. Once ROI drawing is enabled,
        /// pending automatic lobes are also regenerated here. Background regeneration is nested
        /// inside that branch, so it runs only in a call that also rebuilt the lobes.
        /// </summary>
        private void gridROI_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.m_wnd4Ant?.MoveDrawingWnd(0, 0, this.ImagePanel4Ant.RenderSize.Width, this.ImagePanel4Ant.RenderSize.Height);
            this.m_wnd4Full?.MoveDrawingWnd(0, 0, this.ImagePanel4Full.RenderSize.Width, this.ImagePanel4Full.RenderSize.Height);
            this.m_wnd4Empty?.MoveDrawingWnd(0, 0, this.ImagePanel4Empty.RenderSize.Width, this.ImagePanel4Empty.RenderSize.Height);
            this.m_wnd4InjectionSite?.MoveDrawingWnd(0, 0, this.ImagePanel4InjectionSite.RenderSize.Width, this.ImagePanel4InjectionSite.RenderSize.Height);

            if (this.bDrawRoi)
            {
                if (m_settingParams.AutoROI && m_settingParams.UpdateROI) //自动ROI
                {
                    this.autoGenROI();
                    m_settingParams.UpdateROI = false;

                    if (m_settingParams.AutoBKROI && m_settingParams.UpdateBKROI)
                    {
                        this.autoGenBKROI(this.m_leftRoi);
                        this.autoGenBKROI(this.m_rightRoi);
                        m_settingParams.UpdateBKROI = false;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the mouse tool for the clicked button's label: polygon for lobes and
        /// backgrounds, line for axes. Only buttons in the ROISelectionByName group count, and only
        /// in manual mode. The annotation callbacks are attached last, so an unknown label returns
        /// before drawings can reach OnAnnoCompleted.
        /// </summary>
        private void onRadioButtonClicked(object sender, RoutedEventArgs e)
        {
            var source = e.Source as RadioButton;
            if (source == null || source.GroupName != "ROISelectionByName") return;

            if (!this.m_settingParams.ManualROI)
            {
                return;
            }

            this.m_strCheckedROIBtnName = source.Content as string;
            switch (this.m_strCheckedROIBtnName)
            {
                case "Thyroid R":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_POLYGON;
                    break;
                case "Thyroid R Background":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_POLYGON;
                    break;
                case "Thyroid L":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_POLYGON;
                    break;
                case "Thyroid L Background":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_POLYGON;
                    break;
                case "Thyroid R ShortAxis":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_LINE;
                    break;
                case "Thyroid R LongAxis":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_LINE;
                    break;
                case "Thyroid L ShortAxis":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_LINE;
                    break;
                case "Thyroid L LongAxis":
                    this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_ANNO_LINE;
                    break;

                default: return;
            }

            (this.m_ctrl4Ant as NovelImageController).AnnoController.AnnoControllerEvent = this;
        }

        /// <summary>
        /// Stops manual drawing: with no mouse tool and no event sink, finished drawings no longer
        /// reach OnAnnoCompleted.
        /// </summary>
        private void OnDisableROIDrawing(object sender, RoutedEventArgs e)
        {
            this.m_ctrl4Ant.LButtonTool = eMOUSETOOLTYPE.TOOLTYPE_NULL;
            (this.m_ctrl4Ant as NovelImageController).AnnoController.AnnoControllerEvent = null;
        }

        /// <summary>
        /// Standard activity from images, in counts per minute at the main image's mid-frame time.
        /// It is the full syringe minus the empty syringe minus the injection site, each
        /// decay-corrected by getActivity. A missing image contributes 0, so without empty-syringe
        /// and site images the full syringe stands alone. Returns false only when there is no main
        /// image.
        /// </summary>
        private bool calcInjectionActivityBySyringeImage()
        {
            if (this.m_instAnt == null)
            {
                return false;
            }
            //Compute Syringe&image's activity in advance
            double dFrameDuration = Utils2020.utils.getActualFrameDuration(m_instAnt);
            DateTime refTime = Utils2020.utils.getAcquisitionDateTime(m_instAnt);
            refTime = refTime.AddMilliseconds(0.5 * dFrameDuration);
            // The unit table converts the half-life to milliseconds so it matches the millisecond
            // time differences.
            double dHalfLifeInMs = m_settingParams.HalfLife * Utils2020.Isotope.m_dictString2RationToMS[m_settingParams.HalfLifeUnit];

            double dFullSyringeActivity = getActivity(this.m_instFull, refTime, dHalfLifeInMs);
            double dEmptySyringeActivity = getActivity(this.m_instEmpty, refTime, dHalfLifeInMs);

            double dInjectionSiteActivity = getActivity(this.m_instInjectionSite, refTime, dHalfLifeInMs);

            //Standard Activity
            this.m_dStdInjectionActivity = dFullSyringeActivity - dEmptySyringeActivity - dInjectionSiteActivity;

            return true;
        }

        /// <summary>
        /// Standard activity from the meter readings, converted to mCi. The pre-injection activity
        /// is decayed forward to the post-injection time and the residue is subtracted. The result
        /// is scaled by ActivityCorrectionFactor and then corrected from the post-injection time to
        /// the main image's mid-frame time.
        /// </summary>
        private bool calcInjectionActivityByActivityMeter()
        {
            double dPreActivity = this.m_settingParams.PreInjectionActivity * SettingParams.m_dictConversionFactors2Millicuries[this.m_settingParams.PreInjectionUnit];
            double dPostActivity = this.m_settingParams.PostInjectionActivity * SettingParams.m_dictConversionFactors2Millicuries[this.m_settingParams.PostInjectionUnit];

            // After conversion, the pre-injection reading must exceed the post-injection reading.
            if (dPostActivity >= dPreActivity)
            {
                MessageBox.Show("注射前活度须大于注射后活度");
                return false;
            }

            // The post-injection reading must come strictly after the pre-injection reading.
            TimeSpan takenTime = this.m_settingParams.PostInjectionTime.Subtract(this.m_settingParams.PreInjectionTime);
            if(takenTime.TotalMilliseconds <= 0)
            {
                MessageBox.Show("注射后活度测量时间须大于注射前活度测量时间");
                return false;
            }

            double dHalfLifeInMs = this.m_settingParams.HalfLife * Utils2020.Isotope.m_dictString2RationToMS[this.m_settingParams.HalfLifeUnit];
            double dFrameDuration = Utils2020.utils.getActualFrameDuration(m_instAnt);
            DateTime refTime = Utils2020.utils.getAcquisitionDateTime(m_instAnt);
            refTime = refTime.AddMilliseconds(0.5 * dFrameDuration);
            

            // Both exponents use 0.693 ≈ ln 2. Example with a 6 h half-life: pre 10 mCi and post 1
            // mCi measured 6 h later give startTp = −6 h, so about 5 mCi remains and 4 mCi counts
            // as injected. With the image mid-time 6 h after the post reading, stopTp = −6 h
            // halves that to about 2 mCi, before the correction factor.
            double startTp = -takenTime.TotalMilliseconds;
            double stopTp = this.m_settingParams.PostInjectionTime.Subtract(refTime).TotalMilliseconds;

            this.m_dStdInjectionActivity = (dPreActivity * Math.Exp(0.693 * (startTp / dHalfLifeInMs)) - dPostActivity)
                * this.m_settingParams.ActivityCorrectionFactor * Math.Exp(0.693 * (stopTp / dHalfLifeInMs));

            return true;
        }

        /// <summary>
        /// Decay-corrects one image to refTp; a null image contributes 0, which the syringe path
        /// relies on when an image is missing.
        /// </summary>
        private double getActivity(NovelInstance inst, DateTime refTp, double dHalfLifeInMs)
        {
            if (inst == null) return 0;

            double dFrameDuration = Utils2020.utils.getActualFrameDuration(inst);
            DateTime tpAcquisition = Utils2020.utils.getAcquisitionDateTime(inst);
            tpAcquisition = tpAcquisition.AddMilliseconds(0.5 * dFrameDuration);
            double counts = Utils2020.utils.getCounts(inst);
            TimeSpan deltaTp = tpAcquisition.Subtract(refTp);
            // Returns counts per minute corrected to refTp. counts/dFrameDuration is counts per ms, and
            // ×60000 turns that into per minute. The factor exp(0.693·Δt/T½) is 2 when the frame
            // mid-point lies one half-life after refTp, and 0.5 when it lies one half-life before.
            // Example: 120000 counts over a 60000 ms frame give 120000 cpm, or 240000 once
            // corrected across one half-life.
            return 60000 * counts / dFrameDuration * Math.Exp(0.693 * deltaTp.TotalMilliseconds / dHalfLifeInMs);
        }

        /// <summary>
        /// Dispatches automatic lobe generation by the main image's pixel type: signedness and
        /// BitsStored choose the element type and the matching OpenCV type. Widths other than 8 and
        /// 16 throw NotImplementedException.
        /// </summary>
        private bool autoGenROI()
        {
            bool result = true;
            if (this.m_instAnt == null)
            {
                return false;
            }

            //Get the pixel data
            if (m_instAnt.IsSigned())
            {
                if (8 == m_instAnt.GetBitsStored())
                {
                    result = autoGenROI<sbyte>(m_instAnt, MatType.CV_8SC1);
                }
                else if (16 == m_instAnt.GetBitsStored())
                {
                    result = autoGenROI<Int16>(m_instAnt, MatType.CV_16SC1);
                }
                else
                {
                    throw new NotImplementedException("Currently supported BitsAllocated&stored: 8&8 16&16");
                }
            }
            else
            {
                if (8 == m_instAnt.GetBitsStored())
                {
                    result = autoGenROI<byte>(m_instAnt, MatType.CV_8UC1);
                }
                else if (16 == m_instAnt.GetBitsStored())
                {
                    result = autoGenROI<UInt16>(m_instAnt, MatType.CV_16UC1);
                }
                else
                {
                    throw new NotImplementedException("Currently supported BitsAllocated&stored: 8&8 16&16");
                }
            }


            return result;
        }

        /// <summary>
        /// Finds both lobes by thresholding a blurred copy of the image in two half-image windows.
        /// Every outer contour becomes a labelled polygon annotation, and each side's axes come
        /// from its contour with the most points. The window at larger x is labelled Thyroid L and
        /// the other Thyroid R. Returns false, before any annotation is touched, when blurring
        /// fails or either half has no contour.
        /// </summary>
        private bool autoGenROI<T>(NovelInstance inst, MatType ePixelType4CV) where T : unmanaged
        {
            // Each half-image window, the first and the Alter one, keeps a 2-pixel margin from the
            // image edge and a gap at the centre line. For a width of 128, the first window covers
            // x = 65..126 and the second x = 2..63.
            double leftXInWindow = inst.Width / 2 + 1;
            double rightXInWindow = inst.Width - 2;
            double topYInWindow = 2;
            double bottomYInWindow = inst.Height - 2;

            double leftXInWindowAlter = 2;
            double rightXInWindowAlter = inst.Width / 2 - 1;
            double topYInWindowAlter = 2;
            double bottomYInWindowAlter = inst.Height - 2;

            T[] pSrc = inst.GetPixelData<T>();
            T[] pDst;

            Mat dstMat = new Mat();
            Mat srcMat = Mat.FromPixelData((int)inst.Height, (int)inst.Width, ePixelType4CV, pSrc);
            // A 3×3 mean blur smooths single-pixel noise before the threshold. pDst is a managed
            // array, so it stays usable after both Mats are disposed.
            Cv2.Blur(srcMat, dstMat, new OpenCvSharp.Size(3, 3), null, BorderTypes.Default);
            bool success = dstMat.GetArray(out pDst);
            srcMat.Dispose();
            dstMat.Dispose();
            if(!success)
            {
                return false;
            }

            // The threshold is Threshold4Slider percent of the blurred maximum, and pixels must
            // exceed it strictly. Example: a blurred maximum of 800 with the slider at 20 gives
            // 160.
            double threshold = 0.01 * Convert.ToDouble(pDst.Max()) * m_settingParams.Threshold4Slider;

            // Two 0/1 masks of image size, one per half; a pixel outside its half's window stays 0
            // in that mask.
            T[] buffer = new T[pSrc.Length];

            T[] bufferAlter = new T[pSrc.Length];

            for (int y = 0; y < inst.Height; y++)
            {
                for (int x = 0; x < inst.Width; x++)
                {
                    if (x >= leftXInWindow && x <= rightXInWindow && y >= topYInWindow && y <= bottomYInWindow) //right side
                    {
                        if (Convert.ToDouble(pDst[y * inst.Width + x]) > threshold)
                        {
                            buffer[y * inst.Width + x] = (T)Convert.ChangeType(1, typeof(T));
                        }
                        else
                        {
                            buffer[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                        }
                        bufferAlter[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                    }
                    else if (x >= leftXInWindowAlter && x <= rightXInWindowAlter && y >= topYInWindowAlter && y <= bottomYInWindowAlter) //left side
                    {
                        if (Convert.ToDouble(pDst[y * inst.Width + x]) > threshold)
                        {
                            bufferAlter[y * inst.Width + x] = (T)Convert.ChangeType(1, typeof(T));
                        }
                        else
                        {
                            bufferAlter[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                        }
                        buffer[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                    }
                    else
                    {
                        bufferAlter[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                        buffer[y * inst.Width + x] = (T)Convert.ChangeType(0, typeof(T));
                    }
                }
            }

            HierarchyIndex[] hierarchyIndexs;
            OpenCvSharp.Point[][] contours;

            // FindContours needs an 8-bit single-channel image, hence the conversion. External
            // mode returns only outer boundaries, so holes inside a lobe do not become contours,
            // and ApproxSimple reduces straight runs to their end points.
            Mat bufferMat = Mat.FromPixelData((int)inst.Height, (int)inst.Width, ePixelType4CV, buffer);
            bufferMat.ConvertTo(bufferMat, MatType.CV_8UC1);
            Cv2.FindContours(bufferMat, out contours, out hierarchyIndexs, mode: RetrievalModes.External, method: ContourApproximationModes.ApproxSimple);
            bufferMat.Dispose();


            HierarchyIndex[] hierIndexOfAlter;
            OpenCvSharp.Point[][] contoursAlter;

            Mat bufferMatAlter = Mat.FromPixelData((int)inst.Height, (int)inst.Width, ePixelType4CV, bufferAlter);
            bufferMatAlter.ConvertTo(bufferMatAlter, MatType.CV_8UC1);
            Cv2.FindContours(bufferMatAlter, out contoursAlter, out hierIndexOfAlter, mode: RetrievalModes.External, method: ContourApproximationModes.ApproxSimple);
            bufferMatAlter.Dispose();

            // A half with no pixel above the threshold has no contour and so no lobe to draw.
            if (contours.Length == 0 || contoursAlter.Length == 0)
            {
                return false;
            }

            #region Draw
            List<NovelAnnoObject> currentAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
            // With automatic background every annotation is removed. Otherwise only
            // background-labelled annotations survive, so backgrounds drawn by hand stay while
            // lobes and axes are replaced.
            if (m_settingParams.AutoBKROI) //auto generate background Roi
            {
                currentAnnoes.Clear();
            }
            else //annotated background ROI auto updates also
            {
                List<NovelAnnoObject> annoes2Remove = new List<NovelAnnoObject>();
                foreach(var anno in currentAnnoes)
                {
                    var annoUsrData = anno.AnnoUserData as string;
                    if(!annoUsrData.Contains("Background"))
                    {
                        annoes2Remove.Add(anno);
                    }
                }

                foreach (var a in annoes2Remove)
                {
                    currentAnnoes.Remove(a);
                }
            }

            List<System.Windows.Point[]> contourPoints = new List<System.Windows.Point[]>();
            List<System.Windows.Point[]> contourPointsAlter = new List<System.Windows.Point[]>();

            var annoMgr = (m_ctrl4Ant as NovelImageController)?.AnnoController;

            // Each contour is closed by repeating its first point and becomes one red polygon.
            // Label and colour are set through the list's last element, so this step depends on
            // AddAnnoObject appending the new object to that list. The contour with the most
            // points, not the largest area, feeds getAxes; with ApproxSimple a rectangle of any
            // size counts 5.
            int maxCounts = 0;
            int maxIndex = 0;
            for (int i = 0; i < contours.GetLength(0); i++)
            {
                System.Windows.Point[] pts = new System.Windows.Point[contours[i].GetLength(0) + 1];
                for (int j = 0; j < contours[i].GetLength(0); j++)
                {
                    pts[j].X = contours[i][j].X;
                    pts[j].Y = contours[i][j].Y;
                }
                pts[contours[i].GetLength(0)].X = pts[0].X;
                pts[contours[i].GetLength(0)].Y = pts[0].Y;
                NovelAnnoObject annoObj = annoMgr?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_POLYGON, pts);
                annoObj.IsSelectedAnno = false;
                this.m_wnd4Ant.InvalidateDrawingWnd();
                contourPoints.Add(pts);
                currentAnnoes.Last().AnnoUserData = "Thyroid L";
                currentAnnoes.Last().AnnoColor = Colors.Red;

                if (pts.Length > maxCounts)
                {
                    maxIndex = i;
                    maxCounts = pts.Length;
                }
            }

            // getAxes replaces the axis fields with new LineSeg objects, which are then drawn as
            // the cyan long axis and the blue short axis.
            getAxes(contourPoints[maxIndex], ref m_leftLongAxis, ref m_leftShortAxis);

            NovelAnnoObject annoLongAxisLeft = annoMgr?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_LINE, new System.Windows.Point[] { this.m_leftLongAxis.From, this.m_leftLongAxis.To });
            currentAnnoes.Last().AnnoUserData = "Thyroid L LongAxis";
            currentAnnoes.Last().AnnoColor = Colors.Cyan;
            NovelAnnoObject annoShortAxisLeft = annoMgr?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_LINE, new System.Windows.Point[] { this.m_leftShortAxis.From, this.m_leftShortAxis.To });
            currentAnnoes.Last().AnnoUserData = "Thyroid L ShortAxis";
            currentAnnoes.Last().AnnoColor = Colors.Blue;

            annoLongAxisLeft.IsSelectedAnno = false;
            annoShortAxisLeft.IsSelectedAnno = false;

            // The second half repeats the same steps with the Thyroid R labels.
            maxCounts = 0;
            maxIndex = 0;
            for (int i = 0; i < contoursAlter.GetLength(0); i++)
            {
                System.Windows.Point[] pts = new System.Windows.Point[contoursAlter[i].GetLength(0) + 1];
                for (int j = 0; j < contoursAlter[i].GetLength(0); j++)
                {
                    pts[j].X = contoursAlter[i][j].X;
                    pts[j].Y = contoursAlter[i][j].Y;
                }
                pts[contoursAlter[i].GetLength(0)].X = pts[0].X;
                pts[contoursAlter[i].GetLength(0)].Y = pts[0].Y;
                NovelAnnoObject annoObj = (m_ctrl4Ant as NovelImageController)?.AnnoController?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_POLYGON, pts);
                annoObj.IsSelectedAnno = false;
                contourPointsAlter.Add(pts);
                currentAnnoes.Last().AnnoUserData = "Thyroid R";
                currentAnnoes.Last().AnnoColor = Colors.Red;

                if (pts.Length > maxCounts)
                {
                    maxIndex = i;
                    maxCounts = pts.Length;
                }
            }

            getAxes(contourPointsAlter[maxIndex], ref m_rightLongAxis, ref m_rightShortAxis);

            NovelAnnoObject annoLongAxisRight = annoMgr?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_LINE, new System.Windows.Point[] {this.m_rightLongAxis.From, this.m_rightLongAxis.To });
            currentAnnoes.Last().AnnoUserData = "Thyroid R LongAxis";
            currentAnnoes.Last().AnnoColor = Colors.Cyan;
            NovelAnnoObject annoShortAxisRight = annoMgr?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_LINE, new System.Windows.Point[] { this.m_rightShortAxis.From, this.m_rightShortAxis.To });
            currentAnnoes.Last().AnnoUserData = "Thyroid R ShortAxis";
            currentAnnoes.Last().AnnoColor = Colors.Blue;

            annoLongAxisRight.IsSelectedAnno = false;
            annoShortAxisRight.IsSelectedAnno = false;

            // ControlPoints receive every contour of a side, and pixel collection works from the
            // labelled annotations, so all polygons of a side count toward its totals.
            this.m_rightRoi.ControlPoints = contourPointsAlter;
            this.collectPixelsInROI<T>(this.m_rightRoi);

            this.m_leftRoi.ControlPoints = contourPoints;
            this.collectPixelsInROI<T>(this.m_leftRoi);
            #endregion
            return true;
        }

        /// <summary>
        /// Regenerates the background ROI for one lobe. The lobe's name selects the target
        /// background field and the sign for X; any other ROI returns false. The generic step then
        /// runs with the element type that matches the main image's signedness and BitsStored.
        /// </summary>
        private bool autoGenBKROI(ROIInfo companionForeground)
        {
            bool result = true;

            int leftRightCoefficient = 0; //left:1 right-1
            ROIInfo info2Refine = null;
            if(companionForeground.Name == "Thyroid L")
            {
                leftRightCoefficient = 1;
                info2Refine = this.m_leftBkRoi;
            }
            else if (companionForeground.Name == "Thyroid R")
            {
                leftRightCoefficient = -1;
                info2Refine = this.m_rightBkRoi;
            }
            else
            {
                return false;
            }

            if (this.m_instAnt == null)
            {
                return false;
            }

            // The thresholded foreground pixels of the companion lobe seed the background search. A
            // lobe that has not been collected yet, or has no pixel at the threshold (ROIInfo hands
            // back null for none), gives an empty seed list.
            ROIAssistWrapper.MyPoint[] seeds = companionForeground.ThresholdedPoints ?? new ROIAssistWrapper.MyPoint[0];

            //Get the pixel data
            if (m_instAnt.IsSigned())
            {
                if (8 == m_instAnt.GetBitsStored())
                {
                    result = autoGenBKROI<sbyte>(m_instAnt, seeds.ToList<ROIAssistWrapper.MyPoint>(), leftRightCoefficient, ref info2Refine);
                }
                else if (16 == m_instAnt.GetBitsStored())
                {
                    result = autoGenBKROI<Int16>(m_instAnt, seeds.ToList<ROIAssistWrapper.MyPoint>(), leftRightCoefficient, ref info2Refine);
                }
                else
                {
                    throw new NotImplementedException("Currently supported BitsAllocated&stored: 8&8 16&16");
                }
            }
            else
            {
                if (8 == m_instAnt.GetBitsStored())
                {
                    result = autoGenBKROI<byte>(m_instAnt, seeds.ToList<ROIAssistWrapper.MyPoint>(), leftRightCoefficient, ref info2Refine);
                }
                else if (16 == m_instAnt.GetBitsStored())
                {
                    result = autoGenBKROI<UInt16>(m_instAnt, seeds.ToList<ROIAssistWrapper.MyPoint>(), leftRightCoefficient, ref info2Refine);
                }
                else
                {
                    throw new NotImplementedException("Currently supported BitsAllocated&stored: 8&8 16&16");
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the native helper for background contours around the seed pixels, replaces this
        /// side's background annotations with yellow polygons, and recollects the background
        /// statistics. If the helper fails, the contour list stays empty: old background
        /// annotations are still removed, none are added, and collectPixelsInROI finds no
        /// annotation and keeps the previous totals. The method returns true in every case.
        /// </summary>
        private bool autoGenBKROI<T>(NovelInstance inst, List<ROIAssistWrapper.MyPoint> chosenPixelsInForeGroundROI, int nCoef, ref ROIInfo info2Update) where T : unmanaged
        {
            int[] bkChosenPixels = null;
            List<System.Windows.Point[]> liBKContours = new List<System.Windows.Point[]>();

            T[] pBuffer = inst.GetPixelData<T>();

            retrieveBKRoiInfo<T>(pBuffer, inst, chosenPixelsInForeGroundROI, nCoef, ref bkChosenPixels, ref liBKContours);

            #region draw bk ROI
            List<NovelAnnoObject> currentAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
            List<NovelAnnoObject> oldBkAnnoes = new List<NovelAnnoObject>();
            foreach (NovelAnnoObject annoIter in currentAnnoes)
            {
                if ((annoIter.AnnoUserData as string) == info2Update.Name)
                    oldBkAnnoes.Add(annoIter);
            }
            foreach (NovelAnnoObject annoIter in oldBkAnnoes)
            {
                currentAnnoes.Remove(annoIter);
            }

            foreach (var contour in liBKContours)
            {
                NovelAnnoObject newAnno = (m_ctrl4Ant as NovelImageController)?.AnnoController?.AddAnnoObject(eAnnoType.TOOLTYPE_ANNO_POLYGON, contour);
                newAnno.IsSelectedAnno = false;
                currentAnnoes.Last().AnnoUserData = info2Update.Name;
                currentAnnoes.Last().AnnoColor = Colors.Yellow;
            }
            #endregion

            info2Update.ControlPoints = liBKContours;
            this.collectPixelsInROI<T>(info2Update);

            return true;
        }


        /// <summary>
        /// Makes three native calls in a fixed order. setForegroundInfo stores the image, seeds and
        /// placement parameters, getLatestCounts reports how large the output buffers must be, and
        /// getBackGroundROI fills them. The ref outputs are replaced only when both the first and
        /// the last call succeed.
        /// </summary>
        private void retrieveBKRoiInfo<T>(T[] pBuffer, NovelInstance inst, List<ROIAssistWrapper.MyPoint> chosenPixels, int nCoef, ref int[] bkChosenPixels, ref List<System.Windows.Point[]> liBKContours) where T:unmanaged
        {
            // The offsets and biases along X are multiplied by nCoef (+1 for left, −1 for right)
            // so the background region is placed on the mirrored side for each lobe. The scales
            // arrive as percentages and are divided by 100, so 120 becomes 1.2.
            bool bSetFgImgInfo = ROIAssistWrapper.BackgroundROI.setForegroundInfo(
                pBuffer,
                (int)inst.Width,
                (int)inst.Height,
                chosenPixels.ToArray(),
                chosenPixels.Count,
                nCoef * this.m_settingParams.BKOffsetX,
                this.m_settingParams.BKOffsetY,
                this.m_settingParams.BKScaleH / 100.0,
                this.m_settingParams.BKScaleW / 100.0,
                nCoef * this.m_settingParams.BKBiasX,
                this.m_settingParams.BKBiasY);

            if (bSetFgImgInfo)
            {
                int contourPntCounts = 0;
                int pxsInsideCounts = 0;
                ROIAssistWrapper.BackgroundROI.getLatestCounts(ref contourPntCounts, ref pxsInsideCounts);

                // Buffers are sized from getLatestCounts; after getBackGroundROI, contourPntCounts
                // holds the number of filled entries.
                ROIAssistWrapper.MyPoint[] bkContour = new ROIAssistWrapper.MyPoint[contourPntCounts];
                bkChosenPixels = new int[pxsInsideCounts];

                int PixelsApplyingThreshold = 0;
                int PixelsApplyingThreshold4Ob = 0;
                int PixelsApplyingThreshold4Th = 0;



                bSetFgImgInfo = ROIAssistWrapper.BackgroundROI.getBackGroundROI(bkContour, ref contourPntCounts, bkChosenPixels, ref pxsInsideCounts, ref PixelsApplyingThreshold, ref PixelsApplyingThreshold4Ob, ref PixelsApplyingThreshold4Th);

                if (bSetFgImgInfo)
                {
                    liBKContours = new List<System.Windows.Point[]>();
                    // The contour buffer is packed: each contour starts with a header entry whose
                    // dY holds its point count, followed by those points. The inner loop reads
                    // entries i+1 to i+n, then i moves by n and the loop's increment lands on the
                    // next header. Example: header 3, three points, header 2, two points (7
                    // entries) gives contours from entries 1 to 3 and 5 to 6.
                    for (int i = 0; i < contourPntCounts; i++)
                    {
                        int nCountsInCntrN = (int)bkContour[i].dY;
                        System.Windows.Point[] cntrN = new System.Windows.Point[nCountsInCntrN];
                        for (int j = 0; j < nCountsInCntrN; j++)
                        {
                            cntrN[j] = new System.Windows.Point(bkContour[i + j + 1].dX, bkContour[i + j + 1].dY);
                        }
                        liBKContours.Add(cntrN);
                        i += nCountsInCntrN;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the contour into native points and lets AxesSearcher.getAxes find the end points
        /// of the major and minor axes. The results replace the caller's LineSeg objects through
        /// ref rather than updating them, and true is returned without checking the search.
        /// </summary>
        private bool getAxes(System.Windows.Point[] pts, ref LineSeg majorAxis, ref LineSeg minorAxis)
        {
            ROIAssistWrapper.MyPoint ptBegin4MajLine = new ROIAssistWrapper.MyPoint();
            ROIAssistWrapper.MyPoint ptEnd4MajLine = new ROIAssistWrapper.MyPoint();
            ROIAssistWrapper.MyPoint ptBegin4MinLine = new ROIAssistWrapper.MyPoint();
            ROIAssistWrapper.MyPoint ptEnd4MinLine = new ROIAssistWrapper.MyPoint();


            ROIAssistWrapper.MyPoint[] pntPool = new ROIAssistWrapper.MyPoint[pts.Length];
            for(int k = 0; k < pts.Length; k++)
            {
                pntPool[k].dX = pts[k].X;
                pntPool[k].dY = pts[k].Y;
            }

            ROIAssistWrapper.AxesSearcher.getAxes(pntPool, pntPool.Length, ref ptBegin4MajLine, ref ptEnd4MajLine, ref ptBegin4MinLine, ref ptEnd4MinLine);

            majorAxis = new LineSeg(new System.Windows.Point(ptBegin4MajLine.dX, ptBegin4MajLine.dY), new System.Windows.Point(ptEnd4MajLine.dX, ptEnd4MajLine.dY));
            minorAxis = new LineSeg(new System.Windows.Point(ptBegin4MinLine.dX, ptBegin4MinLine.dY), new System.Windows.Point(ptEnd4MinLine.dX, ptEnd4MinLine.dY));



            return true;
        }

        /// <summary>
        /// Computes the two uptake rows. The injected standard comes from the activity meter when
        /// selected, otherwise from the syringe images when selected; with neither, the value left
        /// by the last computation or by Init is used. Each lobe's count rate is
        /// background-subtracted and divided by the standard minus that side's background rate,
        /// then expressed as a percentage.
        /// </summary>
        private bool updateUpTaken(List<ResultParams> results)
        {
            // The full-syringe image is needed unless the activity meter gives the dose.
            if (m_instFull == null && !this.m_settingParams.UseActivityMeter)
            {
                return false;
            }

            if (this.m_settingParams.UseActivityMeter)
            {
                if (!calcInjectionActivityByActivityMeter())
                    return false;
            }
            else if (this.m_settingParams.UseSyringeImage)
            {
                if (!calcInjectionActivityBySyringeImage())
                    return false;
            }

            //A:Associated background
            double dFrameDuration = (Utils2020.utils.getActualFrameDuration(m_instAnt) / 60000.0) + 0.000001; //in minutes

            double dLeftAB = this.m_leftRoi.TotalPixelVal / dFrameDuration;
            double dRightAB = this.m_rightRoi.TotalPixelVal / dFrameDuration;
            double dLeftBk = this.m_leftBkRoi.TotalPixelVal / dFrameDuration;
            double dRightBk = this.m_rightBkRoi.TotalPixelVal / dFrameDuration;

            // The negated comparisons catch both 0 and NaN and replace them with a tiny
            // denominator.
            double dLeftDenominator = m_dStdInjectionActivity - dLeftBk;
            if (!(dLeftDenominator > 0) && !(dLeftDenominator < 0))
            {
                dLeftDenominator = 0.000001;
            }
            double dRightDenominator = m_dStdInjectionActivity - dRightBk;
            if (!(dRightDenominator > 0) && !(dRightDenominator < 0))
            {
                dRightDenominator = 0.000001;
            }

            // Example: a standard of 100000 cpm, a left lobe of 6000 cpm and a left background of
            // 1000 cpm give (6000−1000)/(100000−1000)·100 ≈ 5.05 %. The total is the plain sum of
            // both sides.
            double dLeftUptaken = (dLeftAB - dLeftBk) / dLeftDenominator * 100;
            double dRightUptaken = (dRightAB - dRightBk) / dRightDenominator * 100;
            double dTotalUptaken = dLeftUptaken + dRightUptaken;

            // Per-pixel values divide each side's uptake by its inside pixel count; the average
            // pools both sides' uptake and pixel counts.
            double dLeftUpTakenPerPixel = dLeftUptaken / this.m_leftRoi.InternalPoints.Length;
            double dRightUpTakenPerPixel = dRightUptaken / this.m_rightRoi.InternalPoints.Length;
            double dAveragePerPixel = (dLeftUptaken + dRightUptaken) / (this.m_leftRoi.InternalPoints.Length + this.m_rightRoi.InternalPoints.Length);

            List<ResultParams> uptaken = new List<ResultParams>() {
                new ResultParams("总摄取率(%)", dLeftUptaken, dRightUptaken, dTotalUptaken),
                new ResultParams("每像素平均摄取率(%)", dLeftUpTakenPerPixel, dRightUpTakenPerPixel, dAveragePerPixel)
            };

            results.AddRange(uptaken);

            return true;
        }

        /// <summary>
        /// Computes the five size rows from lobe pixel counts and axis lengths, scaled by the main
        /// image's PixelSpacing, which DICOM gives in millimetres. Area is pixels × both spacings /
        /// 100 for cm², and axis lengths use the first spacing only, / 10 for cm. Volume is the
        /// ellipsoid π/6·long·short².
        /// </summary>
        private void updateWeight(List<ResultParams> results)
        {
            double dLeftSquare = this.m_leftRoi.InternalPoints.Length * m_instAnt.PixelSpacing[0] * m_instAnt.PixelSpacing[1] / 100.0;
            double dRightSquare = this.m_rightRoi.InternalPoints.Length * m_instAnt.PixelSpacing[0] * m_instAnt.PixelSpacing[1] / 100.0;
            double dLeftLongAxis = this.m_leftLongAxis.Length * m_instAnt.PixelSpacing[0] / 10.0;
            double dLeftShortAxis = this.m_leftShortAxis.Length * m_instAnt.PixelSpacing[0] / 10.0;
            double dRightLongAxis = this.m_rightLongAxis.Length * m_instAnt.PixelSpacing[0] / 10.0;
            double dRightShortAxis = this.m_rightShortAxis.Length * m_instAnt.PixelSpacing[0] / 10.0;
            double dLeftVolume = Math.PI * 1.0 / 6 * dLeftLongAxis * dLeftShortAxis * dLeftShortAxis;
            double dRightVolume = Math.PI * 1.0 / 6 * dRightLongAxis * dRightShortAxis * dRightShortAxis;

            double dLeftWeight = 0.0, dRightWeight = 0.0;

            // Chooses a weight formula by setting name, each using area × long axis; an unknown
            // name leaves both weights at 0. Example: 1000 pixels at 2×2 mm give 40 cm² and a
            // 20-pixel long axis gives 4 cm, so Allen yields 0.323·40·4 ≈ 51.7 g, Ohkubo 44.8 g
            // and Kezuka 32.8 g.
            string strAlgo = m_settingParams.WeightCalcMethod;
            switch (strAlgo)
            {
                case "Allen":
                    dLeftWeight = 0.323 * dLeftSquare * dLeftLongAxis;
                    dRightWeight = 0.323 * dRightSquare * dRightLongAxis;
                    break;
                case "Kezuka":
                    dLeftWeight = 0.28 * dLeftSquare * dLeftLongAxis - 12;
                    dRightWeight = 0.28 * dRightSquare * dRightLongAxis - 12;
                    break;
                case "Ohkubo":
                    dLeftWeight = 0.28 * dLeftSquare * dLeftLongAxis;
                    dRightWeight = 0.28 * dRightSquare * dRightLongAxis;
                    break;
            }

            // These five rows must stay after the two uptake rows, because CalculateWork copies
            // them from the table as indexes 2 to 6.
            List<ResultParams> weight = new List<ResultParams>() {
                new ResultParams("叶片长轴(cm)", dLeftLongAxis, dRightLongAxis, dLeftLongAxis + dRightLongAxis),
                new ResultParams("叶片短轴(cm)", dLeftShortAxis, dRightShortAxis, dLeftShortAxis + dRightShortAxis),
                new ResultParams("甲状腺面积(cm²)", dLeftSquare, dRightSquare, dLeftSquare + dRightSquare),
                new ResultParams("甲状腺体积(cm³)", dLeftVolume, dRightVolume, dLeftVolume + dRightVolume),
                new ResultParams("甲状腺重量(g)", dLeftWeight, dRightWeight, dLeftWeight + dRightWeight)
            };

            results.AddRange(weight);
        }



        /// <summary>
        /// Recomputes an ROI's pixel lists and sum from every annotation that carries its name;
        /// with no such annotation the ROI keeps its previous values. Every image pixel is tested,
        /// and the break counts it at most once even where annotations overlap.
        /// </summary>
        private void collectPixelsInROI<T>(ROIInfo info) where T : unmanaged
        {
            if(info == null || m_instAnt == null)
            {
                return;
            }

            List<NovelAnnoObject> currentAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
            List<NovelAnnoObject> annoesAssociated = new List<NovelAnnoObject>();
            if (currentAnnoes != null)
            {
                foreach (var anno in currentAnnoes)
                {
                    if ((anno.AnnoUserData as string) == info.Name)
                    {
                        annoesAssociated.Add(anno);
                    }
                }
            }

            if(annoesAssociated.Count == 0)
            {
                return;
            }

            T[] pBuffer = m_instAnt.GetPixelData<T>();

            List<ROIAssistWrapper.MyPoint> chosenPixels = new List<ROIAssistWrapper.MyPoint>();
            List<ROIAssistWrapper.MyPoint> chosenPixelsThresholded = new List<ROIAssistWrapper.MyPoint>();
            double dMax = Convert.ToDouble(pBuffer.Max());
            double dMin = Convert.ToDouble(pBuffer.Min());
            // This threshold uses the raw image's min–max range, unlike the blurred maximum in
            // autoGenROI. Example: min 0, max 400 and the slider at 25 give 100, and pixels at or
            // above it go to ThresholdedPoints.
            double threshold = dMin + (dMax - dMin) * this.m_settingParams.Threshold4Slider / 100;
            double pxsSum = 0;
            for (int j = 0; j < m_instAnt.Height; j++)
            {
                for (int i = 0; i < m_instAnt.Width; i++)
                {
                    foreach(var anno in annoesAssociated)
                    {
                        if (anno.PtInAnno(new System.Windows.Point(i, j)))
                        {
                            ROIAssistWrapper.MyPoint pntPixel = new ROIAssistWrapper.MyPoint();
                            pntPixel.dX = i;
                            pntPixel.dY = j;
                            chosenPixels.Add(pntPixel);

                            if (Convert.ToDouble(pBuffer[i + j * m_instAnt.Width]) >= threshold)
                            {
                                chosenPixelsThresholded.Add(pntPixel);
                            }
                            // The sum covers every inside pixel, not only the thresholded ones;
                            // updateUpTaken turns it into a count rate.
                            pxsSum += Convert.ToDouble(pBuffer[j * m_instAnt.Width + i]);
                            break;
                        }
                    }
                }
            }

            info.InternalPoints = chosenPixels.ToArray();
            info.ThresholdedPoints = chosenPixelsThresholded.ToArray();
            info.TotalPixelVal = pxsSum;
        }

        /// <summary>
        /// Chooses the element type by signedness and BitsAllocated; other widths leave the ROI
        /// unchanged.
        /// </summary>
        private void collectPixelsInROI(ROIInfo info)
        {
            if (m_instAnt == null)
            {
                return;
            }

            if (m_instAnt.IsSigned())
            {
                if (8 == m_instAnt.GetBitsAllocated())
                {
                    this.collectPixelsInROI<sbyte>(info);
                }
                else if (16 == m_instAnt.GetBitsAllocated())
                {
                    this.collectPixelsInROI<short>(info);
                }
            }
            else
            {
                if (8 == m_instAnt.GetBitsAllocated())
                {
                    this.collectPixelsInROI<byte>(info);
                }
                else if (16 == m_instAnt.GetBitsAllocated())
                {
                    this.collectPixelsInROI<ushort>(info);
                }
            }
        }

        /// <summary>
        /// Removes every annotation whose label equals strName, collecting them first because a
        /// List cannot change during foreach. The window is not repainted here.
        /// </summary>
        private void removeAnnoesByName(string strName)
        {
            List<NovelAnnoObject> currentAnnoes = (m_ctrl4Ant as NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
            List<NovelAnnoObject> annoes2Remove = new List<NovelAnnoObject>();
            foreach (var anno in currentAnnoes)
            {
                if (strName == anno.AnnoUserData as string)
                {
                    annoes2Remove.Add(anno);
                }
            }

            foreach (var a in annoes2Remove)
            {
                currentAnnoes.Remove(a);
            }
        }
    }
}
