/*
 * Holds driver app settings that persist across sessions, storing each value as JSON under its
 * property name through the settings adapter. A persisted getter returns the backing field if it
 * holds a non-default value, otherwise the deserialized stored value, otherwise a fallback. A
 * persisted setter updates the field and writes the JSON at once. The API URL getter prefers an
 * environment variable over its default. The key, map, category name and location getters return
 * fixed values, and their setters either do nothing or store a value the getter never reads.
 */
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Driver;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miretra.Shared.Driver.Classes
{
    public class DriverAppVariables : IDriverAppVariables, IAppVariables
    {
        private readonly ISettingsAdapter _settingsAdapter;

        private User _user;
        private string _debug;
        private bool? _firstRun;
        private LatLon _kuwaitCityLocation;
        private DateTime _lastBreakTime;
        private Dictionary<string, List<string>> _ordersChecklists;

        public DriverAppVariables(ISettingsAdapter settingsAdapter)
        {
            _settingsAdapter = settingsAdapter;
        }

        public User User
        {
            // Only this getter caches what it reads into its field. Changing a property on the
            // returned user stays in memory and is written to settings only when User is assigned.
            get =>
                _user = SelectProperValue(_user, nameof(User), new User { LoggedIn = false });
            set
            {
                SaveValue(value,
                    out _user,
                    nameof(User));
            }
        }

        public string Debug
        {
            get => SelectProperValue(_debug, nameof(Debug));
            set => SaveValue(value, out _debug, nameof(Debug));
        }

        public bool FirstRun
        {
            // The field is bool? so that a stored false survives. A non-null false does not equal
            // default(bool?), which is null, so it is not replaced by the true fallback.
            get => SelectProperValue(_firstRun, nameof(FirstRun), true).Value;
            set => SaveValue(value, out _firstRun, nameof(FirstRun));
        }

        public DateTime LastBreakTime
        {
            get => SelectProperValue(_lastBreakTime, nameof(LastBreakTime));
            set => SaveValue(value, out _lastBreakTime, nameof(LastBreakTime));
        }

        public Dictionary<string, List<string>> OrdersChecklists
        {
            // Until a value is set, each read deserializes a new dictionary, so edits to the
            // returned object are lost unless it is assigned back.
            get =>
                SelectProperValue(_ordersChecklists, nameof(OrdersChecklists),
                    new Dictionary<string, List<string>>());
            set => SaveValue(value, out _ordersChecklists, nameof(OrdersChecklists));
        }

        public LatLon KuwaitCityLocation
        {
            get =>
                new LatLon(29.375866, 47.97739);
            set => SaveValue(value, out _kuwaitCityLocation, nameof(KuwaitCityLocation));
        }

        public string CustomOrderCategoryName
        {
            get => "Custom pickup";
            set {}
        }

        public string ApiUrl
        {
            get => Environment.GetEnvironmentVariable("MIRETRA_API_URL") ?? "https://api-india.courier.example/v2/api/";
            set
            {
            }
        }

        public string ApiSubscriptionKey
        {
            get => "API_SUBSCRIPTION_KEY_PLACEHOLDER";
            set
            {
            }
        }

        public string MapFunctionUrl
        {
            get => "https://maps.courier.example/api/map";
            set
            {
            }
        }

        public string MapFunctionKey
        {
            get => "MAP_FUNCTION_KEY_PLACEHOLDER";
            set
            {
            }
        }

        private T SelectProperValue<T>(T variable, string storageKey, T defaultValue = default(T))
        {
            // A value equal to default(T) counts as unset, so for value types such as DateTime the
            // minimum value falls through to storage and then to the fallback.
            if (variable != null && !variable.Equals(default(T)))
            {
                return variable;
            }

            var storageValue = ReadValue<T>(storageKey);
            if (storageValue != null && !storageValue.Equals(default(T)))
            {
                return storageValue;
            }

            return defaultValue;
        }

        private void SaveValue<T>(T value, out T objectValue, string key)
        {
            objectValue = value;
            var jsonObject = JsonConvert.SerializeObject(objectValue, new JsonSerializerSettings{ReferenceLoopHandling = ReferenceLoopHandling.Serialize});
            _settingsAdapter.SaveValue(jsonObject, key);
        }

        private T ReadValue<T>(string key)
        {
            string storedJson = _settingsAdapter.ReadValue(key);
            if (storedJson == null)
            {
                return default(T);
            }

            T value;
            try
            {
                // Unreadable JSON is swallowed and read as default(T), which the caller then
                // treats as unset.
                value = JsonConvert.DeserializeObject<T>(storedJson);
            }
            catch
            {
                value = default(T);
            }

            return value;
        }
    }
}
