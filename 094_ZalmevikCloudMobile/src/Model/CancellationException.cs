using System;

namespace Zalmevik.Cloud.Mobile.Model
{
    /// <summary>
    /// Thrown inside a background worker when the user cancelled it between two steps.
    /// </summary>
    class CancellationException : Exception
    {
    }
}
