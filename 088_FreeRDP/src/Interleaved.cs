using System;

namespace FreeRDP
{
    /// <summary>
    /// The interleaved RLE bitmap codec of RDP (MS-RDPBCGR 2.2.9.1.1.3.1.2.4) for 16 bits a pixel:
    /// background, foreground, dithered and colour runs, foreground/background masks and raw pixels,
    /// each row built from the one above it (black above the first).
    /// </summary>
    public static class Interleaved
    {
        private const int RegularBgRun = 0x0, RegularFgRun = 0x1, RegularFgBgImage = 0x2, RegularColorRun = 0x3, RegularColorImage = 0x4;
        private const int LiteSetFgFgRun = 0xC, LiteSetFgFgBgImage = 0xD, LiteDitheredRun = 0xE;
        private const int MegaBgRun = 0xF0, MegaFgRun = 0xF1, MegaFgBgImage = 0xF2, MegaColorRun = 0xF3, MegaColorImage = 0xF4,
            MegaSetFgRun = 0xF6, MegaSetFgBgImage = 0xF7, MegaDitheredRun = 0xF8, SpecialFgBg1 = 0xF9, SpecialFgBg2 = 0xFA,
            White = 0xFD, Black = 0xFE;

        public static void RleDecompress16to16(byte[] source, byte[] destination, int width, int height)
        {
            int rowDelta = width * 2;
            int src = 0;
            int dst = 0;
            ushort fgPel = 0xFFFF;
            bool insertFgPel = false;
            bool firstLine = true;

            Func<int, ushort> above = at => (ushort)(destination[at - rowDelta] | destination[at - rowDelta + 1] << 8);
            Action<ushort> write = pixel =>
            {
                destination[dst] = (byte)pixel;
                destination[dst + 1] = (byte)(pixel >> 8);
                dst += 2;
            };
            Func<ushort> readPixel = () =>
            {
                ushort pixel = (ushort)(source[src] | source[src + 1] << 8);
                src += 2;
                return pixel;
            };
            Action<byte, int> writeMask = (mask, count) =>
            {
                for (int bit = 0; bit < count; bit++)
                {
                    bool fg = (mask & (1 << bit)) != 0;
                    if (firstLine)
                        write(fg ? fgPel : (ushort)0);
                    else
                        write(fg ? (ushort)(above(dst) ^ fgPel) : above(dst));
                }
            };

            while (src < source.Length && dst < destination.Length)
            {
                if (firstLine && dst >= rowDelta)
                {
                    firstLine = false;
                    insertFgPel = false;
                }

                byte header = source[src];
                int code = (header & 0xC0) != 0xC0 ? header >> 5 : (header & 0xF0) == 0xF0 ? header : header >> 4;
                int runLength = RunLength(source, ref src, code, header);

                if (code == RegularBgRun || code == MegaBgRun)
                {
                    if (insertFgPel)
                    {
                        write(firstLine ? fgPel : (ushort)(above(dst) ^ fgPel));
                        runLength--;
                    }
                    for (; runLength > 0; runLength--)
                        write(firstLine ? (ushort)0 : above(dst));
                    insertFgPel = true;
                    continue;
                }
                insertFgPel = false;

                switch (code)
                {
                    case RegularFgRun:
                    case MegaFgRun:
                    case LiteSetFgFgRun:
                    case MegaSetFgRun:
                        if (code == LiteSetFgFgRun || code == MegaSetFgRun)
                            fgPel = readPixel();
                        for (; runLength > 0; runLength--)
                            write(firstLine ? fgPel : (ushort)(above(dst) ^ fgPel));
                        break;

                    case LiteDitheredRun:
                    case MegaDitheredRun:
                        ushort pixelA = readPixel();
                        ushort pixelB = readPixel();
                        for (; runLength > 0; runLength--)
                        {
                            write(pixelA);
                            write(pixelB);
                        }
                        break;

                    case RegularColorRun:
                    case MegaColorRun:
                        ushort color = readPixel();
                        for (; runLength > 0; runLength--)
                            write(color);
                        break;

                    case RegularFgBgImage:
                    case MegaFgBgImage:
                    case LiteSetFgFgBgImage:
                    case MegaSetFgBgImage:
                        if (code == LiteSetFgFgBgImage || code == MegaSetFgBgImage)
                            fgPel = readPixel();
                        for (; runLength > 0; runLength -= 8)
                            writeMask(source[src++], Math.Min(8, runLength));
                        break;

                    case RegularColorImage:
                    case MegaColorImage:
                        Buffer.BlockCopy(source, src, destination, dst, runLength * 2);
                        src += runLength * 2;
                        dst += runLength * 2;
                        break;

                    case SpecialFgBg1:
                        writeMask(0x03, 8);
                        break;

                    case SpecialFgBg2:
                        writeMask(0x05, 8);
                        break;

                    case White:
                        write(0xFFFF);
                        break;

                    case Black:
                        write(0);
                        break;

                    default:
                        throw new InvalidOperationException("Unknown interleaved RLE order 0x" + header.ToString("X2"));
                }
            }
        }

        /// <summary>
        /// Reads the order's header (and its length bytes) and returns its run length in pixels.
        /// </summary>
        private static int RunLength(byte[] source, ref int src, int code, byte header)
        {
            switch (code)
            {
                case RegularFgBgImage:
                    src++;
                    if ((header & 0x1F) != 0)
                        return (header & 0x1F) * 8;
                    return source[src++] + 1;
                case LiteSetFgFgBgImage:
                    src++;
                    if ((header & 0x0F) != 0)
                        return (header & 0x0F) * 8;
                    return source[src++] + 1;
                case RegularBgRun:
                case RegularFgRun:
                case RegularColorRun:
                case RegularColorImage:
                    src++;
                    if ((header & 0x1F) != 0)
                        return header & 0x1F;
                    return source[src++] + 32;
                case LiteSetFgFgRun:
                case LiteDitheredRun:
                    src++;
                    if ((header & 0x0F) != 0)
                        return header & 0x0F;
                    return source[src++] + 16;
                case MegaBgRun:
                case MegaFgRun:
                case MegaFgBgImage:
                case MegaColorRun:
                case MegaColorImage:
                case MegaSetFgRun:
                case MegaSetFgBgImage:
                case MegaDitheredRun:
                    int length = source[src + 1] | source[src + 2] << 8;
                    src += 3;
                    return length;
                default:
                    src++;
                    return 0;
            }
        }
    }
}
