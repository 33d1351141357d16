#!/usr/bin/env python3
"""Stand-in for the update server, which can't be had here: Python's http.server bound to
127.0.0.1, serving a folder (GET and HEAD with Last-Modified; 404 for a missing file).
Usage: serve.py <folder> [port]; port 0 picks a free one. Prints the port, then serves."""
import functools, http.server, sys

folder = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 0
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), handler)
print(server.server_address[1], flush=True)
server.serve_forever()
