#!/usr/bin/env python3
"""Stand-in for the DNS server that publishes the program's server list (SRV records).

A plain UDP DNS server on a loopback port answering from a small zone file whose lines are
    <name> SRV <priority> <weight> <port> <target>
(blank lines and lines starting with ';' or '#' are skipped). SRV and ANY questions for a name
are answered with its SRV records; another type for a known name gets an empty answer, an
unknown name NXDOMAIN. With --minimal-any an ANY question gets, as many resolvers give today
(RFC 8482), one HINFO record "RFC8482" in place of the name's records.

    python3 stubs/DnsServer/dnsserver.py --zone FILE --port N [--host 127.0.0.1] [--minimal-any]

--port 0 takes a free port. The first line printed is "listening on HOST:PORT".
"""
import argparse
import socket
import struct

TYPE_SRV, TYPE_ANY, TYPE_HINFO, CLASS_IN = 33, 255, 13, 1
TTL = 60


def norm(name):
    return name.rstrip('.').lower()


def load_zone(path):
    zone = {}
    with open(path, encoding='utf-8') as f:
        for line in f:
            parts = line.split()
            if not parts or parts[0][0] in ';#':
                continue
            name, rtype, prio, weight, port, target = parts
            if rtype.upper() != 'SRV':
                raise ValueError('unsupported record type: ' + line.strip())
            zone.setdefault(norm(name), []).append((int(prio), int(weight), int(port), target))
    return zone


def encode_name(name):
    out = b''
    for label in norm(name).split('.'):
        if label:
            raw = label.encode('ascii')
            out += bytes([len(raw)]) + raw
    return out + b'\0'


def read_question(data):
    labels, pos = [], 12
    while data[pos]:
        n = data[pos]
        labels.append(data[pos + 1:pos + 1 + n].decode('ascii'))
        pos += 1 + n
    qtype, qclass = struct.unpack('>HH', data[pos + 1:pos + 5])
    return '.'.join(labels), qtype, qclass, pos + 5


def answer(data, zone, minimal_any=False):
    qid, flags, qdcount = struct.unpack('>HHH', data[:6])
    if flags & 0x8000 or qdcount != 1:
        return None
    name, qtype, qclass, end = read_question(data)
    records = zone.get(norm(name))
    rcode = 3 if records is None else 0
    answers = b''
    count = 0
    if records and qtype == TYPE_ANY and qclass == CLASS_IN and minimal_any:
        rdata = b'\x07RFC8482\x00'
        answers = b'\xc0\x0c' + struct.pack('>HHIH', TYPE_HINFO, CLASS_IN, TTL, len(rdata)) + rdata
        count = 1
    elif records and qtype in (TYPE_SRV, TYPE_ANY) and qclass == CLASS_IN:
        for prio, weight, port, target in records:
            rdata = struct.pack('>HHH', prio, weight, port) + encode_name(target)
            answers += (b'\xc0\x0c' + struct.pack('>HHIH', TYPE_SRV, CLASS_IN, TTL, len(rdata))
                        + rdata)
            count += 1
    # QR, AA, RA set; opcode and RD copied from the question.
    rflags = 0x8400 | (flags & 0x7900) | 0x0080 | rcode
    return struct.pack('>HHHHHH', qid, rflags, 1, count, 0, 0) + data[12:end] + answers


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--zone', required=True)
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--host', default='127.0.0.1')
    parser.add_argument('--minimal-any', action='store_true',
                        help='answer ANY with one HINFO record (RFC 8482)')
    args = parser.parse_args()
    zone = load_zone(args.zone)
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((args.host, args.port))
    print('listening on %s:%d' % sock.getsockname(), flush=True)
    while True:
        data, peer = sock.recvfrom(4096)
        try:
            reply = answer(data, zone, args.minimal_any)
        except (IndexError, struct.error, UnicodeDecodeError):
            reply = None
        if reply:
            sock.sendto(reply, peer)


if __name__ == '__main__':
    main()
