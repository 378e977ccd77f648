using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    /// <summary>
    /// Introduction collection
    /// </summary>
    public class Introduction
    {
        /// <summary>
        /// Intro title
        /// </summary>
        [JsonProperty(PropertyName = "Title")]
        public string Title { get; set; }

        /// <summary>
        /// Intro title AR
        /// </summary>
        [JsonProperty(PropertyName = "TitleAR")]
        public string TitleAR { get; set; }

        /// <summary>
        /// Intro description
        /// </summary>
        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Intro description AR
        /// </summary>
        [JsonProperty(PropertyName = "DescriptionAR")]
        public string DescriptionAR { get; set; }

        /// <summary>
        /// Is a special event but might interest the Client
        /// </summary>
        [JsonProperty(PropertyName = "ScheduledVisibility")]
        public bool ScheduledVisibility { get; set; }

        /// <summary>
        /// Event date ms start
        /// </summary>
        [JsonProperty(PropertyName = "DateStart")]
        public string DateStart { get; set; }

        /// <summary>
        /// Event date ms end
        /// </summary>
        [JsonProperty(PropertyName = "DateEnd")]
        public string DateEnd { get; set; }

        /// <summary>
        /// Event time start
        /// </summary>
        [JsonProperty(PropertyName = "TimeStart")]
        public string TimeStart { get; set; }

        /// <summary>
        /// Event time end
        /// </summary>
        [JsonProperty(PropertyName = "TimeEnd")]
        public string TimeEnd { get; set; }
    }
}
