#!/usr/bin/env bash
# Starts the DCU program here with every stand-in; Enter stops the program, then the stand-ins.
set -e
cd "$(dirname "$0")/.."
bash stubs/setup.sh
out=src/bin/Debug/net48
run=/tmp/velnonia-dcu
mkdir -p "$run"
cp stubs/settings/* "$out"/

pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
standin() {
    local name=$1; shift
    python3 -u "$@" > >(sed -u "s/^/[$name] /") 2>&1 &
    pids+=($!)
}
standin weather stubs/serial_devices.py weather "$run/ws5" --pressure 29.92 --temperature 21.5 --humidity 45 \
    --wind-direction 270 --wind-speed 8 --lat 31.5 --lon 120.25 --altitude 35
standin gas stubs/serial_devices.py gas "$run/gas" --pressure 1.25
standin th stubs/serial_devices.py th "$run/th" --humidity 38.5 --temperature 26.5
standin meter stubs/serial_devices.py meter "$run/meter" --number 000000000001 --energy 163.01
standin lem stubs/serial_devices.py lem "$run/lem" --count 1234
standin lcd stubs/lcd.py "$run/lcd-left" --image "$run/lcd-left.pbm"
standin laser stubs/laser.py --water 22.5 --crystal 30.25 --sshot 1200000 --ushot 3600 --pd4w 95
standin sqlserver stubs/sqlserver.py --port 1433
for port in ws5 gas th meter lem lcd-left; do
    until [ -e "$run/$port" ]; do sleep 0.2; done
done
sleep 1

cd "$out"
LD_PRELOAD="$OLDPWD/stubs/bin/ptyioctl.so" mono VELNONIA.OzDCU.exe
