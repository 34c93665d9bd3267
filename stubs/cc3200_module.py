#!/usr/bin/env python3
"""Stand-in for the CC3200 Wi-Fi module: its ROM bootloader's serial protocol on a pseudo-terminal.

Usage: cc3200_module.py LINK FOLDER
LINK becomes a symlink to the pty that the program opens as its port; files written to the
module land under FOLDER by their device path (FOLDER/cert/ca.pem ...). It answers a break with
the ACK, ACKs every good frame, and answers as a CC3200 (chip type 0x10, bootloader 0.4.1.2).
A break only reaches a pty through stubs/ptyshim.so, preloaded in the program.
"""
import os
import select
import sys
import tty

ACK = b"\x00\xcc"
SUCCESS, UNKNOWN_COMMAND, INVALID_ADDRESS, FLASH_FAILURE = 0x40, 0x41, 0x43, 0x44
BLOCK_SIZES = [256, 1024, 4096, 16384, 65536]


class Module:
    def __init__(self, fd, folder):
        self.fd = fd
        self.folder = folder
        self.switched = False
        self.status = SUCCESS
        self.name = None
        self.capacity = 0
        self.data = bytearray()

    def read(self, count, timeout=None):
        data = b""
        while len(data) < count:
            if not select.select([self.fd], [], [], timeout)[0]:
                return None
            data += os.read(self.fd, count - len(data))
        return data

    def reply(self, data):
        os.write(self.fd, (len(data) + 2).to_bytes(2, "big") + bytes([sum(data) & 0xFF]) + data)
        if self.read(2, 2) != ACK:
            print("no ACK from the host", file=sys.stderr)

    def serve(self):
        while True:
            first = self.read(1)
            # A break: a lone 0x00 and then silence.
            rest = self.read(1, 0.05)
            if rest is None:
                if first == b"\x00":
                    os.write(self.fd, ACK)
                continue
            length = int.from_bytes(first + rest, "big")
            header = self.read(1, 1)
            payload = self.read(length - 2, 1) if header and length > 2 else None
            if payload is None or sum(payload) & 0xFF != header[0]:
                print("bad frame", file=sys.stderr)
                continue
            os.write(self.fd, ACK)
            self.command(payload[0], payload[1:])

    def command(self, opcode, data):
        if opcode == 0x2F:
            version = bytearray(28)
            version[0:4] = b"\x00\x04\x01\x02"
            version[16] = 0x10
            self.reply(bytes(version))
        elif opcode == 0x23:
            self.reply(bytes([self.status]))
        elif opcode == 0x33:
            self.switched = True
            self.status = SUCCESS
        elif not self.switched:
            # File commands are the network processor's; the application processor knows none.
            self.status = UNKNOWN_COMMAND
        elif opcode == 0x2E:
            path = self.path(data[4:].split(b"\x00")[0])
            self.status = FLASH_FAILURE
            if os.path.exists(path):
                os.remove(path)
                self.status = SUCCESS
        elif opcode == 0x21:
            flags = int.from_bytes(data[0:4], "big")
            self.name = data[8:].split(b"\x00")[0]
            self.capacity = (flags & 0xFF) * BLOCK_SIZES[(flags >> 8) & 0x0F]
            self.data = bytearray()
            self.status = SUCCESS
            os.write(self.fd, os.urandom(4))
        elif opcode == 0x24:
            offset = int.from_bytes(data[0:4], "big")
            chunk = data[4:]
            self.status = INVALID_ADDRESS
            if self.name is not None and offset + len(chunk) <= self.capacity:
                self.data[offset:offset + len(chunk)] = chunk
                self.status = SUCCESS
        elif opcode == 0x22:
            self.status = FLASH_FAILURE
            if self.name is not None and data[63:319] == b"\x46" * 256:
                path = self.path(self.name)
                os.makedirs(os.path.dirname(path), exist_ok=True)
                with open(path, "wb") as file:
                    file.write(self.data)
                self.name = None
                self.status = SUCCESS
        else:
            self.status = UNKNOWN_COMMAND

    def path(self, name):
        return os.path.join(self.folder, name.decode("ascii").lstrip("/"))


def main():
    link, folder = sys.argv[1], sys.argv[2]
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    # The slave stays open here too, so the module outlives each connection of the program.
    Module(master, folder).serve()


if __name__ == "__main__":
    main()
