#!/usr/bin/env python3
"""Stand-in for a web source: the web address a user saves in a web source connection, which
answers the activities of a time span. It keeps the activities it is given (on the command line
or posted to it) and answers those that overlap the asked span, grouped by their group name:

    POST /activities  {"activities": [{"name", "group", "startTime", "endTime"}]}  -> {"count": N}
    GET  /ANY?from=2027-03-02T00:00:00&to=2027-03-03T00:00:00
         -> {"groups": [{"groupId", "name", "color"}], "activities": [{"groupId", "name", "startTime", "endTime"}]}

Times are ISO 8601 with their offset; from and to are clock times, compared with the clock times
of the activities. A missing or malformed from/to answers 400; DELETE /activities forgets them.

    python3 stubs/websource/websource_server.py --port 8193 [--host 127.0.0.1]
        [--activity NAME GROUP START END ...]
"""
import argparse
import hashlib
import json
from datetime import datetime
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--activity", nargs=4, action="append", default=[], metavar=("NAME", "GROUP", "START", "END"))
arguments = parser.parse_args()

activities = [{"name": n, "group": g, "startTime": s, "endTime": e} for n, g, s, e in arguments.activity]


def clock(text):
    return datetime.fromisoformat(text).replace(tzinfo=None)


def color(group):
    """A colour made from the group's name, the same every time."""
    return hashlib.md5(group.encode()).hexdigest()[:6].upper()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query)
        try:
            start, end = clock(query["from"][0]), clock(query["to"][0])
        except (KeyError, ValueError):
            return self.answer(400, {"error": "from and to must be ISO 8601 times"})
        shown = [a for a in activities if clock(a["startTime"]) < end and clock(a["endTime"]) > start]
        groups = sorted({a["group"] for a in shown if a.get("group")})
        self.answer(200, {
            "groups": [{"groupId": g, "name": g, "color": color(g)} for g in groups],
            "activities": [{"groupId": a.get("group") or None, "name": a["name"], "startTime": a["startTime"], "endTime": a["endTime"]} for a in shown],
        })

    def do_POST(self):
        try:
            posted = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))["activities"]
            for a in posted:
                clock(a["startTime"]), clock(a["endTime"]), a["name"]
        except (KeyError, ValueError, TypeError):
            return self.answer(400, {"error": "expected {\"activities\": [{\"name\", \"group\", \"startTime\", \"endTime\"}]}"})
        activities.extend(posted)
        self.answer(200, {"count": len(activities)})

    def do_DELETE(self):
        activities.clear()
        self.answer(200, {"count": 0})

    def log_message(self, *args):
        pass


HTTPServer((arguments.host, arguments.port), Handler).serve_forever()
