#!/usr/bin/python3
"""Stand-in for the master station (the Velbero server) that field transceivers report to: at the
far end of the FT's long-distance transmit modem (serial, e.g. the COM2.peer end of a socat pty
pair) or as the Ethernet gateway's TCP server (--tcp PORT on 127.0.0.1, SERVER_PORT in
contrlparam.txt). It prints every packet it receives, confirms the FT's serial number (ED 06),
answers each time request with a StatusResponse carrying its own current UTC time (ED 08), and
sends the commands given on its command line --delay seconds after each time answer, then those
typed on stdin: time (TimeRequest ED 01), alive (ConnectionConfirmation ED 06), well:NAME
(ChangeActiveWell ED 09), or a reading as in ftlink.reading().

  master.py COM2.peer [--baud 9600] [--delay 5] [time alive well:WELL-2 ...]
  master.py --tcp 5000 [--delay 5] [time ...]"""
import argparse
import os
import socket
import sys
import threading
import time

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import ftlink


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('port', nargs='?', help='serial device (the peer end of the pty pair)')
    parser.add_argument('commands', nargs='*')
    parser.add_argument('--baud', type=int, default=9600)
    parser.add_argument('--tcp', type=int, help='listen on 127.0.0.1:TCP instead of a serial port')
    parser.add_argument('--delay', type=float, default=5)
    args = parser.parse_intermixed_args()
    if args.tcp and args.port:
        args.commands.insert(0, args.port)
    link = {}

    def on_packet(packet):
        if packet[0] == 0xED and packet[1] in (ftlink.TIME_REQUEST, ftlink.MASTER_TIME_REQUEST) and args.commands:
            threading.Timer(args.delay, send_commands, [link['write']]).start()

    def send_commands(write):
        for word in args.commands:
            packet = ftlink.command(word)
            write(packet)
            ftlink.log('sent     ' + ftlink.describe(packet))

    threading.Thread(target=ftlink.send_lines, args=(lambda p: link['write'](p),), daemon=True).start()
    if not args.tcp:
        read, link['write'] = ftlink.open_serial(args.port, args.baud)
        ftlink.log('master on %s' % args.port)
        ftlink.serve(read, link["write"], ftlink.Splitter(True), on_packet)
        return
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', args.tcp))
    server.listen(1)
    ftlink.log('master listening on 127.0.0.1:%d' % args.tcp)
    while True:
        conn, address = server.accept()
        ftlink.log('connection from %s:%d' % address)
        link['write'] = conn.sendall
        try:
            ftlink.serve(lambda: conn.recv(1024), conn.sendall, ftlink.Splitter(True), on_packet)
        except OSError as e:
            ftlink.log('connection failed: %s' % e)
        conn.close()
        ftlink.log('connection closed')


if __name__ == '__main__':
    try:
        main()
    except KeyboardInterrupt:
        pass
