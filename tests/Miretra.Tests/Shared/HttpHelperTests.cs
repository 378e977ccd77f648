/*
 * Tests HttpHelper against small local implementations of its dependencies. Events records error
 * messages, Platform supplies language, device and API settings, and ProblemsHandler records
 * dialogs and counts unauthorized handling while rerunning the given call. Answer builds responses
 * as finished tasks, so CheckForFailures is checked on status codes, bodies and exceptions without
 * a network. InvokeAdditionalActionsIfNeeeded is checked on the ApiResponse it returns. Each test
 * gets a new helper from Create, which passes the one Platform object in for three interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Classes;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace Miretra.Tests.Shared
{
    public class HttpHelperTests
    {
        /// <summary>
        /// Keeps every message passed to SendError, in order, for the tests to inspect.
        /// </summary>
        private class Events : IAppCenterEventAdapter
        {
            public List<string> Sent { get; } = new List<string>();
            public void SendError(string message) => Sent.Add(message);
        }

        /// <summary>
        /// One object serves three interfaces; ApiUrl and the key default to values the
        /// configured-client test reads back.
        /// </summary>
        private class Platform : ILanguageAdapter, IDeviceInfoAdapter, IAppVariables
        {
            public Language CurrentLanguage { get; set; }
            public void ChangeLanguage(Language language) => CurrentLanguage = language;
            public string Os => "Android";
            public string UniqueId => "device-1";
            public string Manufacturer => "Test";
            public string Model => "Test";
            public string Debug { get; set; }
            public bool FirstRun { get; set; }
            public LatLon KuwaitCityLocation { get; set; }
            public string CustomOrderCategoryName { get; set; }
            public string ApiUrl { get; set; } = "http://127.0.0.1:5080/";
            public string ApiSubscriptionKey { get; set; } = "key";
            public string MapFunctionUrl { get; set; }
            public string MapFunctionKey { get; set; }
        }

        private class ProblemsHandler : IAuthenticationProblemsHandler
        {
            public List<ApiResponse> Shown { get; } = new List<ApiResponse>();
            public int UnauthorizedCalls { get; private set; }

            public Task ShowDialogOnError(RequestFailureReason reason) => Task.CompletedTask;

            public Task ShowDialogOnError(ApiResponse apiResponse)
            {
                Shown.Add(apiResponse);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Counts each call and runs baseFunction once more, returning its result as it is.
            /// </summary>
            public async Task<ApiResponse<T>> HandleUnauthorized<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, bool handleBasicFailures)
            {
                UnauthorizedCalls++;
                return await baseFunction();
            }
        }

        private readonly Events _events = new Events();
        private readonly Platform _platform = new Platform();
        private readonly ProblemsHandler _handler = new ProblemsHandler();

        private HttpHelper Create() => new HttpHelper(_events, _platform, _platform, _platform, _handler);

        /// <summary>
        /// The body defaults to an empty JSON object, which deserializes into most target types.
        /// </summary>
        private static Task<HttpResponseMessage> Answer(HttpStatusCode code, string body = "{}") =>
            Task.FromResult(new HttpResponseMessage(code) { Content = new StringContent(body) });

        [Fact]
        public async Task ExpectedStatusGivesTheDeserializedContent()
        {
            // The expected code matches, so the body is deserialized into Content and kept
            // verbatim as RawContent.
            var response = await Create().CheckForFailures<Dictionary<string, int>>(Answer(HttpStatusCode.Created, "{\"a\":1}"), HttpStatusCode.Created);

            Assert.True(response.Success);
            Assert.Equal(1, response.Content["a"]);
            Assert.Equal("{\"a\":1}", response.RawContent);
        }

        /// <summary>
        /// NotFound when OK was expected gives LocallyCached plus an event starting with ShowAlert.
        /// Found gives NoInternet and Unauthorized gives NotAuthenticated, with nothing logged. OK
        /// when Created was expected gives LocallyCached logged as NoAction.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.OK, HttpStatusCode.NotFound, RequestFailureReason.LocallyCached, "ShowAlert")]
        [InlineData(HttpStatusCode.OK, HttpStatusCode.Found, RequestFailureReason.NoInternet, null)]
        [InlineData(HttpStatusCode.OK, HttpStatusCode.Unauthorized, RequestFailureReason.NotAuthenticated, null)]
        [InlineData(HttpStatusCode.Created, HttpStatusCode.OK, RequestFailureReason.LocallyCached, "NoAction")]
        public async Task UnexpectedStatusIsMappedToAFailureReason(HttpStatusCode expected, HttpStatusCode actual, RequestFailureReason reason, string logged)
        {
            var response = await Create().CheckForFailures(Answer(actual), expected);

            Assert.False(response.Success);
            Assert.Equal(actual, response.Code);
            Assert.Equal(reason, response.FailureReason);
            // Only the first line of the single sent message is compared; with nothing sent,
            // SingleOrDefault yields null.
            Assert.Equal(logged, _events.Sent.SingleOrDefault()?.Split('\n')[0]);
        }

        [Fact]
        public async Task ExceptionsAreMappedToFailureReasons()
        {
            var helper = Create();
            // Two of the six failures are kept apart from LocallyCached. A request failure whose
            // inner message names NameResolutionFailure reads as NoInternet. An OK body that is a
            // JSON object where a list is expected reads as UnexpectedResponse. A cancelled task
            // and the other request failures, with or without an inner exception, all read as
            // LocallyCached.
            var timeout = await helper.CheckForFailures<object>(Task.FromException<HttpResponseMessage>(new TaskCanceledException()));
            var offline = await helper.CheckForFailures<object>(Task.FromException<HttpResponseMessage>(
                new HttpRequestException("An error occurred while sending the request", new Exception("Error: NameResolutionFailure"))));
            var refused = await helper.CheckForFailures<object>(Task.FromException<HttpResponseMessage>(
                new HttpRequestException("Connection refused", new Exception("Connection refused"))));
            var wrongJson = await helper.CheckForFailures<List<int>>(Answer(HttpStatusCode.OK, "{\"a\":1}"));
            var noInner = await helper.CheckForFailures<object>(Task.FromException<HttpResponseMessage>(new HttpRequestException("Connection refused")));
            var sendingNoInner = await helper.CheckForFailures<object>(Task.FromException<HttpResponseMessage>(
                new HttpRequestException("An error occurred while sending the request")));

            Assert.Equal(RequestFailureReason.LocallyCached, timeout.FailureReason);
            Assert.Equal(RequestFailureReason.NoInternet, offline.FailureReason);
            Assert.Equal(RequestFailureReason.LocallyCached, refused.FailureReason);
            Assert.Equal(RequestFailureReason.UnexpectedResponse, wrongJson.FailureReason);
            Assert.Equal(RequestFailureReason.LocallyCached, noInner.FailureReason);
            Assert.Equal(RequestFailureReason.LocallyCached, sendingNoInner.FailureReason);
            // A refused connection also carries the NetworkProblem code.
            Assert.Equal(ResponseCode.NetworkProblem, refused.Code);
        }

        [Fact]
        public async Task ServerFailureIsRetriedOnceAndOtherFailuresAreShown()
        {
            var helper = Create();
            var calls = 0;
            // Counts its invocations and always answers 500.
            Func<Task<ApiResponse<object>>> call = () =>
            {
                calls++;
                return helper.CheckForFailures<object>(Answer(HttpStatusCode.InternalServerError));
            };

            var first = await call();
            // A 500 with basic handling on is retried exactly once, making two calls, and still
            // ends as LocallyCached with no dialog shown.
            var result = await helper.InvokeAdditionalActionsIfNeeeded(first, call, true);
            Assert.Equal(2, calls);
            Assert.Equal(RequestFailureReason.LocallyCached, result.FailureReason);
            Assert.Empty(_handler.Shown);

            // A NoInternet failure is not retried but shown once to the handler, and the result
            // stays unsuccessful.
            var failed = await helper.InvokeAdditionalActionsIfNeeeded(new ApiResponse { FailureReason = RequestFailureReason.NoInternet }, () => Task.FromResult(new ApiResponse()), true);
            Assert.Equal(RequestFailureReason.NoInternet, Assert.Single(_handler.Shown).FailureReason);
            Assert.False(failed.Success);
        }

        [Fact]
        public async Task WithoutBasicFailureHandlingNothingIsRetriedOrShown()
        {
            var helper = Create();
            var calls = 0;
            // With basic handling off, even a LocallyCached failure is returned as it is: no call
            // is repeated and nothing is shown.
            var result = await helper.InvokeAdditionalActionsIfNeeeded(
                new ApiResponse { FailureReason = RequestFailureReason.LocallyCached },
                () => { calls++; return Task.FromResult(new ApiResponse { Success = true }); }, false);

            Assert.Equal(0, calls);
            Assert.False(result.Success);
            Assert.Empty(_handler.Shown);
        }

        [Fact]
        public async Task UnauthorizedAnswerIsHandedToTheAuthenticationHandler()
        {
            var helper = Create();
            var unauthorized = await helper.CheckForFailures<object>(Answer(HttpStatusCode.Unauthorized));

            // The handler sees the 401 once; its rerun of the call answers 200, so the final
            // result succeeds.
            var result = await helper.InvokeAdditionalActionsIfNeeeded(unauthorized,
                () => helper.CheckForFailures<object>(Answer(HttpStatusCode.OK, "{}")), true);

            Assert.Equal(1, _handler.UnauthorizedCalls);
            Assert.True(result.Success);
        }

        [Fact]
        public void ConfiguredClientCarriesTheSessionAndDevice()
        {
            _platform.CurrentLanguage = Language.Arabic;
            // Arabic is sent as the language header ar, next to the session, push id and platform.
            var client = Create().GetConfiguredClient("session-1", "push-1");

            Assert.Equal(new Uri("http://127.0.0.1:5080/"), client.BaseAddress);
            Assert.Equal("ar", client.DefaultRequestHeaders.GetValues("language").Single());
            Assert.Equal("session-1", client.DefaultRequestHeaders.GetValues("session").Single());
            Assert.Equal("push-1", client.DefaultRequestHeaders.GetValues("deviceId").Single());
            Assert.Equal("Android", client.DefaultRequestHeaders.GetValues("platform").Single());
            // A null session adds no session header at all.
            Assert.False(Create().GetConfiguredClient(null, null).DefaultRequestHeaders.Contains("session"));
        }
    }
}
