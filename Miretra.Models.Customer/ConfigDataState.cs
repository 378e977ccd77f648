/*
 * Holds flags about remote config loading and the last ApiResponse that carried a RemoteConfig.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class ConfigDataState
    {
        public bool ConfigEmpty { get; set; }

        public bool DuringDownload { get; set; }

        public ApiResponse<RemoteConfig> LastApiResponse { get; set; }
    }
}
