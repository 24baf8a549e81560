/*
 * Checks the IPv4 subnet helpers of DeviceSearcher.
 */
using System;
using System.Net;
using Xunit;

namespace CylaLio.Tests
{
    public class NetworkAddressTests
    {
        [Fact]
        public void GetNetworkAddressMasksTheAddress()
        {
            // Third octet 100 is 0110 0100; ANDed with 240 (1111 0000) it gives 0110 0000, which
            // is 96, and the fourth octet drops to 0.
            Assert.Equal(IPAddress.Parse("198.51.96.0"),
                DeviceSearcher.GetNetworkAddress(IPAddress.Parse("198.51.100.77"), IPAddress.Parse("255.255.240.0")));
            // An IPv6 address paired with an IPv4 mask is refused.
            Assert.Throws<ArgumentException>(() =>
                DeviceSearcher.GetNetworkAddress(IPAddress.IPv6Loopback, IPAddress.Parse("255.255.255.0")));
        }

        [Fact]
        public void IsSameNetworkComparesTheSubnets()
        {
            IPAddress local = IPAddress.Parse("198.51.100.1");
            IPAddress mask = IPAddress.Parse("255.255.255.0");

            Assert.True(DeviceSearcher.IsSameNetwork(IPAddress.Parse("198.51.100.20"), local, mask));
            Assert.False(DeviceSearcher.IsSameNetwork(IPAddress.Parse("198.51.101.20"), local, mask));
        }
    }
}
