#!/usr/bin/env python3
"""Stand-in for a Jamf Pro server, on 127.0.0.1 at the given port, serving the computers of a JSON file.

usage: jamf_server.py PORT DATA.json
DATA.json: {"users": [{"username", "password"}], "computers": [{"id", "udid", "name", "ip", "username"}],
            "groups": [{"id", "name", "computers": [ids]}], "searches": [{"id", "name", "computers": [ids]}]}
Serves POST /api/v1/auth/token (basic authentication), GET /api/v1/computers-inventory (bearer token,
page, page-size and an RSQL filter: == and != with * wildcards, joined by ; and ,), and the Classic API's
GET /JSSResource/computergroups/name/NAME and /JSSResource/advancedcomputersearches/id/ID in JSON.
Prints "ready" once it listens.
"""
import base64
import fnmatch
import re
import secrets
from urllib.parse import parse_qs, unquote, urlparse

from json_server import JsonHandler, load_data, serve

data = load_data()
tokens = set()


def inventory_record(computer):
    return {"id": str(computer["id"]), "udid": computer["udid"],
            "general": {"name": computer["name"], "lastIpAddress": computer.get("ip")},
            "userAndLocation": {"username": computer.get("username")}}


def field(record, path):
    for part in path.split("."):
        record = record.get(part) if isinstance(record, dict) else None
    return "" if record is None else str(record)


def rsql_filter(text):
    """Comparisons joined by ; (and), these joined by , (or); ValueError for what it can't read."""
    alternatives = []
    for alternative in text.split(","):
        comparisons = []
        for comparison in alternative.split(";"):
            match = re.fullmatch(r'\s*([\w.]+)\s*(==|!=)\s*"?([^"]*)"?\s*', comparison)
            if not match:
                raise ValueError(comparison)
            comparisons.append(match.groups())
        alternatives.append(comparisons)
    return lambda record: any(all(fnmatch.fnmatchcase(field(record, path), value) == (operator == "==")
                                  for path, operator, value in comparisons) for comparisons in alternatives)


class Handler(JsonHandler):
    def do_POST(self):
        credentials = self.headers.get("Authorization", "").removeprefix("Basic ")
        users = {f'{user["username"]}:{user["password"]}' for user in data["users"]}
        if urlparse(self.path).path != "/api/v1/auth/token":
            return self.reply(404)
        if base64.b64decode(credentials).decode(errors="replace") not in users:
            return self.reply(401, {"httpStatus": 401, "errors": []})
        token = secrets.token_hex(16)
        tokens.add(token)
        self.reply(200, {"token": token, "expires": "2100-01-01T00:00:00.000Z"})

    def do_GET(self):
        if self.headers.get("Authorization", "").removeprefix("Bearer ") not in tokens:
            return self.reply(401, {"httpStatus": 401, "errors": []})
        url = urlparse(self.path)
        query = parse_qs(url.query)
        if url.path == "/api/v1/computers-inventory":
            records = [inventory_record(computer) for computer in data["computers"]]
            if "filter" in query:
                try:
                    records = list(filter(rsql_filter(query["filter"][0]), records))
                except ValueError:
                    return self.reply(400, {"httpStatus": 400, "errors": [{"code": "INVALID_RSQL_FILTER"}]})
            page, size = int(query.get("page", ["0"])[0]), int(query.get("page-size", ["100"])[0])
            return self.reply(200, {"totalCount": len(records), "results": records[page * size:(page + 1) * size]})
        for pattern, collection, key, root in ((r"/JSSResource/computergroups/name/(.+)", "groups", "name", "computer_group"),
                                               (r"/JSSResource/advancedcomputersearches/id/(.+)", "searches", "id", "advanced_computer_search")):
            match = re.fullmatch(pattern, url.path)
            selection = match and next((s for s in data[collection] if str(s[key]) == unquote(match[1])), None)
            if selection:
                computers = [{"id": c["id"], "name": c["name"]} for c in data["computers"] if c["id"] in selection["computers"]]
                return self.reply(200, {root: {"id": selection["id"], "name": selection["name"], "computers": computers}})
        self.reply(404, {"httpStatus": 404, "errors": []})


serve(Handler)
