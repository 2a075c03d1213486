#!/usr/bin/env python3
"""Stand-in for the advert service (the base address of Network.BuildMe), on 127.0.0.1.

Not the real service: it serves GetAdverts' advert list, read from advert.json beside this file,
in the form that GetAdverts parses (a JSON string that holds the JSON list), the blank
placeholder banner banner.png, and records DPgHit's page hits, printing a line each.

Usage: python3 advert_service.py [port]
  port 0 or none: any free port. The first line printed is "listening on http://127.0.0.1:PORT/".
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urljoin

HERE = os.path.dirname(os.path.abspath(__file__))
API = "/api/AutoGenerateSP/"


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body=b"", kind="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Token") is None:
            return self.reply(401)
        if self.path == API + "GetAutoGenerateSPAdverts":
            with open(os.path.join(HERE, "advert.json")) as f:
                adverts = json.load(f)
            base = "http://%s:%d/" % self.server.server_address[:2]
            for advert in adverts:
                advert["ImageUrl"] = urljoin(base, advert["ImageUrl"])
                advert["LinkUrl"] = urljoin(base, advert["LinkUrl"])
            return self.reply(200, json.dumps(json.dumps(adverts)).encode(), "application/json")
        if self.path == API + "DPgHit":
            print("page hit from %s" % self.client_address[0], flush=True)
            return self.reply(200)
        self.reply(404)

    def do_GET(self):
        if self.path == "/banner.png":
            with open(os.path.join(HERE, "banner.png"), "rb") as f:
                return self.reply(200, f.read(), "image/png")
        if self.path == "/":
            return self.reply(200, b"The advert's page (advert service stand-in).")
        self.reply(404)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print("listening on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()
