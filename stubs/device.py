#!/usr/bin/env python3
"""Stand-in for the instrument (no device here): holds its network settings and serves the
dialog's line protocol at once on a TCP port on 127.0.0.1 and on a pseudo-terminal that stands
in for the USB/UART cable. The addresses are values it reports, never ones anything connects to."""
import argparse
import os
import socketserver
import threading
import tty

parser = argparse.ArgumentParser(description=__doc__)
parser.add_argument("--port", type=int, default=5025, help="TCP port on 127.0.0.1")
parser.add_argument("--link", default="/tmp/ipsetting-tty", help="path linked to the pty")
parser.add_argument("--dhcp", choices=("ON", "OFF"), default="ON")
for option, value in (("ip", "192.0.2.10"), ("mask", "255.255.255.0"), ("gate", "192.0.2.1"),
                      ("dhcp-ip", "198.51.100.20"), ("dhcp-mask", "255.255.255.0"),
                      ("dhcp-gate", "198.51.100.1"), ("mac", "00:00:5E:00:53:01")):
    parser.add_argument("--" + option, default=value)
args = parser.parse_args()

static = {"IP": args.ip, "MASK": args.mask, "GATE": args.gate}
leased = {"IP": args.dhcp_ip, "MASK": args.dhcp_mask, "GATE": args.dhcp_gate}
dhcp = [args.dhcp == "ON"]
lock = threading.Lock()


def answer(line):
    """Carries out one protocol line; returns the answer of a query, None for a command."""
    command, _, value = line.strip().partition(" ")
    name = command[len("LAN:"):].rstrip("?")
    with lock:
        if command == "LAN:MAC?":
            return args.mac
        if command.endswith("?") and name in static:
            return (leased if dhcp[0] else static)[name]
        if command == "LAN:DHCP":
            dhcp[0] = value == "ON"
        elif command.startswith("LAN:") and name in static:
            static[name] = value
    return None


class TcpLink(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            reply = answer(line.decode("ascii", "replace"))
            if reply is not None:
                self.wfile.write((reply + "\n").encode("ascii"))


def serve_pty(master):
    pending = b""
    while True:
        pending += os.read(master, 1024)
        while b"\n" in pending:
            line, pending = pending.split(b"\n", 1)
            reply = answer(line.decode("ascii", "replace"))
            if reply is not None:
                os.write(master, (reply + "\n").encode("ascii"))


master, slave = os.openpty()
tty.setraw(slave)  # the slave stays open here, so the link outlives each open and close
if os.path.lexists(args.link):
    os.remove(args.link)
os.symlink(os.ttyname(slave), args.link)
socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
server = socketserver.ThreadingTCPServer(("127.0.0.1", args.port), TcpLink)
threading.Thread(target=serve_pty, args=(master,), daemon=True).start()
print("device ready on 127.0.0.1:%d and %s" % (args.port, args.link), flush=True)
server.serve_forever()
