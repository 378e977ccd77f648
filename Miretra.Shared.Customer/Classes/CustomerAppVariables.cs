/*
 * Holds the customer app's settings and session values as properties, each backed by a private
 * field and by a copy persisted through the settings adapter. Every setter writes the field and
 * saves the value as JSON under the property's name. Every getter returns the field if it holds a
 * non-default value; otherwise it reads and deserializes the stored JSON, and failing that falls
 * back to a per-property default. Getters never copy a value read from storage into the field, so
 * until a setter runs on this instance, each get reads storage again. CredentialsCandidates and
 * ProductCandidate live only in memory and are never saved.
 */
using System;
using Miretra.Shared.Customer.Interfaces;
using System.Collections.Generic;
using Miretra.IAdapters;
using Miretra.Models;
using Newtonsoft.Json;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Classes
{
    public class CustomerAppVariables : ICustomerAppVariables
    {
        /// <summary>
        /// The store behind SaveValue and ReadValue, keyed by the property name passed via nameof.
        /// Renaming a property changes its storage key, and values saved under the old name are no
        /// longer read.
        /// </summary>
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Kept only in memory. It starts as three empty strings rather than null, so callers can
        /// read its items without a null check.
        /// </summary>
        public Tuple<string, string, string> CredentialsCandidates { get; set; } = new Tuple<string, string, string>(String.Empty, String.Empty, string.Empty);
        public CustomerAppVariables(ISettingsAdapter settingsAdapter) => _settingsAdapter = settingsAdapter;

        #region storages

        // user holder
        private User _user;

        // debug mode holder
        private string _debug;

        //custom order tutorial
        private bool _customOrderTutorialWatched;

        // first run holder
        private bool? _firstRun;

        // categories holder
        private List<Category> _categories;

        private List<PaymentGateway> _paymentGateways;

        // SMS Number holder
        private string _smsPhoneNumber;

        //location holder
        private LatLon _kuwaitCityLocation;

        private string _customOrderCategoryName;

        private string _miretraSupportEmail;

        private string _miretraSupportPhone;

        //custom order dialogs
        private string _customOrderCloseMessageEN;

        private string _customOrderCloseMessageAR;

        private string _customOrderInactiveMessageEN;

        private string _customOrderInactiveMessageAR;

        private string _customOrderInactiveTitleEN;

        private string _customOrderInactiveTitleAR;

        // urls
        private string _apiUrl;

        private string _apiSubscriptionKey;

        private string _mapFunctionUrl;

        private string _mapFunctionKey;

        // order abandonment
        private Order _orderAbandonment;

        // address data

        private Dictionary<string, List<Area>> _areas;

        private List<Keyword> _vendorKeywords;

        private Introduction _introduction;

        /// <summary>
        /// Each vendor is paired with a DateTime, and the whole list is saved and read as one JSON
        /// value like every other property.
        /// </summary>
        private List<Tuple<Vendor, DateTime>> _cachedVendors;

        private string _mandatoryVersion;
        
        #endregion

        #region public properties with storages support

        /// <summary>
        /// When nothing is stored, this returns a fresh User with LoggedIn false. That default is
        /// not saved, so each such get builds a new instance.
        /// </summary>
        public User User
        {
            get => SelectProperValue(_user, nameof(User), new User { LoggedIn = false });
            set => SaveValue(value, out _user, nameof(User));
        }

        public string SegmentAnonymousId
        {
            get
            {
                // There is no backing field, so passing null as the cached value forces a storage
                // read on every get.
                var segmentAnonymousId = SelectProperValue<string>(null, nameof(SegmentAnonymousId));

                if (segmentAnonymousId == null)
                {
                    // The first access generates a GUID and persists it, so later gets return the
                    // same stored id.
                    segmentAnonymousId = Guid.NewGuid().ToString();

                    // The discard fills the out parameter because there is no field to update.
                    SaveValue(segmentAnonymousId, out _, nameof(SegmentAnonymousId));
                }

                return segmentAnonymousId;
            }
        }

        /// <summary>
        /// Getters without an explicit default, like this one, return null when neither the field
        /// nor storage holds a value.
        /// </summary>
        public Dictionary<string, List<Area>> Areas
        {
            get => SelectProperValue(_areas, nameof(Areas));
            set => SaveValue(value, out _areas, nameof(Areas));
        }

        public string Debug
        {
            get => SelectProperValue(_debug, nameof(Debug));
            set => SaveValue(value, out _debug, nameof(Debug));
        }

        public bool CustomOrderTutorialWatched
        {
            // A false value equals default(bool), so it is never taken from the field or storage.
            // The getter falls through to the false default, which gives the same result.
            get => SelectProperValue(_customOrderTutorialWatched, nameof(CustomOrderTutorialWatched),
                false);
            set => SaveValue(value, out _customOrderTutorialWatched, nameof(CustomOrderTutorialWatched));
        }

        // first run property
        public bool FirstRun
        {
            // The bool? type lets a saved false survive. default(bool?) is null and
            // false.Equals(null) is false, so a stored false is returned instead of the true
            // default. With a plain bool, a saved false would count as missing and FirstRun would
            // read true again.
            get => SelectProperValue(_firstRun, nameof(FirstRun), true).Value;
            // The explicit bool? type argument makes the out parameter match the nullable field.
            set => SaveValue<bool?>(value, out _firstRun, nameof(FirstRun));
        }

        // categories property
        public List<Category> Categories
        {
            get => SelectProperValue(_categories, nameof(Categories));
            set => SaveValue(value, out _categories, nameof(Categories));
        }

        // PaymentGateways property
        public List<PaymentGateway> PaymentGateways
        {
            get => SelectProperValue(_paymentGateways, nameof(PaymentGateways));
            set => SaveValue(value, out _paymentGateways, nameof(PaymentGateways));
        }

        // SMS Phone Number property
        public string SmsPhoneNumber
        {
            get => SelectProperValue(_smsPhoneNumber, nameof(SmsPhoneNumber));
            set => SaveValue(value, out _smsPhoneNumber, nameof(SmsPhoneNumber));
        }

        // Kuwait city locations
        public LatLon KuwaitCityLocation
        {
            get => SelectProperValue(_kuwaitCityLocation, nameof(KuwaitCityLocation));
            set => SaveValue(value, out _kuwaitCityLocation, nameof(KuwaitCityLocation));
        }

        // custom order category name
        public string CustomOrderCategoryName
        {
            get => SelectProperValue(_customOrderCategoryName, nameof(CustomOrderCategoryName));
            set => SaveValue(value, out _customOrderCategoryName, nameof(CustomOrderCategoryName));
        }

        // MiretraSupportMail
        public string MiretraSupportEmail
        {
            get => SelectProperValue(_miretraSupportEmail, nameof(MiretraSupportEmail));
            set => SaveValue(value, out _miretraSupportEmail, nameof(MiretraSupportEmail));
        }

        // MiretraSupportPhone
        public string MiretraSupportPhone
        {
            get => SelectProperValue(_miretraSupportPhone, nameof(MiretraSupportPhone));
            set => SaveValue(value, out _miretraSupportPhone, nameof(MiretraSupportPhone));
        }

        // ApiUrl property
        public string ApiUrl
        {
            // When the MIRETRA_API_URL environment variable is set, it overrides any saved or
            // assigned value. The setter still saves, but the getter ignores that value while the
            // variable exists.
            get => Environment.GetEnvironmentVariable("MIRETRA_API_URL") ?? SelectProperValue(_apiUrl, nameof(ApiUrl));
            set => SaveValue(value, out _apiUrl, nameof(ApiUrl));
        }

        // ApiSubscriptionKey property
        public string ApiSubscriptionKey
        {
            get => SelectProperValue(_apiSubscriptionKey, nameof(ApiSubscriptionKey));
            set => SaveValue(value, out _apiSubscriptionKey, nameof(ApiSubscriptionKey));
        }

        // MapFunctionUrl
        public string MapFunctionUrl
        {
            get => SelectProperValue(_mapFunctionUrl, nameof(MapFunctionUrl));
            set => SaveValue(value, out _mapFunctionUrl, nameof(MapFunctionUrl));
        }

        // MapFunctionKey
        public string MapFunctionKey
        {
            get => SelectProperValue(_mapFunctionKey, nameof(MapFunctionKey));
            set => SaveValue(value, out _mapFunctionKey, nameof(MapFunctionKey));
        }

        // Introduction
        public Introduction Introduction
        {
            get => SelectProperValue(_introduction, nameof(Introduction));
            set => SaveValue(value, out _introduction, nameof(Introduction));
        }

        // CachedVendors
        public List<Tuple<Vendor, DateTime>> CachedVendors
        {
            get => SelectProperValue(_cachedVendors, nameof(CachedVendors));
            set => SaveValue(value, out _cachedVendors, nameof(CachedVendors));
        }

        //CustomOrderCloseMessageEN
        public string CustomOrderCloseMessageEN
        {
            get => SelectProperValue(_customOrderCloseMessageEN, nameof(CustomOrderCloseMessageEN));
            set => SaveValue(value, out _customOrderCloseMessageEN, nameof(CustomOrderCloseMessageEN));
        }

        //CustomOrderCloseMessageAR
        public string CustomOrderCloseMessageAR
        {
            get => SelectProperValue(_customOrderCloseMessageAR, nameof(CustomOrderCloseMessageAR));
            set => SaveValue(value, out _customOrderCloseMessageAR, nameof(CustomOrderCloseMessageAR));
        }

        //CustomOrderInactiveMessageEN
        public string CustomOrderInactiveMessageEN
        {
            get => SelectProperValue(_customOrderInactiveMessageEN, nameof(CustomOrderInactiveMessageEN));
            set => SaveValue(value, out _customOrderInactiveMessageEN, nameof(CustomOrderInactiveMessageEN));
        }

        //CustomOrderInactiveMessageAR
        public string CustomOrderInactiveMessageAR
        {
            get => SelectProperValue(_customOrderInactiveMessageAR, nameof(CustomOrderInactiveMessageAR));
            set => SaveValue(value, out _customOrderInactiveMessageAR, nameof(CustomOrderInactiveMessageAR));
        }

        //CustomOrderInactiveTitleEN
        public string CustomOrderInactiveTitleEN
        {
            get => SelectProperValue(_customOrderInactiveTitleEN, nameof(CustomOrderInactiveTitleEN));
            set => SaveValue(value, out _customOrderInactiveTitleEN, nameof(CustomOrderInactiveTitleEN));
        }

        //CustomOrderInactiveTitleAR
        public string CustomOrderInactiveTitleAR
        {
            get => SelectProperValue(_customOrderInactiveTitleAR, nameof(CustomOrderInactiveTitleAR));
            set => SaveValue(value, out _customOrderInactiveTitleAR, nameof(CustomOrderInactiveTitleAR));
        }

        // MandatoryVersion
        public string MandatoryVersion
        {
            get => SelectProperValue(_mandatoryVersion, nameof(MandatoryVersion));
            set => SaveValue(value, out _mandatoryVersion, nameof(MandatoryVersion));
        }

        // OrderAbandonment property
        public Order OrderAbandonment
        {
            get => SelectProperValue(_orderAbandonment, nameof(OrderAbandonment));
            set => SaveValue(value, out _orderAbandonment, nameof(OrderAbandonment));
        }

        public List<Keyword> VendorKeywords
        {
            get
            {
                // The built-in keyword list is built on every get, even when a saved list exists.
                // It is returned only if neither the field nor storage holds a list, and it is
                // never saved.
                var defaultValue = new List<Keyword> {
                    new Keyword {Name="breakfast", NameLangAr="وجبة افطار", Featured=false},
                    new Keyword {Name="dinner", NameLangAr="وجبة عشاء", Featured=false},
                    new Keyword {Name="lunch", NameLangAr="غداء", Featured=false},
                    new Keyword {Name="burger", NameLangAr="برغر", Featured=true},
                    new Keyword {Name="hamburger", NameLangAr="هامبورجر", Featured=false},
                    new Keyword {Name="soup", NameLangAr="حساء", Featured=false},
                    new Keyword {Name="tapas", NameLangAr="المقبلات", Featured=false},
                    new Keyword {Name="salad", NameLangAr="سلطة", Featured=false},
                    new Keyword {Name="pizza", NameLangAr="بيتزا", Featured=false},
                    new Keyword {Name="dessert", NameLangAr="الحلوى", Featured=true},
                    new Keyword {Name="fussion", NameLangAr="انصهار", Featured=false},
                    new Keyword {Name="noodle", NameLangAr="المعكرونة", Featured=false},
                    new Keyword {Name="taco", NameLangAr="تاكو", Featured=false},
                    new Keyword {Name="fast food", NameLangAr="الطعام السريع", Featured=false},
                    new Keyword {Name="soul food", NameLangAr="غذاء الروح", Featured=false},
                    new Keyword {Name="slow food", NameLangAr="اكل بطئ", Featured=false},
                    new Keyword {Name="gluten free", NameLangAr="خالي من الغلوتين", Featured=false},
                    new Keyword {Name="healthy", NameLangAr="صحي", Featured=true},
                    new Keyword {Name="organic", NameLangAr="عضوي", Featured=false},
                    new Keyword {Name="fish", NameLangAr="سمك", Featured=false},
                    new Keyword {Name="cheap", NameLangAr="رخيص", Featured=false},
                    new Keyword {Name="family", NameLangAr="أسرة", Featured=false},
                    new Keyword {Name="kosher", NameLangAr="كوشير", Featured=false},
                    new Keyword {Name="barbeque", NameLangAr="الشواء", Featured=false},
                };
                // An empty saved list is non-null and not default, so it is returned as is rather
                // than replaced by the built-in keywords.
                return SelectProperValue(_vendorKeywords, nameof(VendorKeywords), defaultValue);
            }
            set => SaveValue(value, out _vendorKeywords, nameof(VendorKeywords));
        }

        /// <summary>
        /// In-memory only, like CredentialsCandidates; no storage is involved.
        /// </summary>
        public Product ProductCandidate { get; set; }

        public string CustomProductsCategoryId => "Custom product";

        #endregion

        #region support methods

        /// <summary>
        /// Resolves a value in three steps: the in-memory field, then the stored JSON, then
        /// defaultValue. A value counts as missing when it is null or equals default(T). So an
        /// empty string is kept while a null string falls through, and for non-nullable value types
        /// the zero value falls through to storage and then to the default.
        /// </summary>
        private T SelectProperValue<T>(T variable, string storageKey, T defaultValue = default(T))
        {
            if (variable != null && !variable.Equals(default(T)))
            {
                return variable;
            }

            // ReadValue maps both a missing key and unparsable JSON to default(T), so both cases
            // end at defaultValue.
            var readValue = ReadValue<T>(storageKey);
            if (readValue != null && !readValue.Equals(default(T)))
            {
                return readValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Assigns the field before serializing, so the in-memory copy is updated even if saving
        /// throws. ReferenceLoopHandling.Serialize makes Json.NET keep serializing through
        /// reference loops instead of throwing on them. A null value is saved as the JSON text
        /// null, which reads back as default.
        /// </summary>
        private void SaveValue<T>(T value, out T objectValue, string key)
        {
            objectValue = value;
            var json = JsonConvert.SerializeObject(objectValue,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Serialize });
            _settingsAdapter.SaveValue(json, key);
        }

        private T ReadValue<T>(string key)
        {
            // A null result from the adapter means nothing is stored under the key.
            var jsonString = _settingsAdapter.ReadValue(key);
            if (jsonString == null)
                return default(T);

            try
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch
            {
                // Any deserialization error is swallowed and returned as default(T), which
                // SelectProperValue then treats as missing.
                return default(T);
            }
        }

        #endregion
    }
}
