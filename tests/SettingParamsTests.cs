using TUPTakenCore;
using Xunit;

namespace TUPTakenCore.Tests
{
    public class SettingParamsTests
    {
        [Fact]
        public void IsotopeTableLoadsAndChoosingOneCopiesItsHalfLife()
        {
            var settings = new SettingParams();
            Assert.Equal(new[] { "Tc99m", "I123", "I131" }, settings.Isotopes);

            settings.Isotope = "I131";
            // Choosing an isotope copies its half-life and unit from the table.
            Assert.Equal(8.02, settings.HalfLife);
            Assert.Equal("日", settings.HalfLifeUnit);
        }

        [Fact]
        public void ActivityCorrectionFactorIsCountsPerMilliCurieMinute()
        {
            var settings = new SettingParams();
            settings.InjectionDuration = 120;
            settings.InjectorActivity = 5;
            settings.InjectorActivityUnit = "mCi";
            settings.SyringImageCounts = 6000;
            settings.updateActivityCorrectionFactor();
            // 6000 counts / 5 mCi / (120 / 60) minutes = 600. The last argument of 9 allows for
            // rounding in floating point.
            Assert.Equal(600, settings.ActivityCorrectionFactor, 9);

            settings.InjectionDuration = 0;
            // A duration of zero gives a factor of 0, not a division by zero.
            settings.updateActivityCorrectionFactor();
            Assert.Equal(0, settings.ActivityCorrectionFactor);
        }

        [Fact]
        public void ThresholdSliderKeepsWholeNumberAndUpDownKeepsExactValue()
        {
            var settings = new SettingParams();
            settings.Threshold4UpDown = 49.5;
            // The slider shows 49.5 rounded to 50, while the up-down keeps the exact value.
            Assert.Equal(50, settings.Threshold4Slider);
            Assert.Equal(49.5, settings.Threshold4UpDown);
        }

        [Fact]
        public void StaleFlagsFollowTheirOptions()
        {
            var settings = new SettingParams();
            settings.CalcWeight = false;
            settings.WeightCalcMethod = "Kezuka";
            // The weight is marked stale only when CalcWeight is on.
            Assert.False(settings.UpdateWeight);
            settings.CalcWeight = true;
            settings.UpdateWeight = false;
            settings.WeightCalcMethod = "Ohkubo";
            Assert.True(settings.UpdateWeight);

            settings.UpdateROI = false;
            settings.UpdateBKROI = false;
            settings.UpdateUPTaken = false;
            settings.UpdateWeight = false;
            settings.AutoROI = false;
            Assert.False(settings.UpdateROI || settings.UpdateBKROI || settings.UpdateUPTaken || settings.UpdateWeight);
            // Turning AutoROI on marks all four results stale.
            settings.AutoROI = true;
            Assert.True(settings.UpdateROI && settings.UpdateBKROI && settings.UpdateUPTaken && settings.UpdateWeight);
        }
    }
}
