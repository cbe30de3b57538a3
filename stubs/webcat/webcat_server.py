#!/usr/bin/env python3
"""Stand-in for a web categorisation service ("WebCat", not the real one) that names the
category of an application. Every request must carry the header X-Api-Key equal to --api-key
(otherwise 401). The category is computed from the rules below, not canned per request:

    GET /api/status                          -> {"status": "ok"}
    GET /api/categorize?application=NAME     -> {"application": NAME, "category": CATEGORY}

A missing or empty application answers 400, any other path 404.

    python3 stubs/webcat/webcat_server.py --port 8097 --api-key secret [--host 127.0.0.1]
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--api-key", required=True)
arguments = parser.parse_args()

# Keywords match case-insensitively as substrings of the name (a trailing ".exe" ignored);
# the first category in this order with a matching keyword wins, no match gives "Other".
CATEGORIES = [
    ("Development", ["code", "studio", "idea", "rider", "vim", "git", "terminal", "iterm", "xcode", "eclipse"]),
    ("Communication", ["outlook", "teams", "slack", "mail", "zoom", "skype", "discord", "telegram"]),
    ("Office", ["word", "excel", "powerpoint", "onenote", "libreoffice", "acrobat", "pdf", "notion"]),
    ("Entertainment", ["spotify", "steam", "vlc", "netflix", "youtube", "game", "music"]),
    ("Design", ["photoshop", "illustrator", "figma", "gimp", "inkscape", "blender"]),
]


def categorize(application):
    name = application.lower()
    if name.endswith(".exe"):
        name = name[:-4]
    for category, keywords in CATEGORIES:
        if any(keyword in name for keyword in keywords):
            return category
    return "Other"


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json; charset=utf-8"):
        data = body.encode() if isinstance(body, str) else json.dumps(body, ensure_ascii=False).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.headers.get("X-Api-Key") != arguments.api_key:
            return self.answer(401, "invalid API key\n", "text/plain; charset=utf-8")
        url = urlsplit(self.path)
        if url.path == "/api/status":
            return self.answer(200, {"status": "ok"})
        if url.path == "/api/categorize":
            application = parse_qs(url.query).get("application", [""])[0]
            if not application:
                return self.answer(400, "application is required\n", "text/plain; charset=utf-8")
            return self.answer(200, {"application": application, "category": categorize(application)})
        return self.answer(404, "not found\n", "text/plain; charset=utf-8")


HTTPServer((arguments.host, arguments.port), Handler).serve_forever()
