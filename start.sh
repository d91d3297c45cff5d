#!/usr/bin/env bash
# Starts a program as the board runs it, with the stand-ins of stubs/ for its hardware and peers:
#   ./start.sh ft        Velbero.FT.exe, the field transceiver firmware
#   ./start.sh manager   Velbero.FT.Manager.exe, the FT Configuration Server
# The card image StorageCard/ is copied to "/Storage Card/" (files already there are kept), the
# firmware to "/Storage Card/Startup/". Both run in run/, which holds the serial ports (socat pty
# pairs COMn <-> COMn.peer), the board stand-in's board/ folder and the peers' logs (run/*.log).
set -eu
top=$(cd "$(dirname "$0")" && pwd)
[ -f "$top/bin/Velbero.FT.exe" ] || dotnet build "$top/Velbero.slnx"
mkdir -p "/Storage Card/Startup" "$top/run/board"
cp -rn "$top/StorageCard/." "/Storage Card/"
cp -r --remove-destination "$top/bin/." "/Storage Card/Startup/"
cd "$top/run"
[ -f board/adc.txt ] || printf '1=3.0\n2=2.5\n3=2.56\n4=0.75\n' > board/adc.txt
export MONO_IOMAP=all LD_PRELOAD="$top/bin/libptyshim.so"
peers=()
trap 'kill ${peers[@]+"${peers[@]}"} 2>/dev/null || true' EXIT
setting() { sed -n "s/^$1 *= *//p" "/Storage Card/Velbero/contrlparam.txt" | tr -d '\r'; }
port() { socat pty,raw,echo=0,link=COM$1 pty,raw,echo=0,link=COM$1.peer & peers+=($!); sleep 0.5; }
peer() { local log=$1; shift; /usr/bin/python3 -u "$top/stubs/Peers/$@" > "$log.log" 2>&1 & peers+=($!); }
if [ "${1:-}" = ft ]; then
	ld=$(setting LD_MODEM_COMPORT)
	if [ "$(setting RTCOM_UNIVERSAL)" = true ]; then
		port 1; peer universal universal.py COM1.peer --every 30 pressure:1001:152.5:410:3650 temperature:1002:21.5:22 pressure:1001:60:380:3640 pressure:1003:75:400:3600
	fi
	if [ "$(setting TRANSMIT_MODEM_TYPE)" != NONE ]; then
		port "$ld"; peer master master.py "COM$ld.peer" --delay 20 time alive well:WELL-2
	elif [ "$(setting RECEIVE_MODEM_TYPE)" != NONE ]; then
		port "$ld"; peer remoteft remoteft.py "COM$ld.peer" --every 30 pressure:2001:88:300:3600
	fi
	[ "$(setting ETHERNET_GATEWAY)" = true ] && peer gateway master.py --tcp "$(setting SERVER_PORT)" --delay 20 time alive
	case "$(setting MODBUS_MODE)" in
		SLAVE) port 5; peer scada scada_master.py COM5.peer 1000 10;;
		MASTER) port 5; peer device modbus_device.py COM5.peer 5;;
	esac
	if [ "$(setting HAS_MT_ANALOG_OUTPUT)" = true ]; then
		port "$(setting STACKDAQ_COMPORT)"; peer stackdaq stackdaq.py "COM$(setting STACKDAQ_COMPORT).peer"
	fi
	program=Velbero.FT.exe
elif [ "${1:-}" = manager ]; then
	program=Velbero.FT.Manager.exe
else
	sed -n '2,3s/^# //p' "$0"; exit 2
fi
if [ -n "${DISPLAY:-}" ]; then
	mono "/Storage Card/Startup/$program"
else
	xvfb-run -a -s "-screen 0 1024x768x24" mono "/Storage Card/Startup/$program"
fi
