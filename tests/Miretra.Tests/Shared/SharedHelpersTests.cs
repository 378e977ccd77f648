/*
 * Unit tests for the shared helpers: distance measuring and formatting, finding map areas by point
 * and by name, input validation, converting Arabic-script numbers to decimals, and running actions
 * registered per app state. Each test creates its own helper instance, so no state carries between
 * tests.
 */
using System;
using System.Collections.Generic;
using Miretra.Models;
using Miretra.Models.Api;
using Miretra.Models.Enums;
using Miretra.Shared.Classes;
using Xunit;
using Area = Miretra.Models.Customer.Area;

namespace Miretra.Tests.Shared
{
    public class SharedHelpersTests
    {
        [Fact]
        public void DistanceManagerMeasuresAndEstimates()
        {
            var distances = new DistanceManager();
            var kuwaitCity = new LatLon(29.3759, 47.9774);
            var oneDegreeNorth = new LatLon(30.3759, 47.9774);

            // The two points are one degree of latitude apart, and the result is checked to two
            // decimal places.
            Assert.Equal(111.19, distances.CalculateDifference(kuwaitCity, oneDegreeNorth).Value, 2);
            Assert.Null(distances.CalculateDifference(kuwaitCity, null));
            Assert.Equal(10 + 232 + 6, distances.GetEstimatedDeliveryTime(kuwaitCity, oneDegreeNorth, 10));
            // A missing start point gives no estimate instead of throwing.
            Assert.Null(distances.GetEstimatedDeliveryTime(null, oneDegreeNorth, 10));
        }

        /// <summary>
        /// Null and zero both format as "NA km". 1549 m shows as kilometres to one decimal, and
        /// 250.4 m shows as whole metres.
        /// </summary>
        [Theory]
        [InlineData(null, "NA km")]
        [InlineData(0d, "NA km")]
        [InlineData(1549d, "1.5 km")]
        [InlineData(250.4d, "250 m")]
        public void DistanceManagerFormatsDistances(double? meters, string text)
        {
            Assert.Equal(text, new DistanceManager().FormatDistance(meters));
        }

        /// <summary>
        /// Builds a one-degree square whose corners run anticlockwise from (lat, lon).
        /// </summary>
        private static Area Square(string name, double lat, double lon) => new Area
        {
            Name = name,
            Bound = new List<AreaLatLon>
            {
                new AreaLatLon { Lat = lat, Lon = lon }, new AreaLatLon { Lat = lat, Lon = lon + 1 },
                new AreaLatLon { Lat = lat + 1, Lon = lon + 1 }, new AreaLatLon { Lat = lat + 1, Lon = lon }
            }
        };

        [Fact]
        public void MapHelperFindsAreasByPointAndByName()
        {
            var map = new MapHelper(null);
            // Sharq has no bounds, so it can only be matched by name, never by point.
            var areas = new List<Area> { Square("Salmiya", 29, 48), Square("Hawally", 30, 48), new Area { Name = "Sharq" } };

            // The point (30.5, 48.5) lies inside the Hawally square, which spans latitude 30–31
            // and longitude 48–49.
            Assert.Equal("Hawally", map.GetAreaFromLatLon(areas, new LatLon(30.5, 48.5)).Name);
            Assert.Null(map.GetAreaFromLatLon(areas, new LatLon(31.5, 48.5)));
            // The lowercase "s" matches the capitalised names, so name matching ignores case.
            // Results keep the order of the input list.
            Assert.Equal(new[] { "Salmiya", "Sharq" }, map.GetAreasFromInput(areas, "s").ConvertAll(a => a.Name));
        }

        [Fact]
        public void ValidatorChecksInputs()
        {
            var validator = new Validator();

            Assert.True(validator.IsNotEmptyDigit("123"));
            Assert.False(validator.IsNotEmptyDigit("12a"));
            Assert.False(validator.IsNotEmpty(""));
            Assert.True(validator.IsNotEmptyPhoneNumber("+96550001234"));
            Assert.False(validator.IsNotEmptyPhoneNumber("5000123"));
            Assert.True(validator.IsNotEmptyEmail("a@b.kw"));
            Assert.False(validator.IsNotEmptyEmail("a b@kw"));
        }

        [Fact]
        public void ArabicDigitsBecomeDecimals()
        {
            var converter = new ArabicValuesConverter();

            // Arabic-Indic digits and the Arabic decimal separator are read as 12.5.
            Assert.Equal(12.5m, converter.ConvertToDecimal("١٢٫٥"));
            // A comma is accepted as the decimal separator.
            Assert.Equal(3.25m, converter.ConvertToDecimal("3,25"));
            Assert.Null(converter.ConvertToDecimal("abc"));
            Assert.Null(converter.ConvertToDecimal(null));
        }

        [Fact]
        public void AppFlowProviderRunsTheActionsOfAState()
        {
            var flow = new AppFlowProvider();
            var ran = new List<string>();
            flow.AddAction(Tuple.Create(BackgroundState.Foreground, "a"), () => ran.Add("a"));
            // Registering under an existing key replaces the earlier action, so the first
            // Foreground run records only "a2".
            flow.AddAction(Tuple.Create(BackgroundState.Foreground, "a"), () => ran.Add("a2"));
            flow.AddAction(Tuple.Create(BackgroundState.Background, "b"), () => ran.Add("b"));

            flow.ActionOccours(BackgroundState.Foreground);
            flow.RemoveAction(Tuple.Create(BackgroundState.Foreground, "a"));
            // After removal, Foreground runs nothing, and only Background adds "b".
            flow.ActionOccours(BackgroundState.Foreground);
            flow.ActionOccours(BackgroundState.Background);

            Assert.Equal(new[] { "a2", "b" }, ran);
        }
    }
}
