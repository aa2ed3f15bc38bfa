/*
 * Contract for a surface listener. It is initialised with an id and an RdpSurfaceMultiplexor,
 * started, ticked with elapsed milliseconds, and closed with an RdpError. It takes drawing calls
 * for filled rectangles and screen copies, and pointer new, free and set calls.
 */
using System.Drawing;

using FreeRDP;

namespace Zalmevik.Server.Common.RDP
{
    public interface IRdpSurfaceListener
    {
        void Initialize(string listenerId, RdpSurfaceMultiplexor muxInstance);

        bool RenderCursor
        {
            get;
        }

        void Start();

        void Close(RdpError rdpError);

        void Tick(long deltaMilliseconds);

        void MultiOpaqueRect(Color color, Rectangle[] rectangles);

        void OpaqueRect(Color color, Rectangle rectangle);

        void ScrBlt(Rectangle targetRect, int sourceX, int sourceY, Rectangle? clipRect);

        void PointerNew(int id, CursorInfo cursorInfo);

        void PointerFree(int id);

        void PointerSet(int id);
    }
}
