#!/usr/bin/env python3
"""Stand-in for the Scoro API v2 (https://{subdomain}.scoro.com/api/v2/): one company, whose
account id and API key come from the command line. Point the server's setting scoro.url at
http://127.0.0.1:PORT/{0}/api/v2/ (any subdomain is taken). Every call is a JSON body (lists are
sent as GET with a body) that carries company_account_id and apiKey; the answer is
{"status": "OK"|"ERROR", "data": ...}. It keeps what it is sent:

    projects/modify, tasks/modify, users/modify        {"request": {...}} -> the item with its new id
    timeEntries/modify[/ID]                           {"request": {...}} -> the time entry, created or changed
    timeEntries/delete/ID                             -> the entry is gone
    projects/list, tasks/list, timeEntries/list        {"page", "per_page", "filter"} -> one page of the items
    userAuth/modify                                    {"username", "password"} -> {"token", "settings": {"user_id"}}

A filter value that is a list keeps the items whose field is in it (or shares a member with it),
{"from_date", "to_date"} keeps those whose time or date lies in the range, any other value those
equal to it. A task's project_name comes from its project_id.

    python3 stubs/scoro/scoro_server.py --port 8194 --company ACME --api-key KEY
"""
import argparse
import json
import secrets
from datetime import datetime
from http.server import BaseHTTPRequestHandler, HTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--company", required=True)
parser.add_argument("--api-key", required=True)
arguments = parser.parse_args()

items = {"projects": [], "tasks": [], "users": [], "timeEntries": []}
id_fields = {"projects": "project_id", "tasks": "event_id", "users": "id", "timeEntries": "time_entry_id"}
next_id = [1]


def in_range(value, bounds):
    if value is None:
        return False
    size = 10 if len(bounds["from_date"]) == 10 else None
    point = datetime.fromisoformat(value[:size]).replace(tzinfo=None)
    return datetime.fromisoformat(bounds["from_date"][:size]).replace(tzinfo=None) <= point <= datetime.fromisoformat(bounds["to_date"][:size]).replace(tzinfo=None)


def matches(item, filter_):
    for key, wanted in (filter_ or {}).items():
        value = item.get(key)
        if isinstance(wanted, list):
            if not (set(value) & set(wanted) if isinstance(value, list) else value in wanted):
                return False
        elif isinstance(wanted, dict):
            if not in_range(value, wanted):
                return False
        elif value != wanted:
            return False
    return True


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, data):
        body = json.dumps({"status": status, "data": data}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while (size := int(self.rfile.readline().split(b";")[0], 16)) > 0:
                data += self.rfile.read(size)
                self.rfile.readline()
            self.rfile.readline()
        else:
            data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        return json.loads(data or b"{}")

    def do_GET(self):
        self.handle_call()

    def do_POST(self):
        self.handle_call()

    def handle_call(self):
        body = self.read_body()
        path = self.path.split("/api/v2/", 1)[-1].strip("/").split("/")
        kind, action, item_id = path[0], path[1] if len(path) > 1 else "", int(path[2]) if len(path) > 2 else None
        if body.get("company_account_id") != arguments.company:
            return self.answer("ERROR", {"error": "Unknown company account"})
        if kind == "userAuth":
            user = next((u for u in items["users"] if u.get("username") == body.get("username") and u.get("password") == body.get("password")), None)
            if user is None:
                return self.answer("ERROR", {"error": "Wrong username or password"})
            return self.answer("OK", {"token": secrets.token_hex(16), "settings": {"user_id": user["id"]}})
        if body.get("apiKey") != arguments.api_key:
            return self.answer("ERROR", {"error": "Invalid API key"})
        if kind not in items:
            return self.answer("ERROR", {"error": f"Unknown module {kind}"})
        stored, id_field = items[kind], id_fields[kind]
        if action == "list":
            page, per_page = body.get("page") or 1, body.get("per_page") or 10
            found = [i for i in stored if matches(i, body.get("filter"))]
            return self.answer("OK", found[(page - 1) * per_page:page * per_page])
        if action == "delete":
            items[kind] = [i for i in stored if i[id_field] != item_id]
            return self.answer("OK", None)
        if action == "modify":
            request = dict(body.get("request") or {})
            item = next((i for i in stored if i[id_field] == item_id), None)
            if item_id is not None and item is None:
                return self.answer("ERROR", {"error": f"No item {item_id}"})
            if item is None:
                item = {id_field: next_id[0], "created_date": datetime.now().isoformat(timespec="seconds")}
                next_id[0] += 1
                stored.append(item)
            request.pop(id_field, None)
            item.update(request)
            if kind == "tasks":
                project = next((p for p in items["projects"] if p["project_id"] == item.get("project_id")), None)
                item["project_name"] = project["project_name"] if project else None
            return self.answer("OK", item)
        return self.answer("ERROR", {"error": f"Unknown action {action}"})


HTTPServer((arguments.host, arguments.port), Handler).serve_forever()
