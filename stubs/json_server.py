"""Shared part of the Jamf and Lansweeper stand-ins: the data file, JSON replies, and serving on
127.0.0.1 at the port given first on the command line, printing "ready" once it listens."""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def load_data():
    with open(sys.argv[2]) as data_file:
        return json.load(data_file)


class JsonHandler(BaseHTTPRequestHandler):
    def reply(self, status, body=None):
        payload = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        # Each connection is closed after its reply: said so, a client does not send its next request on it.
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


def serve(handler):
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), handler)
    print("ready", flush=True)
    server.serve_forever()
