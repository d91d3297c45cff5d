#!/usr/bin/python3
"""Stand-in for a remote field transceiver that reports to this FT as its master, over this FT's
long-distance receive modem (serial; run it on the peer end of a socat pty pair, COM<LD_MODEM_COMPORT>.peer).
Like a real FT's transmit modem it first sends its serial number (ED 00) and, 3 s later, its time
request (ED 07), prints what comes back (ConnectionConfirmation ED 06, StatusResponse ED 08 with
this FT's time), then sends the readings or commands given on its command line (again every
--every seconds if given) and those typed on stdin (words as in ftlink.command()).

  remoteft.py COM2.peer [--baud 9600] [--serial 4321] [--every 10] pressure:2001:88.0:300:3600"""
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
    parser.add_argument('--serial', type=int, default=4321)
    parser.add_argument('--every', type=float, default=0)
    args = parser.parse_intermixed_args()
    read, write = ftlink.open_serial(args.port, args.baud)
    ftlink.log('remote FT %d on %s' % (args.serial, args.port))
    receiver = threading.Thread(target=ftlink.serve, args=(read, write, ftlink.Splitter()), daemon=True)
    receiver.start()
    for packet in (ftlink.ftg(ftlink.SERIAL_NO, args.serial), ftlink.ftg(ftlink.MASTER_TIME_REQUEST, args.serial)):
        write(packet)
        ftlink.log('sent     ' + ftlink.describe(packet))
        time.sleep(3)
    threading.Thread(target=ftlink.send_lines, args=(write,), daemon=True).start()
    while True:
        for spec in args.readings:
            packet = ftlink.command(spec)
            write(packet)
            ftlink.log('sent     ' + ftlink.describe(packet))
        if not args.every:
            break
        time.sleep(args.every)
    receiver.join()


if __name__ == '__main__':
    try:
        main()
    except KeyboardInterrupt:
        pass
