/*
 * Defines the red, green and blue start offsets for several formats; each gap between offsets sets
 * how many slots the section before it spans.
 */
namespace Zalmevik.Garratia.Rfb
{
    internal partial class TransformTables
    {
        // ColorMap15 Red  and 16 Red
        public const int TCtoCM15_Red = 0;
        public const int TCtoCM15_Green = 32;
        public const int TCtoCM15_Blue = 64;

        public const int TCtoCM16_Red = 0;
        public const int TCtoCM16_Green = 32;
        /// <summary>
        /// Blue starts at 96, after 32 red slots and 64 green slots, so green spans twice as many
        /// slots here as in the 15 variant.
        /// </summary>
        public const int TCtoCM16_Blue = 32 + 64;

        public const int TCtoCM32_Red = 0;
        public const int TCtoCM32_Green = 256;
        public const int TCtoCM32_Blue = 512;

        public const int TC32toTC16_Green = 256;
        /// <summary>
        /// Red and green span 256 slots each.
        /// </summary>
        public const int TC32toTC16_Blue = 256 + 256;

        public const int TC32toTC15_Green = 256;
        public const int TC32toTC15_Blue = 256 + 256;
    }
}
