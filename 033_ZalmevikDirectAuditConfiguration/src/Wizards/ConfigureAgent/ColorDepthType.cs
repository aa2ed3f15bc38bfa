namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent
{
    /// <summary>
    /// The color depths the agent may record sessions in (the choices of the color depth page).
    /// </summary>
    internal enum ColorDepthType
    {
        NativeColor,
        Depth8Bit,
        Depth16Bit,
        Depth32Bit,
    }
}
