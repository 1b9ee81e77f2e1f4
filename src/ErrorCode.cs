/*
 * Numeric AD card error codes form one unbroken block from 601 to 612. They follow the steps of
 * card setup and use: initialisation, sample rate, trigger, the four channels one by one, average
 * mode, start of acquisition, then signal capture.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 采集卡错误码
    /// </summary>
    public static class ErrorCode
    {
        public const int InitADCardFailed = 601;
        public const int SetSampleRateFailed = 602;
        public const int InitADCardSetupTriggerFailed = 603;
        public const int InitCH0Failed = 604;
        public const int InitCH1Failed = 605;
        public const int InitCH2Failed = 606;
        public const int InitCH3Failed = 607;
        public const int SetupMemoryAverageModeFailed = 608;
        public const int StartAquistionFailed = 609;
        public const int CaptureSignalFailed = 610;
        public const int GetAverageCountFailedInCaptureSignal = 611;
        public const int GetCardStatuFailedInCpatureSingal = 612;
    }
}
