/*
 * Runs search, address change and stop against the two stub devices in the test namespace, each
 * test with its own DeviceSearcher. A device is found by its MAC in the DataTable that Search
 * returns, and a fresh Search after SetAddress shows what the device now reports.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CylaLio.Tests
{
    /// <summary>
    /// Against the two devices of stubs/device.py. Device A keeps its settings; device B is the one changed.
    /// </summary>
    public class DeviceSearcherTests
    {
        const string MacA = "02:00:00:00:00:0a";
        const string MacB = "02:00:00:00:00:0b";

        static DataRow Find(DataTable devices, string mac)
        {
            // Single throws unless exactly one row has the MAC, so a duplicate or missing device
            // fails the test here.
            return devices.Rows.Cast<DataRow>().Single(row => (string)row["MACAddress"] == mac);
        }

        [NetnsFact]
        public void SearchReturnsEachDeviceWithTheLocalAddressItWasFoundFrom()
        {
            DataTable devices = new DeviceSearcher().Search();

            Assert.Equal(2, devices.Rows.Count);
            DataRow a = Find(devices, MacA);
            Assert.Equal("device-a", a["HostName"]);
            Assert.Equal("STANDIN-A", a["ModelName"]);
            Assert.Equal("198.51.100.10", a["IPAddress"]);
            Assert.Equal("2100000001", a["SerialNo"]);
            Assert.Equal("9004", a["TCPPort"]);
            Assert.Equal("198.51.100.254", a["DefaultGateWay"]);
            Assert.Equal("255.255.255.0", a["LocalSubnetMask"]);
            // LocalIPAddress must be a local address on the device's subnet, the one the search
            // went out from.
            Assert.True(DeviceSearcher.IsSameNetwork(System.Net.IPAddress.Parse((string)a["IPAddress"]),
                System.Net.IPAddress.Parse((string)a["LocalIPAddress"]), System.Net.IPAddress.Parse((string)a["LocalSubnetMask"])));
            Assert.Equal("STANDIN-B", Find(devices, MacB)["ModelName"]);
        }

        [NetnsFact]
        public void SetAddressChangesTheDeviceOnlyWithItsCredentials()
        {
            var searcher = new DeviceSearcher();
            string localIp = (string)Find(searcher.Search(), MacB)["LocalIPAddress"];
            JObject response = null;

            // With the password secret-a the device still answers, but with Success false, and a
            // new search still shows hostname device-b.
            Assert.False(searcher.SetAddress(MacB, "2100000002", "198.51.100.30", "255.255.255.0", "198.51.100.254",
                "not-applied", "admin", "secret-a", localIp, ref response));
            Assert.False(response["Success"].Value<bool>());
            Assert.Equal("device-b", Find(searcher.Search(), MacB)["HostName"]);

            // IP .31 differs from the .30 of the refused call, so the later check shows that this
            // call was applied, not the first one.
            Assert.True(searcher.SetAddress(MacB, "2100000002", "198.51.100.31", "255.255.255.0", "198.51.100.254",
                "renamed-b", "admin", "secret-b", localIp, ref response));
            Assert.Equal(MacB, response["MACAddress"].Value<string>());

            DataRow b = Find(searcher.Search(), MacB);
            Assert.Equal("198.51.100.31", b["IPAddress"]);
            Assert.Equal("renamed-b", b["HostName"]);

            // Each SetAddress closed its send and raw receive sockets, answered or not.
            Assert.Single(File.ReadAllLines("/proc/net/raw"));
            // Both files start with a header line, so a single line means no raw or UDP socket
            // remains open in the namespace.
            Assert.Single(File.ReadAllLines("/proc/net/udp"));
        }

        [NetnsFact]
        public void StopEndsARunningSearch()
        {
            var searcher = new DeviceSearcher();
            Task<DataTable> search = Task.Run(() => searcher.Search());
            // Gives Search time to start before Stop is called.
            Thread.Sleep(500);

            searcher.Stop();

            // GetResult rethrows the search's own exception rather than wrapping it in an
            // AggregateException.
            Exception stopped = Assert.ThrowsAny<Exception>(() => search.GetAwaiter().GetResult());
            Assert.Equal("DeviceSearch Stop", stopped.Message);
        }
    }
}
