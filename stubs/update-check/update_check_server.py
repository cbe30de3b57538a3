#!/usr/bin/env python3
"""Stand-in for the product's update-check server (not the real one): answers every GET with
{"version": VERSION}, the latest version it is given on the command line.

    python3 stubs/update-check/update_check_server.py --port 8099 --version 9.1.0
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, HTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8099)
parser.add_argument("--version", required=True)
arguments = parser.parse_args()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = json.dumps({"version": arguments.version}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", arguments.port), Handler).serve_forever()
