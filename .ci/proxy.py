#!/usr/bin/env python3
# The internet for a run here: a proxy on 127.0.0.1 that answers any plain-http GET with 200 and a 2x2 PNG,
# and calls no outside address. Usage: python3 .ci/proxy.py [PORT]   (then HTTP_PROXY=http://127.0.0.1:PORT)
import base64, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PNG = base64.b64decode("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR4nGP4DwYMEAoAU7oL9ZisIGcAAAAASUVORK5CYII=")

class Answer(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header("Content-Type", "image/png")
        self.send_header("Content-Length", str(len(PNG)))
        self.end_headers()
        self.wfile.write(PNG)

    def log_message(self, format, *args):
        sys.stderr.write("proxy: 200 %s\n" % self.path)

ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8899), Answer).serve_forever()
