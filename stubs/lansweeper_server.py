#!/usr/bin/env python3
"""Stand-in for the Lansweeper Data API's GraphQL query of a site's asset resources, on 127.0.0.1.

usage: lansweeper_server.py PORT DATA.json
DATA.json: {"pageSize": N (the most a page holds, optional),
            "sites": [{"id", "identityCodes": [...], "assets": [{"key", "url", "assetBasicInfo": {...}, ...}]}]}
Answers POST with Authorization "Token CODE" and the query's variables: siteId, pagination (limit, page
FIRST or NEXT, cursor), fields (dotted paths) and filters (EQUAL conditions joined by AND or OR).
Prints "ready" once it listens.
"""
import json

from json_server import JsonHandler, load_data, serve

data = load_data()


def value(asset, path):
    for part in path.split("."):
        asset = asset.get(part) if isinstance(asset, dict) else None
    return asset


def select(asset, fields):
    item = {}
    for path in fields:
        *parents, last = path.split(".")
        target = item
        for part in parents:
            target = target.setdefault(part, {})
        target[last] = value(asset, path)
    return item


class Handler(JsonHandler):
    def do_POST(self):
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        variables = request.get("variables", {})
        if "assetResources" not in request.get("query", ""):
            return self.reply(200, {"errors": [{"message": "Unknown query"}]})
        site = next((s for s in data["sites"] if s["id"] == variables.get("siteId")), None)
        if site is None:
            return self.reply(200, {"errors": [{"message": "Site not found"}], "data": {"site": None}})
        if self.headers.get("Authorization", "").removeprefix("Token ") not in site["identityCodes"]:
            return self.reply(401, {"errors": [{"message": "Unauthorized"}]})

        filters = variables.get("filters") or {}
        conditions = [(c["path"], c["value"]) for c in filters.get("conditions", []) if c["operator"] == "EQUAL"]
        joined = any if filters.get("conjunction") == "OR" else all
        assets = [a for a in site["assets"] if not conditions or joined(str(value(a, p)) == v for p, v in conditions)]

        pagination = variables.get("pagination") or {}
        limit = min(pagination.get("limit", 100), data.get("pageSize", 500))
        start = int(pagination["cursor"]) if pagination.get("page") == "NEXT" else 0
        following = str(start + limit) if start + limit < len(assets) else None
        items = [select(a, variables.get("fields", [])) for a in assets[start:start + limit]]
        self.reply(200, {"data": {"site": {"assetResources": {
            "total": len(assets), "items": items,
            "pagination": {"limit": limit, "current": str(start), "next": following, "page": pagination.get("page")}}}}})


serve(Handler)
