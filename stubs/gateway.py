#!/usr/bin/env python3
"""Stand-in for the gateway firewall device: accepts TCP connections on 127.0.0.1 port 8400, the
port that DorriRa checks before each refresh, and closes them at once."""
import socket

server = socket.create_server(("127.0.0.1", 8400))
while True:
    connection, _ = server.accept()
    connection.close()
