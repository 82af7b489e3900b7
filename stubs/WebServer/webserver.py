#!/usr/bin/env python3
"""Stand-in for the vendor's web servers (resource download server, update server, service API).

One HTTP server. The program reaches it without any host name in the code changing: it is the
HTTP proxy that Mono's WebRequest.DefaultWebProxy takes from the http_proxy environment
variable (http_proxy=http://127.0.0.1:PORT), so a request for http://downloads.example/x arrives
here in proxy form and is answered from ROOT/downloads.example/x. Plain (non-proxy) requests
are mapped the same way by their Host header. A request for https://downloads.example/x comes
as CONNECT downloads.example:443: the stand-in answers it, speaks TLS on the tunnel with a
certificate for downloads.example signed by its test CA, and answers the request inside from
the same ROOT/downloads.example/x. The test CA (ca.pem, with its key and the host certificates)
is made with the openssl command the first time, in the folder --ca (default: ca/ beside this
script); a client trusts it as a root, under Mono with `cert-sync --user CA/ca.pem`.

GET/HEAD serve files from ROOT/<host>/<path>; missing files give 404. A served file that is an
.rcx package (a zip holding package.xml) also carries the object-store metadata headers that
ResourceService and DownloadJob read:
    x-oss-meta-PackageHash (SHA-1 hex of the file), x-oss-meta-PackageTimestamp (file time),
    x-oss-meta-ResourceType, -ResourceId, -ResourceRevision, -ResourceTimestamp,
    x-oss-meta-ResourceName, -ResourcePublisher, -ResourceDescription (Base64 of UTF-8),
    x-oss-meta-meta-<key> for each <meta key value> of the resource, and ETag.
As an object store keeps user metadata beside the object, a file <path>.meta.json (a JSON
object of header name to value) adds to or overrides the headers of <path>. A request for
<host>/resource.cache/<id>/<name> that has no file of its own is answered with the
attachment <name> of the package <host>/resource/<id>.

PUT and POST are recorded, one JSON line each ({time, method, host, path, headers, body}),
in ROOT/requests.log and answered 200 with "{}". Every request answered is also noted in
ROOT/access.log, one line each: "http|https METHOD HOST/PATH STATUS".

    python3 stubs/WebServer/webserver.py --root DIR --port N [--host 127.0.0.1] [--ca DIR]

--port 0 takes a free port. The first line printed is "listening on HOST:PORT", the second
"ca CA/ca.pem".
"""
import argparse
import base64
import datetime
import email.utils
import fcntl
import hashlib
import json
import os
import posixpath
import re
import ssl
import subprocess
import tempfile
import threading
import urllib.parse
import xml.etree.ElementTree as ET
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

META = 'x-oss-meta-'
log_lock = threading.Lock()
contexts = {}


def openssl(*args):
    subprocess.run(('openssl',) + args, check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)


def certificate(folder, host=None):
    """The test CA's certificate file (host None), or the key and certificate file of host signed
    by it; each is made the first time, under a lock that other stand-ins on the folder share."""
    os.makedirs(folder, exist_ok=True)
    ca, ca_key, key = (os.path.join(folder, name) for name in ('ca.pem', 'ca.key', 'host.key'))
    target = ca if host is None else os.path.join(folder, host + '.pem')
    with open(os.path.join(folder, '.lock'), 'w') as lock:
        fcntl.flock(lock, fcntl.LOCK_EX)
        if not os.path.isfile(ca):
            # A name of its own: Mono's trust store files a CA under its name's hash, so a CA made
            # again (another folder, a fresh clone) would share the file of the one trusted before,
            # and cert-sync, removing that one, would remove the new one with it.
            openssl('req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '3650', '-sha256',
                    '-subj', '/CN=Web stand-in test CA ' + os.urandom(4).hex(), '-addext', 'basicConstraints=critical,CA:TRUE',
                    '-addext', 'keyUsage=critical,keyCertSign,cRLSign', '-keyout', ca_key, '-out', ca + '.tmp')
            openssl('genrsa', '-out', key, '2048')
            os.replace(ca + '.tmp', ca)
        if not os.path.isfile(target):
            with tempfile.TemporaryDirectory() as tmp:
                csr, ext, crt = (os.path.join(tmp, name) for name in ('host.csr', 'host.ext', 'host.crt'))
                with open(ext, 'w') as f:
                    f.write('subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' % host)
                openssl('req', '-new', '-key', key, '-subj', '/CN=' + host, '-out', csr)
                openssl('x509', '-req', '-in', csr, '-CA', ca, '-CAkey', ca_key, '-days', '825', '-sha256',
                        '-set_serial', str(int.from_bytes(os.urandom(8), 'big')), '-extfile', ext, '-out', crt)
                with open(key) as k, open(crt) as c, open(target + '.tmp', 'w') as f:
                    f.write(k.read() + c.read())
                os.replace(target + '.tmp', target)
    return target


def package_headers(path, data):
    """Metadata headers of an .rcx package, or {} when the file is not one."""
    try:
        with zipfile.ZipFile(path) as zf:
            root = ET.fromstring(zf.read('package.xml'))
    except (zipfile.BadZipFile, KeyError, ET.ParseError, OSError):
        return {}
    ns = root.tag[1:].split('}')[0] if root.tag.startswith('{') else ''
    q = (lambda tag: '{%s}%s' % (ns, tag)) if ns else (lambda tag: tag)
    res = root.find(q('resource'))
    if res is None:
        return {}

    def text(tag):
        el = res.find(q(tag))
        return (el.text or '') if el is not None else ''

    def b64(s):
        return base64.b64encode(s.encode('utf-8')).decode('ascii')

    mtime = datetime.datetime.fromtimestamp(os.path.getmtime(path)).replace(microsecond=0)
    sha1 = hashlib.sha1(data).hexdigest()
    headers = {
        META + 'PackageHash': sha1,
        META + 'PackageTimestamp': mtime.isoformat(),
        META + 'ResourceType': text('type'),
        META + 'ResourceId': res.get('id', ''),
        META + 'ResourceRevision': text('revision') or '0',
        META + 'ResourceTimestamp': text('timestamp'),
        META + 'ResourceName': b64(text('name')),
        META + 'ResourcePublisher': b64(text('publisher')),
        META + 'ResourceDescription': b64(text('description')),
        'ETag': '"%s"' % sha1,
    }
    for meta in res.findall(q('meta')):
        headers[META + 'meta-' + meta.get('key', '')] = meta.get('value', '')
    return headers


class Handler(BaseHTTPRequestHandler):
    root = '.'
    ca = None
    tls = False

    def target(self):
        """(host, path) of the request, in proxy form or plain form."""
        url = urllib.parse.urlsplit(self.path)
        host = url.hostname if url.scheme else (self.headers.get('Host') or 'localhost').split(':')[0]
        return host.lower(), urllib.parse.unquote(url.path or '/')

    def local_file(self, host, path):
        full = os.path.normpath(os.path.join(self.root, host, posixpath.normpath(path).lstrip('/')))
        base = os.path.normpath(os.path.join(self.root, host))
        return full if full.startswith(base + os.sep) else None

    def send(self, code, body, headers=None, ctype='application/octet-stream', head=False):
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.end_headers()
        if not head:
            try:
                self.wfile.write(body)
            except (BrokenPipeError, ConnectionResetError):
                pass

    def do_GET(self, head=False):
        host, path = self.target()
        full = self.local_file(host, path)
        if full and os.path.isfile(full):
            with open(full, 'rb') as f:
                data = f.read()
            headers = package_headers(full, data)
            headers['Last-Modified'] = email.utils.formatdate(os.path.getmtime(full), usegmt=True)
            if os.path.isfile(full + '.meta.json'):
                with open(full + '.meta.json', encoding='utf-8') as f:
                    headers.update(json.load(f))
            ctype = 'application/vnd.rcx.audio' if headers.get('ETag') else 'application/octet-stream'
            return self.send(200, data, headers, ctype, head)
        parts = path.strip('/').split('/')
        if len(parts) == 3 and parts[0] == 'resource.cache':
            pkg = self.local_file(host, '/resource/' + parts[1])
            try:
                with zipfile.ZipFile(pkg) as zf:
                    return self.send(200, zf.read(parts[2]), head=head)
            except (TypeError, OSError, KeyError, zipfile.BadZipFile):
                pass
        self.send(404, b'Not Found', ctype='text/plain', head=head)

    def do_HEAD(self):
        self.do_GET(head=True)

    def do_CONNECT(self):
        """Opens the tunnel to HOST:443 and speaks TLS on it as HOST; the requests inside are served as the others."""
        host = self.path.rsplit(':', 1)[0].lower()
        if not re.fullmatch(r'[a-z0-9][a-z0-9.-]*', host):
            return self.send(400, b'Bad Request', ctype='text/plain')
        with log_lock:
            if host not in contexts:
                contexts[host] = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
                contexts[host].load_cert_chain(certificate(self.ca, host))
        self.send_response(200, 'Connection established')
        self.end_headers()
        try:
            self.connection = contexts[host].wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError):
            self.close_connection = True
            return
        self.rfile = self.connection.makefile('rb')
        self.wfile = self.connection.makefile('wb')
        self.tls = True
        self.close_connection = False

    def finish(self):
        super().finish()
        if self.tls:
            self.connection.close()

    def read_body(self):
        if 'chunked' in (self.headers.get('Transfer-Encoding') or '').lower():
            body = b''
            while True:
                size = int(self.rfile.readline().split(b';')[0].strip() or b'0', 16)
                if size == 0:
                    self.rfile.readline()
                    return body
                body += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def do_PUT(self):
        host, path = self.target()
        body = self.read_body()
        try:
            text = body.decode('utf-8')
        except UnicodeDecodeError:
            text = 'base64:' + base64.b64encode(body).decode('ascii')
        entry = {'time': datetime.datetime.now().isoformat(), 'method': self.command, 'host': host,
                 'path': path, 'query': urllib.parse.urlsplit(self.path).query,
                 'headers': dict(self.headers.items()), 'body': text}
        with log_lock, open(os.path.join(self.root, 'requests.log'), 'a', encoding='utf-8') as f:
            f.write(json.dumps(entry, ensure_ascii=False) + '\n')
        self.send(200, b'{}', ctype='application/json')

    do_POST = do_PUT

    def log_request(self, code='-', size='-'):
        if self.command:
            host, path = (self.path, '') if self.command == 'CONNECT' else self.target()
            with log_lock, open(os.path.join(self.root, 'access.log'), 'a', encoding='utf-8') as f:
                f.write('%s %s %s%s %s\n' % ('https' if self.tls else 'http', self.command, host, path, int(code)))

    def log_message(self, fmt, *args):
        pass


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument('--root', required=True)
    ap.add_argument('--port', type=int, required=True)
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--ca', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'ca'))
    args = ap.parse_args()
    Handler.root = os.path.abspath(args.root)
    Handler.ca = os.path.abspath(args.ca)
    ca = certificate(Handler.ca)
    os.makedirs(Handler.root, exist_ok=True)
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print('listening on %s:%d' % server.server_address[:2], flush=True)
    print('ca ' + ca, flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
