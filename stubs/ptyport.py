"""The device end of a serial port for the stand-ins: a pseudo-terminal whose slave is linked
at the port name that this machine's settings files give the program."""
import os
import pty
import tty


def open_port(link):
    """Opens a raw pty, links its slave at link and returns the master's file descriptor."""
    master, slave = pty.openpty()
    tty.setraw(master)
    tty.setraw(slave)  # kept open: the program may close and reopen its end
    os.makedirs(os.path.dirname(link), exist_ok=True)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    return master


def read_exact(fd, count):
    data = b''
    while len(data) < count:
        data += os.read(fd, count - len(data))
    return data
