/*
 * Declares the subscription field names and the kinds of subscription, both numbered from 0 in
 * declaration order.
 */
using System;

using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Common
{
    public enum SubscriptionFields
    {
        ComputerID,
        AccountID,
        Description,
        CurrentMultiplexAccount,
        IsActive,
        LastUpdate,
        PushCreds,
        Mode,
        Type,
        WindowsServiceName,
        SecretID,
        RestartService,
        RestartStartTime,
        RestartEndTime,
        RestartTimeRestriction,
        RestartTimeInUtc,
        DaysOfWeek,
        Status,
        DiscoveredTime,
        DisplayName,
        DontPublish,
        LastScanDate,
        SubKey,
        SubType
    }

    public enum SubscriptionType
    {
        WindowsService,
        ScheduledTask,
        QueryableAccount,
        IISApplicationPool,
        /// <summary>
        /// Unknown is last, with value 4, so default(SubscriptionType) is WindowsService, not
        /// Unknown.
        /// </summary>
        Unknown
    }
}
