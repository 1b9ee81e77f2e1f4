/*
 * Lays out the left display of a DCU and keeps it refreshed. InitScreen builds the title with its
 * underline, the energy and frequency group panels with large numbers, three value rows with unit
 * symbols, host-name and IP text blocks, and a column of three status switches, then registers
 * them all in Elements for the base class to initialise and draw. UpdateElements runs before every
 * redraw pass and copies the unit's device name into the host-name block. The IP text is resolved
 * once when the screen is built, so an address change appears only after the next reconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace VELNONIA.OzDCU
{
    public class LCDDeviceLeft : LCDDevice
    {
        /// <summary>
        /// Backing value defaults to "LCDDeviceLeft.settings"; the base class resolves it against
        /// the application folder.
        /// </summary>
        public override string SettingFileName { get { return this._settingsFileName; } set { this._settingsFileName = value; } }
        private string _settingsFileName = "LCDDeviceLeft.settings";
        /// <summary>
        /// Unit whose device name is read on every refresh.
        /// </summary>
        private DCU _unit;

        /// <summary>
        /// Elements kept as fields are the ones later code must reach; fixed decorations stay local
        /// to InitScreen.
        /// </summary>
        private LCDTextBlock _txtHostName;
        private LCDNumber _engery;
        private LCDNumber _freq;
        private LCDTextBlock _waveLength;
        private LCDNumber _temp1;
        private LCDNumber _temp2;
        private LCDNumber _current;
        private LCDTextBlock _ip;

        private LCDSwitch _laserComm;
        private LCDSwitch _ctrlComm;
        private LCDSwitch _DGPSComm;

        public LCDDeviceLeft(DCU unit)
            : base()
        {
            this._unit = unit;
            this.Name = "左侧屏幕";
            this.ID = DCUItemIDs.LCDLeft;
        }

        protected override void InitScreen()
        {
            // Width assumes 8 pixels per character: 8 characters give 64, which the underline
            // below copies.
            LCDTextBlock txt_OzLidar = new LCDTextBlock()
            {
                Left = 0,
                Top = 0,
                Width = "O3 Lidar".Length * 8,
                Height = 16,
                Font = LCDASCIIFonts.ByName("@DotumChe"),
                TextHorizontalAligment = Alignment.Left,
                Text = "O3 Lidar"
            };

            LCDLine line_nav_off = new LCDLine()
            {
                Left = 0,
                Top = 16,
                Height = 1,
                Width = txt_OzLidar.Width
            };

            // Frame spans x 88 to 167 and y 0 to 41; the energy number sits at the same left edge
            // from y 7, below the title.
            LCDGroupPanel gp_engery = new LCDGroupPanel()
            {
                Left = 88,
                Top = 0,
                Width = 80,
                Height = 42,
                TitleFont = LCDASCIIFonts.ByName("ascii_OCR_A_Std_Small"),
                TitlePosition = Alignment.Right,
                Title = "uJ",
            };
            this._waveLength = new LCDTextBlock()
            {
                Left = 0,
                Top = 22,
                Width = 80,
                TextHorizontalAligment = Alignment.Center,
                Height = 16,
                Font = LCDASCIIFonts.ByName("@DotumChe"),
                Text = "  1550nm  ",
                HightLight = false
            };
            // Height 34 from top 7 ends at y 40, inside the 42-pixel group panel.
            this._engery = new LCDNumber
            {
                TextHorizontalAligment = Alignment.Center,
                TextVerticalAligment = Alignment.Center,
                Font = LCDASCIIFonts.ByName("@DotumCheHuge"),
                Left = 88,
                Top = 7,
                Width = 80,
                Height = 34,
                BeforeDot = 3,
                AfterDot = 0,
            };

            // Same geometry as the energy panel, shifted to x 175.
            LCDGroupPanel gp_freq = new LCDGroupPanel()
            {
                Left = 175,
                Top = 0,
                Width = 80,
                Height = 42,
                TitleFont = LCDASCIIFonts.ByName("ascii_OCR_A_Std_Small"),
                TitlePosition = Alignment.Right,
                Title = "KHz",
            };
            this._freq = new LCDNumber
            {
                TextHorizontalAligment = Alignment.Center,
                TextVerticalAligment = Alignment.Center,
                Font = LCDASCIIFonts.ByName("@DotumCheHuge"),
                Left = 175,
                Top = 7,
                Width = 80,
                Height = 34,
                BeforeDot = 2,
                AfterDot = 0,
            };

            // The symbol starts at 144, just past the number's right edge at 82 + 60 = 142, on the
            // same row.
            LCDSpecialCharCentigrade deg1 = new LCDSpecialCharCentigrade()
            {
                Left = 144,
                Top = 54
            };
            // Value rows sit at y 54, 76 and 98: 20 pixels high with a 2-pixel gap, stepping by
            // 22. Only this row sets ShowMinus.
            this._temp1 = new LCDNumber
            {
                Left = 82,
                Width = 60,
                Top = 54,
                Height = 20,
                TextHorizontalAligment = Alignment.Right,
                TextVerticalAligment = Alignment.Center,
                Font = LCDASCIIFonts.ByName("@DotumCheBig"),
                BeforeDot = 2,
                AfterDot = 1,
                ShowMinus = true,
            };

            LCDSpecialCharCentigrade deg2 = new LCDSpecialCharCentigrade()
            {
                Left = 144,
                Top = 76
            };
            this._temp2 = new LCDNumber
            {
                Left = 82,
                Width = 60,
                Top = 76,
                Height = 20,
                TextHorizontalAligment = Alignment.Right,
                TextVerticalAligment = Alignment.Center,
                Font = LCDASCIIFonts.ByName("@DotumCheBig"),
                BeforeDot = 3,
                AfterDot = 1,
            };

            // Unit letter for the current row, to the right of the number.
            LCDTextBlock txt_amp = new LCDTextBlock()
            {
                Left = 148,
                Top = 98,
                Font = LCDASCIIFonts.ByName("@DotumChe"),
                Text = "A"
            };
            this._current = new LCDNumber
            {
                Left = 82,
                Top = 98,
                Height = 20,
                Width = 60,
                Font = LCDASCIIFonts.ByName("@DotumCheBig"),
                TextHorizontalAligment = Alignment.Right,
                TextVerticalAligment = Alignment.Center,
                BeforeDot = 3,
                AfterDot = 1,
            };

            // Right-aligned in x 175 to 254; its text is filled by UpdateElements.
            this._txtHostName = new LCDTextBlock()
            {
                Left = 175,
                Top = 100,
                Height = 16,
                Width = 80,
                Font = LCDASCIIFonts.ByName("@Fixedsys"),
                TextHorizontalAligment = Alignment.Right
            };

            // Looked up once here; the text is null if the lookup fails or finds no IPv4 address.
            this._ip = new LCDTextBlock()
            {
                Left = 175,
                Top = 114,
                Height = 16,
                Width = 80,
                Font = LCDASCIIFonts.ByName("@DotumChe"),
                TextHorizontalAligment = Alignment.Right,
                Text = GetLocalIP()
            };

            // Must run before the Add calls below, which read the three switch fields it assigns.
            BuildSwitchs(0, 48);

            Elements.Add(txt_OzLidar);
            Elements.Add(line_nav_off);
            Elements.Add(gp_engery);
            Elements.Add(gp_freq);
            Elements.Add(_engery);
            Elements.Add(_waveLength);
            Elements.Add(_freq);
            Elements.Add(deg1);
            Elements.Add(_temp1);
            Elements.Add(deg2);
            Elements.Add(_temp2);
            Elements.Add(txt_amp);
            Elements.Add(_current);
            Elements.Add(_txtHostName);
            Elements.Add(_ip);
            Elements.Add(_laserComm);
            Elements.Add(_ctrlComm);
            Elements.Add(_DGPSComm);
        }

        protected override void UpdateElements()
        {
            // Runs on the worker thread before every draw pass.
            _txtHostName.Text = this._unit.DevName;
        }

        protected override void CloseScreen()
        {
        }

        private void BuildSwitchs(int x, int y)
        {
            // With BuildSwitchs(0, 48) the switches land at y 48 (LASER), 64 (DGPS) and 80 (CTRL),
            // each 80 wide, clear of the numbers starting at x 82.
            int i = y;
            this._laserComm = new LCDSwitch()
            {
                Left = x,
                Top = i,
                Width = 80,
                Height = 16,
                LableFont = LCDASCIIFonts.ByName("@Fixedsys"),
                LableText = "LASER"
            };
            i += 16;
            this._DGPSComm = new LCDSwitch()
            {
                Left = x,
                Top = i,
                Width = 80,
                Height = 16,
                LableFont = LCDASCIIFonts.ByName("@Fixedsys"),
                LableText = "DGPS"
            };
            i += 16;
            this._ctrlComm = new LCDSwitch()
            {
                Left = x,
                Top = i,
                Width = 80,
                Height = 16,
                LableFont = LCDASCIIFonts.ByName("@Fixedsys"),
                LableText = "CTRL"
            };
        }

        public string GetLocalIP()
        {
            string ip = null;
            try
            {
                string hostName = Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
                // The loop keeps overwriting ip, so the last IPv4 address in the list wins; IPv6
                // entries are skipped.
                for (int i = 0; i < ipEntry.AddressList.Length; i++)
                {
                    if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        ip = ipEntry.AddressList[i].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // DNS failures are only traced and the method returns null.
                Trace.WriteLine(ex);
            }
            return ip;
        }
    }
}
