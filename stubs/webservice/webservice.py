#!/usr/bin/env python3
"""Stand-in for the maker's web service, for ServerService.

POST services/CheckForUpdates, only over TLS: looks the ProductId up in products.json beside this
file and answers UpdateAvailable (1) with its text and URL when its latest version is higher than the
installed one, else None (0) with the latest version; an unknown product is 404 with Refused (2).
POST services/ValidateProductLicence: always refuses (IsValid false, Refused). No key is valid.
It listens on 127.0.0.1:50190, the licence address that the code names. Pointed at with http_proxy and
https_proxy, it is also the update address https://alradex.example: it answers CONNECT with TLS
itself, under alradex.example.pem and key.pem beside this file (the Makefile makes them and adds the
certificate to the user's Mono trust store).

Usage: webservice.py [PORT]   (default 50190)
"""
import http.server, json, os, ssl, sys
from urllib.parse import urlparse

UPDATE_AVAILABLE, NONE, REFUSED = 1, 0, 2
HERE = os.path.dirname(os.path.abspath(__file__))
PRODUCTS = os.path.join(HERE, "products.json")


class Handler(http.server.BaseHTTPRequestHandler):
    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length", 0)))
        data = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            data += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return data

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.close_connection = True
        Handler(self.server.tls.wrap_socket(self.connection, server_side=True), self.client_address, self.server)

    def do_POST(self):
        request = json.loads(self.body() or b"{}")
        path = urlparse(self.path).path
        if path == "/services/CheckForUpdates" and isinstance(self.connection, ssl.SSLSocket):
            with open(PRODUCTS) as f:
                product = json.load(f).get(str(request.get("ProductId")))
            if product is None:
                self.answer(404, {"ProductId": request.get("ProductId"), "ResponseCode": REFUSED,
                                  "ResponseText": "Unknown product"})
            elif product["LatestVersion"] > request.get("InstalledVersionNumber", 0):
                self.answer(200, dict(product, ProductId=request["ProductId"], ResponseCode=UPDATE_AVAILABLE))
            else:
                self.answer(200, {"ProductId": request["ProductId"], "LatestVersion": product["LatestVersion"],
                                  "ResponseCode": NONE, "ResponseText": "No update available"})
        elif path == "/services/ValidateProductLicence":
            self.answer(200, {"IsValid": False, "ResponseCode": REFUSED,
                              "ResponseText": "Licence key refused"})
        else:
            self.answer(404, {})

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 50190), Handler)
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(os.path.join(HERE, "alradex.example.pem"), os.path.join(HERE, "key.pem"))
    server.serve_forever()
