using System.Drawing;

namespace FreeRDP
{
    public interface IRdpListener : IClipboardListener, ILogger
    {
        /// <summary>
        /// Invoked when the remote client disconnects with a rdp error condition  
        /// 
        /// Matches FreeRDP PeerDisconnected() 
        /// </summary>
        /// <param name="rdpError">The <c ref="RdpError"></c> condition</param>
        void RdpDisconnect(RdpError rdpError);
        
        /// <summary>
        /// First notification that one or more updates is about to take place (expect one or more shortly after this method is invoked)
        /// 
        /// Matches FreeRDP Begin()
        /// </summary>
        void BeginPaint();

        /// <summary>
        /// Notification that all updates have taken place 
        /// 
        /// Matches FreeRDP End()
        /// </summary>
        void EndPaint();
        
        /// <summary>
        /// Notification that the drawable area bounds has been set (or If rectangle is empty, reset)
        /// </summary>
        /// <param name="rectangle">The rectangle</param>
        void SetBounds(Rectangle? rectangle);
        
        /// <summary>
        /// The rdp session lock/scroll states or pdu synchronization processing states changed
        /// 
        /// Matches FreeRDP Synchronize()
        /// </summary>
        void Synchronize();
        
        /// <summary>
        /// The desktop resolution has changed, this typically occurs on session takeover, reconnection or server initiated setting changes 
        /// 
        /// Matches FreeRDP DesktopResize()
        /// </summary>
        void DesktopResize();

        /// <summary>
        /// Draw a bitmap. The bitmap data has already been decompressed and completely reassembled before this method is invoked  
        /// 
        /// Matches FreeRDP Bitmap()
        /// 
        /// </summary>
        /// <param name="destLeft">x left of destination</param>
        /// <param name="destTop">y top of destination</param>
        /// <param name="destRight">x right of destination</param>
        /// <param name="destBottom">y bottom of destination</param>
        /// <param name="width">The bitmap width</param>
        /// <param name="height">The bitmap height</param>
        /// <param name="bitsPerPixel">The bitmap color format </param>
        /// <param name="flags">Bitmap flags</param>
        /// <param name="bitmapLength">Buffer length</param>
        /// <param name="compressed">0 if bitmap is not compressed, non 0 otherwise</param>
        /// <param name="bitmapBytes">byte data for the bitmap</param>
        void BitmapUpdate(int destLeft, int destTop, int destRight, int destBottom, int width, int height, 
            int bitsPerPixel, int flags, int bitmapLength, int compressed, byte[] bitmapBytes);

        /// <summary>
        /// Notifies about new color map that will be used when rendered in 8bPP
        /// 
        /// *** PALETTE IS A NOT CURRENTLY SUPPORT SO THIS COULD END UP HAVING A VARIOUS SIGNATURES AND GET TWEAKED ***
        /// 
        /// Matches FreeRDP Palette()
        /// </summary>
        void Palette();

        /// <summary>
        /// Notifies to play a sound on the client
        /// 
        /// Matches FreeRDP PlaySound()
        /// </summary>
        void PlaySound();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP SurfaceBits()
        /// </summary>
        void SurfaceBits();
        
        /// <summary>
        ///  *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP DstBlt()
        /// </summary>
        void DstBlt();
        
        /// <summary>
        ///  *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP PatBlt()
        /// </summary>
        void PatBlt();
        
        /// <summary>
        /// Screen blt. Paints a rectangle by copying the source from another point on the screen bitmap 
        /// 
        /// Matches FreeRDP ScrBlt()
        /// </summary>
        /// <param name="target">target rectangle</param>
        /// <param name="sourceX">source x position</param>
        /// <param name="sourceY">source y position</param>
        void ScrBlt(Rectangle target, int sourceX, int sourceY);
        
        /// <summary>
        /// PConst color opaque rectangle. Paints a rectangle using the given color and rectangle parameters 
        /// 
        /// Matches FreeRDP OpaqueRect()
        /// </summary>
        void OpaqueRect(Color color, Rectangle rectangle);
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP DrawNineGrid()
        /// </summary>
        void DrawNineGrid();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP MultiDstBlt()
        /// </summary>
        void MultiDstBlt();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP MultiPatBlt()
        /// </summary>
        void MultiPatBlt();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP MultiScrBlt()
        /// </summary>
        void MultiScrBlt();
        
        /// <summary>
        /// 
        /// *** PColor is a NOT currently SUPPORT SO THIS COULD END UP HAVING A VARIOUS SIGNATURES AND GET TWEAKED *** 
        /// 
        /// Paints one or more rectangles using the same given color and a list of rectangles
        /// 
        /// Matches FreeRDP MultiOpaqueRect()
        /// </summary>
        void MultiOpaqueRect(Color color, Rectangle[] rectangles );
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP MultiDrawNineGrid()
        /// </summary>
        void MultiDrawNineGrid();

        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP LineTo()
        /// </summary>
        void LineTo();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP Polyline()
        /// </summary>
        void Polyline();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP MemBlt()
        /// </summary>
        void MemBlt();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP Mem3Blt()
        /// </summary>
        void Mem3Blt();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP SaveBitmap()
        /// </summary>
        void SaveBitmap();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP GlyphIndex()
        /// </summary>
        void GlyphIndex();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP FastIndex()
        /// </summary>
        void FastIndex();

        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP FastGlyph()
        /// </summary>
        void FastGlyph();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP PolygonSC()
        /// </summary>
        void PolygonSC();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP PolygonCB()
        /// </summary>
        void PolygonCB();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP EllipseSC()
        /// </summary>
        void EllipseSC();
        
        /// <summary>
        /// *** NOT YET SUPPORTED *** 
        /// 
        /// Matches FreeRDP EllipseCB()
        /// </summary>
        void EllipseCB();
        
        /// <summary>
        /// The system hide or move the mouse pointer
        /// 
        /// Matches FreeRDP PointerPosition()
        /// </summary>
        void PointerUpdatePosition(Point position);
        
        /// <summary>
        /// The system hide or move the mouse pointer
        /// 
        /// Matches FreeRDP PointerSystem()
        /// </summary>
        void PointerUpdateSystem();

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerColor()
        /// </summary>
        void PointerUpdateColor();

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerNew()
        /// </summary>
        void PointerUpdateNew();

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerCached()
        /// </summary>
        void PointerUpdateCached();

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerNew()
        /// </summary>
        void PointerNew(int id, CursorInfo cursorInfo);
        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        /// 
        /// Matched FreeRDP PointerFree()       
        /// </summary>
        void PointerFree(int id);

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        /// 
        /// Matched FreeRDP PointerSet()       
        /// </summary>
        void PointerSet(int id);

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerSetNull()
        /// </summary>
        void PointerSetNull();

        /// <summary>
        /// *** NOT YET FULLY SUPPORTED ***
        ///
        /// Matches FreeRDP PointerSetDefault()
        /// </summary>
        void PointerSetDefault();

        /// <summary>
        /// Notifies server of system ticks
        /// 
        /// Matches RDPSND ServerPeer Tick()
        /// </summary>
        /// <param name="deltaMilliseconds"></param>
        void Tick(long deltaMilliseconds);
        
    }
}
