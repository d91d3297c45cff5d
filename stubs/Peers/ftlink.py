"""Shared by the stand-in peers of the FT's links (master.py, universal.py, remoteft.py): the CRC
(Velbero.RTComCRC: CRC-16/MODBUS, low byte first), the FTG 0xED commands of
Velbero.FT.Application/src/Commands/Gateway/FTGCommand.cs, the reading frames of
specs/transmitters.txt section 3, and the stream split of Velbero.FT.Modem/src/PacketStream.cs.
Packets travel raw, one after another, on every link."""
import datetime
import struct
import sys
import threading
import time

SERIAL_NO, TIME_REQUEST, CONFIRMATION, MASTER_TIME_REQUEST, STATUS_RESPONSE, CHANGE_WELL = 0, 1, 6, 7, 8, 9
COMMANDS = {0: 'SerialNumber', 1: 'TimeRequest', 2: 'TimeResponse', 3: 'SignalStrengthRequest',
            4: 'EmergencyWellShutdown', 5: 'FieldTransceiverNameReceived', 6: 'ConnectionConfirmation',
            7: 'MasterTimeRequest', 8: 'StatusResponse', 9: 'ChangeActiveWell'}
# name: (header, struct layout of the payload after the envelope: code, address, time, flags)
READINGS = {'cputemp': (117, '<fh'), 'cpuvolt': (118, '<fh'), 'batterysoc': (119, '<fh'),
            'pulsecount': (120, '<Ih'), 'enclosuretemp': (217, '<fh'), 'extbattery': (218, '<fh'),
            'soc': (219, '<fh'), 'solar': (220, '<fh'), 'pressure': (129, '<fhh'),
            'temperature': (130, '<ff'), 'pulseflow': (133, '<II'), 'rssi': (207, '<i')}
# 209-211: calculated parameters (Velbero.FT.Transmitters UpstreamTransmitters.cs), source type and 1-3 doubles
LENGTHS = dict([(h, 16) for h in (117, 118, 119, 120, 217, 218, 219, 220)] + [(h, 18) for h in (129, 130, 133, 141)]
               + [(207, 14), (209, 19), (210, 27), (211, 35)])
EPOCH_TICKS = 621355968000000000  # .NET ticks of 1970-01-01


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes([crc & 0xFF, crc >> 8])


def ftg(command, serial=0, data=b''):
    packet = bytes([0xED, command, 7 + len(data)]) + struct.pack('<h', serial) + data
    return packet + crc16(packet)


def status_response(serial=0):
    """This peer's current UTC time as DateTime.Ticks: what the FT sets its clock from."""
    return ftg(STATUS_RESPONSE, serial, struct.pack('<q', EPOCH_TICKS + int(time.time() * 10 ** 7)))


def reading(spec):
    """name:address:value[:value...] (names in READINGS), stamped now; or hex:<bytes>."""
    parts = spec.split(':')
    if parts[0] == 'hex':
        return bytes.fromhex(parts[1])
    header, layout = READINGS[parts[0]]
    values = [float(v) if c == 'f' else int(v) for c, v in zip(layout[1:], parts[2:] + ['0'] * 3)]
    return struct.pack('<BiIB', header, int(parts[1]), int(time.time()), 0) + struct.pack(layout, *values)


def command(spec):
    """time | alive | well:NAME | serial:N | timerequest:N | status; anything else is a reading."""
    name, _, arg = spec.partition(':')
    if name == 'time':
        return ftg(TIME_REQUEST)
    if name == 'alive':
        return ftg(CONFIRMATION)
    if name == 'well':
        return ftg(CHANGE_WELL, 0, arg.encode('latin-1'))
    if name == 'serial':
        return ftg(SERIAL_NO, int(arg or 0))
    if name == 'timerequest':
        return ftg(MASTER_TIME_REQUEST, int(arg or 0))
    if name == 'status':
        return status_response()
    return reading(spec)


def answer(packet):
    """A serial number is confirmed; a time request (either kind) gets a StatusResponse."""
    if packet[0] == 0xED and len(packet) >= 7 and packet[-2:] == crc16(packet[:-2]):
        if packet[1] == SERIAL_NO:
            return ftg(CONFIRMATION, struct.unpack('<h', packet[3:5])[0])
        if packet[1] in (TIME_REQUEST, MASTER_TIME_REQUEST):
            return status_response()
    return None


def describe(packet):
    h = packet[0]
    if h == 0xED and len(packet) >= 7:
        ok = 'CRC ok' if packet[-2:] == crc16(packet[:-2]) else 'BAD CRC'
        text = 'FTG %s serial %d %s' % (COMMANDS.get(packet[1], packet[1]), struct.unpack('<h', packet[3:5])[0], ok)
        data = packet[5:-2]
        if packet[1] in (2, STATUS_RESPONSE) and len(data) == 8:
            ticks = struct.unpack('<q', data)[0]
            text += ' time %s UTC' % (datetime.datetime(1, 1, 1) + datetime.timedelta(microseconds=ticks // 10))
        elif packet[1] == CHANGE_WELL:
            text += ' well %r' % data.decode('latin-1')
        return text
    if h == 0xCC and len(packet) >= 7:
        ok = 'CRC ok' if packet[-2:] == crc16(packet[:-2]) else 'BAD CRC'
        registers = struct.unpack('>%dH' % (packet[4] // 2), packet[5:5 + packet[4] // 2 * 2])
        return 'MODBUS (204) transmitter %d function %d registers %s %s' % (
            struct.unpack('>H', packet[1:3])[0], packet[3], list(registers), ok)
    if h in (209, 210, 211) and len(packet) == LENGTHS[h]:
        _, address, secs, flags, source = struct.unpack('<BiIBB', packet[:11])
        values = struct.unpack('<%dd' % (h - 208), packet[11:])
        return 'calculated (%d) source %d type %d time %s flags %d values %s' % (
            h, address, source, datetime.datetime.utcfromtimestamp(secs), flags, list(values))
    for name, (header, layout) in READINGS.items():
        if header == h and len(packet) == LENGTHS[h]:
            _, address, secs, flags = struct.unpack('<BiIB', packet[:10])
            values = struct.unpack(layout, packet[10:])
            return 'reading %s (%d) address %d time %s flags %d values %s' % (
                name, h, address, datetime.datetime.utcfromtimestamp(secs), flags, list(values))
    return 'packet type %d: %s' % (h, packet.hex())


class Splitter:
    """Cuts a byte stream into packets by header (keep_unknown: the rest is one packet, as on TCP)."""

    def __init__(self, keep_unknown=False):
        self.buffer = b''
        self.keep_unknown = keep_unknown

    def add(self, data):
        self.buffer += data
        packets = []
        while self.buffer:
            b = self.buffer
            if b[0] in (0xED, 0xEC):
                if len(b) < 3:
                    break
                n = b[2] if b[0] == 0xED else struct.unpack('<h', b[1:3])[0]
                n = n if n >= (7 if b[0] == 0xED else 6) else -1
            elif b[0] == 0xCC:
                if len(b) < 5:
                    break
                n = b[4] + 7
            else:
                n = LENGTHS.get(b[0], -1)
            if n < 0:
                if not self.keep_unknown:
                    self.buffer = b[1:]
                    continue
                n = len(b)
            if len(b) < n:
                break
            packets.append(b[:n])
            self.buffer = b[n:]
        return packets


def log(text):
    print('%s %s' % (datetime.datetime.utcnow().strftime('%H:%M:%S'), text), flush=True)


def serve(read, write, splitter, on_packet=None):
    """Reads until the link ends: prints each packet and sends the answer it calls for."""
    while True:
        data = read()
        if not data:
            return
        for packet in splitter.add(data):
            log('received ' + describe(packet))
            reply = answer(packet)
            if reply:
                write(reply)
                log('sent     ' + describe(reply))
            if on_packet:
                on_packet(packet)


def send_lines(write):
    """Sends each line typed on stdin (words as for command())."""
    for line in sys.stdin:
        for word in line.split():
            try:
                packet = command(word)
            except Exception as e:
                log('cannot make a packet of %r: %s' % (word, e))
                continue
            try:
                write(packet)
                log('sent     ' + describe(packet))
            except Exception as e:
                log('not sent: %s' % e)


def open_serial(path, baud):
    import serial
    port = serial.Serial(path, baud, timeout=0.2)
    lock = threading.Lock()

    def read():
        while True:
            data = port.read(256)
            if data:
                return data

    def write(packet):
        with lock:
            port.write(packet)
    return read, write
