#!/usr/bin/env python3
"""Stand-in for a public-holiday web service shaped like the Nager.Date API v3 (not the real one).
Holidays are computed for any year from the rules below (no observed-day shifting):

    GET /api/v3/AvailableCountries                   -> [{"countryCode": "EE", "name": "Estonia"}, ...]
    GET /api/v3/PublicHolidays/{year}/{countryCode}  -> [{"date", "localName", "name", "countryCode"}, ...]

An unknown country answers 404, a year that is not 4 digits 400, any other path 404;
with --fail every request answers 500.

    python3 stubs/work-free-days/work_free_days_server.py --port 8098 [--host 127.0.0.1] [--fail]
"""
import argparse
import calendar
import datetime
import json
import re
from http.server import BaseHTTPRequestHandler, HTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--fail", action="store_true", help="answer every request with 500")
arguments = parser.parse_args()

MON, THU = 0, 3
# Rules: ("fixed", month, day) | ("easter", days after Easter Sunday) | ("nth", month, weekday, n; -1 = last)
COUNTRIES = {
    "EE": ("Estonia", [
        (("fixed", 1, 1), "uusaasta", "New Year's Day"),
        (("fixed", 2, 24), "iseseisvuspäev", "Independence Day"),
        (("easter", -2), "suur reede", "Good Friday"),
        (("easter", 0), "ülestõusmispühade 1. püha", "Easter Sunday"),
        (("fixed", 5, 1), "kevadpüha", "Spring Day"),
        (("easter", 49), "nelipühade 1. püha", "Pentecost"),
        (("fixed", 6, 23), "võidupüha", "Victory Day"),
        (("fixed", 6, 24), "jaanipäev", "Midsummer Day"),
        (("fixed", 8, 20), "taasiseseisvumispäev", "Day of Restoration of Independence"),
        (("fixed", 12, 24), "jõululaupäev", "Christmas Eve"),
        (("fixed", 12, 25), "esimene jõulupüha", "Christmas Day"),
        (("fixed", 12, 26), "teine jõulupüha", "Boxing Day"),
    ]),
    "DE": ("Germany", [
        (("fixed", 1, 1), "Neujahr", "New Year's Day"),
        (("easter", -2), "Karfreitag", "Good Friday"),
        (("easter", 1), "Ostermontag", "Easter Monday"),
        (("fixed", 5, 1), "Tag der Arbeit", "Labour Day"),
        (("easter", 39), "Christi Himmelfahrt", "Ascension Day"),
        (("easter", 50), "Pfingstmontag", "Whit Monday"),
        (("fixed", 10, 3), "Tag der Deutschen Einheit", "German Unity Day"),
        (("fixed", 12, 25), "Erster Weihnachtstag", "Christmas Day"),
        (("fixed", 12, 26), "Zweiter Weihnachtstag", "St. Stephen's Day"),
    ]),
    "US": ("United States", [
        (("fixed", 1, 1), "New Year's Day", "New Year's Day"),
        (("nth", 1, MON, 3), "Martin Luther King, Jr. Day", "Martin Luther King, Jr. Day"),
        (("nth", 2, MON, 3), "Presidents Day", "Washington's Birthday"),
        (("nth", 5, MON, -1), "Memorial Day", "Memorial Day"),
        (("fixed", 6, 19), "Juneteenth National Independence Day", "Juneteenth National Independence Day"),
        (("fixed", 7, 4), "Independence Day", "Independence Day"),
        (("nth", 9, MON, 1), "Labor Day", "Labour Day"),
        (("nth", 10, MON, 2), "Columbus Day", "Columbus Day"),
        (("fixed", 11, 11), "Veterans Day", "Veterans Day"),
        (("nth", 11, THU, 4), "Thanksgiving Day", "Thanksgiving Day"),
        (("fixed", 12, 25), "Christmas Day", "Christmas Day"),
    ]),
}


def easter_sunday(year):
    """Western Easter Sunday by the anonymous Gregorian algorithm."""
    a, b, c = year % 19, year // 100, year % 100
    d, e = b // 4, b % 4
    g = (8 * b + 13) // 25
    h = (19 * a + b - d - g + 15) % 30
    i, k = c // 4, c % 4
    l = (32 + 2 * e + 2 * i - h - k) % 7
    m = (a + 11 * h + 19 * l) // 433
    month = (h + l - 7 * m + 90) // 25
    day = (h + l - 7 * m + 33 * month + 19) % 32
    return datetime.date(year, month, day)


def resolve(rule, year):
    kind = rule[0]
    if kind == "fixed":
        return datetime.date(year, rule[1], rule[2])
    if kind == "easter":
        return easter_sunday(year) + datetime.timedelta(days=rule[1])
    _, month, weekday, n = rule
    if n > 0:
        first = datetime.date(year, month, 1)
        return first + datetime.timedelta(days=(weekday - first.weekday()) % 7 + 7 * (n - 1))
    last = datetime.date(year, month, calendar.monthrange(year, month)[1])
    return last - datetime.timedelta(days=(last.weekday() - weekday) % 7)


def holidays(year, code):
    days = [(resolve(rule, year), local, name) for rule, local, name in COUNTRIES[code][1]]
    return [{"date": day.isoformat(), "localName": local, "name": name, "countryCode": code}
            for day, local, name in sorted(days, key=lambda entry: entry[0])]


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json; charset=utf-8"):
        data = body.encode() if isinstance(body, str) else json.dumps(body, ensure_ascii=False).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if arguments.fail:
            return self.answer(500, "stub told to fail (--fail)\n", "text/plain; charset=utf-8")
        path = self.path.split("?", 1)[0]
        if path == "/api/v3/AvailableCountries":
            return self.answer(200, [{"countryCode": code, "name": name} for code, (name, _) in COUNTRIES.items()])
        match = re.fullmatch(r"/api/v3/PublicHolidays/([^/]+)/([^/]+)", path)
        if not match:
            return self.answer(404, "not found\n", "text/plain; charset=utf-8")
        year, code = match.group(1), match.group(2).upper()
        if not re.fullmatch(r"[0-9]{4}", year) or int(year) < 1:
            return self.answer(400, "year must be a 4-digit number\n", "text/plain; charset=utf-8")
        if code not in COUNTRIES:
            return self.answer(404, "unknown country\n", "text/plain; charset=utf-8")
        return self.answer(200, holidays(int(year), code))


HTTPServer((arguments.host, arguments.port), Handler).serve_forever()
