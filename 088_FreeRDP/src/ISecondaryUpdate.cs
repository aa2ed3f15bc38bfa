/*
 * Handlers for cache orders. Each one gets the native context and a raw pointer to one decoded
 * order that stores a bitmap, color table, glyph or brush, so implementers need unsafe code.
 */
using FreeRDP.Native;

namespace FreeRDP
{
	public unsafe interface ISecondaryUpdate
	{
		void CacheBitmap(rdpContext* context, CacheBitmapOrder* cacheBitmapOrder);
		void CacheBitmapV2(rdpContext* context, CacheBitmapV2Order* cacheBitmapV2Order);
		void CacheBitmapV3(rdpContext* context, CacheBitmapV3Order* cacheBitmapV3Order);
		void CacheColorTable(rdpContext* context, CacheColorTableOrder* cacheColorTableOrder);
		void CacheGlyph(rdpContext* context, CacheGlyphOrder* cacheGlyphOrder);
		void CacheGlyphV2(rdpContext* context, CacheGlyphV2Order* cacheGlyphV2Order);
		void CacheBrush(rdpContext* context, CacheBrushOrder* cacheBrushOrder);
	}
}
