/*
 * Managed mirrors of RDP drawing data: primary drawing orders, secondary palette and stream
 * orders, pointer updates and surface commands. None of these structs has a StructLayout
 * attribute, so C# lays each one out sequentially in declaration order. Where a struct crosses to
 * native code by pointer, as SurfaceBits does through IUpdate, the field order and sizes must
 * match the native side. Rectangles are mostly given as left, top, width and height, but
 * SaveBitmapOrder uses right and bottom edges instead. Pointer fields refer to memory outside the
 * struct, so copying a struct copies only the address.
 */
using FreeRDP.Native;

namespace FreeRDP
{
	#region Primary order structs
	
	/// <summary>
	/// Describes a line from (nXStart, nYStart) to (nXEnd, nYEnd). The pen fields, bRop2 and
	/// backMode are carried as raw uint values and are not interpreted here.
	/// </summary>
	public struct LineToOrder
    {
        public uint backMode;
        public int nXStart;
        public int nYStart;
        public int nXEnd;
        public int nYEnd;
        public uint backColor;
        public uint bRop2;
        public uint penStyle;
        public uint penWidth;
        public uint penColor;
    }
    
    /// <summary>
    /// Draws a cached bitmap into the destination rectangle, with nXSrc and nYSrc as the source
    /// offset. The bitmap field is a raw rdpBitmap pointer, and nothing in this struct frees it.
    /// </summary>
    public struct MemBltOrder
    {
        public uint cacheId;
        public uint colorIndex;
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public int nXSrc;
        public int nYSrc;
        public uint cacheIndex;
        public unsafe rdpBitmap* bitmap;
    }
    
    /// <summary>
    /// Same fields as MemBltOrder plus colors and a brush. The brush is embedded by value, so the
    /// size of rdpBrush shifts the offsets of cacheIndex and bitmap.
    /// </summary>
    public struct Mem3BltOrder
    {
        public uint cacheId;
        public uint colorIndex;
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public int nXSrc;
        public int nYSrc;
        public uint backColor;
        public uint foreColor;
        public rdpBrush brush;
        public uint cacheIndex;
        public unsafe rdpBitmap* bitmap;
    }
    
    /// <summary>
    /// codeDeltaList is only a pointer; cbData and nDeltaEntries describe the encoded list it
    /// addresses.
    /// </summary>
    public struct MultiDrawNineGridOrder
    {
        public int srcLeft;
        public int srcTop;
        public int srcRight;
        public int srcBottom;
        public uint bitmapId;
        public uint nDeltaEntries;
        public uint cbData;
        public unsafe byte* codeDeltaList;
    }
	
	/// <summary>
	/// Holds the bounding rectangle, a rectangle count and a byte count; no field in it carries
	/// rectangle data.
	/// </summary>
	public struct MultiDstBltOrder
	{
		public int nLeftRect;
		public int nTopRect;
		public int nWidth;
		public int nHeight;
		public uint bRop;
		public uint numRectangles;
		public uint cbData;
	}

    /// <summary>
    /// The single color applies to the whole order; numRectangles and cbData describe the
    /// sub-rectangles.
    /// </summary>
    public struct MultiOpaqueRectOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint color;
        public uint numRectangles;
        public uint cbData;
        public int rectangles;
    }

    /// <summary>
    /// Like PatBltOrder, but the brush is held inline by value rather than through a pointer.
    /// </summary>
    public struct MultiPatBltOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public uint backColor;
        public uint foreColor;
        public rdpBrush brush;
        public uint numRectangles;
        public uint cbData;
    }
    
    /// <summary>
    /// Screen-to-screen copy variant: the source is given only by nXSrc and nYSrc, with no cache id
    /// or bitmap pointer.
    /// </summary>
    public struct MultiScrBltOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public int nXSrc;
        public int nYSrc;
        public uint numRectangles;
        public uint cbData;
        public int rectangles;
    }
	
	/// <summary>
	/// The four edge sizes are unsigned, so they can never be negative; crTransparent is a raw
	/// color value.
	/// </summary>
	public struct NineGridBitmapInfo
	{
		public uint flFlags;
        public uint ulLeftWidth;
        public uint ulRightWidth;
        public uint ulTopHeight;
        public uint ulBottomHeight;
        public uint crTransparent;
	}
	
    /// <summary>
    /// indices points to cIndices 16-bit entries; when cIndices is zero there is nothing to read.
    /// </summary>
    public struct OffscreenDeleteList
    {
        public uint cIndices;
        public unsafe ushort* indices; /* 16-bit cache indices */
    }
    
    public struct OpaqueRectOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint color;
    }

    /// <summary>
    /// The bounds field points to a native rdpBounds, so changing it changes the shared bounds; the
    /// delta fields are plain ints.
    /// </summary>
    public struct OrderInfo
    {
        public uint orderType;
        public uint fieldFlags;
        public unsafe rdpBounds* bounds;
        public int deltaBoundLeft;
        public int deltaBoundTop;
        public int deltaBoundRight;
        public int deltaBoundBottom;
        public int deltaCoordinates;
    }

    /// <summary>
    /// Three bytes with no alpha and no padding, so an entry array packs at 3 bytes per entry:
    /// entry 2 starts at byte 6 of PaletteUpdate.entries.
    /// </summary>
    public struct PaletteEntry
    {
        public byte red;
        public byte green;
        public byte blue;
    }
	
    /// <summary>
    /// The brush is a pointer here, unlike the inline rdpBrush in Mem3BltOrder and
    /// MultiPatBltOrder, so copies of this order share one brush.
    /// </summary>
    public struct PatBltOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public uint backColor;
        public uint foreColor;
        public unsafe rdpBrush* brush;
    }

    /// <summary>
    /// Holds a full brush inline, whereas PolygonSCOrder below carries only a single brushColor.
    /// </summary>
    public struct PolygonCBOrder
    {
        public int xStart;
        public int yStart;
        public uint bRop2;
        public uint fillMode;
        public uint backColor;
        public uint foreColor;
        public rdpBrush brush;
        public uint nDeltaEntries;
        public uint cbData;
        public unsafe byte* codeDeltaList;
    }
	
    public struct PolygonSCOrder
    {
        public int xStart;
        public int yStart;
        public uint bRop2;
        public uint fillMode;
        public uint brushColor;
        public uint nDeltaEntries;
        public uint cbData;
        public unsafe byte* codeDeltaList;
    }

	/// <summary>
	/// points addresses numPoints DeltaPoint entries that start from (xStart, yStart); cbData is
	/// kept alongside them.
	/// </summary>
	public struct PolylineOrder
	{
		public int xStart;
        public int yStart;
        public uint bRop2;
        public uint penColor;
        public uint numPoints;
        public uint cbData;
        public unsafe DeltaPoint* points;
	}

    /// <summary>
    /// Uses right and bottom edges rather than width and height, unlike the other rectangle orders
    /// here.
    /// </summary>
    public struct SaveBitmapOrder
    {
        public uint savedBitmapPosition;
        public int nLeftRect;
        public int nTopRect;
        public int nRightRect;
        public int nBottomRect;
        public uint operation; /* SAVE or RESTORE */
    }

    public struct ScrBltOrder
    {
        public int nLeftRect;
        public int nTopRect;
        public int nWidth;
        public int nHeight;
        public uint bRop;
        public int nXSrc;
        public int nYSrc;
    }
	
	#endregion
	
	#region Secondary order structs
	
	/// <summary>
	/// entries points to an array of 3-byte PaletteEntry values held outside the struct; number is
	/// not checked against it here.
	/// </summary>
	public struct PaletteUpdate
    {
        public uint number;
		public unsafe PaletteEntry* entries;
    }

	public struct PlaySoundUpdate
	{
		public uint duration;
		public uint frequency;
	}
	
	/// <summary>
	/// The first stream order carries the bitmap attributes and total size along with its first
	/// block.
	/// </summary>
	public struct StreamBitmapFirstOrder
    {
        public uint bitmapFlags;
        public uint bitmapBpp;
        public uint bitmapType;
        public uint bitmapWidth;
        public uint bitmapHeight;
        public uint bitmapSize;
        public uint bitmapBlockSize;
		public unsafe byte* bitmapBlock;
    }

    /// <summary>
    /// Carries only flags, type and one block, so the width, height, bpp and total size come from
    /// the matching first order.
    /// </summary>
    public struct StreamBitmapNextOrder
    {
        public uint bitmapFlags;
        public uint bitmapType;
        public uint bitmapBlockSize;
		public unsafe byte* bitmapBlock;
    }
	
	#endregion
	
	#region Pointer structs
	
	/// <summary>
	/// Holds only a cache index and no image data.
	/// </summary>
	public struct PointerCachedUpdate
	{
		public uint cacheIndex;
	}
	
	/// <summary>
	/// The two mask pointers are paired with lengthXorMask and lengthAndMask; the mask bytes stay
	/// outside the struct.
	/// </summary>
	public struct PointerColorUpdate
	{
	    public uint cacheIndex;
	    public uint xPos;
	    public uint yPos;
	    public uint width;
	    public uint height;
	    public uint lengthAndMask;
	    public uint lengthXorMask;
		public unsafe byte* xorMaskData;
		public unsafe byte* andMaskData;
	}

	public struct PointerPositionUpdate
	{
	    public uint xPos;
	    public uint yPos;
	}

	public struct PointerSystemUpdate
	{
		public uint type;
	}
	
	#endregion
	
	#region Surface bits
	
	public struct SurfaceBits
	{
        public uint cmdType; /* The command type. */
        public uint destLeft; /* The X coordinate of the left edge of the destination rectangle. */
        public uint destTop; /* The Y coordinate of the top edge of the destination rectangle. */
        public uint destRight; /* The X coordinate of the right edge of the destination rectangle. */
        public uint destBottom; /* The Y coordinate of the bottom edge of the destination rectangle. */
        public uint bpp; /* The color depth in bits-per-pixel of the bitmap data. */
        /* Extended Bitmap Data (TS_BITMAP_DATA_EX) fields */
        public uint codecID;
        public uint width; /* The width of the bitmap data, in pixels. */
        public uint height; /* The height of the bitmap data, in pixels. */
        public uint bitmapDataLength; /* An unsigned 32-bit integer containing the size, in bytes, of the compressed bitmap data. */
        /// <summary>
        /// Only the address is held, so copying SurfaceBits does not copy the bitmap bytes.
        /// </summary>
        public unsafe byte* bitmapData;
    }
	
	public struct SurfaceFrameMarker
	{
	    public uint frameAction;
	    public uint frameId;
	}

	public struct SwitchSurfaceOrder
	{
	    public uint bitmapId;
	}
	
	#endregion
}
