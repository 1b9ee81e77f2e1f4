/*
 * Checks the left LCD's startup drawing over a pseudo-terminal. It also checks LCDNumber's padding
 * and blanking, and how LCDASCIIFont parses glyphs from a file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    public class LCDTests
    {
        [Fact]
        public void Left_screen_draws_the_host_name_and_the_IP_right_aligned_in_their_fonts()
        {
            using (PtyDevice device = new PtyDevice())
            {
                DisplayPanelSetting setting = new DisplayPanelSetting();
                setting.SerialPortConfiguration.PortName = device.PortName;
                PtyDevice.WriteSettings("LCDDeviceLeft.settings", setting);
                DCU dcu = new DCU();
                LCDDeviceLeft lcd = new LCDDeviceLeft(dcu);
                lcd.Enable();
                try
                {
                    LCDASCIIFont font = new LCDASCIIFont();
                    Assert.True(font.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ascii_@Fixedsys.txt")));
                    string name = dcu.DevName;
                    // The x position right-aligns the text so that it ends at 175 + 80 = 255, with
                    // 8 pixels per character; a 6-character name starts at 255 - 48 = 207. The
                    // header is followed by each character's glyph bytes.
                    byte[] command = new byte[] { (byte)'Z', 100, (byte)(175 + 80 - name.Length * 8), 16, 8, (byte)name.Length, 0 }
                        .Concat(name.SelectMany(c => font.GetCharPattern(c))).ToArray();

                    // The first two bytes written after Enable must be 'X' then 'P'.
                    Assert.Equal(new byte[] { (byte)'X', (byte)'P' }, device.Receive(2));
                    // WaitFor searches everything received so far, so the command may come after
                    // other writes. The long wait allows for a slow first draw.
                    Assert.True(device.WaitFor(command, 20000));

                    font.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ascii_@DotumChe.txt"));
                    string ip = lcd.GetLocalIP();
                    // The IP is drawn 14 rows lower, in the second font, with the same right
                    // alignment.
                    command = new byte[] { (byte)'Z', 114, (byte)(175 + 80 - ip.Length * 8), 16, 8, (byte)ip.Length, 0 }
                        .Concat(ip.SelectMany(c => font.GetCharPattern(c))).ToArray();
                    Assert.True(device.WaitFor(command, 5000));
                }
                finally
                {
                    lcd.Disable();
                }
            }
        }

        [Fact]
        public void LCDNumber_pads_before_the_dot_and_blanks_NaN()
        {
            LCDNumber number = new LCDNumber() { BeforeDot = 3, AfterDot = 1, ShowMinus = true };
            number.Number = -5.5f;
            // With ShowMinus set there is a sign column in addition to the three digit columns, so
            // "-5" is padded to four columns before ".5". NaN gives blanks instead.
            Assert.Equal("  -5.5", number.Text);
            number.Number = float.NaN;
            Assert.Equal("     ", number.Text);

            number = new LCDNumber() { BeforeDot = 2, AfterDot = 1 };
            number.Number = 7.5f;
            Assert.Equal(" 7.5", number.Text);
            number.Number = 123.5f;
            // A number too wide for BeforeDot is kept whole rather than cut.
            Assert.Equal("123.5", number.Text);
        }

        [Fact]
        public void A_glyph_may_span_lines_of_a_font_file()
        {
            string fileName = Path.GetTempFileName();
            // The header gives width,height. A line without hex data is skipped. Glyph bytes
            // collect across lines until a line ends with the quoted character, so 'a' gets 80 40
            // from one line and C0 from the next.
            File.WriteAllText(fileName, "8,3\nA line without data\n80 40;\nC0;\"a\"\n01,02,03;\"b\"\n");
            LCDASCIIFont font = new LCDASCIIFont();
            Assert.True(font.LoadFromFile(fileName));
            File.Delete(fileName);

            Assert.Equal(8, font.CharWidth);
            Assert.Equal(3, font.CharHeight);
            Assert.Equal(new byte[] { 0x80, 0x40, 0xC0 }, font.GetCharPattern('a'));
            Assert.Equal(new byte[] { 1, 2, 3 }, font.GetCharPattern('b'));
        }
    }
}
