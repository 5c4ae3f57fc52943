#!/usr/bin/env python3
"""Stand-in for SolteLor's licence server, for trying activation on this machine.

It is not the real server: it answers every POST with status 200 and {"geldig": false}, so it
always refuses a key. Python 3 standard library only.

    python3 stubs/licentieserver.py 8765
"""
import http.server
import sys


class Weigeraar(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        antwoord = b'{"geldig": false}'
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(antwoord)))
        self.end_headers()
        self.wfile.write(antwoord)


if __name__ == "__main__":
    http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Weigeraar).serve_forever()
