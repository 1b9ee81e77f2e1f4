#!/usr/bin/env python3
"""Stand-in for the SQL Server that holds VELNONIA_OZ; SQL Server cannot be had here.

It speaks as much TDS as Mono's SqlClient uses for LINQ to SQL's SubmitChanges: pre-login,
login, begin/commit/rollback and the sp_executesql RPC of an INSERT. The tables and columns it
knows are read from the schema script (src/VELNONIA_OZ.sql); an INSERT into any other table or
column is refused with a TDS error. Each row it takes is printed as `table: column = value, ...`.
"""
import argparse
import datetime
import os
import re
import socket
import socketserver
import struct

parser = argparse.ArgumentParser()
parser.add_argument('--port', type=int, default=1433)
parser.add_argument('--schema', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'VELNONIA_OZ.sql'))
args = parser.parse_args()

with open(args.schema) as f:
    SCHEMA = {table: re.findall(r'^\s*\[(\w+)\]', body, re.M)
              for table, body in re.findall(r'CREATE TABLE \[dbo\]\.\[(\w+)\] \((.*?)\n\)', f.read(), re.S)}


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(status=0, rows=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, rows)


def error(number, message):
    body = (struct.pack('<iBB', number, 1, 16) + struct.pack('<H', len(message)) + message.encode('utf-16-le')
            + b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<i', 1))
    return b'\xaa' + struct.pack('<H', len(body)) + body + done(0x02)


def prelogin():
    options = [(0x00, bytes([15, 0, 0x07, 0xd0, 0, 0])), (0x01, b'\x02'), (0x02, b'\x00'), (0x03, b''), (0x04, b'\x00')]
    offset, table, data = len(options) * 5 + 1, b'', b''
    for token, value in options:
        table += struct.pack('>BHH', token, offset + len(data), len(value))
        data += value
    return table + b'\xff' + data


def login():
    loginack = b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver.py') + b'\x0f\x00\x07\xd0'
    return (envchange(1, b_varchar('VELNONIA_OZ'), b_varchar('master'))
            + envchange(4, b_varchar('4096'), b_varchar('4096'))
            + envchange(7, b'\x05\x09\x04\xd0\x00\x34', b'\x00')
            + b'\xad' + struct.pack('<H', len(loginack)) + loginack + done())


def transaction(payload, descriptor):
    request = struct.unpack_from('<H', payload, struct.unpack_from('<I', payload)[0])[0]
    if request == 5:  # begin
        return envchange(8, b'\x08' + descriptor, b'\x00') + done()
    return envchange(9 if request == 7 else 10, b'\x00', b'\x08' + descriptor) + done()


def read_value(data, pos):
    """One RPC parameter value (TYPE_INFO then data) from pos: (value, next pos)."""
    kind = data[pos]
    if kind == 0xe7:  # NVARCHAR: max length, collation, length, UTF-16 text
        size = struct.unpack_from('<H', data, pos + 8)[0]
        return data[pos + 10:pos + 10 + size].decode('utf-16-le'), pos + 10 + size
    size = data[pos + 2]
    raw = data[pos + 3:pos + 3 + size]
    if size == 0:
        value = None
    elif kind == 0x6f:  # DATETIMN: days since 1900-01-01, 1/300 s since midnight
        days, ticks = struct.unpack('<iI', raw)
        value = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
    elif kind == 0x6d:  # FLTN
        value = struct.unpack('<d' if size == 8 else '<f', raw)[0]
    elif kind == 0x26:  # INTN
        value = int.from_bytes(raw, 'little', signed=True)
    else:
        raise ValueError('type 0x%02x' % kind)
    return value, pos + 3 + size


def rpc(payload):
    pos = struct.unpack_from('<I', payload)[0] + 2 + 2 + 2  # ALL_HEADERS, FF FF, procedure id, flags
    params = []
    while pos < len(payload):
        name_length = payload[pos]
        name = payload[pos + 1:pos + 1 + 2 * name_length].decode('utf-16-le')
        value, pos = read_value(payload, pos + 1 + 2 * name_length + 1)
        params.append((name, value))
    match = re.match(r'INSERT INTO \[dbo\]\.\[(\w+)\]\((.*?)\)\s*VALUES \((.*?)\)', params[0][1], re.S)
    if not match:
        return error(102, 'Only INSERT is served here.')
    table, columns, names = match.group(1), re.findall(r'\[(\w+)\]', match.group(2)), re.findall(r'@\w+', match.group(3))
    if table not in SCHEMA:
        return error(208, "Invalid object name 'dbo.%s'." % table)
    for column in columns:
        if column not in SCHEMA[table]:
            return error(207, "Invalid column name '%s'." % column)
    values = dict(params[2:])
    print('%s: %s' % (table, ', '.join('%s = %s' % (c, values[n]) for c, n in zip(columns, names))), flush=True)
    return done(0x10, 1)


class Handler(socketserver.BaseRequestHandler):
    def message(self):
        payload, kind = b'', None
        while True:
            header = self.request.recv(8, socket.MSG_WAITALL)
            if len(header) < 8:
                return None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            payload += self.request.recv(length - 8, socket.MSG_WAITALL) if length > 8 else b''
            if status & 1:
                return kind, payload

    def handle(self):
        descriptor = os.urandom(8)
        while True:
            kind, payload = self.message()
            if kind is None:
                return
            if kind == 0x12:
                reply = prelogin()
            elif kind == 0x10:
                reply = login()
            elif kind == 0x0e:
                reply = transaction(payload, descriptor)
            elif kind == 0x03:
                reply = rpc(payload)
            else:
                reply = done()
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 0x01, len(reply) + 8, 0, 1, 0) + reply)


socketserver.ThreadingTCPServer.allow_reuse_address = True
server = socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Handler)
server.daemon_threads = True
print('SQL Server stand-in listening on 127.0.0.1:%d, tables %s' % (args.port, ', '.join(SCHEMA)), flush=True)
server.serve_forever()
