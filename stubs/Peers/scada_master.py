#!/usr/bin/python3
# Stand-in for the SCADA ("PSR") MODBUS RTU master that reads the FT's slave registers (job F7):
# Debian's pymodbus client on the FT's serial port. Each round reads holding registers 40001-40003
# and input registers 30001-30002 (the shipped maps: pressure 1001, temperature 1002) and one
# undefined register, 40101, which must get exception 2 (Illegal_Data_Address).
# Usage: scada_master.py PORT [ROUNDS [SECONDS]]     e.g. scada_master.py COM5.peer 3 4
import sys, time
from pymodbus.client import ModbusSerialClient

port = sys.argv[1]
rounds = int(sys.argv[2]) if len(sys.argv) > 2 else 1
pause = float(sys.argv[3]) if len(sys.argv) > 3 else 4
client = ModbusSerialClient(port=port, baudrate=9600, timeout=1)
client.connect()
for i in range(rounds):
    for name, read, address, count in (("holding 40001", client.read_holding_registers, 0, 3),
                                       ("input 30001", client.read_input_registers, 0, 2),
                                       ("holding 40101", client.read_holding_registers, 100, 1)):
        r = read(address, count, slave=1)
        if r.isError():
            print(name, "error:", r, flush=True)
        else:
            print(name, [v - 65536 if v > 32767 else v for v in r.registers], flush=True)
    time.sleep(pause)
client.close()
