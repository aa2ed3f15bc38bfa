/*
 * Builds the DataEntity messages that describe a remote desktop view drawn in a browser:
 * heartbeats, close notices, images, filled rectangles, screen copies, pointer changes and mouse
 * moves. Each builder chains Set calls, so every message carries a short Type tag plus terse field
 * keys. Rectangles share one X/Y/W/H shape through RectangeToDataEntity. BufferedPacketMessages
 * groups any sequence of these messages into multiP messages of bounded size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Data;
using FreeRDP;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System.Drawing;

namespace Zalmevik.Server.Common.RDP
{
    public static class MessageFormats
    {
        /// <summary>
        /// OpaqueRectanglesMessage and ScreenBltMessage both use this mapping, so renaming a key
        /// here changes every rectangle they emit.
        /// </summary>
        public static DataEntity RectangeToDataEntity(Rectangle r)
        {
            return new DataEntity()
                .Set("X", r.X)
                .Set("Y", r.Y)
                .Set("W", r.Width)
                .Set("H", r.Height);
        }

        /// <summary>
        /// Simple HeartBeat Message
        /// </summary>
        public static DataEntity HeartBeatMessage()
        {
            return new DataEntity()
                .Set("Type", "HB");
        }

        //{Type:"serverClose",E:0};
        public static DataEntity ServerClosedMessage(RdpError rdpError)
        {
            // The RdpError is set under key E as given, with no conversion to text or number here.
            return new DataEntity()
                .Set("Type", "serverClose")
                .Set("E", rdpError);
        }

        ///<summary>
        /// draw raw image in browser
        /// {Type:"rdpImage",src:binary jpeg/png, x:left,y:top,w:width,h:height}
        ///</summary>
        public static DataEntity DrawImageMessage(byte[] image, int left, int top, int width, int height)
        {
            // This builder uses lower-case keys x, y, w and h, which differ from the upper-case
            // keys RectangeToDataEntity writes. The image bytes are stored as passed.
            return new DataEntity()
                .Set("Type", "rdpImage")
                .Set("src", image)
                .Set("x", left)
                .Set("y", top)
                .Set("w", width)
                .Set("h", height);
        }

        /// <summary>
        /// rendering Rectangles
        /// {"Type":"orect", "Color":#RRGGBB, "Rects":[{"X":10,Y:20,W:30,H:40},{"X":40,Y:50,W:60,H:70}]}
        /// </summary>
        public static DataEntity OpaqueRectanglesMessage(Color color, Rectangle[] rectangles)
        {
            // The colour is written as # plus two upper-case hex digits per channel, with alpha
            // dropped. For example, R 255, G 10, B 200 becomes #FF0AC8.
            var msg = new DataEntity()
                .Set("Type", "orect")
                .Set("Color", "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"))
                ;
            var rls = new List<DataEntity>();
            // Rectangles keep their input order. An empty array yields an empty Rects list, and a
            // null array throws when the loop starts.
            foreach(var r in rectangles)
            {
                rls.Add(RectangeToDataEntity(r));
            }
            msg.Set("Rects", rls);
            return msg;
        }

        /// <summary>
        /// ScreenBlt message
        /// </summary>
        /// <param name="targetRect">target rectangle</param>
        /// <param name="sourceX">x in source rectangle</param>
        /// <param name="sourceY">y in source rectangle</param>
        /// <param name="clipRect">clip rectangle</param>
        /// <returns></returns>
        public static DataEntity ScreenBltMessage(Rectangle targetRect, int sourceX, int sourceY, Rectangle? clipRect)
        {
            // A null clip becomes an all-zero rectangle, so the C field is always present and
            // carries four zeros when no clip was given.
            var clip = clipRect ?? new Rectangle(0, 0, 0, 0);
            return new DataEntity()
                .Set("Type", "scrBlt")
                .Set("T", RectangeToDataEntity(targetRect))
                .Set("X", sourceX)
                .Set("Y", sourceY)
                .Set("C", RectangeToDataEntity(clip));
        }

        /// <summary>
        /// PointerNew message
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="image">image in Jpeg or Png format</param>
        /// <param name="hotSpot"></param>
        /// <param name="andMask"></param>
        /// <param name="xorMask"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static DataEntity PointerNewMessage(int id, string name, byte[] image, Point hotSpot, byte[] andMask, byte[] xorMask, int width, int height)
        {
            // send xorMask for future extension
            return new DataEntity()
                .Set("Type", "ptrNew")
                .Set("I", id)
                .Set("N", name)
                .Set("S", image)
                .Set("X", hotSpot.X)
                .Set("Y", hotSpot.Y)
                .Set("W", width)
                .Set("H", height)
                .Set("AND", andMask)
                .Set("XOR", xorMask)
                ;
        }

        /// <summary>
        /// PointerSet message
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DataEntity PointerSetMessage(int id)
        {
            return new DataEntity()
                .Set("Type", "ptrSet")
                .Set("I", id)
                ;
        }

        /// <summary>
        /// MouseMove message
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static DataEntity MouseMoveMessage(UInt16 x, UInt16 y)
        {
            // x and y are UInt16, so coordinates range from 0 to 65535 and a negative position
            // cannot be passed.
            return new DataEntity()
                .Set("Type", "mouseMove")
                .Set("X", x)
                .Set("Y", y)
                ;
        }

        /// <summary>
        /// PointerFree message
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DataEntity PointerFreeMessage(int id)
        {
            return new DataEntity()
                .Set("Type", "ptrFree")
                .Set("I", id)
                ;
        }

        /// <summary>
        /// Buffered Messages
        /// </summary>
        /// <param name="packets"></param>
        /// <param name="maxPerPacket"></param>
        /// <returns></returns>
        public static IEnumerable<DataEntity> BufferedPacketMessages(IEnumerable<DataEntity> packets, int maxPerPacket)
        {
            // Runs lazily: nothing is read from packets until the result is enumerated, and a
            // group is yielded as soon as maxPerPacket items have been collected.
            var bufferedList = new List<DataEntity>();

            foreach(var p in packets)
            {
                bufferedList.Add(p);
                // The count is compared with ==. With maxPerPacket 3 and seven packets, the groups
                // are 3, 3 and 1. With maxPerPacket zero or negative, the test never matches and
                // every packet lands in one final group.
                if(bufferedList.Count == maxPerPacket)
                {
                    var buf = BufferedPacketMessage(bufferedList);
                    // Clearing is safe because BufferedPacketMessage has already copied the list
                    // with ToList, so the yielded message keeps its packets while this list is
                    // reused.
                    bufferedList.Clear();
                    yield return buf;
                }
            }
            // Leftover packets form a last, smaller group. With no packets at all, nothing is
            // yielded.
            if(bufferedList.Any())
            {
                yield return BufferedPacketMessage(bufferedList);                
            }
        }

        /// <summary>
        /// Buffered packet message
        /// </summary>
        /// <param name="packets"></param>
        /// <returns></returns>
        public static DataEntity BufferedPacketMessage(IEnumerable<DataEntity> packets)
        {
            // ToList snapshots the packets at call time, so later changes to the caller's
            // collection do not alter the message.
            return new DataEntity()
                .Set("Type", "multiP")
                .Set("Data", packets.ToList())
                ;
        }
    }
}
