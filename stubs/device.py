#!/usr/bin/env python3
"""Stand-in for the networked devices that CylaLio.DeviceSearcher finds and configures.

Started by stubs/netns.sh inside the project's own network namespace. Requests arrive on UDP 9041
as a 32-byte ASCII header padded with NULs, then JSON; replies go to the sender's address on UDP
9042 in the same framing. It holds two devices, each with a user and password.
"""
import base64
import json
import socket

REQUEST_PORT = 9041
REPLY_PORT = 9042
HEADER_SIZE = 32
# The searcher drops packets under 150 bytes, 28 of them its IP and UDP headers.
MIN_REPLY_SIZE = 122


def device(letter, focus_type, ip_address, rom_version, serial_no):
    settings = {"HostName": "device-" + letter, "ModelName": "STANDIN-" + letter.upper(),
                "FocusType": focus_type, "IPAddress": ip_address, "ROMVersion": rom_version,
                "SerialNo": serial_no, "NextPhase": "0", "TCPPort": 9004,
                "MACAddress": "02:00:00:00:00:0" + letter, "SubnetMask": "255.255.255.0",
                "DefaultGateWay": "198.51.100.254", "HTTPPort": 80, "ResponseVersion": 2}
    return {"settings": settings, "user": "admin", "password": "secret-" + letter}


DEVICES = [device("a", "Fixed", "198.51.100.10", "1.2.0", 2100000001),
           device("b", "Auto", "198.51.100.11", "1.3.1", 2100000002)]


def packet(header, body):
    data = header.encode("ascii").ljust(HEADER_SIZE, b"\0") + json.dumps(body, separators=(",", ":")).encode("utf-8")
    return data.ljust(MIN_REPLY_SIZE, b"\0")


def set_address(request):
    device = next((d for d in DEVICES if d["settings"]["MACAddress"] == request.get("MACAddress")), None)
    if device is None:
        return None
    try:
        credentials = base64.b64decode(request.get("Magic", "")).decode("utf-8")
    except ValueError:
        credentials = ""
    success = credentials == device["user"] + ":" + device["password"]
    if success:
        device["settings"].update(IPAddress=request["IPAddress"], SubnetMask=request["SubnetMask"],
                                  DefaultGateWay=request["GateWay"], HostName=request["HostName"])
    return packet("OPTO DEVICE RESPONSE SET ADDRESS",
                  {"MACAddress": device["settings"]["MACAddress"], "Success": success})


def main():
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("", REQUEST_PORT))
    while True:
        data, sender = sock.recvfrom(4096)
        header = data[:HEADER_SIZE].rstrip(b"\0").decode("ascii", "replace")
        try:
            request = json.loads(data[HEADER_SIZE:].rstrip(b"\0").decode("utf-8") or "{}")
        except ValueError:
            continue
        if header == "OPTO DEVICE SEARCH":
            replies = [packet("OPTO DEVICE", d["settings"]) for d in DEVICES]
        elif header == "OPTO DEVICE SET ADDRESS":
            reply = set_address(request)
            replies = [reply] if reply else []
        else:
            replies = []
        for reply in replies:
            sock.sendto(reply, (sender[0], REPLY_PORT))


if __name__ == "__main__":
    main()
