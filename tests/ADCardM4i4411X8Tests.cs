/*
 * Checks the averaged and single capture paths of ADCardM4i4411X8 and two of its error codes. The
 * averaged tests write the card's settings file before Init reads it.
 */
using System.Threading;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    // The Spcm stand-in's signal: channel ch, sample k holds k * (ch + 1), summed over the averages.
    public class ADCardM4i4411X8Tests
    {
        /// <summary>
        /// The expected values divide by this full scale of a 16-bit signed sample and multiply by
        /// 5000.
        /// </summary>
        const float FullScale = 32767f;

        static ADCardM4i4411X8 CardWithSettings(int accCount)
        {
            SPCADCardSettings settings = new SPCADCardSettings();
            // CH0 is negated. CH1 is not negated and has a 10 % offset, which adds 5000 * 10 / 100
            // = 500 to each B value.
            settings.CH0Setting.NegtiveCurrent = true;
            settings.CH1Setting.NegtiveCurrent = false;
            settings.CH1Setting.InputOffset = 10;
            PtyDevice.WriteSettings("SPCMM4i4411X8.settings", settings);
            return new ADCardM4i4411X8() { AccCount = accCount, Resolution = 30f };
        }

        [Fact]
        public void Averaged_capture_scales_each_channel_after_the_pretrigger()
        {
            ADCardM4i4411X8 card = CardWithSettings(4);
            Assert.Equal(0, card.Init());
            Assert.Equal(0, card.Capture(new ManualResetEvent(false)));
            card.Release();

            Assert.Equal(1000, card.A.Length);
            Assert.Equal(30f, card.RealResolution);
            // sample i + 16, raw / AccCount * InputRange / dcLevel + InputRange * InputOffset / 100
            Assert.Equal(-(16 * 5000 / FullScale), card.A[0], 3);
            // The last of 1000 values is sample 999 + 16 = 1015. Four summed averages divided by
            // AccCount 4 leave the plain sample value.
            Assert.Equal(-(1015 * 5000 / FullScale), card.A[999], 3);
            Assert.Equal(2 * 16 * 5000 / FullScale + 500, card.B[0], 3);
            // D is channel 3, so its factor is 4. It is negated although only CH0 and CH1 are set
            // here.
            Assert.Equal(-(4 * 16 * 5000 / FullScale), card.D[0], 3);
        }

        [Fact]
        public void Single_capture_gives_the_raw_samples()
        {
            ADCardM4i4411X8 card = new ADCardM4i4411X8() { Resolution = 30f };
            // Single capture skips neither the pretrigger samples nor the scaling, so A[k] is just
            // k.
            Assert.Equal(0, card.InitCardSingle());
            Assert.Equal(0, card.SingleCapture(new ManualResetEvent(false)));
            card.Release();

            Assert.Equal(30f, card.RealResolution);
            Assert.Equal(0f, card.A[0]);
            Assert.Equal(999f, card.A[999]);
            Assert.Equal(2 * 999f, card.B[999]);
            Assert.Equal(4 * 999f, card.D[999]);
        }

        [Fact]
        public void A_refused_setting_and_a_stop_signal_give_their_codes()
        {
            ADCardM4i4411X8 card = CardWithSettings(0);
            // An AccCount of 0 is refused when the averaging mode is set up.
            Assert.Equal(ErrorCode.SetupMemoryAverageModeFailed, card.Init());
            card.Release();

            card.AccCount = 1;
            Assert.Equal(0, card.Init());
            // The stop event is already set, so the capture ends with its stop code.
            Assert.Equal(ErrorCode.CaptureSignalFailed, card.Capture(new ManualResetEvent(true)));
            card.Release();
        }
    }
}
