/*
 * Screen update callbacks. Each gets the native context pointer and, for most, a pointer to one
 * decoded update, covering paint start and end, bounds, synchronize, resize, bitmaps, palettes,
 * sound and surface bits.
 */
using FreeRDP.Native;

namespace FreeRDP
{
	public unsafe interface IUpdate
	{
		void BeginPaint(rdpContext* context);
		void EndPaint(rdpContext* context);
		void SetBounds(rdpContext* context, rdpBounds* bounds);
		void Synchronize(rdpContext* context);
		void DesktopResize(rdpContext* context);
		void BitmapUpdate(rdpContext* context, BitmapUpdate* bitmap);
		void Palette(rdpContext* context, PaletteUpdate* palette);
		void PlaySound(rdpContext* context, PlaySoundUpdate* playSound);
		void SurfaceBits(rdpContext* context, SurfaceBits* surfaceBits);
	}
}
