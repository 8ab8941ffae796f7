using System;
using System.Collections.Generic;
using Rollbar;
using Rollbar.Common;
using Rollbar.DTOs;

namespace SelsaFen.ErrorReporting
{
    /// <summary>
    /// The Rollbar configuration for Droid.
    /// </summary>
    public class RollbarConfig : IRollbarConfig, IReconfigurable<IRollbarConfig, IRollbarConfig>, IEquatable<IRollbarConfig>, ITraceable
    {
        #region Private Fields

        private readonly string _accessToken;
        private readonly string _environment = global::Android.OS.Build.VERSION.SdkInt.ToString();
        private readonly string _endpoint = "https://api.rollbar.com/api/1/";
        private readonly string _proxyPassword;
        private readonly int _maxReportsPerMinute = int.MaxValue;
        private readonly string _proxyAddress;
        private readonly string _proxyUsername;
        private readonly int _reportingQueueDepth = int.MaxValue;
        private readonly int _maxItems = int.MaxValue;
        private readonly bool _captureUncaughtExceptions = true;
        private readonly string[] _scrubFields = new string[]
        {
            "Password",
            "CreditCardNumber",
            "ExpirationMonth",
            "ExpirationYear",
            "CVV"
        };
        private readonly string[] _scrubWhitelistFields;
        private readonly Action<Payload> _transformer;
        private readonly Action<Payload> _truncation;
        private readonly Func<Payload, bool> _checkIgnore;
        private EventHandler _reconfigured;

        #endregion

        /// <summary>
        /// Initialize a new instance of the <see cref="RollbarConfig" /> class.
        /// </summary>
        public RollbarConfig(string accessToken, ErrorLevel errorLevel, string endpoint = null)
        {
            this._accessToken = accessToken;
            this.LogLevel = errorLevel;
            _endpoint = endpoint ?? _endpoint;
        }

        #region IRollbarConfig implementation
        /// <summary>
        /// Gets the access token.
        /// </summary>
        public string AccessToken => _accessToken;
        /// <summary>
        /// Gets the deployment or environment name.
        /// </summary>
        public string Environment => _environment;
        /// <summary>
        /// Gets the endpoint, which defaults to https://api.rollbar.com/api/1/.
        /// </summary>
        public string EndPoint => _endpoint;
        /// <summary>
        /// Gets the item API path, relative to the endpoint.
        /// </summary>
        public string ItemApi => "item/";
        /// <summary>
        /// Gets/sets whether error logging is enabled.
        /// </summary>
        public bool? Enabled { get; set; } = true;
        /// <summary>
        /// Gets/sets the log level of the <see cref="RollbarLogger"/> instance.
        /// </summary>
        public ErrorLevel? LogLevel { get; set; }
        /// <summary>
        /// Gets the proxy password of the active proxy.
        /// </summary>
        public string ProxyPassword => _proxyPassword;
        /// <summary>
        /// Gets the max reporting frequency of this client. The frequency
        /// is calculated on a minute basis. Default = Int.MaxValue (unlimited).
        /// </summary>
        public int MaxReportsPerMinute => _maxReportsPerMinute;
        /// <summary>
        /// Gets the proxy address of the active proxy.
        /// </summary>
        public string ProxyAddress => _proxyAddress;
        /// <summary>
        /// Gets the proxy username of the active proxy.
        /// </summary>
        public string ProxyUsername => _proxyUsername;
        /// <summary>
        /// Gets the maximum amount of items that can be queued for sending.
        /// </summary>
        /// <value>
        /// The reporting queue depth.
        /// </value>
        public int ReportingQueueDepth => _reportingQueueDepth;
        /// <summary>
        /// Gets the maximum items or attachments that can be passed to Rollbar.
        /// </summary>
        /// <value>
        /// The maximum items.
        /// </value>
        public int MaxItems => _maxItems;
        /// <summary>
        /// Gets a value indicating whether unhandled exceptions should be checked 
        /// for and reported automatically. Defaults to true.
        /// </summary>
        /// <value>
        /// <c>true</c> if [capture unhandled exceptions]; otherwise, <c>false</c>.
        /// </value>
        public bool CaptureUncaughtExceptions => _captureUncaughtExceptions;
        /// <summary>
        /// Gets the field names that need to be removed from the payload prior to 
        /// Serialization and/or sending. This can be useful to obscure things like 
        /// Password, Social Security No, etc.
        /// </summary>
        public string[] ScrubFields => _scrubFields;
        /// <summary>
        /// Gets an array of strings representing the only fields that will NOT be scrubbed.
        /// Supersedes ScrubFields.
        /// </summary>
        public string[] ScrubWhitelistFields => _scrubWhitelistFields;
        /// <summary>
        /// Gets an action that transforms the payload after the Payload has been assembled,
        /// but before it is serialized, scrubbed or sent.
        /// Defaults to null.
        /// </summary>
        public Action<Payload> Transform => _transformer;
        /// <summary>
        /// Gets an action that transforms the payload after the Payload has been assembled, 
        /// but before it is serialized, scrubbed or sent to fit oddball Rollbar payload limits.
        /// Defaults to null.
        /// </summary>
        public Action<Payload> Truncate => _truncation;
        /// <summary>
        /// Gets an action that is executed to check whether payload should be ignored. 
        /// Return true if to ignore the payload, false otherwise.    
        /// Defaults to null.
        /// </summary>
        public Func<Payload, bool> CheckIgnore => _checkIgnore;
        /// <summary>
        /// Gets/sets info about the person the reports are attached to.
        /// </summary>
        public Person Person { get; set; }
        /// <summary>
        /// Gets/sets value for the optional "server" payload property. If not null, this value will be used to 
        /// set the "server" property like provided, instead of auto-detecting it.
        /// </summary>
        public Server Server { get; set; }
        /// <summary>
        /// Gets/sets the collection of policies that need to be applied in the process of identification and assignment
        /// of personal properties, like "person", and "context.UserId", and their grouping "person" section in the 
        /// final payload based on the provided ids and personal data collection configurations.
        /// </summary>
        public PersonDataCollectionPolicies PersonDataCollectionPolicies { get; set; }
        /// <summary>
        /// Gets the Ip Address collection policy that needs to be applied in the process of identification and collection.
        /// of an IP Address and including it into the client data.
        /// </summary>
        public IpAddressCollectionPolicy IpAddressCollectionPolicy { get; set; }

        public bool Transmit { get; set; } = true;

        public bool RethrowExceptionsAfterReporting { get; set; }

        bool IRollbarConfig.Enabled
        {
            get => Enabled ?? false;
            set => Enabled = value;
        }

        int? IRollbarConfig.MaxReportsPerMinute => MaxReportsPerMinute;

        string IRollbarConfig.AccessToken => AccessToken;

        string IRollbarConfig.Environment => Environment;

        string IRollbarConfig.EndPoint => EndPoint;

        bool IRollbarConfig.Transmit { get => Transmit; set => Transmit = value; }
        bool IRollbarConfig.RethrowExceptionsAfterReporting { get => RethrowExceptionsAfterReporting; set => RethrowExceptionsAfterReporting = value; }
        ErrorLevel? IRollbarConfig.LogLevel { get => LogLevel; set => LogLevel = value; }
        string IRollbarConfig.ProxyAddress => ProxyAddress;

        string IRollbarConfig.ProxyUsername => ProxyUsername;

        string IRollbarConfig.ProxyPassword => ProxyPassword;

        int IRollbarConfig.ReportingQueueDepth => ReportingQueueDepth;

        int IRollbarConfig.MaxItems => MaxItems;

        bool IRollbarConfig.CaptureUncaughtExceptions => CaptureUncaughtExceptions;

        string[] IRollbarConfig.ScrubFields => ScrubFields;

        string[] IRollbarConfig.ScrubWhitelistFields => ScrubWhitelistFields;

        Action<Payload> IRollbarConfig.Transform => Transform;

        Action<Payload> IRollbarConfig.Truncate => Truncate;

        Func<Payload, bool> IRollbarConfig.CheckIgnore => CheckIgnore;

        Person IRollbarConfig.Person { get => Person; set => Person = value; }
        Server IRollbarConfig.Server { get => Server; set => Server = value; }
        PersonDataCollectionPolicies IRollbarConfig.PersonDataCollectionPolicies { get => PersonDataCollectionPolicies; set => PersonDataCollectionPolicies = value; }
        IpAddressCollectionPolicy IRollbarConfig.IpAddressCollectionPolicy { get => IpAddressCollectionPolicy; set => IpAddressCollectionPolicy = value; }

        event EventHandler IReconfigurable<IRollbarConfig, IRollbarConfig>.Reconfigured
        {
            add => _reconfigured += value;
            remove => _reconfigured -= value;
        }

        public bool Equals(IRollbarConfig other)
        {
            return ReferenceEquals(this, other);
        }

        public IReadOnlyCollection<string> GetFieldsToScrub()
        {
            return ScrubFields ?? new string[0];
        }

        public IRollbarConfig Reconfigure(IRollbarConfig likeMe)
        {
            if (likeMe != null)
            {
                Enabled = likeMe.Enabled;
                LogLevel = likeMe.LogLevel;
                Transmit = likeMe.Transmit;
                RethrowExceptionsAfterReporting = likeMe.RethrowExceptionsAfterReporting;
                Person = likeMe.Person;
                Server = likeMe.Server;
                PersonDataCollectionPolicies = likeMe.PersonDataCollectionPolicies;
                IpAddressCollectionPolicy = likeMe.IpAddressCollectionPolicy;
                _reconfigured?.Invoke(this, EventArgs.Empty);
            }
            return this;
        }

        public string TraceAsString(string indent = "")
        {
            return $"{indent}{GetType().Name}: Environment = {Environment}, EndPoint = {EndPoint}, LogLevel = {LogLevel}";
        }

        public string TraceAsString()
        {
            return TraceAsString(string.Empty);
        }

        bool IEquatable<IRollbarConfig>.Equals(IRollbarConfig other)
        {
            return Equals(other);
        }

        IReadOnlyCollection<string> IRollbarConfig.GetFieldsToScrub()
        {
            return GetFieldsToScrub();
        }

        IRollbarConfig IReconfigurable<IRollbarConfig, IRollbarConfig>.Reconfigure(IRollbarConfig likeMe)
        {
            return Reconfigure(likeMe);
        }

        string ITraceable.TraceAsString()
        {
            return TraceAsString();
        }

        string ITraceable.TraceAsString(string indent)
        {
            return TraceAsString(indent);
        }

        #endregion
    }
}
