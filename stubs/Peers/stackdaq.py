#!/usr/bin/python3
"""Stand-in for the StackDaq SD-DAC analog output board(s) on the FT's STACKDAQ_COMPORT.

Reads the ASCII commands the FT writes (one per line): <header><V|D><channel><hundredths of a volt>,
e.g. "KVC250" = board 01010 (header K), channel 3 (C), set to 2.50 V; "D" sets the power-up default.
Prints each command with the board's channel volts. No reply is sent.
Usage: /usr/bin/python3 stackdaq.py COM4.peer   (the other end of a socat pty pair)
"""
import re
import sys

import serial

COMMAND = re.compile(r"^([A-Pa-p])([VD])([A-N])(-?\d+)$")


def board_address(header):
    # A-P are 00000-01111, a-p are 10000-11111.
    n = ord(header) - ord("A") if header.isupper() else 16 + ord(header) - ord("a")
    return format(n, "05b")


def main():
    port = serial.Serial(sys.argv[1], 9600, timeout=1)
    volts = {}
    line = b""
    while True:
        data = port.read(256)
        for b in data:
            if b not in (10, 13):
                line += bytes([b])
                continue
            text, line = line.decode("latin-1").strip(), b""
            if not text:
                continue
            m = COMMAND.match(text)
            if not m:
                print("stackdaq: ignored %r" % text, flush=True)
                continue
            header, kind, node, value = m.groups()
            board, channel = board_address(header), ord(node) - ord("A") + 1
            v = int(value) / 100.0
            if kind == "V":
                volts.setdefault(board, {})[channel] = v
            else:
                volts.setdefault(board, {}).setdefault(channel, v)
            channels = " ".join("ch%d=%.2fV" % (c, x) for c, x in sorted(volts[board].items()))
            print("stackdaq: SD-DAC %s channel %d %s %.2f V | %s" % (
                board, channel, "set" if kind == "V" else "default", v, channels), flush=True)


if __name__ == "__main__":
    main()
