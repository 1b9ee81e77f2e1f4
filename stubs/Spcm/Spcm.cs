// Stand-in for Spectrum's spcm driver and its C# wrapper (namespace Spcm), which drive the
// M4i.4411-x8 AD card. Neither the card nor the driver can be had here: this is a plain card
// with only the members the DCU calls. SetParam stores each register, GetParam gives back what
// was set, and a DMA fills the transfer buffer from a signal of its own: channel ch, sample k
// holds k * (ch + 1), summed over SPC_AVERAGES in average mode (int32) and once in single mode (int16).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spcm
{
    public static class SPC_REGS0
    {
        public const int SPC_M2CMD = 1;
        public const int SPC_M2STATUS = 2;
        public const int SPC_M2STATUS_CARD_READY = 0x4;
        public const int SPC_M2CMD_DATA_STARTDMA = 3;
        public const int SPC_CARDMODE = 4;
        public const int SPC_CHENABLE = 5;
        public const int SPC_CLOCKMODE = 6;
        public const int SPC_SAMPLERATE = 7;
        public const int SPC_MEMSIZE = 8;
        public const int SPC_POSTTRIGGER = 9;
        public const int SPC_DCLEVEL = 10;
        public const int SPC_TRIG_AVERAGE_COUNT = 11;
        public const int SPC_TRIG_ORMASK = 12;
        public const int SPC_TRIG_EXT0_MODE = 13;
        public const int SPC_TRIG_CH_LEVEL0 = 14;
    }

    public static class SPC_REGS1
    {
        public const int SPC_SEGMENTSIZE = 20;
        public const int SPC_AVERAGES = 21;
        public const int SPC_AMP0 = 30, SPC_AMP1 = 31, SPC_AMP2 = 32, SPC_AMP3 = 33;
        public const int SPC_12BIT_ODD0 = 40, SPC_12BIT_ODD1 = 41, SPC_12BIT_ODD2 = 42, SPC_12BIT_ODD3 = 43;
        public const int SPC_OFFS0 = 50, SPC_OFFS1 = 51, SPC_OFFS2 = 52, SPC_OFFS3 = 53;
        public const int SPC_50OHM0 = 60, SPC_50OHM1 = 61, SPC_50OHM2 = 62, SPC_50OHM3 = 63;
        public const int SPC_DOUBLEOUT0 = 70, SPC_DOUBLEOUT1 = 71, SPC_DOUBLEOUT2 = 72, SPC_DOUBLEOUT3 = 73;
    }

    public static class SPC_M2CMDS
    {
        public const int M2CMD_CARD_RESET = 0x1;
        public const int M2CMD_CARD_START = 0x2;
        public const int M2CMD_CARD_ENABLETRIGGER = 0x4;
        public const int M2CMD_CARD_STOP = 0x8;
        public const int M2CMD_CARD_WAITREADY = 0x10;
    }

    public static class SPC_M2CMD_DATA
    {
        public const int M2CMD_DATA_STARTDMA = 0x100;
        public const int M2CMD_DATA_WAITDMA = 0x200;
        public const int SPCM_DIR_CARDTOPC = 1;
    }

    public static class SPC_CARDMODES
    {
        public const int SPC_REC_STD_SINGLE = 1;
        public const int SPC_REC_AVERAGE = 2;
    }

    public static class SPC_CH_ENABLES
    {
        public const int CHANNEL4 = 0xF;
    }

    public static class SPC_CLOCKMODES
    {
        public const int SPC_CM_INTPLL = 1;
    }

    public static class Drv
    {
        public const uint ERR_HANDLE = 1;
        public const uint ERR_VALUE = 2;
        // 16-bit card: full scale of a sample
        const int FullScale = 32767;
        const long MaxSampleRate = 130000000;

        class Card
        {
            public Dictionary<int, long> Regs = new Dictionary<int, long>();
            public bool Started;
            public IntPtr Buffer;
            public ulong Length;

            public long Get(int reg)
            {
                long value;
                Regs.TryGetValue(reg, out value);
                return value;
            }
        }

        static Dictionary<IntPtr, Card> _cards = new Dictionary<IntPtr, Card>();
        static int _lastHandle = 0;

        /// <summary>
        /// This stub ignores the device name and always returns a new handle; the real driver
        /// returns a null handle when no card can be opened.
        /// </summary>
        public static IntPtr spcm_hOpen(string deviceName)
        {
            lock (_cards)
            {
                IntPtr handle = new IntPtr(++_lastHandle);
                _cards[handle] = new Card();
                return handle;
            }
        }

        static Card Find(IntPtr hDevice)
        {
            Card card;
            lock (_cards)
                _cards.TryGetValue(hDevice, out card);
            return card;
        }

        public static void spcm_vClose(IntPtr hDevice)
        {
            lock (_cards)
                _cards.Remove(hDevice);
        }

        public static uint spcm_dwSetParam_i32(IntPtr hDevice, int reg, int value)
        {
            return spcm_dwSetParam_i64(hDevice, reg, value);
        }

        public static uint spcm_dwSetParam_i64(IntPtr hDevice, int reg, long value)
        {
            Card card = Find(hDevice);
            if (card == null)
                return ERR_HANDLE;
            if ((reg == SPC_REGS1.SPC_AVERAGES && value < 1) || (reg == SPC_REGS0.SPC_SAMPLERATE && (value < 1 || value > MaxSampleRate)))
                return ERR_VALUE;
            if (reg != SPC_REGS0.SPC_M2CMD)
            {
                card.Regs[reg] = value;
                return 0;
            }

            if ((value & SPC_M2CMDS.M2CMD_CARD_RESET) != 0)
                card.Regs.Clear();
            if ((value & SPC_M2CMDS.M2CMD_CARD_START) != 0)
                card.Started = true;
            if ((value & SPC_M2CMDS.M2CMD_CARD_STOP) != 0)
                card.Started = false;
            // Here the DMA runs at once inside SetParam and writes computed values; a real card
            // transfers samples recorded from its inputs.
            if ((value & SPC_M2CMD_DATA.M2CMD_DATA_STARTDMA) != 0)
                Transfer(card);
            return 0;
        }

        public static uint spcm_dwGetParam_i32(IntPtr hDevice, int reg, ref int value)
        {
            Card card = Find(hDevice);
            if (card == null)
                return ERR_HANDLE;
            if (reg == SPC_REGS0.SPC_DCLEVEL)
                value = FullScale;
            else if (reg == SPC_REGS0.SPC_TRIG_AVERAGE_COUNT)
                value = (int)card.Get(SPC_REGS1.SPC_AVERAGES);
            else if (reg == SPC_REGS0.SPC_M2STATUS)
                value = card.Started ? SPC_REGS0.SPC_M2STATUS_CARD_READY : 0;
            else
                value = (int)card.Get(reg);
            return 0;
        }

        /// <summary>
        /// Only the buffer and its length are kept here; bufType, direction, notifySize and
        /// boardOffset are ignored, whereas the real driver uses them to set up the transfer.
        /// </summary>
        public static uint spcm_dwDefTransfer_i64(IntPtr hDevice, int bufType, int direction, uint notifySize, IntPtr buffer, ulong boardOffset, ulong length)
        {
            Card card = Find(hDevice);
            if (card == null)
                return ERR_HANDLE;
            card.Buffer = buffer;
            card.Length = length;
            return 0;
        }

        static void Transfer(Card card)
        {
            bool average = card.Get(SPC_REGS0.SPC_CARDMODE) == SPC_CARDMODES.SPC_REC_AVERAGE;
            int valueSize = average ? 4 : 2;
            long averages = average ? card.Get(SPC_REGS1.SPC_AVERAGES) : 1;
            long samples = Math.Min(card.Get(SPC_REGS0.SPC_MEMSIZE), (long)card.Length / (4 * valueSize));

            byte[] data = new byte[samples * 4 * valueSize];
            for (int k = 0; k < samples; k++)
            {
                for (int ch = 0; ch < 4; ch++)
                {
                    long value = k * (ch + 1) * averages;
                    byte[] bytes = average ? BitConverter.GetBytes((int)value) : BitConverter.GetBytes((short)value);
                    bytes.CopyTo(data, (k * 4 + ch) * valueSize);
                }
            }
            Marshal.Copy(data, 0, card.Buffer, data.Length);
        }
    }
}
