using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// Log argument that prints an entity's properties when the log line is written, with the
    /// values of the named properties (passwords) hidden.
    /// </summary>
    public class EntityDumper
    {
        private readonly DataEntity m_entity;
        private readonly string[] m_hidden;

        public EntityDumper(DataEntity entity, params string[] hidden)
        {
            m_entity = entity;
            m_hidden = hidden ?? new string[0];
        }

        public override string ToString()
        {
            if (m_entity == null)
                return "<null>";
            var shown = new DataEntity(m_entity.Properties.ToDictionary(kv => kv.Key, kv => m_hidden.Contains(kv.Key) ? "<hidden>" : kv.Value));
            return shown.Dump();
        }
    }

    /// <summary>
    /// Log argument that prints a list of entities the way <see cref="EntityDumper"/> prints one.
    /// </summary>
    public class EntityListDumper
    {
        private readonly IEnumerable<DataEntity> m_entities;
        private readonly string[] m_hidden;

        public EntityListDumper(IEnumerable<DataEntity> entities, params string[] hidden)
        {
            m_entities = entities;
            m_hidden = hidden;
        }

        public override string ToString()
        {
            return m_entities == null ? "<null>" : "[" + string.Join(", ", m_entities.Select(e => new EntityDumper(e, m_hidden).ToString())) + "]";
        }
    }
}
