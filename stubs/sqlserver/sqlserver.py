#!/usr/bin/env python3
# Plain stand-in for the SQL Server that holds SharePoint's databases (not part of the product; see
# README). 015's SystemStatus only opens connections to it to see whether it is up. This answers the
# SQL Browser's instance lookup (UDP 1434) with the instance's TCP port and accepts connections there,
# but speaks no TDS: each connection is closed at once, so the probe reports the databases offline
# without waiting for its timeout.
import socket
import threading

PORT = 1433


def browser():
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("127.0.0.1", 1434))
    while True:
        request, peer = sock.recvfrom(1024)
        instance = request[1:].split(b"\0")[0].decode(errors="replace") or "MSSQLSERVER"
        body = f"ServerName;{socket.gethostname()};InstanceName;{instance};IsClustered;No;tcp;{PORT};;".encode()
        sock.sendto(bytes([5]) + len(body).to_bytes(2, "little") + body, peer)


def server():
    sock = socket.socket()
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    sock.bind(("127.0.0.1", PORT))
    sock.listen(16)
    while True:
        connection, _ = sock.accept()
        connection.close()


threading.Thread(target=browser, daemon=True).start()
server()
