/*
 * Keeps one 16-bit RGB565 copy of a remote desktop screen and shares it among any number of
 * IRdpSurfaceListeners, each of which has its own dirty region. The RdpClient reports drawing
 * orders through the IRdpListener callbacks. Each handled order paints the shared bitmap under
 * m_updateLock and unions the touched area into every listener's region. OpaqueRect,
 * MultiOpaqueRect and ScrBlt also forward the order to the listeners. A listener later calls
 * GetAndClearChanges with the id from AddSurfaceListener and receives clones of its dirty
 * rectangles, with the cursor drawn onto them when it renders the cursor; the shared bitmap never
 * holds the cursor. Mouse events and pointer messages keep the cursor image, position and
 * rectangle current, and listeners added before Connect are started only if the connection
 * succeeds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using FreeRDP;
using Zalmevik.Dravonex.Core.Diagnostics;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Helpers.Log4net;

using LintBall = Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall;

namespace Zalmevik.Server.Common.RDP
{
  /// <summary>
  /// This serves multiple IRdpSurfaceListeners with a given RdpSurface, managing combining changes, cursor rendering, etc.
  /// </summary>
  public class RdpSurfaceMultiplexor : IRdpListener, IClipboardListener, ILogger
  {
    #region Private state

    /// <summary>
    /// Instance state associated with one IRdpSurfaceListener.
    /// </summary>
    private class SurfaceState : IDisposable
    {
      /// <summary>
      /// Rectangles changed since this listener last called GetAndClearChanges; every painting
      /// callback unions into it, and GetAndClearChanges empties it.
      /// </summary>
      public RdpSurfaceRegion Region { get { return m_region; } }
      /// <summary>
      /// Screen rectangle where the cursor was last drawn into this listener's output, or null if
      /// it has not been drawn yet; it is compared with the current cursor rectangle to decide
      /// which areas to resend.
      /// </summary>
      public Rectangle? CursorRect { get; set; }
      public IRdpSurfaceListener Listener;
      public string ListenerName { get; set; }

      /// <summary>
      /// The region starts empty, so a newly added listener receives no change until the next paint
      /// reaches it.
      /// </summary>
      public SurfaceState(int width, int height, SessionLogger logger)
      {
        this.m_region = new RdpSurfaceRegion(width, height, logger);
        m_region.MakeEmpty();
        this.CursorRect = null;
      }

      /// <summary>
      /// Called from RdpDisconnect for every surface before the listener table is cleared.
      /// </summary>
      public void Dispose()
      {
        m_region.Dispose();
      }

      private RdpSurfaceRegion m_region;
    }

    /// <summary>
    /// Name passed to LintBall.Build by every server message handler below; each handler hands its
    /// work to Drop on the child named after the message.
    /// </summary>
    const string LINTBALL = "Server.RdpSurface";

    /// <summary>
    /// Underlying RDP client
    /// </summary>
    private RdpClient m_rdpClient;

    /// <summary>
    /// Logger
    /// </summary>
    private SessionLogger m_logger;

    /// <summary>
    /// The screen image
    /// </summary>
    private Bitmap m_bitmap;

    /// <summary>
    /// The current clip rectangle.
    /// </summary>
    private Rectangle? m_clipRect;

    /// <summary>
    /// Current cursor rectangle
    /// </summary>
    private Rectangle? m_cursorRect;

    /// <summary>
    /// Current cursor location
    /// </summary>
    private Point m_cursorLocation;

    /// <summary>
    /// Cursor cache
    /// </summary>
    private Dictionary<int, CursorInfo> m_cursors = new Dictionary<int, CursorInfo>();

    /// <summary>
    /// Current cursor info
    /// </summary>
    private CursorInfo m_cursorInfo = new CursorInfo { Icon = Icon.FromHandle(System.Windows.Forms.Cursors.Default.Handle) };

    /// <summary>
    /// Clipping rect for the entire target bitmap
    /// </summary>
    private Rectangle m_bounds;

    /// <summary>
    /// Our lock
    /// </summary>
    private object m_updateLock = new object();

    /// <summary>
    /// Connected surface listeners.
    /// </summary>
    private ConcurrentDictionary<string, SurfaceState> m_listeners = new ConcurrentDictionary<string, SurfaceState>();

    #endregion

    #region Public properties

    /// <summary>
    /// The width of the RDP bitmap.
    /// </summary>
    public int Width { get; private set; }

    /// <summary>
    /// The Height of the RDP bitmap.
    /// </summary>
    public int Height { get; private set; }

    /// <summary>
    /// RDP server port.
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// RDP server hostname.
    /// </summary>
    public string Hostname { get; private set; }

    /// <summary>
    /// NLA, on or off.
    /// </summary>
    public bool NlaEnabled { get; private set; }

    /// <summary>
    /// RDP session username
    /// </summary>
    public string Username { get; private set; }

    /// <summary>
    /// RDP session domain
    /// </summary>
    public string Domain { get; private set; }

    /// <summary>
    /// RDP Remote App Program (if not null, or Remote App Program is not started)
    /// This program executes as the session user name
    /// </summary>
    public string RemoteAppProgram { get; private set; }

    /// <summary>
    /// RDP Remote App Argument (if RemoteAppProgram is not null)
    /// </summary>
    public string RemoteAppArgument { get; private set; }

    /// <summary>
    /// Connection id
    /// </summary>
    public string ConnectionId { get; private set; }

    /// <summary>
    /// Returns the RdpClient created in the constructor, which has this object registered as its
    /// listener.
    /// </summary>
    public RdpClient ClientInstance
    {
      get
      {
        return m_rdpClient;
      }
    }

    /// <summary>
    /// Desktop App ID
    /// </summary>
    public string DesktopAppId { get; private set; }

    #endregion

    /// <summary>
    /// Only records settings and builds the client and a blank bitmap; no connection is made until
    /// Connect. The bitmap and m_bounds keep the width and height given here, because DesktopResize
    /// does not change them, so every later bounds check uses these sizes.
    /// </summary>
    public RdpSurfaceMultiplexor(string connectionId, string username, string domain, string hostname, string remoteAppProgram, string remoteAppArgument, string desktopAppId, bool nla, int port, int width, int height)
    {
      this.ConnectionId = connectionId;
      this.Username = username;
      this.Domain = domain;
      this.Hostname = hostname;
      this.RemoteAppProgram = remoteAppProgram;
      this.RemoteAppArgument = remoteAppArgument;
      this.DesktopAppId = desktopAppId;
      this.NlaEnabled = nla;
      this.Port = port;
      this.Width = width;
      this.Height = height;

      // Logger scoped to this connection id; it is also given to each SurfaceState region and used
      // by Log.
      this.m_logger = SessionLogger.GetSessionLogger("RdpSurface", connectionId);

      // Create RDP client
      this.m_rdpClient = new RdpClient();
      // Registering this object makes the client deliver its drawing, pointer and disconnect
      // callbacks to the IRdpListener methods below.
      this.m_rdpClient.RdpListeners.Add(this);
      this.m_rdpClient.DesktopWidth = Width;
      this.m_rdpClient.DesktopHeight = Height;
      this.m_rdpClient.ServerPort = this.Port;
      this.m_rdpClient.NlaSecurityEnabled = this.NlaEnabled;

      // Create screen bitmap
      this.m_bitmap = new Bitmap(Width, Height, PixelFormat.Format16bppRgb565);
      // Covers the whole bitmap; CheckRectangles clips outgoing change rectangles against it.
      this.m_bounds = new Rectangle(0, 0, Width, Height);
    }

    /// <summary>
    /// Disconnect the host altogether. Note that any IRdpSurfaceListeners should be stoped beforehand.
    /// </summary>
    public void Disconnect()
    {
      // The client is disconnected first and outside the lock; the bitmap is then released under
      // the lock, so a paint or clone in progress finishes before disposal.
      if (this.m_rdpClient != null)
        this.m_rdpClient.Disconnect();

      lock (m_updateLock)
      {
        // Clean up
        if (this.m_bitmap != null)
        {
          this.m_bitmap.Dispose();
          // From here m_bitmap is null, which is why listeners must be stopped first:
          // GetRectangles, GetFullScreenImage and the painting callbacks all dereference it.
          this.m_bitmap = null;
        }
      }
    }


    /// <summary>
    /// Connect to the RDP server.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    public RdpConnectError Connect(string password)
    {
      // Only the log message differs between RemoteApp and desktop sessions, and the password is
      // always logged as a mask.
      if (!string.IsNullOrEmpty(RemoteAppProgram))
      {
        // Log a little more information.
        this.m_logger.DebugFormat(
          "Launching RemoteApp {0} (Cmd:{1}) on server {2}:{3} as user {4} with domain {5}, and password {6}", 
          RemoteAppProgram, RemoteAppArgument, this.Hostname, this.Port, this.Username, this.Domain,
          "***");
      }
      else
      {
        // Log a little more information.
        this.m_logger.DebugFormat(
          "Connecting to RDP server {0}:{1} as user {2} with domain {3}, and password {4}",
          this.Hostname, this.Port, this.Username, this.Domain,
          "***");

      }

      // Login to the remote host
      var result = this.m_rdpClient.Connect(this.Hostname, this.Username, this.Domain, password, RemoteAppProgram, RemoteAppArgument);

      // Listeners are started only on a successful connect. A listener that throws is logged and
      // skipped by OnAllSurfaces, and listeners added after this call are not started here.
      if (result == RdpConnectError.NoError)
      {
        // Start surfaces
        this.OnAllListeners(listener => listener.Start());
      }

      return result;
    }

    /// <summary>
    /// Add a new listener on this surface.
    /// </summary>
    /// <param name="listener">Listener to add.</param>
    /// <returns>Surface ID (to be used for subsequent interaction.)</returns>
    public string AddSurfaceListener(IRdpSurfaceListener listener, string listenerName)
    {
      // A fresh GUID is the key, so AddOrUpdate always inserts, and two listeners never share a
      // region even when they have the same name.
      var listenerId = Guid.NewGuid().ToString();

      this.m_listeners.AddOrUpdate(
        listenerId,
        new SurfaceState(Width, Height, this.m_logger) { Listener = listener, ListenerName = listenerName });

      // Initialize runs after the state is stored, so the listener can already use its id with
      // GetAndClearChanges or RegionModify from inside Initialize.
      listener.Initialize(listenerId, this);

      return listenerId;
    }

    /// <summary>
    /// Return all changed sections of the screenshot as a collection of bitmaps, and
    /// as a set of rectangles, then clear the region for this listener.
    /// </summary>
    /// <returns>Collection of changed bitmaps and rectangles.</returns>
    public Tuple<Bitmap[], Rectangle[]> GetAndClearChanges(string listenerId)
    {
      // The read, clear and copy all run under m_updateLock. Without the lock, a paint callback
      // could union a rectangle after the region is read and before MakeEmpty clears it, and that
      // rectangle would be lost.
      lock (m_updateLock)
      {
        SurfaceState state = null;

        if (this.m_listeners.TryGetValue(listenerId, out state))
        {
          // Cursor management - remove previous cursor if not covered by the update rect
          // and always copy the cursor rect if the update rect intersects the cursor rect
          if (state.Listener.RenderCursor)
          {
            // When the cursor has moved, appeared or vanished since this listener's last frame,
            // both the old and new cursor rectangles become dirty. The old area is resent from the
            // cursor-free bitmap to erase the old image, and the new area is resent so the cursor
            // can be drawn there. Example: last drawn at (10,10,32,32), now at (50,10,32,32), so
            // both areas end up in the returned rectangles.
            if ((m_cursorRect == null) || (state.CursorRect == null) || (m_cursorRect.Value != state.CursorRect.Value))
            {
              if (state.CursorRect != null)
                state.Region.Union(state.CursorRect.Value);
              if (m_cursorRect != null)
                state.Region.Union(m_cursorRect.Value);
            }
          }

          // CheckRectangles throws for a rectangle lying fully off screen, and because that
          // happens before MakeEmpty, the region still holds its rectangles in that case.
          var rectangles = state.Region.GetRectangles();

          // Clip bad rectangles
          this.CheckRectangles(rectangles);

          state.Region.MakeEmpty();

          // GetRectangles re-enters m_updateLock, which a monitor allows on the same thread. The
          // clones come from the shared bitmap, so they hold no cursor yet.
          var bitmaps = GetRectangles(rectangles);

          // Draw cursor if in render mode (may be owned by another surface listener)
          if (state.Listener.RenderCursor && (m_cursorRect != null))
          {            
            // The cursor is drawn into every returned bitmap it overlaps, so a cursor that spans
            // two changed rectangles is drawn partly into each.
            for (var i = 0; i < rectangles.Length; i++)
            {
              if (rectangles[i].IntersectsWith(m_cursorRect.Value))
              {
                // Intersected, need to cut into the bitmap
                this.DrawCursor(m_cursorInfo, bitmaps[i], rectangles[i], m_cursorRect.Value);
              }
            }

            // Remembered so the next call can tell whether the cursor moved; listeners that do not
            // render the cursor never update it.
            state.CursorRect = m_cursorRect;
          }

          return Tuple.Create(bitmaps, rectangles);
        }

        // Unknown ids get null rather than an empty result, and so does every id after
        // RdpDisconnect clears the table.
        return null;
      }
    }

    /// <summary>
    /// Draws the cursor onto the target bitmap.
    /// </summary>
    /// <param name="cursorInfo">Cursor info.</param>
    /// <param name="bitmap">Target bitmap.</param>
    /// <param name="changeRect">Course bitmap location.</param>
    /// <param name="cursorRect">Cursor bitmap location.</param>
    private void DrawCursor(CursorInfo cursorInfo, Bitmap bitmap, Rectangle changeRect, Rectangle cursorRect)
    {
      // Draws into a clone of one changed rectangle, so screen coordinates are shifted into that
      // bitmap by subtracting changeRect's origin.
      this.m_logger.DebugFormat("DrawCursor: changeRect={0}, cursorRect={1}", changeRect, cursorRect);
      this.m_logger.DebugFormat("DrawCursor: Size={0}, HotSpot={1}", cursorInfo.Size, cursorInfo.HotSpot);
      this.m_logger.DebugFormat("DrawCursor: AndMask={0}, XorMask={1}, AndLen={2}, XorLen={3}",
      cursorInfo.AndMask == null ? "null" : "not null",
      cursorInfo.XorMask == null ? "null" : "not null",
      cursorInfo.AndMask == null ? "N/A" : cursorInfo.AndMask.Length.ToString(),
      cursorInfo.XorMask == null ? "N/A" : cursorInfo.XorMask.Length.ToString());

      // Cursors without inverted areas go through DrawIcon; the others are painted pixel by pixel
      // from the AND and XOR masks.
      if (!cursorInfo.ContainsInvertedRegions) // (Standard)
      {
        this.m_logger.DebugFormat("Using graphics DrawIcon");

        using (var g = Graphics.FromImage(bitmap))
        {
          // The offset is negative when the cursor starts left of or above the changed rectangle,
          // and drawing outside the bitmap is clipped. Example: a cursor at (105,40) in a change
          // at (100,32) is drawn at (5,8).
          var x = cursorRect.X - changeRect.X;
          var y = cursorRect.Y - changeRect.Y;
          g.DrawIcon(cursorInfo.Icon, x, y);
        }
      }
      else
      {
        // Inverted console cursor or some other manner of cursor; try to do the right thing.
        this.m_logger.DebugFormat("Using pixel draw");

        // Only pixels in the overlap of change and cursor are touched, converted to clone
        // coordinates. Example: change (100,32,64,64) and cursor (150,40,32,32) overlap in
        // (150,40,14,32), which becomes (50,8,14,32) in the clone.
        Rectangle targetRect = Rectangle.Intersect(changeRect, cursorRect);
        targetRect.X -= changeRect.X;
        targetRect.Y -= changeRect.Y;

        this.m_logger.DebugFormat("targetRect = {0}", targetRect);

        // Position inside the cursor mask, advanced one pixel per mask bit.
        int cursorX = 0;
        int cursorY = 0;

        // Each mask byte carries eight pixels, most significant bit first, and both masks are read
        // at the same offset.
        for (int offset = 0; offset < cursorInfo.AndMask.Length; offset++)
        {
          byte andByte = cursorInfo.AndMask[offset];
          byte xorByte = cursorInfo.XorMask[offset];

          for (int b = 7; b >= 0; b--)
          {
            // And mask: true means don't touch
            // Xor mask: true means complement

            bool and = (((1 << b) & andByte) != 0);
            bool xor = (((1 << b) & xorByte) != 0);

            // Compute coordinates in the local map

            int x = cursorRect.X - changeRect.X + cursorX;
            // The mask position is shifted into clone coordinates the same way as in the DrawIcon
            // path. Bits that fall outside targetRect are skipped but still advance cursorX.
            int y = cursorRect.Y - changeRect.Y + cursorY;

            if (targetRect.Contains(x, y))
            {
              // When both AND and XOR are set, the pixel becomes black if R+G+B exceeds 384 and
              // white otherwise. Example: grey (200,200,200) sums to 600 and turns black, while
              // (100,100,100) sums to 300 and turns white.
              if (and && xor)
              {
                // Invert whatever's there
                var color = bitmap.GetPixel(x, y);
                var newColor = ((color.R + color.G + color.B) > (256 + 128) ? Color.Black : Color.White);
                this.m_logger.DebugFormat("I to ({0}, {1})", x, y);
                bitmap.SetPixel(x, y, newColor);
              }

              // AND clear with XOR set paints white. AND set with XOR clear matches none of the
              // three cases, so the screen pixel is left as it is.
              if (!and && xor)
              {
                // Paint white
                bitmap.SetPixel(x, y, Color.White);

                this.m_logger.DebugFormat("W to ({0}, {1})", x, y);
              }

              // Both bits clear paints black.
              if (!and && !xor)
              {
                // Paint black
                bitmap.SetPixel(x, y, Color.Black);
                this.m_logger.DebugFormat("B to ({0}, {1})", x, y);
              }
            }

            cursorX++;
          }

          // Every four bytes, that is 32 pixels, end one mask row: x restarts at 0 and y moves
          // down one. Example: offset 3 finishes row 0, so offset 4 starts at (0,1).
          if (((offset + 1) % 4) == 0)
          {
            cursorX = 0;
            cursorY++;
          }
        }
      }
    }

    /// <summary>
    /// Copies the whole bitmap under the lock. The copy has no cursor, since the cursor is only
    /// drawn into GetAndClearChanges output.
    /// </summary>
    public Bitmap GetFullScreenImage()
    {
      lock (m_updateLock)
        return m_bitmap.Clone(new Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height), PixelFormat.Format16bppRgb565);
    }

    /// <summary>
    /// Gets a bunch of bitmaps from the current screen.
    /// </summary>
    /// <param name="rectangles">Rectangle to request</param>
    /// <returns>Bitmaps</returns>
    public Bitmap[] GetRectangles(Rectangle[] rectangles)
    {
      // Each rectangle is cloned into a bitmap of its own size in the same 16-bit format, at the
      // same index as its rectangle, and the clones belong to the caller. Rectangles must lie
      // inside the bitmap, which is why GetAndClearChanges clips them first.
      lock (m_updateLock)
      {
        Bitmap[] output = new Bitmap[rectangles.Length];

        for (int x = 0; x < rectangles.Length; x++)
          output[x] = m_bitmap.Clone(rectangles[x], PixelFormat.Format16bppRgb565);

        return output;
      }
    }

    /// <summary>
    /// Run some action against the specific surface.
    /// The action is executed under the lock.
    /// </summary>
    /// <param name="listenerId"></param>
    /// <param name="action"></param>
    public void RegionModify(string listenerId, Action<RdpSurfaceRegion> action)
    {
      // Lets a caller change a listener's region under the same lock the painters use; an unknown
      // id skips the action without notice.
      lock (m_updateLock)
      {
        SurfaceState state = null;

        if (this.m_listeners.TryGetValue(listenerId, out state))
          action(state.Region);
      }
    }

    /// <summary>
    /// Ensures that all rectangles are within the bounds established in the constructor
    /// </summary>
    /// <param name="changes">Changes (to fix if out of bounds, replaced with adjusted rectangles)</param>
    private void CheckRectangles(Rectangle[] changes)
    {
      // Rectangles are replaced in place, so the caller's array holds the clipped values
      // afterwards. Example with an 800x600 screen: (780,590,40,20) becomes (780,590,20,10) and is
      // logged, while (900,0,10,10) has no overlap, clips to zero area and throws.
      for (var i = 0; i < changes.Length; i++)
      {
        var clipped = Rectangle.Intersect(changes[i], m_bounds);

        if (clipped != changes[i])
        {
          var area = clipped.Width * clipped.Height;
          if (area == 0)
            throw new Exception(string.Format("Rectangle {0} is out of bounds", changes[i]));

          this.m_logger.DebugFormat("Adjusted bad rectangle {0} to {1}", changes[i], clipped);
          changes[i] = clipped;
        }
      }
    }

    /// <summary>
    /// Called when a mouse event generated by a remote client - note this is not because of local web user
    /// activity otherwise it would produce an infinitely regressing loop:
    /// [Localuser mouse] -> [RDP mouse input method]  -> [OnMouseEvent]
    /// So there's no need for sharing the mouse event across all listeners 
    /// </summary>
    /// <param name="pointerFlags">Pointer flags</param>
    /// <param name="x">New X</param>
    /// <param name="y">New Y</param>
    public void OnMouseEvent(ushort pointerFlags, ushort x, ushort y)
    {
      // Ask the RDP host to tell us what happened
      this.m_rdpClient.OnMouseEvent(pointerFlags, x, y);

      // The event goes to the server first, and then the cursor state is updated under the lock,
      // with the cursor image placed so its hotspot sits at the pointer. Example: pointer
      // (100,50), hotspot (3,2) and size 32x32 give (97,48,32,32).
      lock (m_updateLock)
      {
        var newCursorRect = new Rectangle(x - m_cursorInfo.HotSpot.X, y - m_cursorInfo.HotSpot.Y, m_cursorInfo.Size.Width, m_cursorInfo.Size.Height);
        m_cursorRect = newCursorRect;
        m_cursorRect.Value.Intersect(m_bounds);

        // Kept so PointerSet can rebuild the cursor rectangle when the shape changes without the
        // mouse moving.
        m_cursorLocation = new Point(x, y);
      }
    }

    #region Utilities

    /// <summary>
    /// Perform an action all surface listeners.
    /// </summary>
    /// <param name="action"></param>
    private void OnAllListeners(Action<IRdpSurfaceListener> action)
    {
      // Inherits the per-listener exception handling of OnAllSurfaces.
      this.OnAllSurfaces(surface => action(surface.Listener));
    }

    /// <summary>
    /// Perform an action all surfaces.
    /// </summary>
    /// <param name="action"></param>
    private void OnAllSurfaces(Action<SurfaceState> action)
    {
      // Enumerating a ConcurrentDictionary does not throw when entries are added or removed
      // meanwhile, and AddSurfaceListener adds entries without the lock.
      foreach (var item in this.m_listeners)
      {
        try
        {
          action(item.Value);
        }
        catch (Exception ex)
        {
          // Each failure is logged and swallowed, so one failing listener does not stop the rest
          // from receiving the call.
          this.m_logger.WarnFormat("Surface {0} threw exception: {1}", item.Key, ex);
        }
      }
    }

    #endregion

    #region IRdpListener Members

    /// <summary>
    /// Runs under the update lock, so no paint or GetAndClearChanges touches a region while it is
    /// disposed. Listeners are closed before their regions are disposed and the table is cleared;
    /// after that every id is unknown and GetAndClearChanges returns null.
    /// </summary>
    public void RdpDisconnect(RdpError rdpError)
    {
      lock (m_updateLock)
      {
        this.m_logger.DebugFormat("Server has disconnected: {0}", rdpError);
        this.OnAllListeners(listener => listener.Close(rdpError));
        this.OnAllSurfaces(surface => surface.Dispose());
        this.m_listeners.Clear();
      }
    }

    /// <summary>
    /// Empty, like EndPaint: each order below paints and marks its area dirty on its own.
    /// </summary>
    public void BeginPaint()
    {
    }

    /// <summary>
    /// Copies one server bitmap tile into the shared screen. Tiles are not forwarded to listeners,
    /// so listeners learn of them only through their dirty regions.
    /// </summary>
    public void BitmapUpdate(int destLeft, int destTop, int destRight, int destBottom, int width, int height, int bitsPerPixel, int flags, int bitmapLength, int compressed, byte[] bitmapBytes)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/BitmapUpdate").Drop(() =>
        {
          lock (m_updateLock)
          {
            // Only 16-bit data matches the RGB565 screen. Other depths are logged and dropped, so
            // that area keeps its old pixels and nothing is marked dirty.
            if (bitsPerPixel != 16)
            {
              this.m_logger.WarnFormat("BitmapUpdate sent an unsupported bit depth of {0} - the rectangle at l={1},t={2},w={3},h={4} will not draw.", bitsPerPixel, destLeft, destTop, width, height);
              return;
            }

            byte[] data = null;
            if (compressed != 0)
            {
              // Decompressed output needs two bytes per pixel. Example: a 64x64 tile needs 8192
              // bytes.
              data = new byte[2 * width * height];
              Interleaved.RleDecompress16to16(bitmapBytes, data, width, height);
            }
            else
              data = bitmapBytes;

            // destRight and destBottom are inclusive, hence the +1. Example: left 0 and right 63
            // give width 64; decoded columns beyond this width are cut off when drawn.
            int w2 = (destRight - destLeft) + 1;
            int h2 = (destBottom - destTop) + 1;

            Rectangle destRect = new Rectangle(destLeft, destTop, w2, h2);

            // The tile is staged in its own bitmap of the decoded size so it can be flipped before
            // it is drawn into the screen.
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format16bppRgb565))
            {
              // Copy directly to allowed=buffer area of bitmap - super fast
              System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
              IntPtr pNative = bmpData.Scan0;
              // The copy is capped at stride times height, the size of the locked buffer, so an
              // oversized payload is logged and truncated instead of being written past the
              // buffer.
              int bufferLength = Math.Abs(bmpData.Stride) * height;
              if (data.Length > bufferLength)
                this.m_logger.WarnFormat("BitmapUpdate sent {0} bytes for a {1}x{2} bitmap - only {3} bytes will be used.", data.Length, width, height, bufferLength);
              Marshal.Copy(data, 0, pNative, Math.Min(data.Length, bufferLength));
              // The bits must be unlocked before the bitmap can be used further. The following
              // Rotate180FlipX amounts to a vertical flip, which reverses the row order.
              bmp.UnlockBits(bmpData);

              // RDP sends rotated bitmaps, so rotate back
              bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

              // Draw directly to screen bitmap
              using (Graphics g = Graphics.FromImage(m_bitmap))
                g.DrawImageUnscaledAndClipped(bmp, destRect);
            }

            // Out-of-range updates are only logged. DrawImageUnscaledAndClipped has already drawn
            // the part that fits, and CheckRectangles clips the dirty rectangle when it is
            // fetched.
            if ((destRect.Right > this.Width) || (destRect.Bottom > this.Height))
              this.m_logger.DebugFormat("Out of bounds bitmap update: {0}", destRect);

            // The inclusive destination rectangle, not the tile size, is marked dirty on every
            // listener.
            this.OnAllSurfaces(surface => surface.Region.Union(destRect));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in BitmapUpdate: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Fills each rectangle with one Graphics and one brush and marks each rectangle dirty on all
    /// listeners, then forwards the whole list once after the loop.
    /// </summary>
    public void MultiOpaqueRect(Color color, Rectangle[] rectangles)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/MultiOpaqueRect").Drop(() =>
        {
          lock (m_updateLock)
          {
            this.m_logger.DebugFormat("MultiOpaqueRect({0}, {1} rects)", color.ToString(), rectangles.Length);

            using (Graphics g = Graphics.FromImage(m_bitmap))
              using (SolidBrush brush = new SolidBrush(color))
                foreach (var rect in rectangles)
                {
                  this.m_logger.DebugFormat("  Rect: {0}", rect.ToString());

                  g.FillRectangle(brush, rect);

                  // Rectangles past the screen edge are logged but still marked dirty;
                  // CheckRectangles clips them when they are fetched.
                  if (((rect.X + rect.Width) > this.Width) || ((rect.Y + rect.Height) > this.Height))
                    this.m_logger.DebugFormat("Out of bounds multi opaque rect: {0}", rect);

                  this.OnAllSurfaces(surface => surface.Region.Union(rect));
                }

            // Notify our listeners
            this.OnAllListeners(listener => listener.MultiOpaqueRect(color, rectangles));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in MultiOpaqueRect: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Single-rectangle form of MultiOpaqueRect: fill, log if off screen, mark dirty, then forward.
    /// </summary>
    public void OpaqueRect(Color color, Rectangle rectangle)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/OpaqueRect").Drop(() =>
        {
          lock (m_updateLock)
          {
            this.m_logger.DebugFormat("OpaqueRect({0}, {1})", color.ToString(), rectangle.ToString());

            using (Graphics g = Graphics.FromImage(m_bitmap))
              using (SolidBrush brush = new SolidBrush(color))
              {
                g.FillRectangle(brush, rectangle);
              }

            if (((rectangle.X + rectangle.Width) > this.Width) || ((rectangle.Y + rectangle.Height) > this.Height))
              this.m_logger.DebugFormat("Out of bounds opaque rect: {0}", rectangle);

            this.OnAllSurfaces(surface => surface.Region.Union(rectangle));

            // Notify our listeners
            this.OnAllListeners(listener => listener.OpaqueRect(color, rectangle));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in OpaqueRect: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Copies an area of targetRect's size from (sourceX, sourceY) to targetRect within the shared
    /// bitmap, applying the clip from SetBounds. Listeners receive the order along with the current
    /// clip.
    /// </summary>
    public void ScrBlt(Rectangle targetRect, int sourceX, int sourceY)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/ScrBlt").Drop(() =>
        {
          lock (m_updateLock)
          {
            this.m_logger.DebugFormat("ScrBlt(target={0}, source=({1}, {2}))", targetRect, sourceX, sourceY);

            using (Graphics g = Graphics.FromImage(m_bitmap))
            {
              if (m_clipRect != null)
                g.SetClip(m_clipRect.Value);

              g.DrawImage(m_bitmap, targetRect, new Rectangle(sourceX, sourceY, targetRect.Width, targetRect.Height), GraphicsUnit.Pixel);
            }

            if (((targetRect.X + targetRect.Width) > this.Width) || ((targetRect.Y + targetRect.Height) > this.Height))
              this.m_logger.DebugFormat("Out of bounds ScrBlt: {0}", targetRect);

            // With a clip set, only the part of the target inside the clip is marked dirty, and
            // nothing is marked when they do not overlap. Example: target (0,0,100,100) with clip
            // (50,50,200,200) marks (50,50,50,50).
            if (m_clipRect != null)
            {
              var clippedTarget = Rectangle.Intersect(targetRect, m_clipRect.Value);
              if ((clippedTarget.Width != 0) && (clippedTarget.Height != 0))
                this.OnAllSurfaces(surface => surface.Region.Union(clippedTarget));
            }
            else
              this.OnAllSurfaces(surface => surface.Region.Union(targetRect));

            // Notify our listeners
            this.OnAllListeners(listener => listener.ScrBlt(targetRect, sourceX, sourceY, m_clipRect));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in ScrBlt: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Only logged: the bitmap, m_bounds, Width and Height keep the sizes given to the constructor.
    /// </summary>
    public void DesktopResize()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/DesktopResize").Drop(() =>
      {
        this.m_logger.DebugFormat("DesktopResize (NI)");
      });
    }

    /// <summary>
    /// This handler and the others whose log text ends in (NI) only log the message: nothing is
    /// painted, marked dirty or forwarded to listeners.
    /// </summary>
    public void DrawNineGrid()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/DrawNineGrid").Drop(() =>
      {
        this.m_logger.DebugFormat("DrawNineGrid (NI)");
      });
    }

    public void DstBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/DstBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("DstBlt (NI)");
      });
    }

    public void EllipseCB()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/EllipseCB").Drop(() =>
      {
        this.m_logger.DebugFormat("EllipseCB (NI)");
      });
    }

    public void EllipseSC()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/EllipseSC").Drop(() =>
      {
        this.m_logger.DebugFormat("EllipseSC (NI)");
      });
    }

    public void EndPaint()
    {
    }

    public void FastGlyph()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/FastGlyph").Drop(() =>
      {
        this.m_logger.DebugFormat("FastGlyph (NI)");
      });
    }

    public void FastIndex()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/FastIndex").Drop(() =>
      {
        this.m_logger.DebugFormat("FastIndex (NI)");
      });
    }

    public void GlyphIndex()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/GlyphIndex").Drop(() =>
      {
        this.m_logger.DebugFormat("GlyphIndex (NI)");
      });
    }

    public void LineTo()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/LineTo").Drop(() =>
      {
        this.m_logger.DebugFormat("LineTo (NI)");
      });
    }

    public void Mem3Blt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/Mem3Blt").Drop(() =>
      {
        this.m_logger.DebugFormat("Mem3Blt (NI)");
      });
    }

    public void MemBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/MemBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("MemBlt (NI)");
      });
    }

    public void MultiDrawNineGrid()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/MultiDrawNineGrid").Drop(() =>
      {
        this.m_logger.DebugFormat("MultiDrawNineGrid (NI)");
      });
    }

    public void MultiDstBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/MultiDstBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("MultiDstBlt (NI)");
      });
    }

    public void MultiPatBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/MultiPatBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("MultiPatBlt (NI)");
      });
    }

    public void MultiScrBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/MultiScrBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("MultiScrBlt (NI)");
      });
    }

    public void Palette()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/Palette").Drop(() =>
      {
        this.m_logger.DebugFormat("Palette (NI)");
      });
    }

    public void PatBlt()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PatBlt").Drop(() =>
      {
        this.m_logger.DebugFormat("PatBlt (NI)");
      });
    }

    public void PlaySound()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PlaySound").Drop(() =>
      {
        this.m_logger.DebugFormat("PlaySound (NI)");
      });
    }

    /// <summary>
    /// Caches the cursor under its id, replacing any entry with the same id after logging it, and
    /// forwards it to listeners. Caching does not change the cursor in use; only PointerSet selects
    /// one.
    /// </summary>
    public void PointerNew(int id, CursorInfo cursorInfo)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/PointerNew").Drop(() =>
        {
          lock (m_updateLock)
          {
            this.m_logger.VerboseDebugFormat("PointerNew (id={0})", id);

            // Toss any existing cursor with this id
            if (m_cursors.ContainsKey(id))
              this.m_logger.DebugFormat("Using already allocated id {0}", id);

            m_cursors[id] = cursorInfo;

            this.OnAllListeners(listener => listener.PointerNew(id, cursorInfo));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in PointerNew: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Removes the cached cursor and notifies listeners even when the id was unknown. The cursor in
    /// use stays in m_cursorInfo, so freeing its id does not change what is drawn.
    /// </summary>
    public void PointerFree(int id)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/PointerFree").Drop(() =>
        {
          lock (m_updateLock)
          {
            this.m_logger.DebugFormat("PointerFree (id={0})", id);

            if (!m_cursors.ContainsKey(id))
              this.m_logger.DebugFormat("Attempt to free unallocated id {0}", id);
            else
              m_cursors.Remove(id);

            this.OnAllListeners(listener => listener.PointerFree(id));
          }
        });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in PointerFree: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Selects a cached cursor as the current one and recomputes its rectangle at the last pointer
    /// position.
    /// </summary>
    public void PointerSet(int id)
    {
      try
      {
        LintBall.Build(LINTBALL).Get("ServerMessages/PointerSet").Drop(() =>
              {
                lock (m_updateLock)
                {
                  this.m_logger.VerboseDebugFormat("PointerSet (id={0})", id);
                  // TryGetValue writes straight into m_cursorInfo, so a miss leaves it null until
                  // the default arrow replaces it on the next line. All of this happens under the
                  // lock, so no reader sees the null.
                  if (!m_cursors.TryGetValue(id, out m_cursorInfo))
                  {
                    this.m_logger.DebugFormat("Reference to unallocated id {0}", id);
                    m_cursorInfo = new CursorInfo { Icon = Icon.FromHandle(System.Windows.Forms.Cursors.Default.Handle) };
                  }

                  // (Also recompute cursor render rect here...)
                  var newCursorRect = new Rectangle(m_cursorLocation.X - m_cursorInfo.HotSpot.X, m_cursorLocation.Y - m_cursorInfo.HotSpot.Y, m_cursorInfo.Size.Width, m_cursorInfo.Size.Height);
                  // Uses the new shape's hotspot and size at the last mouse position. Example:
                  // pointer (100,50), hotspot (8,16) and size 16x32 give (92,34,16,32), which
                  // GetAndClearChanges then treats as a cursor change.
                  m_cursorRect = newCursorRect;
                  m_cursorRect.Value.Intersect(m_bounds);

                  // Listeners receive only the id; a shape reaches them only through PointerNew.
                  this.OnAllListeners(listener => listener.PointerSet(id));
                }
              });
      }
      catch (Exception exc)
      {
        this.m_logger.ErrorFormat("Unexpected exception caught in PointerSet: {0}", exc);
        throw;
      }
    }

    /// <summary>
    /// Only logged, so the last selected cursor stays in m_cursorInfo and GetAndClearChanges keeps
    /// drawing it.
    /// </summary>
    public void PointerSetNull()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerSetNull").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerSetNull (NI)");
      });
    }

    public void PointerSetDefault()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerSetDefault").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerSetDefault (NI)");
      });
    }

    /// <summary>
    /// Server-side pointer moves are only logged; m_cursorLocation is set only by OnMouseEvent.
    /// </summary>
    public void PointerUpdatePosition(Point position)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerUpdatePosition").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerUpdatePosition({0})", position);
      });
    }

    public void PointerUpdateSystem()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerUpdateSystem").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerUpdateSystem (NI)");
      });
    }

    public void PointerUpdateColor()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerUpdateColor").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerUpdateColor (NI)");
      });
    }

    public void PointerUpdateNew()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerUpdateNew").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerUpdateNew (NI)");
      });
    }

    public void PointerUpdateCached()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PointerUpdateCached").Drop(() =>
      {
        this.m_logger.DebugFormat("PointerUpdateCached (NI)");
      });
    }

    public void PolygonCB()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PolygonCB").Drop(() =>
      {
        this.m_logger.DebugFormat("PolygonCB (NI)");
      });
    }

    public void PolygonSC()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/PolygonSC").Drop(() =>
      {
        this.m_logger.DebugFormat("PolygonSC (NI)");
      });
    }

    public void Polyline()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/Polyline").Drop(() =>
      {
        this.m_logger.DebugFormat("Polyline (NI)");
      });
    }

    public void SaveBitmap()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/SaveBitmap").Drop(() =>
      {
        this.m_logger.DebugFormat("SaveBitmap (NI)");
      });
    }

    /// <summary>
    /// Stores the clip rectangle, or null for none, for later orders; in this class only ScrBlt
    /// applies it.
    /// </summary>
    public void SetBounds(Rectangle? rect)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/SetBounds").Drop(() =>
{
  lock (m_updateLock)
  {
    this.m_logger.DebugFormat("SetBounds({0})", rect.HasValue ? rect.Value.ToString() : "null");

    m_clipRect = rect;
  }
});
    }

    public void SurfaceBits()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/SurfaceBits").Drop(() =>
              {
                this.m_logger.DebugFormat("SurfaceBits (NI)");
              });
    }

    public void Synchronize()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/Synchronize").Drop(() =>
              {
                this.m_logger.DebugFormat("Synchronize (NI)");
              });
    }

    #endregion
    #region IClipboardListener Members

    /// <summary>
    /// This and the other clipboard callbacks pass empty actions to LintBall, so clipboard data is
    /// neither stored nor answered here.
    /// </summary>
    public void ClipboardMonitorReady()
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardMonitorReady").Drop(() =>
      {
      });
    }

    public void ClipboardReceiveFormatList(ClipboardFormatList clipboardFormats)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardReceiveFormatList").Drop(() =>
      {
      });
    }

    public void ClipboardLockClipData(uint clipDataId)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardLockClipData").Drop(() =>
      {
      });
    }

    public void ClipboardUnlockClipData(uint clipDataId)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardUnlockClipData").Drop(() =>
      {
      });
    }

    public void ClipboardDataRequest(ClipboardFormat clipboardFormat)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardDataRequest").Drop(() =>
      {
      });
    }

    public void ClipboardFileContentsRequest(uint streamId, uint lindex, uint flags, ulong position,
        uint requestedSize, uint clipDataId)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/ClipboardFileContentsRequest").Drop(() =>
      {
      });
    }


    #endregion

    /// <summary>
    /// Forwards the elapsed time to every listener without taking the update lock.
    /// </summary>
    public void Tick(long delta)
    {
      LintBall.Build(LINTBALL).Get("ServerMessages/Tick").Drop(() =>
              {
                this.OnAllListeners(listener => listener.Tick(delta));
              });
    }


    #region ILogger Members

    /// <summary>
    /// Routes ILogger calls to the connection's session logger, so this object can be passed
    /// wherever an ILogger is needed.
    /// </summary>
    public void Log(LogLevel level, string format, params object[] args)
    {
      this.m_logger.Log(level, format, args);
    }

    #endregion
  }
}
