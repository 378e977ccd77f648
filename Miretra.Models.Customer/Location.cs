/*
 * Extends the API location with a detailed address, a location point, a parsed ExtraInstructions
 * enum, and a Contact that normalizes the phone text.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Miretra.Models.Customer
{
    public class Location : Api.Location
    {
        [JsonProperty("detailedAddress")]
        public AddressDetails DetailedAddress { get; set; }
        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }
        public ExtraInstructions ExtraInstructionsEnum
        {
            get
            {
                // A null or unparsable ExtraInstructions yields the enum's zero value.
                Enum.TryParse(ExtraInstructions, out ExtraInstructions result);
                return result;
            }
        }

        /// <summary>
        /// This property hides the base Contact rather than overriding it, so code holding an
        /// Api.Location reference still reads the raw value.
        /// </summary>
        public new string Contact
        {
            get
            {
                if (string.IsNullOrWhiteSpace(base.Contact))
                    return base.Contact;
                // The getter writes back into base.Contact. It removes ordinary spaces and adds a
                // missing leading '+', so "965 1234 5678" becomes "+96512345678". Null or
                // whitespace-only text is returned unchanged.
                base.Contact = base.Contact.Replace(" ", "");
                if (base.Contact.First() != '+')
                {
                    base.Contact = "+" + base.Contact;
                    return base.Contact;
                }

                return base.Contact;
            }
            set
            {
                base.Contact = value;
            }
        }

        public bool ChangeDestinationByUser { get; set; }
    }
}
