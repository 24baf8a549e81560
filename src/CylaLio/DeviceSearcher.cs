/*
 * Finds devices on the local IPv4 networks by broadcasting a UDP search datagram from each usable
 * local address and capturing the replies, and can also broadcast a network-settings request to
 * one device picked by MAC address. Search walks every interface that is up and every non-loopback
 * IPv4 address on it. For each address it sends a 100-byte request to port 9041, reads raw IP
 * packets on that address for up to about two seconds, keeps those whose payload carries the
 * expected signature, and parses the JSON after it into rows of a DataTable. SetAddress uses the
 * same send-then-capture pattern, but only on the address equal to the given local IP, and returns
 * the Success flag from the first reply for the requested MAC. Stop sets a flag under a lock;
 * Search polls it between interfaces, addresses and receives and ends with an exception when it is
 * set. The static helpers mask addresses with a subnet mask to tell whether two hosts share a
 * network.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

// 作業参照先
// ホスト側のネットワーク設定
// https://www.ipentec.com/document/csharp-get-adapter-properties-of-each-network-interface
// ソケットIOに関する
// http://docs.oracle.com/javase/jp/8/docs/api/java/net/DatagramSocket.html#setBroadcast-boolean-
namespace CylaLio
{
    /// <summary>
    /// Keeps the result of the latest Search in the public dataTable field. Search and SetAddress
    /// both replace that field with a fresh empty table when they start, so a caller still holding
    /// the old reference keeps the old rows.
    /// </summary>
    public class DeviceSearcher
    {
        // 返答情報
        public class Response
        {
            // 本体から受け取る
            byte[] hostName;
            byte[] macAddress;
            int tcpPort;
            int httpPort;
            /// <summary>
            /// The four properties only store and return the values; the byte arrays are kept by
            /// reference, so later changes to an array passed in show through HostName and
            /// MACAddress.
            /// </summary>
            public byte[] HostName
            {
                get
                {
                    return hostName;
                }
                set
                {
                    hostName = value;
                }
            }
            public byte[] MACAddress
            {
                get
                {
                    return macAddress;
                }
                set
                {
                    macAddress = value;
                }
            }
            public int TCPPort
            {
                get
                {
                    return tcpPort;
                }
                set
                {
                    tcpPort = value;
                }
            }
            public int HTTPPort
            {
                get
                {
                    return httpPort;
                }
                set
                {
                    httpPort = value;
                }
            }
        }

        /// <summary>
        /// Handler shape that takes a device table such as the one Search returns.
        /// </summary>
        public delegate void MyEventHandler(DataTable a);
        /// <summary>
        /// The lock is static, so every DeviceSearcher instance shares it, while stopFlag belongs
        /// to each instance; the lock only guards reads and writes of that flag between Stop on one
        /// thread and Search on another.
        /// </summary>
        private static object lockObj = new object();

        public DataTable dataTable;
        /// <summary>
        /// Set by Stop and consumed by Search. Search clears it when it starts and again when it
        /// acts on it, so one Stop call ends at most one search.
        /// </summary>
        private bool stopFlag;

        // 定数定義
        const int BUFFER_SIZE_ANSWER = 1024;

        public DeviceSearcher()
        {
            // Starts with an empty table that has the full column set, so dataTable is never null
            // before the first Search.
            dataTable = this.NewDataTable();
            this.stopFlag = false;
        }

        /// <summary>DataTableを新規で作成する</summary>
        public DataTable NewDataTable()
        {
            // 新規DataTable
            DataTable newDataTable = new DataTable()
            {
                Columns = { "HostName", "ModelName", "FocusType", "IPAddress", "LocalIPAddress", "ROMVersion", "SerialNo", "NextPhase",
                "TCPPort", "MACAddress", "SubnetMask", "DefaultGateWay","HTTPPort","ResponseVersion","LocalSubnetMask","LocalDefaultGateWay","RetryCount"}
            };
            // Columns added by name get the default string type. Reply JSON is matched to these
            // exact names, so renaming a column changes which JSON property fills it.
            return newDataTable;
        }

        /// <summary>サーチ処理</summary>
        /// <remarks></remarks>
        public DataTable Search(bool broadcast = false)
        {
            // Returns the same table it stores in dataTable, holding only devices whose replies
            // arrived while this call was listening on one of the local addresses. If Stop is
            // called meanwhile, it throws Exception with the message "DeviceSearch Stop". The
            // broadcast argument only sets the Broadcast value in the request JSON to true or
            // false.
            const int port = 9041;

            dataTable = NewDataTable();
            // Resetting the flag here means a Stop that arrived before this call does not cancel
            // it.
            this.stopFlag = false;

            // 探索要求に付加する識別文字列
            byte[] offerBuffer = new byte[100];
            // Request layout: the signature text sits at offset 0, the bytes after it up to offset
            // 32 stay zero, and the JSON body starts at offset 32. For example,
            // {"Broadcast":false} is 19 bytes and ends at offset 51, leaving zero padding up to
            // byte 100.
            for (int i = 0; i < offerBuffer.Length; i++)
            {
                offerBuffer[i] = 0;
            }
            // 文字列部を送信用バッファに設定
            // JSONに変更
            byte[] longOfferBuffer = Encoding.UTF8.GetBytes("OPTO DEVICE SEARCH");
            Array.Copy(longOfferBuffer, offerBuffer, longOfferBuffer.Length);

            // MivanixReaderで特定端末のみに送る
            // 包括的ブロードキャストか限定ブロードキャストか
            longOfferBuffer = Encoding.UTF8.GetBytes("{\"Broadcast\":" + (broadcast == true ? "true" : "false") + "}");
            // 31文字/32バイトのヘッダー情報の後に要求データを入れる
            // 本来は不要だが古い本体へのサーチへの後方互換性維持
            Array.Copy(longOfferBuffer, 0, offerBuffer, 32, longOfferBuffer.Length);

            // UDPパケット送信先
            IPEndPoint remoteEp = new IPEndPoint(IPAddress.Broadcast, port);

            // ネットワーク機器の取得
            System.Net.NetworkInformation.NetworkInterface[] networks =
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            Console.WriteLine("Search Start..." + this.stopFlag.ToString());
            // 取得したネットワーク機器単位でパケット送信
            foreach (System.Net.NetworkInformation.NetworkInterface network in networks)
            {
                // First of three stop checks. Each one clears the flag before throwing, so the
                // next Search starts unstopped, and the per-interface catch below rethrows only
                // this message.
                lock (lockObj)
                {
                    // サーチ中ストップされたら終了する
                    if (stopFlag == true)
                    {
                        stopFlag = false;
                        throw (new Exception("DeviceSearch Stop"));
                    }
                }
                // インタフェースが有効であり、ネットワーク上に存在していることをチェック(Hyper-V Virtual等はデフォルトOFF)
                if (network.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && 
                    network.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
                {
                    // Any other failure on this interface is logged by the catch at the end, and
                    // the loop moves on to the next interface.
                    try
                    {
                        // IPアドレスの取得
                        System.Net.NetworkInformation.IPInterfaceProperties props =
                            network.GetIPProperties();

                        // IPアドレス単位でパケット送信
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in props.UnicastAddresses)
                        {
                            // Checked for each address, so a stop between addresses does not wait
                            // for the next interface.
                            lock (lockObj)
                            {
                                // サーチ中ストップされたら終了する
                                if (stopFlag == true)
                                {
                                    stopFlag = false;
                                    throw (new Exception("DeviceSearch Stop"));
                                }
                            }
                            // IPv4に限定
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork && String.Compare(addr.Address.ToString(), "127.0.0.1")!=0)
                            {
                                Console.WriteLine("IPAddr: " + addr.Address.ToString());

                                // ソケット生成
                                using Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                                // TCP->UDPへ
                                sendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                                // This socket only sends, so its 200 ms receive timeout does not
                                // affect reply handling. Binding it to this address with port 0
                                // lets the system pick a free port and makes this address the
                                // source of the broadcast.
                                sendSocket.ReceiveTimeout = 200;
                                // 自分のIPPortを指定してあげる
                                IPEndPoint localEp = new IPEndPoint(addr.Address, 0);
                                sendSocket.Bind(localEp);

                                // 応答のバッファサイズを網羅的にとっておく
                                int answerBufferSize = BUFFER_SIZE_ANSWER;

                                // 受信部(タイマなしパターン)
                                using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Udp);
                                // Replies are read from a raw UDP socket bound to this address. A
                                // raw socket does not filter by the port in bindEP, so the
                                // signature check below is what separates device replies from
                                // other traffic.
                                socket.EnableBroadcast = true;
                                // A timeout makes ReceiveFrom throw, which ends the loop for this
                                // address. Because each receive blocks, Stop is only noticed
                                // between receives, up to two seconds later.
                                socket.ReceiveTimeout = 2000;    // 応答受信待ち時間(mS)
                                IPEndPoint bindEP = new IPEndPoint(addr.Address, 9042);
                                IPEndPoint receiveEC = new IPEndPoint(IPAddress.Any, 9042);
                                EndPoint receiveEP = receiveEC;
                                socket.Bind(bindEP);

                                // Enforces that the NIC does not discard user level packets.
                                byte[] inValue = new byte[] { 1, 0, 0, 0 };
                                byte[] outValue = new byte[4];
                                // ReceiveAll can only be enabled on a bound raw socket, so this
                                // must follow Bind. If Bind or IOControl throws, the per-interface
                                // catch logs it and the remaining addresses of that interface are
                                // skipped.
                                socket.IOControl(IOControlCode.ReceiveAll, inValue, outValue);

                                // 起動済み端末の探索要求を送信
                                sendSocket.SendTo(offerBuffer, remoteEp);

                                // Start of the listening window for the two-second cap below.
                                DateTime startTime = DateTime.Now;

                                // 受信ループ
                                while (true)
                                {
                                    int size = 0;
                                    byte[] answerBuffer;
                                    // A new 1024-byte buffer for every packet, so text from a
                                    // longer earlier packet never carries over into a shorter one.
                                    answerBuffer = new byte[answerBufferSize];

                                    lock (lockObj)
                                    {
                                        // サーチ中ストップされたら終了する
                                        if (stopFlag == true)
                                        {
                                            stopFlag = false;
                                            throw (new Exception("DeviceSearch Stop"));
                                        }
                                    }
                                    // (タイマなしパターン)
                                    try
                                    {
                                        // Any exception here, including the receive timeout, ends
                                        // listening on this address.
                                        size = socket.ReceiveFrom(answerBuffer, ref receiveEP);
                                    }
                                    catch (Exception ex)
                                    {
                                        break;
                                    }

                                    // 2秒で受信忘れがあったら受信をやめる
                                    if (Math.Abs(startTime.Ticks - DateTime.Now.Ticks) >= 20000000)
                                    {
                                        break;
                                    }

                                    // 受信データ有り
                                    if (size >= 150)    // ヘッダを含めた最小のデータ長
                                    {
                                        // デバイスの応答を受領
                                        try
                                        {
                                            // Only packets of at least 150 bytes, counting IP and
                                            // UDP headers, reach this block; shorter ones are
                                            // skipped without a check.
                                            Console.WriteLine(receiveEC.Address);

                                            // 判定
                                            string text = System.Text.Encoding.ASCII.GetString(answerBuffer);
                                            // The buffer starts with the IPv4 header and the UDP
                                            // header, 20 and 8 bytes when the IP header has no
                                            // options, so the device payload starts at offset 28.
                                            // Its first 32 bytes are a zero-padded signature that
                                            // must match exactly after trimming. A captured copy
                                            // of the outgoing search request carries a longer
                                            // signature and fails this test. The JSON then starts
                                            // at offset 60.
                                            if (!(text.Substring(28, 32).Trim('\0').Equals("OPTO DEVICE")))
                                            {
                                                continue;
                                            }
                                            // ヘッダを切り取る
                                            text = text.Substring(60);

                                            // JSONを初期化する時は10桁のSerialNoを前後ダブルクオーテーション修正し送る
                                            string serialNoBuf = "";
                                            // Serial number handling: everything from just after
                                            // the key up to the next comma is taken as the value.
                                            // With exactly two quote marks it is kept as it is;
                                            // otherwise it is wrapped in quotes, so
                                            // "SerialNo":0012345678, becomes
                                            // "SerialNo":"0012345678", and is parsed as a string.
                                            int doubleQuotationMarkCount = 0;
                                            int searchIndex = text.IndexOf("\"SerialNo\":");
                                            
                                            // SerialNoを切り取る
                                            if (searchIndex >= 0)
                                            {
                                                // 11 is the length of the "SerialNo": key text, so
                                                // searchIndex now points at the first character of
                                                // the value.
                                                searchIndex += 11;
                                                int elm = searchIndex;
                                                try
                                                {
                                                    // If no comma follows, indexing past the end throws
                                                    // and the empty catch stops the scan with elm at the
                                                    // text length. subText is then empty, and everything
                                                    // after the key becomes part of serialNoBuf.
                                                    while (text[elm] != ',')
                                                    {
                                                        if (text[elm] == '"')
                                                        {
                                                            doubleQuotationMarkCount++;
                                                        }
                                                        serialNoBuf += text[elm++];
                                                    }
                                                }
                                                catch { }
                                                string subText = text.Substring(elm);
                                                // Cuts the old value and everything after it; the
                                                // text is rebuilt from the key, the value and
                                                // subText, which starts at the comma.
                                                text = text.Remove(searchIndex);
                                                if (doubleQuotationMarkCount == 2)
                                                {
                                                    text += serialNoBuf + subText;
                                                }
                                                else
                                                {
                                                    text += "\"" + serialNoBuf + "\"" + subText;
                                                }
                                            }

                                            // If parsing fails, the general catch below logs the
                                            // error and the loop reads the next packet.
                                            Newtonsoft.Json.Linq.JObject answerJobj =
                                                    Newtonsoft.Json.Linq.JObject.Parse(text);
                                            Console.WriteLine(answerJobj);
                                            // Each column is filled from the JSON property of the
                                            // same name, or with "" when that property is absent;
                                            // an assignment that throws leaves that column as
                                            // DBNull.
                                            DataRow row = dataTable.NewRow();
                                            foreach (DataColumn column in dataTable.Columns)
                                            {
                                                try
                                                {
                                                    // ローカル側を一緒に返します
                                                    row[column.ToString()] = answerJobj[column.ToString()] != null ? answerJobj[column.ToString()] : "";
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            // ResponseVersionの無い応答は除外する
                                            if (row["ResponseVersion"].ToString().Length < 1)
                                            {
                                                // Replies with a missing or empty ResponseVersion
                                                // are dropped before the local fields are filled in.
                                                continue;
                                            }
                                            // 検索自身のIPアドレス
                                            row["LocalIPAddress"] = addr.Address;
                                            // These columns are overwritten with this host's side:
                                            // the address the reply was captured on, its IPv4 mask
                                            // and a RetryCount of "0". Values the device sent
                                            // under these names are replaced.
                                            row["LocalSubnetMask"] = addr.IPv4Mask;
                                            row["RetryCount"] = "0";

                                            // Gateways are read from the interface again for every
                                            // accepted reply. When there are several IPv4 gateways
                                            // the last one wins; with none, the column keeps the
                                            // value from the reply JSON, or "".
                                            System.Net.NetworkInformation.GatewayIPAddressInformationCollection gatewayIp2 = network.GetIPProperties().GatewayAddresses;
                                            if (gatewayIp2.Count > 0)
                                            {
                                                // ipv4のみ許容する
                                                foreach (System.Net.NetworkInformation.GatewayIPAddressInformation gatewayInfo in gatewayIp2)
                                                {
                                                    if (gatewayInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                                    {
                                                        row["LocalDefaultGateWay"] = gatewayInfo.Address.ToString();
                                                    }
                                                }
                                            }

                                            // Duplicates are keyed on the device IPAddress
                                            // together with the local address, and the first reply
                                            // wins. Repeated replies on one address add a single
                                            // row, while a device heard through two local
                                            // addresses appears once per address.
                                            bool addFlag = true;
                                            foreach (DataRow dr in dataTable.Rows)
                                            {
                                                if (String.Compare(dr["IPAddress"].ToString(), row["IPAddress"].ToString()) == 0 &&
                                                    String.Compare(dr["LocalIPAddress"].ToString(), row["LocalIPAddress"].ToString()) == 0)
                                                {
                                                    addFlag = false;
                                                    break;
                                                }
                                            }
                                            if (addFlag)
                                            {
                                                dataTable.Rows.Add(row);
                                                Console.WriteLine(row["TCPPort"]);
                                            }
                                        }
                                        catch (System.Net.Sockets.SocketException e)
                                        {
                                            // A socket error during processing ends the loop for
                                            // this address; any other error, such as bad JSON, is
                                            // logged and the next packet is read.
                                            break;
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e);
                                        }
                                    }
                                }
                                // The using declarations also dispose both sockets when a stop
                                // exception leaves the block.
                                socket.Close();
                                sendSocket.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only a stop is rethrown, as a new exception with the same message, so
                        // callers must recognise a stop by that text. Other errors are logged and
                        // the next interface is tried.
                        if (String.Compare(ex.Message, "DeviceSearch Stop") == 0)
                        {
                            throw (new Exception("DeviceSearch Stop"));
                        }
                        Console.WriteLine(ex);
                    }
                }
            }
            Console.WriteLine("Search End...");
            return dataTable;
        }

        /// <summary>Reset&amp;Set Network仕様のネットワーク設定機能</summary>
        /// <remarks></remarks>
        public bool SetAddress(string macAddress, string serialNo, string ipAddress, string subnetMask, 
            string gateWay, string hostName, string userID, string password, string localIp, ref Newtonsoft.Json.Linq.JObject response)
        {
            // Sends the request only from the local address whose text equals localIp, then
            // returns Success from the first reply whose MACAddress equals macAddress using a
            // case-sensitive ordinal comparison. Returns false when no such address exists, when
            // no matching reply arrives in the window, or when an error reaches the per-interface
            // catch. Unlike Search, it does not check OperationalStatus and it ignores Stop.
            const int TargetPort = 9041;
            // Clears the table even though this method adds no rows to it.
            dataTable = NewDataTable();
            // 探索要求に付加する識別文字列
            // とりあえず網羅的に確保しておく
            // 2048 + ヘッダ文字数
            byte[] byteArray = new byte[2048];
            const int answerBufferSize = BUFFER_SIZE_ANSWER;

            // The 2048-byte array is replaced just below by the bytes of the signature alone; it
            // is grown back to 2048 bytes before the JSON is added.
            Console.WriteLine("Set Address...");

            // 送信する文字列
            byteArray = Encoding.UTF8.GetBytes("OPTO DEVICE SET ADDRESS");

            // 送信先
            IPEndPoint targetEp = new IPEndPoint(IPAddress.Broadcast, TargetPort);

            // ネットワーク機器の取得
            System.Net.NetworkInformation.NetworkInterface[] interfaces =
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            // 取得したネットワーク機器単位でパケット送信
            foreach (System.Net.NetworkInformation.NetworkInterface network in interfaces)
            {

                // IPv4をサポートしてる時
                if (network.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4)) {

                    try
                    {
                        // IPアドレスの取得
                        System.Net.NetworkInformation.IPInterfaceProperties adapterProperties =
                            network.GetIPProperties();

                        // IPアドレス単位でパケット送信
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in adapterProperties.UnicastAddresses)
                        {
                            // IPv4に限定
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork && String.Compare(addr.Address.ToString(), localIp) == 0)
                            {
                                // ソケット生成
                                using Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                                // TCP->UDPへ
                                sendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                                // Same bound sending socket as in Search, used only to send.
                                sendSocket.ReceiveTimeout = 200;
                                // 自分のIPPortを指定してあげる
                                IPEndPoint localEp = new IPEndPoint(addr.Address, 0);
                                sendSocket.Bind(localEp);

                                string userIDPass = userID + ":" + password;
                                // The Magic value is the UTF-8 text userID:password encoded in
                                // Base64.
                                string userIDPassBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(userIDPass));

                                // Every value goes through ToJsonString, so quotes and backslashes
                                // in the inputs are escaped and null inputs are sent as empty
                                // strings; Version 2 and BroadCast true are fixed.
                                string jsonStr = "{ \"Version\":2,\"BroadCast\":true," +
                                    "\"MACAddress\": " + ToJsonString(macAddress) + "," +
                                    "\"SerialNo\": " + ToJsonString(serialNo) + "," +
                                    "\"IPAddress\": " + ToJsonString(ipAddress) + "," +
                                    "\"SubnetMask\": " + ToJsonString(subnetMask) + "," +
                                    "\"GateWay\": " + ToJsonString(gateWay) + "," +
                                    "\"HostName\": " + ToJsonString(hostName) + "," +
                                    "\"Magic\": " + ToJsonString(userIDPassBase64) + "}";
                                // The log line masks the Base64 credential with ***.
                                Console.WriteLine(jsonStr.Replace(userIDPassBase64, "***"));
                                // 文字列を文字コードで変換
                                byte[] sendByteArray = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                                // リサイズ
                                Array.Resize(ref byteArray, (BUFFER_SIZE_ANSWER * 2));
                                // Array.Resize keeps the signature bytes at the front and
                                // zero-fills up to 2048 bytes. The JSON is then placed at offset
                                // 32, the same layout as the search request, so the body has 2016
                                // bytes of room.
                                Array.Copy(sendByteArray, 0, byteArray, 32, sendByteArray.Length);

                                // 受信部(タイマなしパターン)
                                using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Udp);
                                socket.EnableBroadcast = true;
                                socket.ReceiveTimeout = 2000;    // 応答受信待ち時間(mS)
                                // Same raw capture setup as in Search; the port in bindEP does not
                                // filter what is received.
                                IPEndPoint bindEP = new IPEndPoint(addr.Address, 9042);
                                IPEndPoint receiveEC = new IPEndPoint(IPAddress.Any, 9042);
                                EndPoint receiveEP = receiveEC;
                                socket.Bind(bindEP);

                                // Enforces that the NIC does not discard user level packets.
                                byte[] inValue = new byte[] { 1, 0, 0, 0 };
                                byte[] outValue = new byte[4];
                                socket.IOControl(IOControlCode.ReceiveAll, inValue, outValue);

                                // 送信処理
                                sendSocket.SendTo(byteArray, sendByteArray.Length + 32, SocketFlags.None, targetEp);

                                DateTime startTime = DateTime.Now;
                                // 受信ループ
                                while (true)
                                {
                                    // 受信データを示す変数の型はint
                                    int size = 0;
                                    // 応答を受け取るバッファ
                                    byte[] answerBuffer;
                                    // 応答バッファ設定
                                    answerBuffer = new byte[answerBufferSize];

                                    // (タイマなしパターン)
                                    try
                                    {
                                        // A timeout or any other receive error leaves the loop, so
                                        // the search moves on to any further matching address or
                                        // reaches the final return false.
                                        size = socket.ReceiveFrom(answerBuffer, ref receiveEP);
                                    }
                                    catch (Exception e)
                                    {
                                        break;
                                    }

                                    // 2秒で受信忘れがあったら受信をやめる
                                    if (Math.Abs(startTime.Ticks - DateTime.Now.Ticks) >= 20000000)
                                    {
                                        break;
                                    }

                                    // 受信データ有り
                                    if (size >= 150)    // ヘッダを含めた最小のデータ長
                                    {
                                        // デバイスの応答を受領
                                        try
                                        {
                                            Console.WriteLine(receiveEC.Address);

                                            // 判定
                                            string text = System.Text.Encoding.ASCII.GetString(answerBuffer);

                                            // レスポンス判定
                                            if (!(text.Substring(28, 32).Trim('\0').Equals("OPTO DEVICE RESPONSE SET ADDRESS")))
                                            {
                                                continue;
                                            }

                                            // ヘッダを切り取る
                                            text = text.Substring(60);

                                            // あとはここで判定するだけ
                                            Newtonsoft.Json.Linq.JObject answerJobj =
                                                    Newtonsoft.Json.Linq.JObject.Parse(text);
                                            // response is set before the MAC check, so after a
                                            // false return it may hold a reply from another
                                            // device.
                                            response = answerJobj;
                                            // If MACAddress is absent, this line throws and the
                                            // error is logged below, so the loop moves on to the
                                            // next packet.
                                            if (!(answerJobj["MACAddress"].Value<string>().Equals(macAddress)))
                                            {
                                                continue;
                                            }
                                            
                                            // JSON分解
                                            return answerJobj["Success"].Value<bool>();
                                        }
                                        catch (System.Net.Sockets.SocketException e)
                                        {
                                            break;
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }                   
                }
            }
            // Reached when no local address matched localIp, or when every listening window closed
            // without a matching reply.
            return false;
        }

        private static string ToJsonString(string value)
        {
            // Returns the value as a quoted and escaped JSON string literal; null becomes an empty
            // string rather than a JSON null.
            return Newtonsoft.Json.JsonConvert.ToString(value ?? "");
        }

        public void Stop()
        {
            // Only requests a stop; the running Search notices it at its next check and throws
            // from its own thread. A flag left set with no search running is cleared when the next
            // Search starts.
            lock (lockObj)
            {
                stopFlag = true;
            }
        }

        /// <summary>
        /// Masks both addresses with the same localSubnetMask and compares the results byte by
        /// byte. For example, with a last mask byte of 0, addresses that differ only in their last
        /// byte match. Mixing IPv4 and IPv6 arguments makes GetNetworkAddress throw
        /// ArgumentException.
        /// </summary>
        public static bool IsSameNetwork(IPAddress ipAddress, IPAddress localIp, IPAddress localSubnetMask)
        {
            IPAddress ipN1 = GetNetworkAddress(ipAddress, localSubnetMask);
            IPAddress ipN2 = GetNetworkAddress(localIp, localSubnetMask);

            byte[] ip1Bytes = ipN1.GetAddressBytes();
            byte[] ip2Bytes = ipN2.GetAddressBytes();

            // Both arrays have the mask's length, because each address was checked against that
            // same mask.
            for (int i = 0; i < ip1Bytes.Length; i++)
            {
                if (ip1Bytes[i] != ip2Bytes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] addressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // IPv4 addresses give 4 bytes and IPv6 addresses 16, so mixing the two families fails
            // here.
            if (addressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[addressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                // Bitwise AND for each byte; for example, an address byte of 200 (11001000) with a
                // mask byte of 192 (11000000) gives 192.
                networkAddress[i] = (byte)(addressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(networkAddress);
        }
    }
}
