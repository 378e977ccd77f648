/*
 * Holds introduction text in two variants, with the AR ones suffixed, plus scheduling fields kept
 * as raw strings that this class never parses.
 */
namespace Miretra.Models.Customer
{
    public class Introduction
    {
        public string Title { get; set; }
        public string TitleAR { get; set; }
        public string Description { get; set; }
        public string DescriptionAR { get; set; }
        public bool ScheduledVisibility { get; set; }
        public string DateStart { get; set; }
        public string DateEnd { get; set; }
        public string TimeStart { get; set; }
        public string TimeEnd { get; set; }
    }
}
