using System.Collections.Generic;
using System.Threading.Tasks;
using Rollbar;
using Rollbar.DTOs;
using SelsaFen.ErrorReporting;
using Exception = System.Exception;
using Guid = System.Guid;

namespace SelsaFen.Helpers
{
    public static class RollbarHelper
    {
        // The project's Rollbar post_client_item token is not part of the sources; a deployment puts it here.
        public const string AccessToken = "POST_CLIENT_ITEM_ACCESS_TOKEN";

        // Setting that points error reports at a Rollbar API; RollbarConfig's default endpoint otherwise.
        public const string EndPointSetting = "SELSAFEN_ROLLBAR_URL";

        public static Task<Guid> SendRollbarData(this Exception exception, IDictionary<string, object> custom = null, ErrorLevel level = ErrorLevel.Error)
        {
            try
            {
                var config = new RollbarConfig(AccessToken, level, System.Environment.GetEnvironmentVariable(EndPointSetting));
                var data = new Data(new Body(exception), custom) { Level = level, Environment = config.Environment };
                return new RollbarClient(config).PostItemAsync(new Payload(config.AccessToken, data));
            }
            catch (Exception)
            {
                return Task.FromResult(Guid.Empty);
            }
        }
    }
}
