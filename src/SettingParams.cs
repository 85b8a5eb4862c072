/*
 * Holds the settings for an uptake calculation as bindable properties: patient details, isotope
 * and half-life, injection activities and times, threshold, and background-ROI geometry. The
 * constructor loads an isotope table from JSON and fills the pick lists. Init then resets the
 * settings through the setters. Four dirty flags (UpdateROI, UpdateBKROI, UpdateUPTaken,
 * UpdateWeight) receive a copy of their enable switch (AutoROI, AutoBKROI, CalcUpTaken,
 * CalcWeight) whenever a setter whose input feeds that result runs. Isotope, HalfLife and
 * HalfLifeUnit share the isotope table, and the two threshold properties keep each other in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Utils2020;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.IO;
using System.Windows;

namespace TUPTakenCore
{
    public class SettingParams : INotifyPropertyChanged
    {
        /// <summary>
        /// Multiplier that converts one unit of activity to millicuries, based on 1 mCi = 37 MBq.
        /// For example, 5 MBq × 0.027 = 0.135 mCi. The keys also fill RadUnits at construction.
        /// </summary>
        public static Dictionary<string, double> m_dictConversionFactors2Millicuries = new Dictionary<string, double>
        {
            {"Bq",2.7e-8 },
            {"kBq",2.7e-5 },
            {"MBq",0.027 },
            {"GBq",27 },
            {"TBq",27000 },
            {"uCi",1.0e-3 },
            {"mCi",1.0 },
            {"Ci",1.0e+3 }
        };
        /// <summary>
        /// Filled once in the constructor. The Isotope, HalfLife and HalfLifeUnit setters index it
        /// by the current isotope name and throw KeyNotFoundException if that name is absent.
        /// HalfLife and HalfLifeUnit write back into the entry, so edits persist per isotope for
        /// the life of this object.
        /// </summary>
        Dictionary<string, Isotope> m_dictName2Isotope = null;
        ObservableCollection<string> m_isotopes = null;
        ObservableCollection<string> m_timeUnits = new ObservableCollection<string>(new string[] { "年", "日", "小时", "分", "秒" });
        ObservableCollection<string> m_radUnits = null;
        ObservableCollection<string> m_weightsCalcMethods = new ObservableCollection<string>(new string[] { "Allen", "Kezuka", "Ohkubo" });
        /// <summary>
        /// Dirty flags start true, so the first pass computes every result. They raise no
        /// PropertyChanged.
        /// </summary>
        private bool m_bUpdateROI = true;
        private bool m_bUpdateBKROI = true;
        private bool m_bUpdateUptaken = true;
        private bool m_bUpdateWeight = true;
        private String m_strPatientID = "";
        private String m_strBirthday = "";
        private String m_strPatientName = "";
        private String m_strGender = "";
        private String m_strIsotope = "Tc99m";
        private double m_dHalfLifeVal = 361;
        private String m_strHalfLifeUnit = "分";
        
        private bool m_bCalcWeight = true;
        private String m_strWeightCalcMethod = "Allen";
        private bool m_bCalcUpTaken = true;

        private bool m_bUseSyringeImage = false;
        private bool m_bUseActivityMeter = true;

        private double m_dPreInjectionActivity = 0.0;
        private string m_strPreInjectionUnit = "mCi";
        /// <summary>
        /// The post-injection time defaults to 42 minutes after the pre-injection time. Init
        /// re-applies that gap from the moment it runs.
        /// </summary>
        private DateTime m_dtPreInjectionTime = DateTime.Now;

        private double m_dPostInjectionActivity = 0.0;
        private string m_strPostInjectionUnit = "mCi";
        private DateTime m_dtPostInjectionTime = DateTime.Now.AddMinutes(42);

        private double m_dActivityCorrectionFactor = 0.0;
        private bool m_bAutoROI = true;
        private bool m_bManualROI = false;
        /// <summary>
        /// Two copies of one threshold, kept in step by their setters. Only the slider copy is
        /// rounded to a whole number.
        /// </summary>
        private double m_dThresholdVal4Updown = 50;
        private double m_dThresholdVal4Slider = 50;
        private bool m_bAutoBKROI = true;
        /// <summary>
        /// Background-ROI placement. A change marks the background ROI and the uptake dirty, each
        /// only while its switch is on.
        /// </summary>
        private int m_nBKOffsetX = 3;
        private int m_nBKOffsetY = 3;
        private double m_dBKScaleW = 60;
        private double m_dBKScaleH = 60;
        private int m_nBKBiasX = 2;
        private int m_nBKBiasY = 2;
        private double m_dInjectorActivity = 0.0;
        private string m_strInjectorActivityUnit = "mCi";
        private double m_dInjectionDuration = 0.0;
        private double m_dSyringeImageCounts = 0.0;
        /// <summary>
        /// Reads ../Config/Isotopes/Isotopes.json relative to the current working directory, not
        /// the assembly folder, so the result depends on where the process was started. An absent
        /// file throws here. A root that is not a JSON object makes o null, and the foreach then
        /// throws.
        /// </summary>
        public SettingParams()
        {
            m_dictName2Isotope = new Dictionary<string, Isotope>();
            string isotopesFileName = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "../Config/Isotopes/Isotopes.json");
            JsonSerializer json = new JsonSerializer();
            json.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            json.NullValueHandling = NullValueHandling.Ignore;
            using (StreamReader sr = new StreamReader(isotopesFileName))
            {
                using (JsonReader reader = new JsonTextReader(sr))
                {
                    JObject o = json.Deserialize(reader) as JObject;
                    // Each top-level property becomes one entry, name → Isotope, via ToObject.
                    // Dictionary.Add throws if a name is already present.
                    foreach (var kp in o)
                        m_dictName2Isotope.Add(kp.Key, kp.Value.ToObject<Isotope>());
                }
            }
            // The pick lists are snapshots of the keys taken now; later changes to the
            // dictionaries do not appear in them.
            m_isotopes = new ObservableCollection<string>(m_dictName2Isotope.Keys);
            m_radUnits = new ObservableCollection<string>(m_dictConversionFactors2Millicuries.Keys);
        }
        /// <summary>
        /// Resets the settings, mostly through the public setters so bound views are notified. The
        /// table must contain "Tc99m", or the Isotope assignment throws. The threshold and
        /// background setters fire only when their value actually differs from the default.
        /// </summary>
        public void Init()
        {
           
            // The flags are forced true first. The later setters copy switches that Init itself
            // sets true, so all four flags end true.
            m_bUpdateROI = true;
            m_bUpdateBKROI = true;
            m_bUpdateUptaken = true;
            m_bUpdateWeight = true;

            PatientID = "";
            Birthday = "";
            PatientName = "";
            Gender = "";

            Isotope = "Tc99m";
            // Must follow the Isotope line. That setter has just loaded Tc99m's stored half-life;
            // this line and the next overwrite it with 361 分 and write that pair back into the
            // Tc99m entry.
            HalfLife = 361;
            HalfLifeUnit = "分";


            CalcWeight = true;
            WeightCalcMethod = "Allen";
            CalcUpTaken = true;

            UseSyringeImage = false;
            UseActivityMeter = true;

            this.PreInjectionActivity = 0.0;
            this.PreInjectionUnit = "mCi";
            this.PreInjectionTime = DateTime.Now;

            this.PostInjectionActivity = 0.0;
            this.PostInjectionUnit = "mCi";
            this.PostInjectionTime = DateTime.Now.AddMinutes(42);

            this.ActivityCorrectionFactor = 0.0;
            this.AutoROI = true;
            this.ManualROI = false;

            Threshold4UpDown = 50;//%
            Threshold4Slider = 50;//%

            AutoBKROI = true;
            BKOffsetX = 3;
            BKOffsetY = 3;
            BKScaleW = 60;
            BKScaleH = 60;
            BKBiasX = 2;
            BKBiasY = 2;

            m_dInjectorActivity = 0.0;
            m_strInjectorActivityUnit = "mCi";
            m_dInjectionDuration = 0.0;
            m_dSyringeImageCounts = 0.0;
        }
        /// <summary>
        /// These four flags have plain accessors with no notification, so a bound control would not
        /// refresh when the setters below change them.
        /// </summary>
        public bool UpdateROI
        {
            set
            {
                m_bUpdateROI = value;
            }
            get
            {
                return m_bUpdateROI;
            }
        }
        public bool UpdateBKROI
        {
            set
            {
                m_bUpdateBKROI = value;
            }
            get
            {
                return m_bUpdateBKROI;
            }
        }

        public bool UpdateUPTaken
        {
            set
            {
                m_bUpdateUptaken = value;
            }
            get
            {
                return m_bUpdateUptaken;
            }
        }
        public bool UpdateWeight
        {
            set
            {
                m_bUpdateWeight = value;
            }
            get
            {
                return m_bUpdateWeight;
            }
        }
        public String PatientID
        {
            set
            {
                // Null is stored as an empty string. The event fires even when the value is
                // unchanged.
                m_strPatientID = (value == null) ? "" : value;
                this.OnPropertyChanged("PatientID");
            }
            get
            {
                return m_strPatientID;
            }
        }
        public String Birthday
        {
            set
            {
                m_strBirthday = (value == null) ? "" : value;
                this.OnPropertyChanged("Birthday");
            }
            get
            {
                return m_strBirthday;
            }
        }
        public String PatientName
        {
            set
            {
                m_strPatientName = (value == null) ? "" : value;
                this.OnPropertyChanged("PatientName");
            }
            get
            {
                return m_strPatientName;
            }
        }
        public String Gender
        {
            set
            {
                m_strGender = (value == null) ? "" : value;
                this.OnPropertyChanged("Gender");
            }
            get
            {
                return m_strGender;
            }
        }
        public String Isotope
        {
            set
            {
                m_strIsotope = value;
                this.OnPropertyChanged("Isotope");
                m_bUpdateUptaken = m_bCalcUpTaken;

                // The setters run with m_strIsotope already set to the new name, so they write the
                // entry's own values back into it. For an unknown name, m_strIsotope and the event
                // are already updated before this lookup throws.
                HalfLife = m_dictName2Isotope[m_strIsotope].halfLife;
                HalfLifeUnit = m_dictName2Isotope[m_strIsotope].halfLifeUnit;
            }
            get
            {
                return m_strIsotope;
            }
        }
        public double HalfLife
        {
            set
            {
                m_dHalfLifeVal = value;
                this.OnPropertyChanged("HalfLife");
                m_bUpdateUptaken = m_bCalcUpTaken;

                // Editing the half-life edits the current isotope's entry too, so switching away
                // and back restores the edited value, not the file's.
                m_dictName2Isotope[m_strIsotope].halfLife = m_dHalfLifeVal;
            }
            get { return m_dHalfLifeVal; }
        }
        public String HalfLifeUnit
        {
            set
            {
                m_strHalfLifeUnit = value;
                this.OnPropertyChanged("HalfLifeUnit");
                m_bUpdateUptaken = m_bCalcUpTaken;

                m_dictName2Isotope[m_strIsotope].halfLifeUnit = m_strHalfLifeUnit;
            }
            get { return m_strHalfLifeUnit; }
        }
        public bool CalcWeight
        {
            set
            {
                m_bCalcWeight = value;
                this.OnPropertyChanged("CalcWeight");
                // The switch's value is copied into the flag, so turning weight calculation on
                // marks weight dirty and turning it off clears the pending flag.
                m_bUpdateWeight = m_bCalcWeight;
            }
            get
            {
                return m_bCalcWeight;
            }
        }

        public String WeightCalcMethod
        {
            set
            {
                m_strWeightCalcMethod = value;
                this.OnPropertyChanged("WeightCalcMethod");
                // The method name is not checked against WeightsCalcMethods.
                m_bUpdateWeight = m_bCalcWeight;
            }
            get
            {
                return m_strWeightCalcMethod;
            }
        }

        public bool CalcUpTaken
        {
            set
            {
                m_bCalcUpTaken = value;
                this.OnPropertyChanged("CalcUpTaken");
                // Same copy rule for uptake: every setter below that feeds the uptake result
                // assigns m_bUpdateUptaken from this switch.
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_bCalcUpTaken;
            }
        }

        public bool UseSyringeImage
        {
            set
            {
                m_bUseSyringeImage = value;
                this.OnPropertyChanged("UseSyringeImage");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_bUseSyringeImage;
            }
        }

        public bool UseActivityMeter
        {
            set
            {
                m_bUseActivityMeter = value;
                this.OnPropertyChanged("UseActivityMeter");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_bUseActivityMeter;
            }
        }

        public double PreInjectionActivity
        {
            set
            {
                // The pre- and post-injection activities, units and times all mark uptake dirty.
                // Unit strings are not validated against the conversion table here.
                m_dPreInjectionActivity = value;
                this.OnPropertyChanged("PreInjectionActivity");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_dPreInjectionActivity;
            }
        }
        public string PreInjectionUnit
        {
            set
            {
                m_strPreInjectionUnit = value;
                this.OnPropertyChanged("PreInjectionUnit");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_strPreInjectionUnit;
            }
        }
        public DateTime PreInjectionTime
        {
            set
            {
                m_dtPreInjectionTime = value;
                this.OnPropertyChanged("PreInjectionTime");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_dtPreInjectionTime;
            }
        }


        public double PostInjectionActivity
        {
            set
            {
                m_dPostInjectionActivity = value;
                this.OnPropertyChanged("PostInjectionActivity");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_dPostInjectionActivity;
            }
        }
        public string PostInjectionUnit
        {
            set
            {
                m_strPostInjectionUnit = value;
                this.OnPropertyChanged("PostInjectionUnit");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_strPostInjectionUnit;
            }
        }
        public DateTime PostInjectionTime
        {
            set
            {
                m_dtPostInjectionTime = value;
                this.OnPropertyChanged("PostInjectionTime");
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_dtPostInjectionTime;
            }
        }

        public double ActivityCorrectionFactor
        {
            set
            {
                m_dActivityCorrectionFactor = value;
                this.OnPropertyChanged("ActivityCorrectionFactor");
                // updateActivityCorrectionFactor writes through this setter, so recomputing the
                // factor also marks uptake dirty.
                m_bUpdateUptaken = m_bCalcUpTaken;
            }
            get
            {
                return m_dActivityCorrectionFactor;
            }
        }
        /// <summary>
        /// Counts per mCi-minute: 60 × counts / (duration in s × activity in mCi). For example,
        /// 120 s at 5 mCi with 6000 counts gives 60×6000/600 = 600. Products below 1e-6, zero included,
        /// give 0 instead of a huge quotient. An unknown unit throws at the lookup.
        /// </summary>
        public void updateActivityCorrectionFactor()
        {
            // The injector setters do not call this method, so the factor reflects changed
            // duration, activity, unit or counts only after it is called again.
            double dCoefficient = m_dInjectionDuration * m_dInjectorActivity * m_dictConversionFactors2Millicuries[m_strInjectorActivityUnit];
            if (dCoefficient < 1.0e-6)
            {
                this.ActivityCorrectionFactor = 0;
            }
            else
            {
                ActivityCorrectionFactor = 60 * m_dSyringeImageCounts / dCoefficient;
            }
        }
        public double Threshold4UpDown
        {
            set
            {
                if (m_dThresholdVal4Updown != value)
                {
                    m_dThresholdVal4Updown = value;
                    // The two threshold setters call each other, and the inequality guards end the
                    // recursion. For example, setting 40.6 here stores 40.6; the slider stores 41
                    // and calls back with 40.6, which now equals this field, so the call returns.
                    // All four flags are then refreshed from their switches.
                    Threshold4Slider = value;
                    m_bUpdateROI = m_bAutoROI;
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                    m_bUpdateWeight = m_bCalcWeight;
                    this.OnPropertyChanged("Threshold4UpDown");
                }
            }
            get
            {
                return m_dThresholdVal4Updown;
            }
        }
        public double Threshold4Slider
        {
            set
            {
                if (m_dThresholdVal4Slider != value)
                {
                    // Rounds away from zero, so 40.5 → 41 rather than banker's 40. The value
                    // passed on to Threshold4UpDown is the unrounded input, so the two copies can
                    // differ by up to 0.5.
                    m_dThresholdVal4Slider = Math.Round(value, MidpointRounding.AwayFromZero);

                    Threshold4UpDown = value;
                    m_bUpdateROI = m_bAutoROI;
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                    m_bUpdateWeight = m_bCalcWeight;
                    this.OnPropertyChanged("Threshold4Slider");
                }
            }
            get
            {
                return m_dThresholdVal4Slider;
            }
        }
        public int BKOffsetX
        {
            set
            {
                // Unlike the patient and injection setters, the background setters act and notify
                // only on an actual change.
                if (value != m_nBKOffsetX)
                {
                    m_nBKOffsetX = value;
                    this.OnPropertyChanged("BKOffsetX");
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                }
            }
            get
            {
                return m_nBKOffsetX;
            }
        }

        public int BKOffsetY
        {
            set
            {
                if (value != m_nBKOffsetY)
                {
                    m_nBKOffsetY = value;
                    this.OnPropertyChanged("BKOffsetY");
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                }
            }
            get
            {
                return m_nBKOffsetY;
            }
        }

        public double BKScaleW
        {
            set
            {
                if (value != m_dBKScaleW)
                {
                    m_dBKScaleW = value;
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                    this.OnPropertyChanged("BKScaleW");
                }
            }
            get
            {
                return m_dBKScaleW;
            }
        }

        public double BKScaleH
        {
            set
            {
                if (value != m_dBKScaleH)
                {
                    m_dBKScaleH = value;
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                    this.OnPropertyChanged("BKScaleH");
                }
            }
            get
            {
                return m_dBKScaleH;
            }
        }

        public int BKBiasX
        {
            set
            {
                if (value != m_nBKBiasX)
                {
                    m_nBKBiasX = value;
                    this.OnPropertyChanged("BKBiasX");
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                }
            }
            get
            {
                return m_nBKBiasX;
            }
        }

        public int BKBiasY
        {
            set
            {
                if (value != m_nBKBiasY)
                {
                    m_nBKBiasY = value;
                    this.OnPropertyChanged("BKBiasY");
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                }
            }
            get
            {
                return m_nBKBiasY;
            }
        }
        public ObservableCollection<String> Isotopes
        {
            get
            {
                // The list is built in the constructor, so later additions through
                // Name2IsotopeMapper do not appear in it.
                return m_isotopes;
            }
        }
        public ObservableCollection<String> TimeUnits
        {
            get
            {
                return m_timeUnits;
            }
        }
        public ObservableCollection<String> RadUnits
        {
            get
            {
                return m_radUnits;
            }
        }
        public ObservableCollection<String> WeightsCalcMethods
        {
            get
            {
                return m_weightsCalcMethods;
            }
        }

        public double InjectorActivity
        {
            set
            {
                // These injector inputs feed only updateActivityCorrectionFactor; setting them
                // marks nothing dirty.
                m_dInjectorActivity = value;
                this.OnPropertyChanged("InjectorActivity");
            }
            get
            {
                return m_dInjectorActivity;
            }
        }
        public string InjectorActivityUnit
        {
            set
            {
                m_strInjectorActivityUnit = value;
                this.OnPropertyChanged("InjectorActivityUnit");
            }
            get
            {
                return m_strInjectorActivityUnit;
            }
        }
        public double InjectionDuration
        {
            set
            {
                m_dInjectionDuration = value;
                this.OnPropertyChanged("InjectionDuration");
            }
            get
            {
                return m_dInjectionDuration;
            }
        }

        public double SyringImageCounts
        {
            set
            {
                m_dSyringeImageCounts = value; this.OnPropertyChanged("SyringImageCounts");
            }
            get
            {
                return m_dSyringeImageCounts;
            }
        }

        public bool AutoROI
        {
            set
            {
                m_bAutoROI = value;
                this.OnPropertyChanged("AutoROI");
                // Enabling refreshes all four flags from their switches. Disabling leaves the
                // flags as they are, so a pending recomputation is kept.
                if (m_bAutoROI)
                {
                    m_bUpdateROI = m_bAutoROI;
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                    m_bUpdateWeight = m_bCalcWeight;
                }
            }
            get
            {
                return m_bAutoROI;
            }
        }


        public bool ManualROI
        {
            set
            {
                // Marks nothing dirty and is independent of AutoROI here.
                m_bManualROI = value;
                this.OnPropertyChanged("ManualROI");
            }
            get
            {
                return m_bManualROI;
            }
        }
        public bool AutoBKROI
        {
            set
            {
                m_bAutoBKROI = value;
                this.OnPropertyChanged("AutoBKROI");
                // Enabling marks the background ROI and the uptake dirty, subject to their
                // switches. Disabling changes no flag.
                if (m_bAutoBKROI)
                {
                    m_bUpdateBKROI = m_bAutoBKROI;
                    m_bUpdateUptaken = m_bCalcUpTaken;
                }

            }
            get
            {
                return m_bAutoBKROI;
            }
        }
        public Dictionary<string, Isotope> Name2IsotopeMapper
        {
            get
            {
                // Returns the live table, not a copy, so edits through it change what the Isotope
                // setter loads.
                return m_dictName2Isotope;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
