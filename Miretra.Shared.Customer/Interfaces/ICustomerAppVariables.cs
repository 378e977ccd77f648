/*
 * Extends IAppVariables with customer-app state: the signed-in User, reference lists, support
 * contacts, custom-order texts and cached vendors. SegmentAnonymousId and CustomProductsCategoryId
 * are read-only; every other member is settable.
 */
using System.Collections.Generic;
using Miretra.Models.Customer;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ICustomerAppVariables : IAppVariables
    {
        User User { get; set; }

        bool CustomOrderTutorialWatched { get; set; }

        string SegmentAnonymousId { get; }

        /// <summary>
        /// Maps strings to Area lists, the same shape IAreasCache stores per category string.
        /// </summary>
        Dictionary<string, List<Area>> Areas { get; set; }

        Product ProductCandidate { get; set; }

        /// <summary>
        /// Holds three strings together; the tuple itself does not name which is which.
        /// </summary>
        System.Tuple<string, string, string> CredentialsCandidates { get; set; }

        List<Keyword> VendorKeywords { get; set; }

        List<Category> Categories { get; set; }
        List<PaymentGateway> PaymentGateways { get; set; }

        string SmsPhoneNumber { get; set;}

        string MiretraSupportEmail { get; set; }
        string MiretraSupportPhone { get; set; }

        /// <summary>
        /// Each custom-order text comes as a pair of properties, one EN and one AR.
        /// </summary>
        string CustomOrderInactiveMessageEN { get; set; }
        string CustomOrderInactiveMessageAR { get; set; }
        string CustomOrderInactiveTitleEN { get; set; }
        string CustomOrderInactiveTitleAR { get; set; }
        string CustomOrderCloseMessageEN { get; set; }
        string CustomOrderCloseMessageAR { get; set; }
        string CustomProductsCategoryId { get; }

        Introduction Introduction { get; set; }


        /// <summary>
        /// Pairs each cached Vendor with a DateTime.
        /// </summary>
        List<System.Tuple<Vendor, System.DateTime>> CachedVendors { get; set; }

        string MandatoryVersion { get; set; }

        Order OrderAbandonment { get; set; }
    }
}
