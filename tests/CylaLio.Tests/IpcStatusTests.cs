/*
 * Checks that ChangeStatus hands its string to OnStatusEvent subscribers through the event
 * argument's getState.
 */
using WelmeVan;
using Xunit;

namespace CylaLio.Tests
{
    public class IpcStatusTests
    {
        [Fact]
        public void ChangeStatusRaisesOnStatusEventWithTheStatus()
        {
            var status = new IpcStatus();
            string received = null;
            status.OnStatusEvent += e => received = e.getState();

            status.ChangeStatus("Search End");

            Assert.Equal("Search End", received);
        }

        [Fact]
        public void ChangeStatusWithoutSubscriberDoesNothing()
        {
            // Passes as long as raising the event with no handler attached throws nothing.
            new IpcStatus().ChangeStatus("Search End");
        }
    }
}
