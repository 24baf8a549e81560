using System;
using System.Data;
using CylaLio;
using Newtonsoft.Json.Linq;

namespace DeviceSearch
{
    /// <summary>
    /// Searches the network for devices, or sets one device's IP settings.
    ///   DeviceSearch.exe search [broadcast]
    ///   DeviceSearch.exe set MAC SERIAL IP MASK GATEWAY HOSTNAME USER PASSWORD LOCALIP
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The searcher is made first: loading CylaLio attaches the loader that serves Newtonsoft.Json.
            var searcher = new DeviceSearcher();

            if (args.Length >= 1 && args[0] == "search")
            {
                DataTable devices = searcher.Search(args.Length > 1 && args[1] == "broadcast");
                foreach (DataRow row in devices.Rows)
                {
                    foreach (DataColumn column in devices.Columns)
                    {
                        Console.Write(column.ColumnName + "=" + row[column] + " ");
                    }
                    Console.WriteLine();
                }
                Console.WriteLine(devices.Rows.Count + " device(s) found");
                return 0;
            }
            if (args.Length == 10 && args[0] == "set")
            {
                return SetAddress(searcher, args) ? 0 : 1;
            }
            Console.Error.WriteLine("usage: DeviceSearch.exe search [broadcast]");
            Console.Error.WriteLine("       DeviceSearch.exe set MAC SERIAL IP MASK GATEWAY HOSTNAME USER PASSWORD LOCALIP");
            return 2;
        }

        static bool SetAddress(DeviceSearcher searcher, string[] args)
        {
            JObject response = null;
            bool success = searcher.SetAddress(args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9], ref response);
            Console.WriteLine("Success: " + success);
            Console.WriteLine("Response: " + (response == null ? "none" : response.ToString()));
            return success;
        }
    }
}
