#!/usr/bin/python3
"""Stand-in for the RTCom Universal radio receiver, which passes the readings of the wireless
transmitters to the FT over serial (COM1, 9600 8N1; run it on the COM1.peer end of a socat pty
pair). It sends the readings given on its command line (again every --every seconds if given),
then those typed on stdin, in the frame layout of specs/transmitters.txt section 3, stamped with
the current time: name:address:value[:value...] with name one of cputemp cpuvolt batterysoc
pulsecount enclosuretemp extbattery soc solar (one value), pressure (value:rawvolts:rawbattery),
temperature (t1:t2), pulseflow (count:lastcount); or hex:<bytes>.

  universal.py COM1.peer [--baud 9600] [--every 10] pressure:1001:152.5:410:3650 temperature:1002:21.5:22"""
import argparse
import os
import sys
import threading
import time

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import ftlink


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('port')
    parser.add_argument('readings', nargs='*')
    parser.add_argument('--baud', type=int, default=9600)
    parser.add_argument('--every', type=float, default=0)
    args = parser.parse_intermixed_args()
    read, write = ftlink.open_serial(args.port, args.baud)
    ftlink.log('radio on %s' % args.port)
    threading.Thread(target=ftlink.send_lines, args=(write,), daemon=True).start()
    while True:
        for spec in args.readings:
            packet = ftlink.reading(spec)
            write(packet)
            ftlink.log('sent     ' + ftlink.describe(packet))
        if not args.every:
            break
        time.sleep(args.every)
    ftlink.serve(read, write, ftlink.Splitter())


if __name__ == '__main__':
    try:
        main()
    except KeyboardInterrupt:
        pass
