// Stand-in for the maker's Utils2020 library, written from how the plug-in calls it: an image's
// counts, timing and radionuclide, and the isotope table's entries and time units.
using System;
using System.Collections.Generic;
using System.Linq;
using NovelImageObjectNS;

namespace Utils2020
{
    public class NuclideInfo
    {
        public string strCodeVal;
        public string strCodeMeaning;
        public double dDoseInMbq;
    }

    public static class utils
    {
        /// <summary>
        /// The sum of the image's pixel values; 0 for no image.
        /// </summary>
        public static double getCounts(NovelInstance inst)
        {
            if (inst == null) return 0;
            return inst.DcmFileObj.PixelData.Sum(v => (double)v);
        }

        public static DateTime getAcquisitionDateTime(NovelInstance inst)
        {
            return inst.DcmFileObj.AcquisitionDateTime;
        }

        /// <summary>
        /// In ms.
        /// </summary>
        public static int getActualFrameDuration(NovelInstance inst)
        {
            return inst.DcmFileObj.ActualFrameDuration;
        }

        /// <summary>
        /// The image's radionuclide and its dose in MBq; null where the image names none.
        /// </summary>
        public static NuclideInfo getNuclideInfo(NovelInstance inst)
        {
            DcmFile dcm = inst.DcmFileObj;
            if (dcm.CodeValue == null && dcm.CodeMeaning == null) return null;
            return new NuclideInfo() { strCodeVal = dcm.CodeValue, strCodeMeaning = dcm.CodeMeaning, dDoseInMbq = dcm.RadionuclideTotalDose };
        }
    }

    public class Isotope
    {
        /// <summary>
        /// Milliseconds in one of each time unit that a half-life may be given in.
        /// </summary>
        public static Dictionary<string, double> m_dictString2RationToMS = new Dictionary<string, double>
        {
            {"年", 365.25 * 24 * 3600 * 1000 },
            {"日", 24 * 3600 * 1000 },
            {"小时", 3600 * 1000 },
            {"分", 60 * 1000 },
            {"秒", 1000 }
        };
        public string fullName { get; set; }
        public string codeValue { get; set; }
        public double halfLife { get; set; }
        public string halfLifeUnit { get; set; }
    }
}
