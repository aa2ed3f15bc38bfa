/*
 * Holds a format string and its arguments, and runs String.Format only when ToString is called.
 */
using System;

namespace Zalmevik.Dravonex.Core
{
  public class ArgsFormat
  {
    private readonly string m_format;
    private readonly object[] m_args;

    public ArgsFormat(string format, object[] args)
    {
      m_format = format;
      m_args = args;
    }

    public override string ToString()
    {
      return String.Format(m_format, m_args);
    }
  }
}
