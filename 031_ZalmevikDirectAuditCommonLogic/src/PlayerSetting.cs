/*
 * Exposes session-player settings as static properties backed by the registry, with no caching, so
 * each get reads the registry again. The two font names come from machine-wide values and are
 * read-only here. The skip-over time is read from and written to per-user values.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class PlayerSetting
    {
        /// <summary>
        /// Get  single-byte font from registry.
        /// </summary>
        public static string SingleByteFont
        {
            get
            {
                // The last argument, SINGLE_BYTE_FONT_DEFAULT, is the fallback; DoubleByteFont
                // below repeats this call with its own value name and default.
                return RegistryReader.GetMachineString(RegistrySchema.SessionPlayer.SESSIONPLAYER_KEY,
                   RegistrySchema.SessionPlayer.SINGLE_BYTE_FONT, RegistrySchema.SessionPlayer.Font_NAME_GP,
                   RegistrySchema.SessionPlayer.SINGLE_BYTE_FONT_DEFAULT);
            }
        }

        /// <summary>
        /// Get double-byte font from registry.
        /// </summary>
        public static string DoubleByteFont
        {
            get
            {
                return RegistryReader.GetMachineString(RegistrySchema.SessionPlayer.SESSIONPLAYER_KEY,
                   RegistrySchema.SessionPlayer.DOUBLE_BYTE_FONT, RegistrySchema.SessionPlayer.Font_NAME_GP,
                   RegistrySchema.SessionPlayer.DOUBLE_BYTE_FONT_DEFAULT);
            }
        }

        /// <summary>
        /// Get/Set skip over time in player, in milliseconds
        /// </summary>
        public static int SkipOverTime
        {
            get
            {
                // Read from the user scope, unlike the fonts, so each user can hold a different
                // value, with SKIP_OVER_TIME_DEFAULT as the fallback.
                return RegistryReader.GetUserInt(RegistrySchema.SessionPlayer.SESSIONPLAYER_KEY,
                    RegistrySchema.SessionPlayer.SKIP_OVER_TIME, 
                    RegistrySchema.SessionPlayer.SKIP_OVER_TIME_GP, 
                    RegistrySchema.SessionPlayer.SKIP_OVER_TIME_DEFAULT);
            }
            set
            {
                // Writes to the same key and value name the getter reads; no range check is
                // applied, so zero or negative values are stored as given.
                RegistryWriter.WriteUserInt(RegistrySchema.SessionPlayer.SESSIONPLAYER_KEY, RegistrySchema.SessionPlayer.SKIP_OVER_TIME, value);
            }
        }

    }
}
