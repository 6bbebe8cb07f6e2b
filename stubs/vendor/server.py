#!/usr/bin/env python3
"""Stands in for the vendor's two servers that the updater reaches over HTTPS, on 127.0.0.1:443
(names mapped to it in /etc/hosts by setup.sh, which also makes the certificate):

  www.vendor.example      the files of the served folder: /a/b.zip is <folder>/a/b.zip (e.g.
                          mercator/updates/RalmeTia.xml, MercatorCoreVersions.ashx,
                          mercator/updates/<zip>.zip, mercator/std/info_aruba/<zip>.zip);
                          /LatestVersions.aspx?extcompta=X&tag=.. is <folder>/LatestVersions_X.xml
                          (tag ignored); 404 for a missing file.
  restapi.vendor.example  POST /api/TestLicence answers "NOT FOUND" whatever is posted (the
                          licence server always refuses); POST /api/LogUpdate appends the posted
                          JSON as one line to <folder>/LogUpdate.log and answers "OK".

Usage: python3 server.py <served folder> <cert.pem> <key.pem> [port]
"""
import json
import mimetypes
import os
import posixpath
import ssl
import sys
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

if len(sys.argv) < 4:
    sys.exit(__doc__)
ROOT, CERT, KEY = (os.path.abspath(a) for a in sys.argv[1:4])
PORT = int(sys.argv[4]) if len(sys.argv) > 4 else 443
LOG_LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def host(self):
        return (self.headers.get("Host") or "").split(":")[0].lower()

    def reply(self, code, body, ctype):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def not_found(self):
        self.reply(404, b"Not Found", "text/plain")

    def do_GET(self):
        if self.host() != "www.vendor.example":
            return self.not_found()
        url = urllib.parse.urlsplit(self.path)
        path = urllib.parse.unquote(url.path)
        if path.lower() == "/latestversions.aspx":
            extcompta = urllib.parse.parse_qs(url.query).get("extcompta", [""])[0]
            path = "/LatestVersions_%s.xml" % os.path.basename(extcompta)
        file = os.path.join(ROOT, posixpath.normpath(path).lstrip("/"))
        if not (file.startswith(ROOT + os.sep) and os.path.isfile(file)):
            return self.not_found()
        with open(file, "rb") as f:
            body = f.read()
        self.reply(200, body, mimetypes.guess_type(file)[0] or "application/octet-stream")

    do_HEAD = do_GET

    def do_POST(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            body = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                body += self.rfile.read(size)
                self.rfile.readline()
                if size == 0:
                    break
        else:
            body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.host() != "restapi.vendor.example":
            return self.not_found()
        path = urllib.parse.urlsplit(self.path).path.lower()
        if path == "/api/testlicence":
            answer = "NOT FOUND"
        elif path == "/api/logupdate":
            text = body.decode("utf-8", "replace").lstrip("\ufeff")
            try:
                line = json.dumps(json.loads(text), ensure_ascii=False, separators=(",", ":"))
            except ValueError:
                line = " ".join(text.split())
            with LOG_LOCK, open(os.path.join(ROOT, "LogUpdate.log"), "a", encoding="utf-8") as f:
                f.write(line + "\n")
            answer = "OK"
        else:
            return self.not_found()
        self.reply(200, json.dumps(answer).encode(), "application/json; charset=utf-8")


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def __init__(self):
        super().__init__(("127.0.0.1", PORT), Handler)
        self.context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        self.context.load_cert_chain(CERT, KEY)

    def finish_request(self, request, client_address):
        # The TLS handshake runs in the request's own thread, so a stalled client blocks no other.
        super().finish_request(self.context.wrap_socket(request, server_side=True), client_address)

    def handle_error(self, request, client_address):
        if isinstance(sys.exc_info()[1], (ssl.SSLEOFError, ConnectionError)):
            return  # a port probe, or a client gone
        print("error from %s: %s" % (client_address[0], sys.exc_info()[1]), file=sys.stderr)


if __name__ == "__main__":
    if not os.path.isdir(ROOT):
        sys.exit("not a folder: " + ROOT)
    Server().serve_forever()
