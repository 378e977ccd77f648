/*
 * Tells the Java interop type manager how to turn Java class names from 26 Java packages into
 * managed types. RegisterPackages gives the manager two arrays matched by index: the package
 * paths, and one lookup delegate for each package. When a Java class in one of those packages is
 * looked up, the matching delegate builds its package's "javaName:managedName" table on the first
 * call and caches it in a static field. It then passes the table to the shared Lookup helper.
 * Lookup asks TypeManager for the managed name and resolves it with Type.GetType, returning null
 * on either miss.
 */
namespace Java.Interop {
	/// <summary>
	/// Has no instance state. Every member is static, so the cached tables are shared by all
	/// lookups in the process and stay allocated once built.
	/// </summary>
	internal class __TypeRegistrations {
		/// <summary>
		/// Each of these 26 fields caches the mapping table for one package. A field stays null
		/// until its own lookup method first runs, and only that method assigns it. A package whose
		/// classes are never looked up never allocates its strings.
		/// </summary>
		private static string[] package_com_solnetra_mappings;
		private static string[] package_com_solnetra_badge_mappings;
		private static string[] package_com_solnetra_exception_mappings;
		private static string[] package_com_solnetra_function_mappings;
		private static string[] package_com_solnetra_gcm_mappings;
		private static string[] package_com_solnetra_inapp_mappings;
		private static string[] package_com_solnetra_inapp_event_mappings;
		private static string[] package_com_solnetra_inapp_view_mappings;
		private static string[] package_com_solnetra_internal_event_mappings;
		private static string[] package_com_solnetra_internal_network_mappings;
		private static string[] package_com_solnetra_internal_platform_mappings;
		private static string[] package_com_solnetra_internal_platform_prefs_migration_mappings;
		private static string[] package_com_solnetra_internal_platform_utils_mappings;
		private static string[] package_com_solnetra_internal_preference_mappings;
		private static string[] package_com_solnetra_internal_specific_mappings;
		private static string[] package_com_solnetra_internal_utils_mappings;
		private static string[] package_com_solnetra_location_mappings;
		private static string[] package_com_solnetra_location_geofencer_mappings;
		private static string[] package_com_solnetra_location_internal_utils_mappings;
		private static string[] package_com_solnetra_location_network_mappings;
		private static string[] package_com_solnetra_location_network_exception_mappings;
		private static string[] package_com_solnetra_notification_mappings;
		private static string[] package_com_solnetra_notification_event_mappings;
		private static string[] package_com_solnetra_notification_handlers_message_system_mappings;
		private static string[] package_com_solnetra_notification_handlers_message_user_mappings;
		private static string[] package_com_solnetra_tags_mappings;
		/// <summary>
		/// Must run before any class in these packages can be resolved through this class, because
		/// nothing else here passes the lookup delegates to TypeManager. Calling it builds no
		/// mapping tables. It stores only paths and delegates, and each table is filled later by
		/// its first lookup.
		/// </summary>
		public static void RegisterPackages ()
		{
			// The arrays are paired by position: the path at index i is served by the delegate at
			// index i. For example, "com/solnetra/badge" at index 1 pairs with
			// lookup_com_solnetra_badge_package at index 1. Adding, removing or reordering a
			// package means editing both arrays the same way, or a package's classes are searched
			// in another package's table.
			TypeManager.RegisterPackages (
					new string[] {
						"com/solnetra",
						"com/solnetra/badge",
						"com/solnetra/exception",
						"com/solnetra/function",
						"com/solnetra/gcm",
						"com/solnetra/inapp",
						"com/solnetra/inapp/event",
						"com/solnetra/inapp/view",
						"com/solnetra/internal/event",
						"com/solnetra/internal/network",
						"com/solnetra/internal/platform",
						"com/solnetra/internal/platform/prefs/migration",
						"com/solnetra/internal/platform/utils",
						"com/solnetra/internal/preference",
						"com/solnetra/internal/specific",
						"com/solnetra/internal/utils",
						"com/solnetra/location",
						"com/solnetra/location/geofencer",
						"com/solnetra/location/internal/utils",
						"com/solnetra/location/network",
						"com/solnetra/location/network/exception",
						"com/solnetra/notification",
						"com/solnetra/notification/event",
						"com/solnetra/notification/handlers/message/system",
						"com/solnetra/notification/handlers/message/user",
						"com/solnetra/tags"
						},
					new System.Converter<string, System.Type> [] {
						lookup_com_solnetra_package,
						lookup_com_solnetra_badge_package,
						lookup_com_solnetra_exception_package,
						lookup_com_solnetra_function_package,
						lookup_com_solnetra_gcm_package,
						lookup_com_solnetra_inapp_package,
						lookup_com_solnetra_inapp_event_package,
						lookup_com_solnetra_inapp_view_package,
						lookup_com_solnetra_internal_event_package,
						lookup_com_solnetra_internal_network_package,
						lookup_com_solnetra_internal_platform_package,
						lookup_com_solnetra_internal_platform_prefs_migration_package,
						lookup_com_solnetra_internal_platform_utils_package,
						lookup_com_solnetra_internal_preference_package,
						lookup_com_solnetra_internal_specific_package,
						lookup_com_solnetra_internal_utils_package,
						lookup_com_solnetra_location_package,
						lookup_com_solnetra_location_geofencer_package,
						lookup_com_solnetra_location_internal_utils_package,
						lookup_com_solnetra_location_network_package,
						lookup_com_solnetra_location_network_exception_package,
						lookup_com_solnetra_notification_package,
						lookup_com_solnetra_notification_event_package,
						lookup_com_solnetra_notification_handlers_message_system_package,
						lookup_com_solnetra_notification_handlers_message_user_package,
						lookup_com_solnetra_tags_package
					}
			);
		}

		/// <summary>
		/// All 26 package lookups share this helper. It takes one package's table and a
		/// slash-separated Java class name and returns the managed Type, or null. It keeps no state
		/// of its own, so its result depends only on the table passed in and on which types can be
		/// loaded.
		/// </summary>
		private static System.Type Lookup (string[] mappings, string javaType)
		{
			// Finds the table entry whose text before the colon matches javaType and returns the
			// managed name after the colon. For example, "com/solnetra/tags/Tags" against the tags
			// table gives "Solnetra.Tags.Tags".
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			// A Java class missing from the table ends the lookup here. Type.GetType is never
			// called with a null name, which would throw.
			if (t == null) {
				return null;
			}
			// The managed name has no assembly qualifier, so Type.GetType searches only the
			// calling assembly and the core library. If no type of that name is found, this
			// overload returns null rather than throwing.
			return System.Type.GetType (t);
		}

		/// <summary>
		/// Serves the root package. Its managed names do not always match the Java simple name:
		/// "com/solnetra/Solnetra" maps to Solnetra.PushNotificationsManager. The managed type
		/// therefore can't be guessed from the Java name and must be read from this table.
		/// </summary>
		private static System.Type lookup_com_solnetra_package (string klass)
		{
			// The null check builds the table only once. The first call allocates the 13 entries
			// and stores them, and later calls go straight to Lookup with the cached array.
			if (package_com_solnetra_mappings == null) {
				// Nested Java classes use "$" and their managed names use "/". For example,
				// BootReceiver$DeviceBootedEvent maps to Solnetra.BootReceiver/DeviceBootedEvent.
				// New entries should keep the same "java:managed" form.
				package_com_solnetra_mappings =
					new string[] {
						"com/solnetra/BootReceiver:Solnetra.BootReceiver",
						"com/solnetra/BootReceiver$DeviceBootedEvent:Solnetra.BootReceiver/DeviceBootedEvent",
						"com/solnetra/DeepLinkActivity:Solnetra.DeepLinkActivity",
						"com/solnetra/GcmRegistrationService:Solnetra.GcmRegistrationService",
						"com/solnetra/GDPRManager:Solnetra.GDPRManager",
						"com/solnetra/NetworkReceiver:Solnetra.NetworkReceiver",
						"com/solnetra/NotificationOpenReceiver:Solnetra.NotificationOpenReceiver",
						"com/solnetra/PushGcmIntentService:Solnetra.PushGcmIntentService",
						"com/solnetra/Solnetra:Solnetra.PushNotificationsManager",
						"com/solnetra/SolnetraFcmHelper:Solnetra.SolnetraFcmHelper",
						"com/solnetra/SolnetraInitProvider:Solnetra.SolnetraInitProvider",
						"com/solnetra/SolnetraService:Solnetra.SolnetraService",
						"com/solnetra/SolnetraSharedDataProvider:Solnetra.SolnetraSharedDataProvider",
					};
			}
			// Worked trace: "com/solnetra/GDPRManager" matches its entry and resolves to
			// Solnetra.GDPRManager. A Java class in this package with no entry, such as one added
			// on the Java side alone, gets null until a line is added above.
			return Lookup (package_com_solnetra_mappings, klass);
		}

		/// <summary>
		/// Follows the same pattern as every package lookup here: fill the table on the first call,
		/// then hand it to Lookup. This package has two entries.
		/// </summary>
		private static System.Type lookup_com_solnetra_badge_package (string klass)
		{
			if (package_com_solnetra_badge_mappings == null) {
				package_com_solnetra_badge_mappings =
					new string[] {
						"com/solnetra/badge/BadgePlugin:Solnetra.Badge.BadgePlugin",
						"com/solnetra/badge/SolnetraBadge:Solnetra.Badge.SolnetraBadge",
					};
			}
			return Lookup (package_com_solnetra_badge_mappings, klass);
		}

		/// <summary>
		/// Six exception classes. For each, the managed name is the Java path with slashes turned
		/// into dots and each package segment capitalised. For example,
		/// "com/solnetra/exception/GetTagsException" gives Solnetra.Exception.GetTagsException.
		/// </summary>
		private static System.Type lookup_com_solnetra_exception_package (string klass)
		{
			if (package_com_solnetra_exception_mappings == null) {
				package_com_solnetra_exception_mappings =
					new string[] {
						"com/solnetra/exception/GetTagsException:Solnetra.Exception.GetTagsException",
						"com/solnetra/exception/MergeUserException:Solnetra.Exception.MergeUserException",
						"com/solnetra/exception/PostEventException:Solnetra.Exception.PostEventException",
						"com/solnetra/exception/SolnetraException:Solnetra.Exception.SolnetraException",
						"com/solnetra/exception/RegisterForPushNotificationsException:Solnetra.Exception.RegisterForPushNotificationsException",
						"com/solnetra/exception/UnregisterForPushNotificationException:Solnetra.Exception.UnregisterForPushNotificationException",
					};
			}
			return Lookup (package_com_solnetra_exception_mappings, klass);
		}

		/// <summary>
		/// A one-entry table: any name other than "com/solnetra/function/Result" gets null from
		/// Lookup.
		/// </summary>
		private static System.Type lookup_com_solnetra_function_package (string klass)
		{
			if (package_com_solnetra_function_mappings == null) {
				package_com_solnetra_function_mappings =
					new string[] {
						"com/solnetra/function/Result:Solnetra.Function.Result",
					};
			}
			return Lookup (package_com_solnetra_function_mappings, klass);
		}

		/// <summary>
		/// The managed namespace here is written Solnetra.GCM. Capitalising the Java segment "gcm"
		/// the usual way would give "Gcm", which does not match, so managed names must be copied
		/// from the table and not derived from the Java path.
		/// </summary>
		private static System.Type lookup_com_solnetra_gcm_package (string klass)
		{
			if (package_com_solnetra_gcm_mappings == null) {
				package_com_solnetra_gcm_mappings =
					new string[] {
						"com/solnetra/gcm/GcmInitProvider:Solnetra.GCM.GcmInitProvider",
					};
			}
			return Lookup (package_com_solnetra_gcm_mappings, klass);
		}

		/// <summary>
		/// Two entries. Both classes live directly in the inapp package, not in its event or view
		/// subpackages, which have their own tables and delegates.
		/// </summary>
		private static System.Type lookup_com_solnetra_inapp_package (string klass)
		{
			if (package_com_solnetra_inapp_mappings == null) {
				package_com_solnetra_inapp_mappings =
					new string[] {
						"com/solnetra/inapp/InAppRetrieverService:Solnetra.InApp.InAppRetrieverService",
						"com/solnetra/inapp/SolnetraInApp:Solnetra.InApp.SolnetraInApp",
					};
			}
			return Lookup (package_com_solnetra_inapp_mappings, klass);
		}

		/// <summary>
		/// A single event class. Any other name, including one from a different package passed here
		/// by mistake, gets null because only this package's entries are searched.
		/// </summary>
		private static System.Type lookup_com_solnetra_inapp_event_package (string klass)
		{
			if (package_com_solnetra_inapp_event_mappings == null) {
				package_com_solnetra_inapp_event_mappings =
					new string[] {
						"com/solnetra/inapp/event/InAppsReadyEvent:Solnetra.InApp.Event.InAppsReadyEvent",
					};
			}
			return Lookup (package_com_solnetra_inapp_event_mappings, klass);
		}

		/// <summary>
		/// Three entries, one per Java class in the view subpackage. Each maps to a managed type of
		/// the same simple name under Solnetra.InApp.View.
		/// </summary>
		private static System.Type lookup_com_solnetra_inapp_view_package (string klass)
		{
			if (package_com_solnetra_inapp_view_mappings == null) {
				package_com_solnetra_inapp_view_mappings =
					new string[] {
						"com/solnetra/inapp/view/RemoteUrlActivity:Solnetra.InApp.View.RemoteUrlActivity",
						"com/solnetra/inapp/view/RichMediaWebActivity:Solnetra.InApp.View.RichMediaWebActivity",
						"com/solnetra/inapp/view/WebActivity:Solnetra.InApp.View.WebActivity",
					};
			}
			return Lookup (package_com_solnetra_inapp_view_mappings, klass);
		}

		/// <summary>
		/// Seven entries, all in the internal event package. The table is built once on the first
		/// call, and later lookups reuse the cached array without allocating.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_event_package (string klass)
		{
			if (package_com_solnetra_internal_event_mappings == null) {
				package_com_solnetra_internal_event_mappings =
					new string[] {
						"com/solnetra/internal/event/AppIdChangedEvent:Solnetra.Internal.Event.AppIdChangedEvent",
						"com/solnetra/internal/event/DataEvent:Solnetra.Internal.Event.DataEvent",
						"com/solnetra/internal/event/Emitter:Solnetra.Internal.Event.Emitter",
						"com/solnetra/internal/event/EventBus:Solnetra.Internal.Event.EventBus",
						"com/solnetra/internal/event/InitHwidEvent:Solnetra.Internal.Event.InitHwidEvent",
						"com/solnetra/internal/event/PermissionEvent:Solnetra.Internal.Event.PermissionEvent",
						"com/solnetra/internal/event/Subscription:Solnetra.Internal.Event.Subscription",
					};
			}
			return Lookup (package_com_solnetra_internal_event_mappings, klass);
		}

		/// <summary>
		/// Three entries. As with every table here, TypeManager returns the managed name only on an
		/// exact match of the full slash-separated Java name.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_network_package (string klass)
		{
			if (package_com_solnetra_internal_network_mappings == null) {
				package_com_solnetra_internal_network_mappings =
					new string[] {
						"com/solnetra/internal/network/NetworkException:Solnetra.Internal.Network.NetworkException",
						"com/solnetra/internal/network/NetworkModule:Solnetra.Internal.Network.NetworkModule",
						"com/solnetra/internal/network/PushRequest:Solnetra.Internal.Network.PushRequest",
					};
			}
			return Lookup (package_com_solnetra_internal_network_mappings, klass);
		}

		/// <summary>
		/// A one-entry table: only "com/solnetra/internal/platform/AndroidPlatformModule" resolves.
		/// Its deeper subpackages are served by the next two delegates.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_platform_package (string klass)
		{
			if (package_com_solnetra_internal_platform_mappings == null) {
				package_com_solnetra_internal_platform_mappings =
					new string[] {
						"com/solnetra/internal/platform/AndroidPlatformModule:Solnetra.Internal.Platform.AndroidPlatformModule",
					};
			}
			return Lookup (package_com_solnetra_internal_platform_mappings, klass);
		}

		/// <summary>
		/// Two entries: MigrationScheme and its nested MigrationScheme$AvailableType. The nested
		/// one maps to the "/" form,
		/// Solnetra.Internal.Platform.Prefs.Migration.MigrationScheme/AvailableType.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_platform_prefs_migration_package (string klass)
		{
			if (package_com_solnetra_internal_platform_prefs_migration_mappings == null) {
				package_com_solnetra_internal_platform_prefs_migration_mappings =
					new string[] {
						"com/solnetra/internal/platform/prefs/migration/MigrationScheme:Solnetra.Internal.Platform.Prefs.Migration.MigrationScheme",
						"com/solnetra/internal/platform/prefs/migration/MigrationScheme$AvailableType:Solnetra.Internal.Platform.Prefs.Migration.MigrationScheme/AvailableType",
					};
			}
			return Lookup (package_com_solnetra_internal_platform_prefs_migration_mappings, klass);
		}

		/// <summary>
		/// A one-entry table for the platform utils subpackage. Every other name yields null.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_platform_utils_package (string klass)
		{
			if (package_com_solnetra_internal_platform_utils_mappings == null) {
				package_com_solnetra_internal_platform_utils_mappings =
					new string[] {
						"com/solnetra/internal/platform/utils/GeneralUtils:Solnetra.Internal.Platform.Utils.GeneralUtils",
					};
			}
			return Lookup (package_com_solnetra_internal_platform_utils_mappings, klass);
		}

		/// <summary>
		/// Ten entries, the largest table after the root and notification packages. It is still
		/// allocated only on the first lookup into this package.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_preference_package (string klass)
		{
			if (package_com_solnetra_internal_preference_mappings == null) {
				package_com_solnetra_internal_preference_mappings =
					new string[] {
						"com/solnetra/internal/preference/PreferenceArrayListValue:Solnetra.Internal.Preference.PreferenceArrayListValue",
						"com/solnetra/internal/preference/PreferenceBooleanValue:Solnetra.Internal.Preference.PreferenceBooleanValue",
						"com/solnetra/internal/preference/PreferenceClassValue:Solnetra.Internal.Preference.PreferenceClassValue",
						"com/solnetra/internal/preference/PreferenceIntValue:Solnetra.Internal.Preference.PreferenceIntValue",
						"com/solnetra/internal/preference/PreferenceJsonObjectValue:Solnetra.Internal.Preference.PreferenceJsonObjectValue",
						"com/solnetra/internal/preference/PreferenceLongValue:Solnetra.Internal.Preference.PreferenceLongValue",
						"com/solnetra/internal/preference/PreferenceSoundTypeValue:Solnetra.Internal.Preference.PreferenceSoundTypeValue",
						"com/solnetra/internal/preference/PreferenceStringValue:Solnetra.Internal.Preference.PreferenceStringValue",
						"com/solnetra/internal/preference/PreferenceValueFactory:Solnetra.Internal.Preference.PreferenceValueFactory",
						"com/solnetra/internal/preference/PreferenceVibrateTypeValue:Solnetra.Internal.Preference.PreferenceVibrateTypeValue",
					};
			}
			return Lookup (package_com_solnetra_internal_preference_mappings, klass);
		}

		/// <summary>
		/// Three entries, including the nested DeviceSpecificProvider$Builder. It maps to
		/// DeviceSpecificProvider/Builder using the same "$" to "/" rule as the other nested
		/// classes.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_specific_package (string klass)
		{
			if (package_com_solnetra_internal_specific_mappings == null) {
				package_com_solnetra_internal_specific_mappings =
					new string[] {
						"com/solnetra/internal/specific/DeviceSpecificProvider:Solnetra.Internal.Specific.DeviceSpecificProvider",
						"com/solnetra/internal/specific/DeviceSpecificProvider$Builder:Solnetra.Internal.Specific.DeviceSpecificProvider/Builder",
						"com/solnetra/internal/specific/FcmDeviceSpecificIniter:Solnetra.Internal.Specific.FcmDeviceSpecificIniter",
					};
			}
			return Lookup (package_com_solnetra_internal_specific_mappings, klass);
		}

		/// <summary>
		/// Seven entries. PWLog$Level is nested and maps to Solnetra.Internal.Utils.PWLog/Level.
		/// The plain PWLog entry is listed separately, so each name resolves on its own.
		/// </summary>
		private static System.Type lookup_com_solnetra_internal_utils_package (string klass)
		{
			if (package_com_solnetra_internal_utils_mappings == null) {
				package_com_solnetra_internal_utils_mappings =
					new string[] {
						"com/solnetra/internal/utils/JsonUtils:Solnetra.Internal.Utils.JsonUtils",
						"com/solnetra/internal/utils/LockScreenReceiver:Solnetra.Internal.Utils.LockScreenReceiver",
						"com/solnetra/internal/utils/LockScreenService:Solnetra.Internal.Utils.LockScreenService",
						"com/solnetra/internal/utils/NotificationRegistrarHelper:Solnetra.Internal.Utils.NotificationRegistrarHelper",
						"com/solnetra/internal/utils/PermissionActivity:Solnetra.Internal.Utils.PermissionActivity",
						"com/solnetra/internal/utils/PWLog:Solnetra.Internal.Utils.PWLog",
						"com/solnetra/internal/utils/PWLog$Level:Solnetra.Internal.Utils.PWLog/Level",
					};
			}
			return Lookup (package_com_solnetra_internal_utils_mappings, klass);
		}

		/// <summary>
		/// Two entries, both directly in the location package. Each location subpackage has its own
		/// table below.
		/// </summary>
		private static System.Type lookup_com_solnetra_location_package (string klass)
		{
			if (package_com_solnetra_location_mappings == null) {
				package_com_solnetra_location_mappings =
					new string[] {
						"com/solnetra/location/LocationPlugin:Solnetra.Location.LocationPlugin",
						"com/solnetra/location/SolnetraLocation:Solnetra.Location.SolnetraLocation",
					};
			}
			return Lookup (package_com_solnetra_location_mappings, klass);
		}

		/// <summary>
		/// A one-entry table: only the geofence receiver class resolves.
		/// </summary>
		private static System.Type lookup_com_solnetra_location_geofencer_package (string klass)
		{
			if (package_com_solnetra_location_geofencer_mappings == null) {
				package_com_solnetra_location_geofencer_mappings =
					new string[] {
						"com/solnetra/location/geofencer/GeofenceReceiver:Solnetra.Location.Geofencer.GeofenceReceiver",
					};
			}
			return Lookup (package_com_solnetra_location_geofencer_mappings, klass);
		}

		/// <summary>
		/// A one-entry table. Note that the Java path "location/internal/utils" becomes
		/// Location.Internal.Utils in the managed name.
		/// </summary>
		private static System.Type lookup_com_solnetra_location_internal_utils_package (string klass)
		{
			if (package_com_solnetra_location_internal_utils_mappings == null) {
				package_com_solnetra_location_internal_utils_mappings =
					new string[] {
						"com/solnetra/location/internal/utils/ResolutionActivity:Solnetra.Location.Internal.Utils.ResolutionActivity",
					};
			}
			return Lookup (package_com_solnetra_location_internal_utils_mappings, klass);
		}

		/// <summary>
		/// Two entries whose names differ only by a numeric suffix. Each is matched by its full
		/// Java name, so neither resolves to the other.
		/// </summary>
		private static System.Type lookup_com_solnetra_location_network_package (string klass)
		{
			if (package_com_solnetra_location_network_mappings == null) {
				package_com_solnetra_location_network_mappings =
					new string[] {
						"com/solnetra/location/network/GeoLocationServiceApi16:Solnetra.Location.Network.GeoLocationServiceApi16",
						"com/solnetra/location/network/GeoLocationServiceApi21:Solnetra.Location.Network.GeoLocationServiceApi21",
					};
			}
			return Lookup (package_com_solnetra_location_network_mappings, klass);
		}

		/// <summary>
		/// A one-entry table for the location exception subpackage. It is separate from the
		/// top-level exception package, which has its own table.
		/// </summary>
		private static System.Type lookup_com_solnetra_location_network_exception_package (string klass)
		{
			if (package_com_solnetra_location_network_exception_mappings == null) {
				package_com_solnetra_location_network_exception_mappings =
					new string[] {
						"com/solnetra/location/network/exception/LocationNotAvailableException:Solnetra.Location.Network.Exception.LocationNotAvailableException",
					};
			}
			return Lookup (package_com_solnetra_location_network_exception_mappings, klass);
		}

		/// <summary>
		/// Twelve entries, including the nested LocalNotification$Builder. That entry maps to
		/// Solnetra.Notification.LocalNotification/Builder.
		/// </summary>
		private static System.Type lookup_com_solnetra_notification_package (string klass)
		{
			if (package_com_solnetra_notification_mappings == null) {
				package_com_solnetra_notification_mappings =
					new string[] {
						"com/solnetra/notification/Action:Solnetra.Notification.Action",
						"com/solnetra/notification/LocalNotification:Solnetra.Notification.LocalNotification",
						"com/solnetra/notification/LocalNotification$Builder:Solnetra.Notification.LocalNotification/Builder",
						"com/solnetra/notification/LocalNotificationReceiver:Solnetra.Notification.LocalNotificationReceiver",
						"com/solnetra/notification/LocalNotificationRequest:Solnetra.Notification.LocalNotificationRequest",
						"com/solnetra/notification/NotificationFactory:Solnetra.Notification.NotificationFactory",
						"com/solnetra/notification/NotificationServiceExtension:Solnetra.Notification.NotificationServiceExtension",
						"com/solnetra/notification/PushMessage:Solnetra.Notification.PushMessage",
						"com/solnetra/notification/SolnetraNotificationFactory:Solnetra.Notification.SolnetraNotificationFactory",
						"com/solnetra/notification/SolnetraNotificationSettings:Solnetra.Notification.SolnetraNotificationSettings",
						"com/solnetra/notification/SoundType:Solnetra.Notification.SoundType",
						"com/solnetra/notification/VibrateType:Solnetra.Notification.VibrateType",
					};
			}
			return Lookup (package_com_solnetra_notification_mappings, klass);
		}

		/// <summary>
		/// Four entries covering registration and deregistration success and error events.
		/// </summary>
		private static System.Type lookup_com_solnetra_notification_event_package (string klass)
		{
			if (package_com_solnetra_notification_event_mappings == null) {
				package_com_solnetra_notification_event_mappings =
					new string[] {
						"com/solnetra/notification/event/DeregistrationErrorEvent:Solnetra.Notification.Event.DeregistrationErrorEvent",
						"com/solnetra/notification/event/DeregistrationSuccessEvent:Solnetra.Notification.Event.DeregistrationSuccessEvent",
						"com/solnetra/notification/event/RegistrationErrorEvent:Solnetra.Notification.Event.RegistrationErrorEvent",
						"com/solnetra/notification/event/RegistrationSuccessEvent:Solnetra.Notification.Event.RegistrationSuccessEvent",
					};
			}
			return Lookup (package_com_solnetra_notification_event_mappings, klass);
		}

		/// <summary>
		/// A one-entry table. Its Java path runs four segments below the notification package, and
		/// each segment is capitalised in the managed namespace.
		/// </summary>
		private static System.Type lookup_com_solnetra_notification_handlers_message_system_package (string klass)
		{
			if (package_com_solnetra_notification_handlers_message_system_mappings == null) {
				package_com_solnetra_notification_handlers_message_system_mappings =
					new string[] {
						"com/solnetra/notification/handlers/message/system/MessageSystemHandleChainProvider:Solnetra.Notification.Handlers.Message.System.MessageSystemHandleChainProvider",
					};
			}
			return Lookup (package_com_solnetra_notification_handlers_message_system_mappings, klass);
		}

		/// <summary>
		/// Three entries in the user message handlers subpackage. The sibling system subpackage is
		/// resolved by the delegate above.
		/// </summary>
		private static System.Type lookup_com_solnetra_notification_handlers_message_user_package (string klass)
		{
			if (package_com_solnetra_notification_handlers_message_user_mappings == null) {
				package_com_solnetra_notification_handlers_message_user_mappings =
					new string[] {
						"com/solnetra/notification/handlers/message/user/MessageHandleChainProvider:Solnetra.Notification.Handlers.Message.User.MessageHandleChainProvider",
						"com/solnetra/notification/handlers/message/user/NotificationCreatedEvent:Solnetra.Notification.Handlers.Message.User.NotificationCreatedEvent",
						"com/solnetra/notification/handlers/message/user/NotificationMessageHandler:Solnetra.Notification.Handlers.Message.User.NotificationMessageHandler",
					};
			}
			return Lookup (package_com_solnetra_notification_handlers_message_user_mappings, klass);
		}

		/// <summary>
		/// Three entries, including TagsBundle$Builder mapped to Solnetra.Tags.TagsBundle/Builder.
		/// This is the last of the 26 delegates registered in RegisterPackages.
		/// </summary>
		private static System.Type lookup_com_solnetra_tags_package (string klass)
		{
			if (package_com_solnetra_tags_mappings == null) {
				package_com_solnetra_tags_mappings =
					new string[] {
						"com/solnetra/tags/Tags:Solnetra.Tags.Tags",
						"com/solnetra/tags/TagsBundle:Solnetra.Tags.TagsBundle",
						"com/solnetra/tags/TagsBundle$Builder:Solnetra.Tags.TagsBundle/Builder",
					};
			}
			// Worked trace: "com/solnetra/tags/TagsBundle" gives "Solnetra.Tags.TagsBundle", which
			// Type.GetType then resolves. An unlisted name stops at the null check in Lookup.
			return Lookup (package_com_solnetra_tags_mappings, klass);
		}
	}
}
