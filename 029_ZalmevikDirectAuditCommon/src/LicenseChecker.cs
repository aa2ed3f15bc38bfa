/*
 * Works out how far an installation's license seats are used and shows the matching warnings.
 * Check loads the license keys from the database, keeps the version 1 keys only when FIPS 140 mode
 * is on, and reads the installation creation time through a stored procedure. It takes seat totals
 * from the AD license marker summary or, without a valid marker, from per-type sums over the keys
 * and the database. It turns those totals into a LicenseUsageLevel and returns everything in a
 * LicenseCheckResult. The static Show methods take fields of that result and raise message boxes
 * or dialogs. The CommonSettings.ShowLicenseUsageWarning flag, set by Check at Level1, decides
 * whether the Level2 dialog appears.
 */
extern alias gateway;
namespace Zalmevik.DirectAudit.Common
{
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.Windows;
    using Zalmevik.DirectAudit.Common.Dialogs;
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using Zalmevik.DirectAudit.Common.Logic.Api.AD;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.Common.Properties;

    public class LicenseChecker
    {
        readonly Connection m_connection;
        /// <summary>
        /// May be null; Check then treats the AD license marker as absent and computes seat counts
        /// from the database instead.
        /// </summary>
        readonly Installation m_ADInstallation;

        public LicenseChecker(Connection connection, Installation adInstallation)
        {
            m_connection = connection;
            m_ADInstallation = adInstallation;
        }

        /// <summary>
        /// Rebuilds a Connection from the server and catalog of the connection string (a Connection
        /// takes no additional parameters: its third argument is the domain controller).
        /// </summary>
        public LicenseChecker(string connectionString, Installation adInstallation)
        {
            // The builder throws on a malformed connection string. Only DataSource and
            // InitialCatalog reach the new Connection, so credentials or other keywords in the
            // string are not kept.
            var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            m_connection = new Connection(connectionStringBuilder.DataSource, connectionStringBuilder.InitialCatalog);
            m_ADInstallation = adInstallation;
        }

        public LicenseCheckResult Check()
        {
            Log.Verbose("License check");
            Logic.Api.DB.Installation dbInstall = m_connection.LoadInstall();
            var nonFipsLicenseKeyList = new List<string>();
            var summary = new LicenseSummary();
            // Every key feeds the summary; version 1 keys are also listed as candidates for the
            // non-FIPS warning.
            foreach (LicenseKey licenseKey in dbInstall.LicenseKeys)
            {
                summary.AddLicenseKey(new LicenseKeyData(licenseKey));
                if (licenseKey.IsVersion1)
                {
                    nonFipsLicenseKeyList.Add(licenseKey.Key);
                }
            }

            string[] nonFipsLicenseKeys = null;
            bool isFips140Enabled = false;
            int licenseCount = 0;
            int usedCount = 0;
            // FIPS mode is only queried when a version 1 key exists. The array stays null unless
            // both hold: two version 1 keys with FIPS off give null, and ShowNonFipsLicenseWarning
            // then shows nothing.
            if (nonFipsLicenseKeyList.Count > 0)
            {
                isFips140Enabled = Validation.IsFips140Enabled();
            }
            nonFipsLicenseKeys = isFips140Enabled ? nonFipsLicenseKeyList.ToArray() : null;

            // Level1 is kept when the summary has an evaluation key, because the usage block below
            // is then skipped and both counts remain 0.
            LicenseUsageLevel licenseUsageLevel = LicenseUsageLevel.Level1;
            Log.Verbose("Retrieving installation creation time.");
            CreationTimeGet.Output result = StoredProcedure<CreationTimeGet, CreationTimeGet.Input, CreationTimeGet.Output, CreationTimeGet.Variables>.ExecuteNonQuery(m_connection.ConnectionString, new CreationTimeGet.Input());
            // DateTime ticks are 100-nanosecond units, so one day elapsed gives 864,000,000,000.
            long timeElapsedSinceInstallationSetup = (DateTime.UtcNow - result.CreationTime).Ticks;
            Log.Verbose("Ticks since installation created: {0}", timeElapsedSinceInstallationSetup);

            // Calculate license usage
            LicenseUsageSummary usage = m_ADInstallation?.GetLicenseUsageSummary();
            // The marker counts as valid only when a usage summary exists and both the global and
            // the installation marker objects are valid.
            bool hasValidLicenseMarker = usage != null && usage.HasValidGlobalLicenseMarkerObject && usage.HasValidInstallationLicenseMarkerObject;
            if(!summary.HasEvaluation)
            {
                if (hasValidLicenseMarker)
                {
                    Log.Verbose("Using license marker in AD to calculate usage.");
                    licenseCount = usage.InstallationSummary.TotalSeatsLicensed;
                    usedCount = usage.InstallationSummary.TotalSeatsUsed;
                }
                else
                {
                    Log.Warning("License marker not found in AD. Using fallback mechanism to calculate usage.");
                    // Sums licensed seats from the keys and used seats from the database over
                    // every license type.
                    foreach (LicenseType licenseType in LicenseSummary.GetLicenseTypes())
                    {
                        int licenseTypeCount = summary.GetNumberOfSeats(licenseType);
                        int usedTypeCount = dbInstall.GetNumberOfSeatsUsed(licenseType);
                        Log.Verbose("License type: {0}, license count: {1}, used count: {2}", licenseType, licenseTypeCount, usedTypeCount);
                        licenseCount += licenseTypeCount;
                        usedCount += usedTypeCount;
                    }
                }

                Log.Verbose("License count: {0}, used count: {1}", licenseCount, usedCount);

                // Usage is compared as usedCount*100 against licenseCount times 90, 100, 110 and
                // 120, which avoids division. Under 90% is Level1, up to 100% is Level2, up to
                // 110% is Level3, up to 120% is Level4 and above that is Level5. No licensed seats
                // at all gives Level6, even when none are used. Example: 50 seats and 52 used give
                // 5200, above 5000 but not above 5500, so Level3.
                long percent = usedCount * 100;
                if (licenseCount == 0)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level6;
                }
                else if (percent == 0 || percent < licenseCount * 90)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level1;
                }
                else if (percent <= licenseCount * 100)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level2;
                }
                else if (percent <= licenseCount * 110)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level3;
                }
                else if (percent <= licenseCount * 120)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level4;
                }
                else if (percent > licenseCount * 120)
                {
                    licenseUsageLevel = LicenseUsageLevel.Level5;
                }
                Log.Verbose("License usage level: {0}", licenseUsageLevel);
            }
            
            // The flag is only set to true here, never cleared; ShowLicenseUsageWarning reads it
            // to decide whether the Level2 dialog appears.
            if(licenseUsageLevel == LicenseUsageLevel.Level1)
            {
                CommonSettings.ShowLicenseUsageWarning = true;
            }
            // Only Level6, no licensed seats, marks the license as violated; the over-use levels
            // do not.
            var result1 = licenseUsageLevel == LicenseUsageLevel.Level6;
            // With an evaluation key both counts are 0, so LimitedEvaluationOverDeployed is then
            // false. The licensing server name comes only from a valid AD marker and is null
            // otherwise.
            var check1 = new LicenseCheckResult { LicenseViolated = result1, UsageLevel = licenseUsageLevel, NonFipsLicenseKeys = nonFipsLicenseKeys, HasVersion1Key = summary.HasVersion1Key,
                LimitedEvaluationOverDeployed = summary.HasLimitedEvaluation && !summary.HasRealKey && usedCount > licenseCount,
                LicenseCount = licenseCount,TimeElapsedSinceInstallationSetup = timeElapsedSinceInstallationSetup, HasValidLicenseMarker = hasValidLicenseMarker,
                LicensingServerFQDN = hasValidLicenseMarker ? usage.LicensingServer : null
            };
            Log.Verbose("License usage level: {0}, license is violated: {1}", check1.UsageLevel, check1.LicenseViolated);
            return check1;
        }

        /// <summary>
        /// Level1 matches no case, so it shows no level message, though the missing-marker warning
        /// can still appear.
        /// </summary>
        public static void ShowLicenseUsageWarning(LicenseUsageLevel level, bool hasValidLicenseMarker, string licensingServerFQDN, long timeElapsedSinceInstallationSetup)
        {
            Log.Verbose("Show license warning according to the license usage level {0}. HasValidLicenseMarker {1} LicensingServerFQDN {2} TimeElapsedSinceInstallationSetup {3}", 
                level, hasValidLicenseMarker, licensingServerFQDN ?? "N/A", timeElapsedSinceInstallationSetup);
            // This warning does not depend on the level, so without a marker the user can see it
            // followed by a level message or dialog.
            if (!hasValidLicenseMarker)
            {
                MessageBox.ShowWarning(Resources.ERROR_LICENSE_SERVER_MUST_BE_SETUP);
            }
            switch (level)
            {
                case LicenseUsageLevel.Level2:
                    // Returning here skips the Level2 dialog entirely when the shared setting is
                    // off.
                    if (!CommonSettings.ShowLicenseUsageWarning)
                    {
                        return;
                    }
                    using (LicenseWarningDialog dlg = new LicenseWarningDialog(hasValidLicenseMarker, licensingServerFQDN))
                    {
                        dlg.ShowDialog();
                        // Leaving the using block through break disposes the dialog after the
                        // modal call returns.
                        break;
                    }
                case LicenseUsageLevel.Level3:
                    // The server name goes into the text only when the marker is valid and the
                    // name is non-empty; Check supplies null whenever the marker is invalid.
                    if (hasValidLicenseMarker && !string.IsNullOrEmpty(licensingServerFQDN))
                    {
                        MessageBox.ShowWarning(String.Format(Resources.WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_PRESENT, licensingServerFQDN));
                    }
                    else
                    {
                        MessageBox.ShowWarning(Resources.WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_NOT_PRESENT);
                    }
                    return;
                case LicenseUsageLevel.Level4:
                    // Level4 and Level5 show the same countdown dialog with the same arguments.
                    using (LicenseWarningCountDownDialog dlg = new LicenseWarningCountDownDialog(hasValidLicenseMarker, licensingServerFQDN))
                    {
                        dlg.ShowDialog();
                        break;
                    }
                case LicenseUsageLevel.Level5:
                    using (LicenseWarningCountDownDialog dlg = new LicenseWarningCountDownDialog(hasValidLicenseMarker, licensingServerFQDN))
                    {
                        dlg.ShowDialog();
                        break;
                    }
                case LicenseUsageLevel.Level6:
                    MessageBox.ShowWarning(Resources.NONE_LICENSE_INSTALLED_WARNING);
                    break;
            }
        }

        public static void ShowNonFipsLicenseWarning(string[] nonFipsLicenseKeys, bool hasVersion1Key)
        {
            // Passes no connection and askRemove false to the full overload.
            ShowNonFipsLicenseWarning(null, nonFipsLicenseKeys, hasVersion1Key, false);
        }

        public static void ShowNonFipsLicenseWarning(Connection connection, string[] nonFipsLicenseKeys, bool hasVersion1Key, bool askRemove)
        {
            // Shows nothing for a null or empty key list, or when the shared setting turns the
            // warning off. Check produces a null list whenever FIPS is off or no version 1 key
            // exists.
            if (nonFipsLicenseKeys == null || nonFipsLicenseKeys.Length == 0 || !CommonSettings.ShowNonFipsLicenseWarning)
            {
                return;
            }
            using (var dlg = new NonFipsLicenseWarningDialog(connection, nonFipsLicenseKeys, hasVersion1Key, askRemove))
            {
                dlg.ShowDialog();
            }

        }
    }
}
