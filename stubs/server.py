# Stand-in for the product's own back end, which cannot be had here: it takes the error
# reports that the program posts to /driver/api/v1/error, prints each on one line and answers 200.
# Start: python3 stubs/server.py PORT
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/driver/api/v1/error":
            return self.do_GET()
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        print(body.decode("utf-8").replace("\n", " "), flush=True)
        self.send_response(200)
        self.end_headers()

    def do_GET(self):
        self.send_error(404)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
