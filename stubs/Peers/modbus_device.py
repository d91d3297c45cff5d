#!/usr/bin/python3
# Stand-in for an external MODBUS RTU slave device that the FT's MODBUS master polls (job F8), e.g. a
# meter on the FT's serial port: Debian's pymodbus serial server, slave 1, holding registers 0-15.
# The values change every few seconds, as a live instrument's would: register i holds
# 100 * (i + 1) + n, where n counts the updates.
# Usage: modbus_device.py PORT [SECONDS]      e.g. modbus_device.py COM5.peer 5
import sys, threading, time
from pymodbus.datastore import ModbusSequentialDataBlock, ModbusSlaveContext, ModbusServerContext
from pymodbus.server import StartSerialServer
from pymodbus.transaction import ModbusRtuFramer

port = sys.argv[1]
period = float(sys.argv[2]) if len(sys.argv) > 2 else 5
slave = ModbusSlaveContext(hr=ModbusSequentialDataBlock(0, [0] * 16), zero_mode=True)


def update():
    n = 0
    while True:
        values = [100 * (i + 1) + n for i in range(16)]
        slave.setValues(3, 0, values)
        print("device registers", values[:8], flush=True)
        n += 1
        time.sleep(period)


threading.Thread(target=update, daemon=True).start()
StartSerialServer(context=ModbusServerContext(slaves=slave, single=True), framer=ModbusRtuFramer, port=port, baudrate=9600)
