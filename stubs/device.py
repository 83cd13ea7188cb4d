#!/usr/bin/env python3
"""Stand-in for the analyzer hardware: a pseudo-terminal linked at PORT that answers each
'sweep START STOP POINTS ATTENUATION\r' with POINTS levels, two bytes each, low byte first,
raw = (dBm + 128) * 32: a -30 dBm carrier at CARRIER_HZ falling 1 dB per 100 kHz to a
-100 dBm floor, less the attenuation.  Usage: device.py PORT [CARRIER_HZ]"""
import os
import pty
import sys
import tty

port = sys.argv[1]
carrier = float(sys.argv[2]) if len(sys.argv) > 2 else 5e6
master, slave = pty.openpty()
tty.setraw(slave)
if os.path.lexists(port):
    os.unlink(port)
os.symlink(os.ttyname(slave), port)
pending = b""
while True:
    pending += os.read(master, 1024)
    while b"\r" in pending:
        line, pending = pending.split(b"\r", 1)
        words = line.split()
        if len(words) != 5 or words[0] != b"sweep":
            continue
        start, stop, points, attenuation = (float(w) for w in words[1:])
        answer = bytearray()
        for i in range(int(points)):
            f = start + i * (stop - start) / (points - 1)
            dbm = max(-100.0, -30 - abs(f - carrier) / 1e5) - attenuation
            answer += int(round((dbm + 128) * 32)).to_bytes(2, "little")
        os.write(master, bytes(answer))
