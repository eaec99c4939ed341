#!/usr/bin/env python3
"""Desktop side of the DeviceAgentTransport stand-in, for trying the Compact Framework runtime.

Connects to the runtime's two services on 127.0.0.1 (request service at BASE, observe service at
BASE + 1, the order the runtime acknowledges them in), sends each command given as a packet
holding one string, and prints each message that comes back on the observe service, reassembled
from its Int32 total length and its byte-array chunks. Packets are framed as DeviceAgentTransport.c
documents.

usage: desktop.py [--port BASE] [--seconds N] command...   (takesnapshot, clearcounters, shutdown, ...)
"""
import argparse
import select
import socket
import struct
import time

INT32, BYTES, STRING = 2, 5, 6


def connect(port, deadline):
    while True:
        try:
            return socket.create_connection(("127.0.0.1", port))
        except OSError:
            if time.time() > deadline:
                raise
            time.sleep(0.2)


def read_exact(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise EOFError
        data += chunk
    return data


def elements(body):
    at = 0
    while at < len(body):
        kind = body[at]
        if kind == INT32:
            yield kind, struct.unpack_from("<i", body, at + 1)[0]
            at += 5
        else:
            size = struct.unpack_from("<i", body, at + 1)[0]
            yield kind, body[at + 5:at + 5 + size]
            at += 5 + size


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=4530)
    parser.add_argument("--seconds", type=float, default=5)
    parser.add_argument("commands", nargs="*")
    args = parser.parse_args()
    deadline = time.time() + args.seconds
    request = connect(args.port, deadline + 30)
    observe = connect(args.port + 1, deadline + 30)
    for command in args.commands:
        text = command.encode("utf-16-le")
        body = struct.pack("<Bi", STRING, len(text)) + text
        request.sendall(struct.pack("<i", len(body)) + body)
    expected, message = None, b""
    while time.time() < deadline:
        if not select.select([observe], [], [], 0.2)[0]:
            continue
        try:
            length = struct.unpack("<i", read_exact(observe, 4))[0]
            body = read_exact(observe, length)
        except EOFError:
            break
        for kind, value in elements(body):
            if kind == INT32:
                expected, message = value, b""
            elif kind == BYTES:
                message += value
        if expected is not None and len(message) >= expected:
            print(message.decode("utf-8"), flush=True)
            expected = None
    request.close()
    observe.close()


if __name__ == "__main__":
    main()
