/*
 * Pairs a Connector with an availability flag and the time it was last set. It serializes the
 * connector as a nested object, then the flag, then the timestamp, and Deserialize reads them back
 * in that same order.
 */
using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class ConnectorStatus : Serializable, ICloneable
   {
      public bool Available { get; private set; }
      public Connector Connector { get; private set; }
      public DateTime? LastUpdate { get; private set; }

      public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
      {
         simpleBinaryWriter.Write(Connector);
         simpleBinaryWriter.Write(Available);
         simpleBinaryWriter.Write(LastUpdate);
      }

      public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
      {
         Connector = simpleBinaryReader.Read<Connector>();
         Available = simpleBinaryReader.ReadBool();
         LastUpdate = simpleBinaryReader.ReadDateTime();
      }

      public ConnectorStatus()
      {
      }

      /// <summary>
      /// LastUpdate starts at DateTime.MinValue rather than null, marking a status never updated;
      /// only the parameterless constructor leaves it null.
      /// </summary>
      public ConnectorStatus(Connector connector)
      {
         Connector = connector;
         Available = true;
         LastUpdate = DateTime.MinValue;
      }

      /// <summary>
      /// Every call stamps LastUpdate with DateTime.UtcNow, even when the availability does not
      /// change.
      /// </summary>
      public void SetAvailablility( bool available )
      {
         Available = available;
         LastUpdate = DateTime.UtcNow;
      }

      protected string BaseToString()
      {
         return
            SafeFormat.Format(
               "Avaliable={0}, LastUpdate={1}, Connector='{2}'",
               Available,
               LastUpdate == null ? "<none>" : LastUpdate.Value.ToLocalTime().ToString("G"),
               Connector);
      }

      public override string ToString()
      {
         return SafeFormat.Format("({0})", BaseToString());
      }

      /// <summary>
      /// Deep-copies through Connector.Clone, so Connector must be non-null; the copied flag and
      /// timestamp overwrite the values set by the constructor.
      /// </summary>
      public object Clone()
      {
         ConnectorStatus cs = new ConnectorStatus((Connector)Connector.Clone());
         cs.Available = this.Available;
         cs.LastUpdate = this.LastUpdate;
         return cs;
      }
   }
}
