#!/usr/bin/python3
"""Stand-in for the PC configuration client of the FT Configuration Server (Velbero.FT.Manager.exe).

Sends one request over TCP and prints the server's replies. Every packet is
[command:1][length:int32 LE, whole packet][payload][CRC-16/MODBUS lo, hi]; the other side answers each
with the 4-byte ack [0x16][0 valid / 1 invalid][CRC]. The client acks every server packet and ends the
exchange with OperationComplete (0x10), which sets the server listening for the next request.

usage: ftclient.py [--host H] [--port P] COMMAND ARGS
  list DIR                 directory listing          upload LOCAL REMOTE    file to the FT
  download REMOTE LOCAL    file from the FT           delete PATH            delete a file
  rename OLD NEW           rename a file              mkdir DIR              new directory
  version                  VERSION_NO of contrlparam.txt
  status | kill | start    firmware (Velbero.FT.exe) status, kill, start
  upgrade [--cancel] FILE...  firmware upgrade: the files replace those of \\Storage Card\\Startup
Paths on the FT are given as the FT names them, e.g. "\\Storage Card\\Velbero\\contrlparam.txt".
"""
import argparse
import math
import os
import socket
import struct
import sys

UPGRADE = {1: 'StartUpgrade', 3: 'FileTransfer', 6: 'FirmwareTransferComplete', 7: 'ReadyToReceiveUpgrade',
           8: 'ReadyToApplyUpgrade', 9: 'ApplyUpgrade', 10: 'CancelUpgrade', 12: 'UpgradeApplied',
           14: 'UpgradeSuccessful', 15: 'UpgradeFailed'}
PART_SIZE = 1000


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes([crc & 0xFF, crc >> 8])


class NoReply(Exception):
    pass


class Client:
    def __init__(self, host, port):
        self.sock = socket.create_connection((host, port), timeout=30)

    def read(self, n):
        data = b''
        while len(data) < n:
            chunk = self.sock.recv(n - len(data))
            if not chunk:
                raise ConnectionError('the server closed the connection')
            data += chunk
        return data

    def send(self, command, payload=b''):
        body = bytes([command]) + struct.pack('<i', 7 + len(payload)) + payload
        for _ in range(4):
            self.sock.sendall(body + crc16(body))
            ack = self.read(4)
            if ack[0] == 0x16 and ack[2:] == crc16(ack[:2]) and ack[1] == 0:
                return
            print('server ack: invalid, sending again')
        raise ConnectionError('the server does not accept the packet')

    def receive(self, timeout=30):
        """Next server packet, acked: (command, payload)."""
        self.sock.settimeout(timeout)
        try:
            while True:
                head = self.read(5)
                packet = head + self.read(struct.unpack('<i', head[1:5])[0] - 5)
                valid = packet[-2:] == crc16(packet[:-2])
                ack = bytes([0x16, 0 if valid else 1])
                self.sock.sendall(ack + crc16(ack))
                if valid:
                    return packet[0], packet[5:-2]
        except socket.timeout:
            raise NoReply()
        finally:
            self.sock.settimeout(30)

    def complete(self):
        self.send(0x10)


def result(payload):
    """OperationResult 0x11: [operation][success][message]."""
    return payload[0], payload[1] != 0, payload[2:].decode('ascii', 'replace')


def parts(data):
    size = max(PART_SIZE, math.ceil(len(data) / 255))
    return [data[i:i + size] for i in range(0, len(data), size)] or [b'']


def run(c, command, args):
    if command == 'list':
        c.send(0x0E, args[0].encode('ascii'))
        _, payload = c.receive()
        entries = [e for e in payload.decode('ascii', 'replace').split('|') if e]
        for e in entries:
            print(('Dir  ' + e[3:]) if e.startswith('Dir') else ('File ' + e[4:]))
        print('%d entries' % len(entries))
    elif command == 'upload':
        with open(args[0], 'rb') as f:
            chunks = parts(f.read())
        path = args[1].encode('ascii')
        for n, chunk in enumerate(chunks, 1):
            head = bytes([len(chunks), n]) + (struct.pack('<i', len(path)) + path if n == 1 else b'')
            c.send(0x01, head + chunk)
        print('uploaded %d bytes in %d parts to %s' % (sum(map(len, chunks)), len(chunks), args[1]))
    elif command == 'download':
        c.send(0x07, args[0].encode('ascii'))
        chunks = {}
        while True:
            cmd, payload = c.receive(timeout=5)
            if cmd == 0x05:
                break
            if payload[1] == 1:
                path_length = struct.unpack('<i', payload[2:6])[0]
                chunks[1] = payload[6 + path_length:]
            else:
                chunks[payload[1]] = payload[2:]
        data = b''.join(chunks[n] for n in sorted(chunks))
        with open(args[1], 'wb') as f:
            f.write(data)
        print('downloaded %d bytes in %d parts to %s' % (len(data), len(chunks), args[1]))
    elif command in ('delete', 'mkdir', 'rename'):
        if command == 'rename':
            old, new = args[0].encode('ascii'), args[1].encode('ascii')
            c.send(0x0A, struct.pack('<h', len(old)) + old + struct.pack('<h', len(new)) + new)
        else:
            c.send(0x08 if command == 'delete' else 0x0C, args[0].encode('ascii'))
        cmd, payload = c.receive()
        print('%s: success=%s' % ({9: 'DeleteFileResponse', 11: 'RenameFileResponse',
                                   13: 'CreateNewDirectoryResponse'}.get(cmd, cmd), payload[0] != 0))
    elif command == 'version':
        c.send(0x14, bytes([21]))
        _, payload = c.receive()
        print('VERSION_NO = %s' % payload[1:].decode('ascii', 'replace'))
    elif command == 'status':
        c.send(0x12)
        _, payload = c.receive()
        print('Velbero.FT.exe %s' % ('running' if result(payload)[1] else 'not running'))
    elif command in ('kill', 'start'):
        c.send(0x02 if command == 'kill' else 0x03, b'Velbero.FT.exe')
        _, payload = c.receive()
        _, success, message = result(payload)
        print('%s: success=%s %s' % (command, success, message))
    elif command == 'upgrade':
        cancel = args[0] == '--cancel'
        files = args[1:] if cancel else args

        def upgrade(sub, payload=b'', wait=True):
            c.send(0x04, bytes([sub]) + payload)
            print('-> %s' % UPGRADE[sub])
            if wait:
                return expect()

        def expect():
            _, payload = c.receive()
            print('<- %s' % UPGRADE.get(payload[0], payload[0]))
            return payload[0]

        upgrade(1, struct.pack('<h', len(files)))
        for name in files:
            with open(name, 'rb') as f:
                data = f.read()
            chunks, base = parts(data), os.path.basename(name).encode('ascii')
            for n, chunk in enumerate(chunks, 1):
                head = bytes([len(chunks), n])
                if n == 1:
                    head += struct.pack('<i', len(data)) + struct.pack('<i', len(base)) + base
                c.send(0x04, bytes([3]) + head + chunk)
            print('-> FileTransfer %s: %d bytes in %d parts' % (base.decode(), len(data), len(chunks)))
        upgrade(6)
        sub = upgrade(10 if cancel else 9)
        while sub not in (14, 15):
            sub = expect()
    c.complete()


def main():
    parser = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    parser.add_argument('--host', default='127.0.0.1')
    parser.add_argument('--port', type=int, default=6661)
    parser.add_argument('command', choices=['list', 'upload', 'download', 'delete', 'rename', 'mkdir', 'version',
                                            'status', 'kill', 'start', 'upgrade'])
    parser.add_argument('args', nargs=argparse.REMAINDER)
    a = parser.parse_args()
    need = {'list': 1, 'upload': 2, 'download': 2, 'delete': 1, 'rename': 2, 'mkdir': 1, 'upgrade': 1}
    if len(a.args) < need.get(a.command, 0):
        parser.error('%s needs %d argument(s)' % (a.command, need[a.command]))
    c = Client(a.host, a.port)
    try:
        run(c, a.command, a.args)
    except NoReply:
        print('no reply from the server after its ack')
        return 1
    return 0


if __name__ == '__main__':
    sys.exit(main())
