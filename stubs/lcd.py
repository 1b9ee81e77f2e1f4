#!/usr/bin/env python3
"""Stand-in for the left serial graphic LCD panel; the panel cannot be had here.

It decodes the DCU's command stream on a pty (X clear, P off, Q on, Z text, ] image, ` dot,
a line, b frame, c filled rectangle, d circle) into a frame buffer and, after each command,
writes the screen to a PBM image (blank while the panel is off).
"""
import argparse
import os
import sys

from ptyport import open_port, read_exact

WIDTH, HEIGHT = 256, 136

parser = argparse.ArgumentParser()
parser.add_argument('port', help='path of the port link that LCDDeviceLeft.settings names')
parser.add_argument('--image', default='lcd-left.pbm')
args = parser.parse_args()

screen = [[0] * WIDTH for _ in range(HEIGHT)]
panel_on = [False]


def dot(x, y, on):
    if 0 <= x < WIDTH and 0 <= y < HEIGHT:
        screen[y][x] = on


def bitmap(x, y, h, w, data, invert=0):
    """h rows of ceil(w/8) bytes, leftmost pixel in the high bit."""
    stride = (w + 7) // 8
    for row in range(h):
        for col in range(w):
            bit = (data[row * stride + col // 8] >> (7 - col % 8)) & 1
            dot(x + col, y + row, bit ^ invert)


def line(x1, y1, x2, y2, on):
    dx, dy = abs(x2 - x1), -abs(y2 - y1)
    sx, sy = (1 if x2 >= x1 else -1), (1 if y2 >= y1 else -1)
    err = dx + dy
    while True:
        dot(x1, y1, on)
        if (x1, y1) == (x2, y2):
            return
        if 2 * err >= dy:
            err, x1 = err + dy, x1 + sx
        if 2 * err <= dx:
            err, y1 = err + dx, y1 + sy


def circle(cx, cy, r, fill, on):
    for y in range(-r, r + 1):
        for x in range(-r, r + 1):
            d = x * x + y * y
            if d <= r * r + r and (fill or d >= r * r - r):
                dot(cx + x, cy + y, on)


def command(fd, code):
    def take(n):
        return read_exact(fd, n)
    if code == 'X':
        for row in screen:
            row[:] = [0] * WIDTH
    elif code in 'PQ':
        panel_on[0] = code == 'Q'
    elif code == 'Z':
        y, x, h, w, n, highlight = take(6)
        for i in range(n):
            bitmap(x + i * w, y, h, w, take((w + 7) // 8 * h), highlight)
    elif code == ']':
        y, x, h, w = take(4)
        bitmap(x, y, h, w, take((w + 7) // 8 * h))
    elif code == '`':
        y, x, on = take(3)
        dot(x, y, on)
    elif code in 'abc':
        y1, x1, y2, x2, on = take(5)
        if code == 'a':
            line(x1, y1, x2, y2, on)
        elif code == 'b':
            for xa, ya, xb, yb in ((x1, y1, x2, y1), (x2, y1, x2, y2), (x1, y2, x2, y2), (x1, y1, x1, y2)):
                line(xa, ya, xb, yb, on)
        else:
            for y in range(y1, y2 + 1):
                line(x1, y, x2, y, on)
    elif code == 'd':
        y, x, r, fill, on = take(5)
        circle(x, y, r, fill, on)
    else:
        print('lcd: unknown command byte 0x%02x' % ord(code), file=sys.stderr, flush=True)
        return
    write_image()


def write_image():
    rows = []
    for row in screen:
        bits = row if panel_on[0] else [0] * WIDTH
        rows.append(bytes(int(''.join(map(str, bits[i:i + 8])), 2) for i in range(0, WIDTH, 8)))
    with open(args.image + '.tmp', 'wb') as f:
        f.write(b'P4\n%d %d\n' % (WIDTH, HEIGHT) + b''.join(rows))
    os.replace(args.image + '.tmp', args.image)


master = open_port(args.port)
print('LCD on %s, screen in %s' % (args.port, args.image), flush=True)
write_image()
while True:
    command(master, chr(read_exact(master, 1)[0]))
