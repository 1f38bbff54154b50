#!/usr/bin/env python3
"""A DHCP client for trying the server: sends each message named on the command line and prints
the server's answer as one JSON line.

    dhcp_client.py SERVER MAC discover | request IP | release IP | decline IP | inform IP | garbage ...

The messages go to SERVER:67. A Linux socket bound to an interface address (as the server's are)
gets no limited broadcasts, so the client sends to the server's address, as a relay agent does;
the answers come back by broadcast to port 68. Run it inside the client's network namespace
(see netns.sh)."""
import json
import random
import socket
import struct
import sys

NAMES = {1: "DISCOVER", 2: "OFFER", 3: "REQUEST", 4: "DECLINE", 5: "ACK", 6: "NAK", 7: "RELEASE", 8: "INFORM"}
CODES = {v: k for k, v in NAMES.items()}


def message(kind, mac, ip=None, server_id=None):
    xid = random.getrandbits(32)
    ciaddr = socket.inet_aton(ip) if kind in ("RELEASE", "INFORM") else bytes(4)
    head = struct.pack("!BBBBIHH4s4s4s4s16s64s128s", 1, 1, 6, 0, xid, 0, 0x8000, ciaddr,
                       bytes(4), bytes(4), bytes(4), mac + bytes(10), bytes(64), bytes(128))
    options = bytes([53, 1, CODES[kind]])
    if ip and kind in ("REQUEST", "DECLINE"):
        options += bytes([50, 4]) + socket.inet_aton(ip)
    if server_id and kind == "REQUEST":
        options += bytes([54, 4]) + socket.inet_aton(server_id)
    return xid, head + b"\x63\x82\x53\x63" + options + b"\xff"


def decode(data):
    op, _, _, _, xid, _, _, ciaddr, yiaddr = struct.unpack("!BBBBIHH4s4s", data[:20])
    answer = {"xid": xid, "yiaddr": socket.inet_ntoa(yiaddr)}
    i = 240
    while i < len(data) and data[i] != 255:
        if data[i] == 0:
            i += 1
            continue
        tag, length = data[i], data[i + 1]
        value = data[i + 2:i + 2 + length]
        if tag == 53:
            answer["type"] = NAMES.get(value[0], value[0])
        elif tag == 1:
            answer["mask"] = socket.inet_ntoa(value)
        elif tag in (3, 6):
            answer["router" if tag == 3 else "dns"] = [socket.inet_ntoa(value[j:j + 4]) for j in range(0, length, 4)]
        elif tag == 51:
            answer["lease"] = struct.unpack("!I", value)[0]
        elif tag == 54:
            answer["server"] = socket.inet_ntoa(value)
        elif tag == 15:
            answer["domain"] = value.decode("ascii")
        elif tag == 56:
            answer["message"] = value.decode("ascii")
        i += 2 + length
    return answer


def main():
    server, mac = sys.argv[1], bytes.fromhex(sys.argv[2].replace(":", ""))
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_BROADCAST, 1)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    sock.bind(("0.0.0.0", 68))
    sock.settimeout(2)
    args = sys.argv[3:]
    offered_by = None
    while args:
        kind = args.pop(0).upper()
        ip = args.pop(0) if kind in ("REQUEST", "RELEASE", "DECLINE", "INFORM") else None
        if kind == "GARBAGE":
            sock.sendto(b"\x01\x02 not a DHCP message", (server, 67))
            print(json.dumps({"sent": kind}), flush=True)
            continue
        # A REQUEST that follows an OFFER selects the server that made it.
        xid, data = message(kind, mac, ip, offered_by)
        offered_by = None
        sock.sendto(data, (server, 67))
        answer = {"sent": kind}
        try:
            while True:
                reply = decode(sock.recv(4096))
                if reply["xid"] == xid:
                    answer.update(reply)
                    if reply.get("type") == "OFFER":
                        offered_by = reply.get("server")
                    break
        except socket.timeout:
            answer["type"] = None   # RELEASE and DECLINE get no answer
        print(json.dumps(answer), flush=True)


if __name__ == "__main__":
    main()
