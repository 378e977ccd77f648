/*
 * Tests ConfigDataStateHelper, which downloads remote config through IApiManager.GetConfigData,
 * keeps it in CustomerAppVariables backed by an ISettingsAdapter, and raises StateChanged carrying
 * ConfigEmpty and DuringDownload. The API is a DispatchProxy that answers from a queue of prepared
 * tasks and counts its calls. The settings are an in-memory dictionary, and sharing it between two
 * helpers stands for an app restart. The tests cover a good download followed by a failed one on
 * the next start, a failed first download, and two UpdateConfig calls that overlap.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Classes;
using Miretra.Shared.Customer.Interfaces;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    public class ConfigDataStateHelperTests
    {
        private class Settings : ISettingsAdapter
        {
            /// <summary>
            /// In the first test this one dictionary is shared by two CustomerAppVariables, so
            /// whatever the first saved is what the second reads.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
            public void SaveValue(string value, string key) => _values[key] = value;
            /// <summary>
            /// A missing key gives null instead of throwing.
            /// </summary>
            public string ReadValue(string key) => _values.TryGetValue(key, out var value) ? value : null;
        }

        // Answers GetConfigData with the next queued answer; no other call is expected.
        public class Api : DispatchProxy
        {
            /// <summary>
            /// One answer is queued per expected download; tasks left incomplete let a test hold a
            /// download in flight.
            /// </summary>
            public Queue<Task<ApiResponse<RemoteConfig>>> Answers { get; } = new Queue<Task<ApiResponse<RemoteConfig>>>();
            public int Calls { get; private set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // A call to any other IApiManager member fails the test at once.
                Assert.Equal(nameof(IApiManager.GetConfigData), targetMethod.Name);
                Calls++;
                // Dequeue throws on an empty queue, so a download the test did not queue an answer
                // for also fails it.
                return Answers.Dequeue();
            }
        }

        private static IApiManager NewApi(out Api api)
        {
            // DispatchProxy.Create returns an IApiManager whose runtime type derives from Api, so
            // casting through object exposes the queue and the counter.
            var proxy = DispatchProxy.Create<IApiManager, Api>();
            api = (Api)(object)proxy;
            return proxy;
        }

        /// <summary>
        /// The category id lets a test tell which download reached the variables. The location list
        /// holds longitude first and latitude second: 47.97 comes back as Lon and 29.37 as Lat.
        /// </summary>
        private static ApiResponse<RemoteConfig> Good(string categoryId) => new ApiResponse<RemoteConfig>
        {
            Success = true,
            Code = HttpStatusCode.OK,
            Content = new RemoteConfig
            {
                Categories = new List<Category> { new Category { Id = categoryId } },
                KuwaitCityLocation = new List<double> { 47.97, 29.37 },
                MiretraSupportPhone = "96522000000",
                CustomOrderCategoryName = "custom",
                CustomOrderCloseMessageEN = "closed-en",
                CustomOrderCloseMessageAR = "closed-ar",
                CustomOrderInactiveTitleEN = "inactive-title-en",
                CustomOrderInactiveTitleAR = "inactive-title-ar",
                CustomOrderInactiveMessageEN = "inactive-en",
                CustomOrderInactiveMessageAR = "inactive-ar"
            }
        };

        /// <summary>
        /// One shared instance, so Assert.Same can prove the helper keeps this very object as
        /// LastApiResponse.
        /// </summary>
        private static readonly ApiResponse<RemoteConfig> Failed = new ApiResponse<RemoteConfig>
        {
            Success = false,
            Code = HttpStatusCode.ServiceUnavailable,
            FailureReason = RequestFailureReason.LocallyCached
        };

        [Fact]
        public async Task Download_fills_the_config_and_the_next_start_finds_it_even_when_offline()
        {
            var settings = new Settings();
            var helper = new ConfigDataStateHelper(NewApi(out var api), new CustomerAppVariables(settings));
            var seen = new List<(bool Empty, bool Downloading)>();
            // Each event is recorded as the pair (ConfigEmpty, DuringDownload).
            helper.StateChanged += (s, e) => seen.Add((e.ConfigEmpty, e.DuringDownload));
            api.Answers.Enqueue(Task.FromResult(Good("food")));

            Assert.True(helper.ConfigDataState.ConfigEmpty);
            await helper.UpdateConfig();

            // Exactly two events: one when the download starts while the config is still empty,
            // and one when it ends with the config filled.
            Assert.Equal(new[] { (true, true), (false, false) }, seen);

            // next start: the download fails, the kept config is used
            var variables = new CustomerAppVariables(settings);
            // A fresh helper and fresh variables over the same settings stand for the next app
            // start.
            var next = new ConfigDataStateHelper(NewApi(out var nextApi), variables);
            nextApi.Answers.Enqueue(Task.FromResult(Failed));

            // ConfigEmpty is already false before UpdateConfig runs, so the kept config was loaded
            // from settings when the objects were built.
            Assert.False(next.ConfigDataState.ConfigEmpty);
            await next.UpdateConfig();

            Assert.False(next.ConfigDataState.ConfigEmpty);
            // The failed download does not clear the kept config, but it is still recorded as the
            // last response.
            Assert.Same(Failed, next.ConfigDataState.LastApiResponse);
            Assert.Equal("food", Assert.Single(variables.Categories).Id);
            Assert.Equal(29.37, variables.KuwaitCityLocation.Lat);
            Assert.Equal(47.97, variables.KuwaitCityLocation.Lon);
            Assert.Equal(new[] { "96522000000", "custom", "closed-en", "closed-ar", "inactive-title-en", "inactive-title-ar", "inactive-en", "inactive-ar" },
                new[] { variables.MiretraSupportPhone, variables.CustomOrderCategoryName, variables.CustomOrderCloseMessageEN, variables.CustomOrderCloseMessageAR,
                    variables.CustomOrderInactiveTitleEN, variables.CustomOrderInactiveTitleAR, variables.CustomOrderInactiveMessageEN, variables.CustomOrderInactiveMessageAR });
        }

        [Fact]
        public async Task Failed_first_download_leaves_the_config_empty_with_the_answer_to_show()
        {
            var helper = new ConfigDataStateHelper(NewApi(out var api), new CustomerAppVariables(new Settings()));
            api.Answers.Enqueue(Task.FromResult(Failed));

            await helper.UpdateConfig();

            Assert.True(helper.ConfigDataState.ConfigEmpty);
            // DuringDownload is reset even when the download fails.
            Assert.False(helper.ConfigDataState.DuringDownload);
            Assert.Same(Failed, helper.ConfigDataState.LastApiResponse);
        }

        [Fact]
        public async Task A_caller_during_a_download_waits_for_that_download()
        {
            var helper = new ConfigDataStateHelper(NewApi(out var api), new CustomerAppVariables(new Settings()));
            // The answer stays pending until SetResult, so the second call is made while the first
            // download is still running.
            var answer = new TaskCompletionSource<ApiResponse<RemoteConfig>>();
            api.Answers.Enqueue(answer.Task);

            var first = helper.UpdateConfig();
            var second = helper.UpdateConfig();
            // Both calls have returned their tasks, yet the state still shows the download running
            // because the answer is not yet set.
            Assert.True(helper.ConfigDataState.DuringDownload);
            answer.SetResult(Good("food"));
            await Task.WhenAll(first, second);

            // Only one answer was queued, so a single call shows that the second caller joined the
            // running download; a second download would have hit an empty queue.
            Assert.Equal(1, api.Calls);
            Assert.False(helper.ConfigDataState.ConfigEmpty);
        }
    }
}
