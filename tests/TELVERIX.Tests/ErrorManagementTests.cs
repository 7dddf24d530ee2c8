/*
 * Checks that recording an AggregateException for analytics sends one tracker hit per inner
 * exception. Three kinds are sent as events and any other exception as an exception hit, while
 * cancellations send nothing.
 */
using System;
using System.Linq;
using System.Net.Http;
using GoogleAnalytics;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Services;
using Xunit;

namespace TELVERIX.Tests
{
    public class ErrorManagementTests
    {
        [Fact]
        public void RecordExceptionForAnalytic_SendsEachInnerErrorByKind_AndDropsCancellations()
        {
            // Only the access to DataDir matters here; its value is discarded.
            _ = TestApp.DataDir;
            var tracker = EasyTracker.GetTracker();
            // Hits that existed before the call are skipped, and only hits tagged "[Test::Record]"
            // are checked, so hits from other tests are ignored.
            var before = tracker.Hits.Count;

            new AggregateException(
                new NotFoundException(),
                new HttpRequestException("no route"),
                new NotAuthorizedException("refused"),
                new OperationCanceledException(),
                new InvalidOperationException("boom"))
                .RecordExceptionForAnalytic("Test", "Record");

            // The hits follow the order of the inner exceptions. The cancellation adds no hit, and
            // the InvalidOperationException is sent with its type and message.
            Assert.Collection(tracker.Hits.Skip(before).Where(hit => hit.Contains("[Test::Record]")),
                hit => Assert.StartsWith("event NotFoundException | [Test::Record]", hit),
                hit => Assert.StartsWith("event HttpRequestException | [Test::Record]", hit),
                hit => Assert.StartsWith("event NotAuthorizedException | [Test::Record]", hit),
                hit => Assert.StartsWith("exception [Test::Record] System.InvalidOperationException: boom", hit));
        }
    }
}
