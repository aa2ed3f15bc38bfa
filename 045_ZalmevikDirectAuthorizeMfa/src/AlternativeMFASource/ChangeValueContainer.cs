namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// A setting value that is edited before it is committed or discarded; a locked value is one
    /// managed by machine policy.
    /// </summary>
    public class ChangeValueContainer<T>
    {
        private T m_committed;

        public ChangeValueContainer(T value, bool locked)
        {
            m_committed = value;
            Value = value;
            Locked = locked;
        }

        public T Value { get; set; }
        public bool Locked { get; private set; }

        public bool HasPendingChanges
        {
            get { return !Equals(Value, m_committed); }
        }

        public void Commit()
        {
            m_committed = Value;
        }

        public void Discard()
        {
            Value = m_committed;
        }

        public static implicit operator T(ChangeValueContainer<T> container)
        {
            return container.Value;
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
