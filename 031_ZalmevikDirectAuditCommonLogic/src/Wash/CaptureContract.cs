namespace Zalmevik.DirectAudit.Wash.WashContract
{
    /// <summary>
    /// Capture contract between the agent and the in-session recorder (wash).
    /// </summary>
    public static class CaptureContract
    {
        /// <summary>
        /// Colour depth the recorder captures at. The names of each value are those the agent,
        /// the recorder and the configuration tool use.
        /// </summary>
        public enum PixelFormat
        {
            wddzCaptureFormatRaw = 0,
            FmtNative = wddzCaptureFormatRaw,
            BPPNative = wddzCaptureFormatRaw,

            wddzCaptureFormat8BPPIndexed = 1,
            Fmt8Bits = wddzCaptureFormat8BPPIndexed,
            BPPIndexed8 = wddzCaptureFormat8BPPIndexed,
            PIXEL_8_BPP = wddzCaptureFormat8BPPIndexed,

            wddzCaptureFormat16BPPRGB555 = 2,
            Fmt16Bits555 = wddzCaptureFormat16BPPRGB555,
            BPPRGB555 = wddzCaptureFormat16BPPRGB555,
            PIXEL_15_BPP = wddzCaptureFormat16BPPRGB555,

            Format16bppRgb565 = 3,
            Fmt16Bits565 = Format16bppRgb565,
            BPPGray16 = Format16bppRgb565,
            PIXEL_16_BPP = Format16bppRgb565,

            wddzCaptureFormat32BPPRGB = 4,
            Fmt32Bits = wddzCaptureFormat32BPPRGB,
            BPPARGB32 = wddzCaptureFormat32BPPRGB,
            PIXEL_32_BPP = wddzCaptureFormat32BPPRGB,
        }
    }
}
