"""Stand-in for the DDNS update server, which can't be had here: serves
GET /nic/update?hostname=H behind Basic auth and records H -> caller's address.
Usage: python3 stubs/ddns_server.py PORT USER:PASS..."""
import base64, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

accounts = set(sys.argv[2:])
records = {}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/nic/update":
            return self.answer(404, "not found")
        auth = self.headers.get("Authorization", "")
        account = base64.b64decode(auth[6:]).decode() if auth.startswith("Basic ") else None
        if account not in accounts:
            return self.answer(401, "badauth", {"WWW-Authenticate": 'Basic realm="ddns"'})
        host = parse_qs(url.query).get("hostname", [""])[0]
        address = self.client_address[0]
        status = "nochg" if records.get(host) == address else "good"
        if status == "good":
            records[host] = address
            print("update", host, address, flush=True)
        self.answer(200, status + " " + address)

    def answer(self, code, text, headers={}):
        body = text.encode()
        self.send_response(code)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
