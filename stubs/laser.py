#!/usr/bin/env python3
"""Stand-in for the Q-smart laser's TCP command port; the laser itself cannot be had here.

Each command is an ASCII line ending CRLF; the answer is zero or more lines `NAME = value`,
then OK, or ERROR for a command it does not know or that its state refuses.
State: idle 0; RUN (from idle) 3; QSW 1 (from 3 or 8) 7, ready; QSW 0 8; STOP 0.
APM 2 makes APMW read 2, then 10 after --apm-seconds; APM 10 makes it 0.
Temperatures, shot counts and PD4W are the values given on the command line.
Each command that changes the state is printed with the state it leaves.
"""
import argparse
import socketserver
import threading
import time

parser = argparse.ArgumentParser()
parser.add_argument('--port', type=int, default=10001)
parser.add_argument('--water', type=float, default=25.0, help='CGTEMP, cooling water temperature')
parser.add_argument('--crystal', type=float, default=30.0, help='TEMP4W, crystal temperature')
parser.add_argument('--sshot', type=int, default=0, help='SSHOT, system shot count')
parser.add_argument('--ushot', type=int, default=0, help='USHOT, user shot count')
parser.add_argument('--pd4w', type=int, default=0, help='PD4W, measured energy')
parser.add_argument('--apm-seconds', type=float, default=3.0)
args = parser.parse_args()

laser = {'STATE': 0, 'QSW': 0, 'APMW': 0}
apm_done_at = [None]
lock = threading.Lock()
ACCEPTED = ('TRIG II', 'QSPAR1 0', 'QSPAR2 1', 'QSPAR3 1')


def answer(cmd):
    """The data lines for a command, or None for ERROR."""
    if apm_done_at[0] is not None and time.time() >= apm_done_at[0]:
        laser['APMW'], apm_done_at[0] = 10, None
    if cmd in laser:
        return ['%s = %d' % (cmd, laser[cmd])]
    readings = {'CGTEMP': '%.2f' % args.water, 'TEMP4W': '%.2f' % args.crystal,
                'SSHOT': args.sshot, 'USHOT': args.ushot, 'PD4W': args.pd4w}
    if cmd in readings:
        return ['%s = %s' % (cmd, readings[cmd])]
    state = laser['STATE']
    if cmd == 'RUN' and state == 0:
        laser['STATE'] = 3
    elif cmd == 'QSW 1' and state in (3, 8):
        laser['STATE'], laser['QSW'] = 7, 1
    elif cmd == 'QSW 0':
        laser['STATE'], laser['QSW'] = 8, 0
    elif cmd == 'STOP':
        laser['STATE'], laser['QSW'] = 0, 0
    elif cmd == 'APM 2':
        laser['APMW'], apm_done_at[0] = 2, time.time() + args.apm_seconds
    elif cmd == 'APM 10':
        laser['APMW'] = 0
    elif cmd not in ACCEPTED:
        return None
    print('%s -> STATE %d, QSW %d, APMW %d' % (cmd, laser['STATE'], laser['QSW'], laser['APMW']), flush=True)
    return []


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            with lock:
                lines = answer(line.decode('ascii').strip())
            reply = ['ERROR'] if lines is None else lines + ['OK']
            self.wfile.write(''.join(l + '\r\n' for l in reply).encode('ascii'))


socketserver.ThreadingTCPServer.allow_reuse_address = True
server = socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Handler)
server.daemon_threads = True
print('laser listening on 127.0.0.1:%d' % args.port, flush=True)
server.serve_forever()
