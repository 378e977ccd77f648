// Stand-in for the Miretra backend: finding places, with no outside map service. What it knows are its own areas
// (their bounds), its places (named streets and landmarks in data.json) and its vendors' locations. A search matches
// the words of the pattern against them (vendors' locations come back as partners whose id is the vendor's, the
// others as addresses); geocoding finds the place of a street in an area ("number,+street,+area", as the app writes
// it); reverse geocoding gives the area around a point and the street of the nearest place in it.
using System;
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Enums;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class Places
    {
        /// <summary>
        /// How far from a point a place may be to give the point its street, in kilometres.
        /// </summary>
        private const double StreetRadius = 1;

        public static JArray Search(Store store, string pattern, double? lat, double? lon, bool moreItems)
        {
            var words = (pattern ?? string.Empty).Split(new[] { ' ', ',', '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => !w.All(char.IsDigit)).ToList();
            bool Matches(params string[] texts) => words.Count > 0 &&
                words.All(w => texts.Any(t => t != null && t.Contains(w, StringComparison.OrdinalIgnoreCase)));

            var found = new List<JObject>();
            foreach (var area in store.Seed["areas"].Children<JObject>().Where(a => Matches((string)a["area"])))
            {
                found.Add(new JObject { ["name"] = area["area"], ["detailedAddress"] = Details(store, area), ["locationPoint"] = area["locationPoint"] });
            }

            foreach (var place in store.Seed["places"].Children<JObject>().Where(p => Matches((string)p["name"], (string)p["street"], (string)p["area"])))
            {
                found.Add(new JObject { ["name"] = place["name"], ["detailedAddress"] = Details(store, place), ["locationPoint"] = Point(place) });
            }

            foreach (var vendor in store.Seed["vendors"].Children<JObject>().Where(v => (bool)v["active"]))
            {
                var location = CustomerOrders.LocationOf(vendor);
                if (location != null && Matches((string)vendor["name"], (string)location["address"]))
                {
                    var point = location["locationPoint"]["coordinates"];
                    found.Add(new JObject
                    {
                        ["id"] = vendor["id"], ["name"] = vendor["name"], ["type"] = (int)LocationSearchType.Partner, ["source"] = (int)LocationSearchSource.Google,
                        ["detailedAddress"] = Details(store, AreaAt(store, (double)point[1], (double)point[0])), ["locationPoint"] = location["locationPoint"]
                    });
                }
            }

            var ordered = lat == null || lon == null
                ? found.OrderBy(f => (string)f["name"])
                : found.OrderBy(f => Kilometres(lat.Value, lon.Value, f["locationPoint"]));
            return new JArray(ordered.Take(moreItems ? 20 : 5));
        }

        /// <summary>
        /// The location of "number,+street,+area", or null when the street is not known in that area.
        /// </summary>
        public static JObject Geocode(Store store, string address)
        {
            var parts = (address ?? string.Empty).Split(',').Select(p => p.Trim(' ', '+')).Where(p => p.Length > 0).ToList();
            var place = store.Seed["places"].Children<JObject>().FirstOrDefault(p =>
                parts.Any(part => string.Equals(part, (string)p["street"], StringComparison.OrdinalIgnoreCase)) &&
                (parts.Count < 3 || string.Equals(parts.Last(), (string)p["area"], StringComparison.OrdinalIgnoreCase)));
            if (place == null)
            {
                return null;
            }

            var details = Details(store, place);
            details["streetNumber"] = parts.FirstOrDefault(p => p.All(char.IsDigit));
            return new JObject
            {
                ["address"] = string.Join(", ", parts), ["detailedAddress"] = details, ["locationPoint"] = Point(place), ["reverseGeocode"] = false
            };
        }

        /// <summary>
        /// The address at a point: its area and the street of the nearest place in that area, if one is near.
        /// </summary>
        public static JObject Reverse(Store store, double lat, double lon)
        {
            var area = AreaAt(store, lat, lon);
            var place = area == null ? null : store.Seed["places"].Children<JObject>()
                .Where(p => (string)p["area"] == (string)area["id"] && Kilometres(lat, lon, Point(p)) <= StreetRadius)
                .OrderBy(p => Kilometres(lat, lon, Point(p))).FirstOrDefault();
            var details = Details(store, place ?? area);
            var address = string.Join(", ", new[] { (string)details["street"], (string)details["area"] }.Where(s => s != null));
            return new JObject
            {
                ["address"] = address.Length > 0 ? address : FormattableString.Invariant($"{lat:0.#####}, {lon:0.#####}"),
                ["detailedAddress"] = details,
                ["locationPoint"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(lon, lat) },
                ["reverseGeocode"] = true
            };
        }

        /// <summary>
        /// The area whose bounds hold the point, or null.
        /// </summary>
        public static JObject AreaAt(Store store, double lat, double lon)
        {
            return store.Seed["areas"].Children<JObject>().FirstOrDefault(a =>
            {
                var bound = a["bound"].Select(b => ((double)b["Lat"], (double)b["Lon"])).ToList();
                var inside = false;
                for (int i = 0, j = bound.Count - 1; i < bound.Count; j = i++)
                {
                    if ((bound[i].Item1 > lat) != (bound[j].Item1 > lat) &&
                        lon < (bound[j].Item2 - bound[i].Item2) * (lat - bound[i].Item1) / (bound[j].Item1 - bound[i].Item1) + bound[i].Item2)
                    {
                        inside = !inside;
                    }
                }

                return inside;
            });
        }

        /// <summary>
        /// The detailed address of an area, or of a place: its street and block in its area.
        /// </summary>
        private static JObject Details(Store store, JObject areaOrPlace)
        {
            var place = areaOrPlace?["street"] != null ? areaOrPlace : null;
            var area = place == null ? areaOrPlace : store.Seed["areas"].Children<JObject>().First(a => (string)a["id"] == (string)place["area"]);
            if (area == null)
            {
                return new JObject();
            }

            return new JObject
            {
                ["AreaId"] = area["id"], ["area"] = area["area"], ["areaLangAr"] = area["areaLangAr"], ["district"] = area["district"],
                ["districtLangAr"] = area["districtLangAr"], ["block"] = place?["block"], ["street"] = place?["street"]
            };
        }

        private static JObject Point(JObject place) => new JObject { ["type"] = "Point", ["coordinates"] = place["coordinates"] };

        private static double Kilometres(double lat, double lon, JToken point)
        {
            var coordinates = point?["coordinates"];
            if (coordinates == null)
            {
                return double.MaxValue;
            }

            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians((double)coordinates[1] - lat);
            var dLon = Radians((double)coordinates[0] - lon);
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians(lat)) * Math.Cos(Radians((double)coordinates[1])) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }
    }
}
