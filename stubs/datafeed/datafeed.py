#!/usr/bin/env python3
"""Stand-in for the Dukascopy datafeed server, for DukasCopyDownloader.

Serves GET /datafeed/<SYMBOL>/<YYYY>/<MM>/<DD>/<HH>h_ticks.bi5 (MM counts from 00 for January)
from a CSV of ticks: symbol, time (YYYY-MM-DD HH:MM:SS[.fff]), ask, bid, ask volume, bid volume.
Each hour is its ticks as 20-byte big-endian records (milliseconds since the hour, ask and bid in
steps of 0.00001, or 0.001 for a yen pair, as uint32, ask and bid volumes as float32) in an
LZMA-alone stream; an hour without ticks is an empty body, a symbol not in the CSV is 404. Requests
may come through it as an HTTP proxy, with the whole URL in the request line.

Usage: datafeed.py TICKS.csv [PORT]   (port 0 picks a free one; it prints the port, then each URL)
"""
import csv, http.server, lzma, re, struct, sys
from collections import defaultdict
from datetime import datetime
from urllib.parse import urlparse

URL = re.compile(r"^/datafeed/([^/]+)/(\d{4})/(\d{2})/(\d{2})/(\d{2})h_ticks\.bi5$")


def load(path):
    hours, symbols = defaultdict(list), set()
    with open(path, newline="") as f:
        for row in csv.reader(f):
            if not row or row[0].startswith("#"):
                continue
            symbol, time, ask, bid, ask_volume, bid_volume = row
            t = datetime.fromisoformat(time)
            hour = t.replace(minute=0, second=0, microsecond=0)
            ms = round((t - hour).total_seconds() * 1000)
            steps = 1000 if symbol.endswith("JPY") else 100000
            symbols.add(symbol)
            hours[(symbol, hour)].append(struct.pack(">III2f", ms, round(float(ask) * steps),
                                                     round(float(bid) * steps),
                                                     float(ask_volume), float(bid_volume)))
    return hours, symbols


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        sys.stdout.write(self.path + "\n")
        sys.stdout.flush()
        match = URL.match(urlparse(self.path).path)
        if not match or match.group(1) not in self.server.symbols:
            self.send_error(404)
            return
        symbol, year, month, day, hour = match.group(1), *map(int, match.groups()[1:])
        records = self.server.hours.get((symbol, datetime(year, month + 1, day, hour)), [])
        body = lzma.compress(b"".join(records), format=lzma.FORMAT_ALONE) if records else b""
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    # The downloader asks for a day's hours all at once.
    http.server.ThreadingHTTPServer.request_queue_size = 64
    server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
    server.hours, server.symbols = load(sys.argv[1])
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
