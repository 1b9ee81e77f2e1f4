#!/usr/bin/env python3
"""Stand-ins for the DCU's serial devices, which cannot be had here; one device a process, on a
pty linked at the port name that this machine's settings file for it gives.

  weather PORT   AIRMAR 200WX: every second $WIMDA from --pressure (inHg) --temperature --humidity
                 --wind-direction --wind-speed (knots), $GPGGA with --altitude and $GPRMC at --lat/--lon
  gas PORT       gas-pressure sensor, Modbus RTU --id: register 0 = --pressure (bar) * 1000
  th PORT        temperature/humidity sensor, Modbus RTU --id: register 0 = --humidity * 10,
                 register 1 = --temperature * 10 (signed)
  meter PORT     DL/T 645 power meter --number: its energy reading --energy (kWh)
  lem PORT       laser-energy monitor: its count --count for each 7F 03 request
Modbus and DL/T 645 requests with a wrong address or checksum get no answer, as on the wire.
"""
import argparse
import os
import sys
import time

from ptyport import open_port, read_exact


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes([crc & 0xFF, crc >> 8])


def nmea(body):
    checksum = 0
    for c in body.encode('ascii'):
        checksum ^= c
    return ('$%s*%02X\r\n' % (body, checksum)).encode('ascii')


def weather(fd, a):
    def coordinate(value, width):
        degrees = int(abs(value))
        return '%0*d%07.4f' % (width, degrees, (abs(value) - degrees) * 60)
    lat, lon = coordinate(a.lat, 2), coordinate(a.lon, 3)
    ns, ew = ('N' if a.lat >= 0 else 'S'), ('E' if a.lon >= 0 else 'W')
    while True:
        now = time.strftime('%H%M%S.00', time.gmtime())
        os.write(fd, nmea('WIMDA,%.2f,I,%.4f,B,%.1f,C,,C,%.1f,,,C,%.1f,T,,M,%.1f,N,%.1f,M' % (
            a.pressure, a.pressure * 0.03386388, a.temperature, a.humidity,
            a.wind_direction, a.wind_speed, a.wind_speed * 0.514444)))
        os.write(fd, nmea('GPGGA,%s,%s,%s,%s,%s,1,08,1.0,%.1f,M,,M,,' % (now, lat, ns, lon, ew, a.altitude)))
        os.write(fd, nmea('GPRMC,%s,A,%s,%s,%s,%s,0.0,0.0,%s,,,A' % (now, lat, ns, lon, ew, time.strftime('%d%m%y', time.gmtime()))))
        time.sleep(1)


def modbus(fd, a, registers):
    while True:
        request = read_exact(fd, 8)
        start, count = int.from_bytes(request[2:4], 'big'), int.from_bytes(request[4:6], 'big')
        if request[0] != a.id or request[1] != 0x03 or crc16(request[:6]) != request[6:]:
            print('modbus: no answer to %s' % request.hex(' '), file=sys.stderr, flush=True)
            continue
        data = b''.join(((registers[i] if i < len(registers) else 0) & 0xFFFF).to_bytes(2, 'big')
                        for i in range(start, start + count))
        reply = bytes([a.id, 0x03, len(data)]) + data
        os.write(fd, reply + crc16(reply))


def meter(fd, a):
    address = bytes(int(a.number[i:i + 2], 16) for i in range(10, -1, -2))  # reversed BCD
    while True:
        if read_exact(fd, 1) != b'\x68':
            continue  # FE wake-up bytes
        frame = b'\x68' + read_exact(fd, 9)
        frame += read_exact(fd, frame[9] + 2)
        if frame[1:7] != address or frame[7] != 0x68 or sum(frame[:-2]) & 0xFF != frame[-2] or frame[-1] != 0x16:
            print('meter: no answer to %s' % frame.hex(' '), file=sys.stderr, flush=True)
            continue
        bcd = bytes(int(('%08d' % round(a.energy * 100))[i:i + 2], 16) for i in range(6, -1, -2))
        body = b'\x68' + address + b'\x68\x91\x08' + frame[10:14] + bytes((b + 0x33) & 0xFF for b in bcd)
        os.write(fd, b'\xfe' * 4 + body + bytes([sum(body) & 0xFF, 0x16]))


def lem(fd, a):
    while True:
        if read_exact(fd, 2) == b'\x7f\x03':
            os.write(fd, bytes([0x7F, 0x03, 0x02, a.count >> 8 & 0xFF, a.count & 0xFF]))


parser = argparse.ArgumentParser()
parser.add_argument('device', choices=['weather', 'gas', 'th', 'meter', 'lem'])
parser.add_argument('port')
parser.add_argument('--id', type=int, default=1)
parser.add_argument('--pressure', type=float, default=1.0)
parser.add_argument('--temperature', type=float, default=20.0)
parser.add_argument('--humidity', type=float, default=50.0)
parser.add_argument('--wind-direction', type=float, default=0.0)
parser.add_argument('--wind-speed', type=float, default=0.0)
parser.add_argument('--lat', type=float, default=0.0)
parser.add_argument('--lon', type=float, default=0.0)
parser.add_argument('--altitude', type=float, default=0.0)
parser.add_argument('--number', default='000000000001')
parser.add_argument('--energy', type=float, default=0.0)
parser.add_argument('--count', type=int, default=0)
args = parser.parse_args()

master = open_port(args.port)
print('%s on %s' % (args.device, args.port), flush=True)
if args.device == 'weather':
    weather(master, args)
elif args.device == 'gas':
    modbus(master, args, [round(args.pressure * 1000)])
elif args.device == 'th':
    modbus(master, args, [round(args.humidity * 10), round(args.temperature * 10)])
elif args.device == 'meter':
    meter(master, args)
else:
    lem(master, args)
