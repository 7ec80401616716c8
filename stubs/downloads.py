"""Stand-in for the download servers downloads.example and files.example.

Packs SITE/882A into SITE/882A.rar (RAR 4, files stored), then serves SITE on 127.0.0.1:PORT.
Usage: downloads.py SITE PORT
"""
import functools, http.server, os, struct, sys, zlib


def block(kind, flags, body):
    head = struct.pack('<BHH', kind, flags, 7 + len(body)) + body
    return struct.pack('<H', zlib.crc32(head) & 0xFFFF) + head


def pack(folder, archive):
    with open(archive, 'wb') as out:
        out.write(b'Rar!\x1a\x07\x00' + block(0x73, 0, bytes(6)))
        for root, dirs, files in os.walk(folder):
            for name in files:
                path = os.path.join(root, name)
                data = open(path, 'rb').read()
                key = os.path.relpath(path, folder).replace(os.sep, '\\').encode()
                fields = struct.pack('<IIBIIBBHI', len(data), len(data), 2, zlib.crc32(data), 0x210000, 20, 0x30, len(key), 0x20)
                out.write(block(0x74, 0x8000, fields + key) + data)


site, port = sys.argv[1], int(sys.argv[2])
pack(os.path.join(site, '882A'), os.path.join(site, '882A.rar'))
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=site)
http.server.ThreadingHTTPServer(('127.0.0.1', port), handler).serve_forever()
