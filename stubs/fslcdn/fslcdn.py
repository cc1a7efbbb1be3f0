#!/usr/bin/env python3
"""Stand-in for the vendor's CDN (fslcdn.fenvalor.example), serving FSL data updates.

Builds a folder laid out like the CDN from the sample install (ELRIBEX/sample: its
install.sh lays out the data and the symbol zips) into a temporary directory and serves it
over HTTP on 127.0.0.1, both as a proxy (GET http://host/path) and directly (GET /path):
  updatesv2/update.txt                      first line: newest application version
  updatesv2/Catalogs2.4.zip, Symbols2.4.zip the catalog and symbol XML at the zip root
  updatesv2/hierarchy/<code>.xml            each catalog's hierarchy, lower-case name
  updatesv2/symbols/<zip>                   the symbol zips named by Zip2d/Zip3d
  updatesv2/symbolsondemand/{2d,3d}/<SYMBOL>.dwg
  Graphics/<SYMBOL>.gif                     blank placeholder line art
Anything else is 404. Stops on SIGTERM/SIGINT or when its parent process goes away.
Usage: fslcdn.py --port N [--version X]   (--port 0: a free port < 32768)
"""
import argparse, glob, random, http.server, os, shutil, signal, subprocess, sys, tempfile, threading, time, zipfile
import urllib.parse, xml.etree.ElementTree as ET

SAMPLE = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '..', 'ELRIBEX', 'sample')
# 1x1 white GIF
BLANK_GIF = (b'GIF89a\x01\x00\x01\x00\x80\x00\x00\xff\xff\xff\x00\x00\x00!\xf9\x04\x01\x00\x00\x00\x00'
             b',\x00\x00\x00\x00\x01\x00\x01\x00\x00\x02\x02D\x01\x00;')


def build(sample, work, version):
    """Install the sample into work/install and lay the CDN out in work/cdn; returns the CDN root."""
    prefix, cdn = os.path.join(work, 'install'), os.path.join(work, 'cdn')
    env = dict(os.environ, HOME=os.path.join(work, 'home'), MONO_REGISTRY_PATH=os.path.join(work, 'hklm'))
    subprocess.run(['bash', os.path.join(sample, 'install.sh'), prefix], env=env, check=True,
                   stdout=subprocess.DEVNULL)
    data = os.path.join(prefix, 'data')
    up = os.path.join(cdn, 'updatesv2')
    for d in ('hierarchy', 'symbols', 'symbolsondemand/2d', 'symbolsondemand/3d'):
        os.makedirs(os.path.join(up, d))
    os.makedirs(os.path.join(cdn, 'Graphics'))
    if version is None:  # default: the sample install's own version, so no newer one
        with open(os.path.join(sample, 'elribex.reg')) as f:
            version = [l.split('=', 1)[1].strip() for l in f if l.startswith('FSLVersion=')][0]
    with open(os.path.join(up, 'update.txt'), 'w') as f:
        f.write(version + '\n')
    for name in ('Catalogs2.4', 'Symbols2.4'):
        with zipfile.ZipFile(os.path.join(up, name + '.zip'), 'w', zipfile.ZIP_DEFLATED) as z:
            z.write(os.path.join(data, name + '.xml'), name + '.xml')
    for f in glob.glob(os.path.join(data, 'Hierarchy', '*.xml')):
        shutil.copy(f, os.path.join(up, 'hierarchy', os.path.basename(f).lower()))
    for f in glob.glob(os.path.join(data, 'symbols', '*.zip')):
        shutil.copy(f, os.path.join(up, 'symbols'))
    for dim in ('2d', '3d'):
        for f in glob.glob(os.path.join(sample, 'dwg', dim, '*.dwg')):
            shutil.copy(f, os.path.join(up, 'symbolsondemand', dim))
    for s in ET.parse(os.path.join(data, 'Symbols2.4.xml')).getroot().iter('Symbol'):
        with open(os.path.join(cdn, 'Graphics', s.get('syn') + '.gif'), 'wb') as f:
            f.write(BLANK_GIF)
    return cdn


class Handler(http.server.BaseHTTPRequestHandler):
    root = None

    def do_GET(self):
        # A proxy request names the whole URL; a direct one only the path.
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        file = os.path.normpath(os.path.join(self.root, path.lstrip('/')))
        if not file.startswith(self.root + os.sep) or not os.path.isfile(file):
            self.send_error(404)
            return
        with open(file, 'rb') as f:
            body = f.read()
        self.send_response(200)
        self.send_header('Content-Type', 'application/octet-stream')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write('fslcdn: %s\n' % (fmt % args))


def serve(port):
    # ELRIBEX reads the proxy port with Convert.ToInt16: port 0 picks a free one below 32768.
    for _ in range(100):
        try:
            return http.server.ThreadingHTTPServer(('127.0.0.1', port or random.randint(20000, 32767)), Handler)
        except OSError:
            if port:
                raise
    raise OSError('no free port')


def main():
    p = argparse.ArgumentParser(description='Stand-in for the FSL vendor CDN')
    p.add_argument('--port', type=int, required=True)
    p.add_argument('--version', help='newest application version in update.txt (default: the sample\'s FSLVersion)')
    a = p.parse_args()
    work = tempfile.mkdtemp(prefix='fslcdn-')
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        Handler.root = build(SAMPLE, work, a.version)
        server = serve(a.port)
        parent = os.getppid()

        def watch():  # end with the process that started us
            while os.getppid() == parent:
                time.sleep(1)
            os.kill(os.getpid(), signal.SIGTERM)
        threading.Thread(target=watch, daemon=True).start()
        print('fslcdn ready on 127.0.0.1:%d serving %s' % (server.server_address[1], Handler.root), flush=True)
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        shutil.rmtree(work, ignore_errors=True)


if __name__ == '__main__':
    main()
