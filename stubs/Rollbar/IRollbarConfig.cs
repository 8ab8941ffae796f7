// Stand-in for Rollbar's IRollbarConfig (the config interface Rollbar 5 dropped): exactly the members src/Rollbar/RollbarConfig.cs implements.
using System;
using System.Collections.Generic;
using Rollbar.DTOs;

namespace Rollbar
{
    public interface IRollbarConfig
    {
        string AccessToken { get; }
        string Environment { get; }
        string EndPoint { get; }
        bool Enabled { get; set; }
        bool Transmit { get; set; }
        bool RethrowExceptionsAfterReporting { get; set; }
        ErrorLevel? LogLevel { get; set; }
        int? MaxReportsPerMinute { get; }
        string ProxyAddress { get; }
        string ProxyUsername { get; }
        string ProxyPassword { get; }
        int ReportingQueueDepth { get; }
        int MaxItems { get; }
        bool CaptureUncaughtExceptions { get; }
        string[] ScrubFields { get; }
        string[] ScrubWhitelistFields { get; }
        Action<Payload> Transform { get; }
        Action<Payload> Truncate { get; }
        Func<Payload, bool> CheckIgnore { get; }
        Person Person { get; set; }
        Server Server { get; set; }
        PersonDataCollectionPolicies PersonDataCollectionPolicies { get; set; }
        IpAddressCollectionPolicy IpAddressCollectionPolicy { get; set; }
        IReadOnlyCollection<string> GetFieldsToScrub();
    }
}
