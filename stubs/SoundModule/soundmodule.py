#!/usr/bin/env python3
"""Stand-in for the sound module hardware (the engine-sound controller the program configures).

A simulated module on a pseudo-terminal: it answers the serial frames that the device classes
send (Brivono.RCPlus: IO/SerialPortDevice.cs, Protocal.cs, Protocals/Messaging, Devices/SoundDevice*.cs
and the message and action classes of the three protocol generations) for generation 1, 2 or 3, chosen
by --model, and keeps what is written in memory so that reads give it back.

    python3 soundmodule.py --model pro|one|onex|pro2 --link /tmp/rcmodule0 [--accept-licence]
        [--product-id N] [--vehicles N] [--multi-rw] [--bootloader]

It prints the pty slave path, makes --link a symlink to it and serves until killed; after that
it prints one line per mode change ("bootloader", "application"), per firmware image written
("firmware <length> <sha256>") and per produce command ("produce <delay>"). The client sends
the image bare (length, then 512-byte blocks); as a real image holds the version string its
firmware reports, the first "v<a>.<b>.<c>[.<d>]" in an image written becomes the version the
module reports (4D); an image without one leaves it as it was. Mono's
SerialPort needs ptyfix.c (LD_PRELOAD, see the Makefile) to open a pty.

Wire format (SerialPortDevice.WriteToSendBuffer / FrameParser): F1 0E, u16 big-endian frame
length (payload + 6), payload, counter byte, XOR of all bytes before it. Payload = message id +
body, little-endian; the reply id is the request id | 0x80; errors are 29 + u16 code.
Licences (73) are refused with APIIsNotLicensed unless --accept-licence is given (tests only).
The multi-block probe (77 wrapping 4B) is refused with InvalidRequest, so the client sends
plain frames, unless --multi-rw is given (then 77/76 carry any request in 128-byte blocks,
and its reply, an error reply too, comes back inside the 77 data or the closing 76 reply).
"""

import argparse
import hashlib
import os
import pty
import re
import select
import signal
import struct
import termios
import tty
import uuid

# Models: key (last part of the model key) -> (protocol generation, product id, name shown in
# 4A/4D). Product ids = FirmwareId values (DeviceSystemInfo.cs; product table in
# DeviceModel.cs); --product-id overrides.
MODELS = {
    'pro': (1, 0x0001, 'SIM-PRO'),
    'one': (1, 0x0002, 'SIM-ONE'),
    'onex': (2, 0x0003, 'SIM-ONEX'),
    'pro2': (3, 0x0004, 'SIM-PRO2'),
}

# ErrorCodeEnum values (DeviceException.cs), u16 after id 29. BaseProtocal raises
# APIIsNotLicensed as DeviceLicenseException, InvalidRequest as DeviceException.
ERR_INVALID_REQUEST = 0x0001
ERR_API_NOT_LICENSED = 0x0002

# DeviceConfigVersion.Version1 (= _v1 = Ver1, DeviceEnums.cs), u32 in the firmware info (4D).
CONFIG_VERSION = 1

ERROR_ID = 0x29
BLOCK = 512
FRAME_MAX = 600
FLASH_SIZE = 16 * 1024 * 1024
# Generation 1: fixed flash areas per kind of track (3C reply, 16 x u32 big-endian).
V1_AREAS = {'standard': 8 << 20, 'special': 2 << 20, 'break': 2 << 20, 'valve': 1 << 20}
V1_SPECIAL_AUDIO_AREA = 1 << 20
# Generation 1 audio writes: request id -> (kind, data id, finish id).
V1_TRACKS = {
    0x33: ('standard', 0x30, 0x32),
    0x53: ('special', 0x51, 0x52),
    0x56: ('break', 0x54, 0x55),
    0x59: ('valve', 0x57, 0x58),
}
# Generation 2/3: the file system takes the flash less a reserved area.
V2_RESERVED = 1 << 20


class DeviceError(Exception):
    def __init__(self, code):
        Exception.__init__(self, code)
        self.code = code


def fixed(text, width):
    data = text.encode('utf-8')[:width]
    return data + bytes(width - len(data))


def text_of(data):
    return data.split(b'\0', 1)[0].decode('utf-8', 'replace')


def frame(payload):
    head = bytes([0xF1, 0x0E]) + struct.pack('>H', len(payload) + 6) + payload + b'\0'
    check = 0
    for b in head:
        check ^= b
    return head + bytes([check])


class FrameReader:
    """Streaming frame parser, as FrameParser.Input: bytes outside a frame (the AA probe
    bursts) are skipped, frames with a bad length or checksum are dropped."""

    def __init__(self):
        self.buf = bytearray()

    def feed(self, data):
        self.buf += data
        frames = []
        while True:
            start = self.buf.find(b'\xF1\x0E')
            if start < 0:
                del self.buf[:max(0, len(self.buf) - 1)]
                return frames
            del self.buf[:start]
            if len(self.buf) < 4:
                return frames
            length = struct.unpack('>H', self.buf[2:4])[0]
            if length < 6 or length > FRAME_MAX:
                del self.buf[:1]
                continue
            if len(self.buf) < length:
                return frames
            raw = bytes(self.buf[:length])
            check = 0
            for b in raw:
                check ^= b
            if check != 0:
                del self.buf[:1]
                continue
            del self.buf[:length]
            if length > 6:
                frames.append(raw[4:length - 2])


class Upload:
    """One audio or firmware write session: data blocks collected until the finish request."""

    def __init__(self, length, guid=None, name='', kind=None, vehicle=None, audio_type=None):
        self.length = length
        self.guid = guid
        self.name = name
        self.kind = kind
        self.vehicle = vehicle
        self.audio_type = audio_type
        self.data = bytearray(length)
        self.blocks = set()

    def put(self, index, block):
        pos = index * BLOCK
        if pos >= self.length:
            return
        part = block[:self.length - pos]
        self.data[pos:pos + len(part)] = part
        self.blocks.add(index)

    def complete(self):
        return len(self.blocks) >= (self.length + BLOCK - 1) // BLOCK


class SoundModule:
    def __init__(self, model, product_id, accept_licence, multi_rw, vehicles, bootloader):
        self.generation, default_id, self.name = MODELS[model]
        self.product_id = default_id if product_id is None else product_id
        self.accept_licence = accept_licence
        self.multi_rw = multi_rw
        self.isn = uuid.uuid4()
        self.boot_version = bytes([1, 0, 0, 0])
        self.firmware_version = 'v1.0.0'
        self.max_power = 100
        self.firmware = b''
        self.firmware_valid = True
        self.bootloader = bootloader
        self.baud_code = 0
        # Erased flash reads as FF: a blank system config makes the client write its default.
        self.system_config = bytes([0xFF]) * BLOCK
        self.device_info = bytes([0xFF]) * BLOCK
        self.write_protected = False
        self.licensed = False
        self.upload = None
        self.firmware_upload = None
        if self.generation == 1:
            self.vehicle_count = 1
            # Audio config slots 1..4 (index = vehicle id + 1).
            self.audio_config = {i: bytes([0xFF]) * BLOCK for i in range(1, 5)}
            # (AudioType byte, audio number) -> [guid bytes, name, size]; kind -> size used.
            self.audio_slots = {}
            self.area_used = dict.fromkeys(V1_AREAS, 0)
            self.last_track = None
        else:
            self.vehicle_count = vehicles
            self.audio_config = {i: bytes([0xFF]) * BLOCK for i in range(vehicles)}
            # (vehicle id, AudioType byte) -> [guid bytes, name, data]
            self.audio_slots = {}
        self.read_sessions = {}
        self.write_sessions = {}

    # ---- dispatch -------------------------------------------------------------------------

    def answer(self, payload):
        """Reply payload for one request payload (errors become 29 + u16 code)."""
        try:
            return self.request(payload)
        except DeviceError as e:
            return bytes([ERROR_ID]) + struct.pack('<H', e.code)
        except (IndexError, struct.error, ValueError):
            return bytes([ERROR_ID]) + struct.pack('<H', ERR_INVALID_REQUEST)

    def request(self, payload):
        mid, body = payload[0], payload[1:]
        if mid in (0x76, 0x77):
            if not self.multi_rw:
                raise DeviceError(ERR_INVALID_REQUEST)
            return self.multi_write(body) if mid == 0x76 else self.multi_read(body)
        if self.bootloader:
            handler = self.BOOT_HANDLERS.get(mid)
        elif self.generation == 1:
            handler = self.V1_HANDLERS.get(mid) or self.APP_HANDLERS.get(mid)
        else:
            handler = self.V2_HANDLERS.get(mid) or self.APP_HANDLERS.get(mid)
        if handler is None:
            raise DeviceError(ERR_INVALID_REQUEST)
        reply = handler(self, mid, body)
        return bytes([mid | 0x80]) + (reply or b'')

    # ---- multi-block transfer (77 read, 76 write; 128-byte blocks) -------------------------

    def multi_read(self, body):
        sid, pos, length = body[0], struct.unpack_from('<H', body, 1)[0], struct.unpack_from('<H', body, 3)[0]
        inner = body[5:]
        if inner:
            reply = self.answer(inner)
            self.read_sessions[sid] = reply
        elif sid not in self.read_sessions:
            raise DeviceError(ERR_INVALID_REQUEST)
        chunk = self.read_sessions[sid][pos:pos + length]
        if len(chunk) < length:
            del self.read_sessions[sid]
        return bytes([0xF7]) + chunk

    def multi_write(self, body):
        sid, pos = body[0], struct.unpack_from('<H', body, 1)[0]
        chunk = body[3:]
        if chunk:
            data = self.write_sessions.setdefault(sid, bytearray())
            if pos == 0:
                del data[:]
            if pos != len(data):
                del self.write_sessions[sid]
                raise DeviceError(ERR_INVALID_REQUEST)
            data += chunk
            return bytes([0xF6])
        data = self.write_sessions.pop(sid, None)
        if not data:
            raise DeviceError(ERR_INVALID_REQUEST)
        return bytes([0xF6]) + self.answer(bytes(data))

    # ---- all generations ------------------------------------------------------------------

    def get_working_program(self, mid, body):
        # GetWorkingProgramResponseMessage: 00 = bootloader, anything else = application.
        return bytes([0x00 if self.bootloader else 0x01])

    def read_system_info(self, mid, body):
        return self.isn.bytes_le + struct.pack('<H', self.product_id) + self.boot_version + fixed(self.name, 12)

    def set_baud_rate(self, mid, body):
        self.baud_code = body[0]
        return b''

    def read_firmware_info(self, mid, body):
        return (fixed(self.firmware_version, 16) + struct.pack('<I', CONFIG_VERSION)
                + bytes([self.max_power]) + fixed(self.name, 32))

    def read_device_info(self, mid, body):
        return self.device_info

    def write_device_info(self, mid, body):
        info = bytes(body[:BLOCK])
        if len(info) < BLOCK:
            raise DeviceError(ERR_INVALID_REQUEST)
        # The region (channel) code is fixed once written: 0 = read-only.
        if self.device_info[0] != 0xFF and self.device_info[:4] != info[:4]:
            return bytes([0])
        self.device_info = info
        return bytes([1])

    def set_mode(self, bootloader):
        if bootloader != self.bootloader:
            print('bootloader' if bootloader else 'application', flush=True)
        self.bootloader = bootloader

    def run_to_bootloader(self, mid, body):
        self.set_mode(True)
        return b''

    def run_to_application(self, mid, body):
        self.set_mode(not self.firmware_valid)
        return b''

    def get_throttle_position(self, mid, body):
        # No receiver is attached: every channel reads the neutral pulse width.
        return struct.pack('<H', 1500)

    def set_write_protected(self, mid, body):
        self.write_protected = body[0] == 0x00
        return b''

    def get_write_protected(self, mid, body):
        return bytes([0x00 if self.write_protected else 0x01])

    def read_hardware_info(self, mid, body):
        return bytes([1]) + struct.pack('<H', 740)

    def write_license(self, mid, body):
        length = struct.unpack_from('<H', body, 0)[0]
        if not self.accept_licence or length == 0 or len(body) < 2 + length:
            self.licensed = False
            raise DeviceError(ERR_API_NOT_LICENSED)
        self.licensed = True
        return b''

    def firmware_start(self, mid, body):
        self.firmware_upload = Upload(struct.unpack_from('<I', body, 0)[0])
        self.firmware_valid = False
        return b''

    def firmware_data(self, mid, body):
        if self.firmware_upload is None:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.firmware_upload.put(struct.unpack_from('<H', body, 0)[0], body[2:2 + BLOCK])
        return b''

    def firmware_finished(self, mid, body):
        upload, self.firmware_upload = self.firmware_upload, None
        if upload is None or not upload.complete():
            raise DeviceError(ERR_INVALID_REQUEST)
        self.firmware = bytes(upload.data)
        self.firmware_valid = True
        version = re.search(rb'v\d+(\.\d+){2,3}', self.firmware)
        if version:
            self.firmware_version = version.group().decode()
        print('firmware', len(self.firmware), hashlib.sha256(self.firmware).hexdigest(), flush=True)
        # The new firmware starts once the reply is out (the client only waits for the restart).
        self.set_mode(False)
        return b''

    def check_licensed(self):
        if not self.licensed:
            raise DeviceError(ERR_API_NOT_LICENSED)
        self.licensed = False

    # ---- generation 1 ---------------------------------------------------------------------

    def v1_read_system_config(self, mid, body):
        return self.system_config

    def v1_write_system_config(self, mid, body):
        if len(body) < BLOCK:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.system_config = bytes(body[:BLOCK])
        return b''

    def v1_read_flash_space(self, mid, body):
        used = self.area_used
        free = FLASH_SIZE - sum(used.values())
        words = [used['standard'], used['special'], used['break'],
                 V1_AREAS['standard'], V1_AREAS['special'], V1_AREAS['break'],
                 FLASH_SIZE, free, used['valve'], V1_AREAS['valve'],
                 0, V1_SPECIAL_AUDIO_AREA, 0, 0, 0, 0]
        return struct.pack('>16I', *words)

    def v1_read_audio_config(self, mid, body):
        if body[0] not in self.audio_config:
            raise DeviceError(ERR_INVALID_REQUEST)
        return self.audio_config[body[0]]

    def v1_write_audio_config(self, mid, body):
        if body[0] not in self.audio_config or len(body) < 1 + BLOCK:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.audio_config[body[0]] = bytes(body[1:1 + BLOCK])
        return b''

    def v1_read_audio_info(self, mid, body):
        guid, name, size = self.audio_slots.get((body[0], body[1]), (bytes(16), '', 0))
        return guid + fixed(name, 40)

    def v1_write_audio_start(self, mid, body):
        self.check_licensed()
        count = body[0]
        if count < 1 or count > 4:
            raise DeviceError(ERR_INVALID_REQUEST)
        entries = [struct.unpack_from('<I16s', body, 1 + 20 * i) for i in range(count)]
        kind = V1_TRACKS[mid][0]
        length = sum(e[0] for e in entries)
        if length > V1_AREAS[kind]:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.upload = Upload(length, guid=entries[0][1], kind=kind)
        self.area_used[kind] = 0
        return b''

    def v1_write_audio_data(self, mid, body):
        upload = self.upload
        if upload is None or V1_TRACKS_BY_DATA.get(mid) != upload.kind:
            raise DeviceError(ERR_INVALID_REQUEST)
        for pos in range(0, len(body) - 1, 2 + BLOCK):
            index = struct.unpack_from('<h', body, pos)[0]
            if index >= 0:
                upload.put(index, body[pos + 2:pos + 2 + BLOCK])
        return b''

    def v1_write_audio_finished(self, mid, body):
        upload = self.upload
        if upload is None or V1_TRACKS_BY_FINISH.get(mid) != upload.kind or not upload.complete():
            raise DeviceError(ERR_INVALID_REQUEST)
        self.upload = None
        self.area_used[upload.kind] = upload.length
        self.last_track = upload
        return b''

    def v1_write_audio_name(self, mid, body):
        key = (body[0], body[1])
        name = text_of(body[2:42])
        slot = self.audio_slots.get(key, [bytes(16), '', 0])
        if self.last_track is not None:
            slot = [self.last_track.guid, name, self.last_track.length]
            self.last_track = None
        slot[1] = name
        self.audio_slots[key] = slot
        return b''

    # ---- generations 2 and 3 --------------------------------------------------------------

    def v2_used(self, exclude=None):
        # Files take whole 4 KiB sectors.
        return sum((len(s[2]) + 4095) // 4096 * 4096 for s in self.audio_slots.values() if s is not exclude)

    def v2_vehicle(self, vehicle):
        if vehicle >= self.vehicle_count:
            raise DeviceError(ERR_INVALID_REQUEST)
        return vehicle

    def v2_read_system_config(self, mid, body):
        return self.system_config

    def v2_write_system_config(self, mid, body):
        return self.v1_write_system_config(mid, body)

    def v2_read_flash_space(self, mid, body):
        fs_size = FLASH_SIZE - V2_RESERVED
        fs_free = fs_size - self.v2_used()
        return bytes([self.vehicle_count]) + struct.pack('<4I', fs_size, fs_free, FLASH_SIZE, fs_free) + bytes(16)

    def v2_read_audio_config(self, mid, body):
        return self.audio_config[self.v2_vehicle(body[0])]

    def v2_write_audio_config(self, mid, body):
        vehicle = self.v2_vehicle(body[0])
        if len(body) < 1 + BLOCK:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.audio_config[vehicle] = bytes(body[1:1 + BLOCK])
        return b''

    def v2_read_audio_info(self, mid, body):
        guid, name, data = self.audio_slots.get((self.v2_vehicle(body[1]), body[0]), (bytes(16), '', b''))
        return guid + fixed(name, 40) + struct.pack('<I', len(data))

    def v2_audio_delete(self, mid, body):
        if self.audio_slots.pop((self.v2_vehicle(body[1]), body[0]), None) is None:
            raise DeviceError(ERR_INVALID_REQUEST)
        return b''

    def v2_flash_format(self, mid, body):
        self.audio_slots.clear()
        return b''

    def v2_produce_command(self, mid, body):
        print('produce', struct.unpack_from('<I', body, 0)[0], flush=True)
        return b''

    def v2_write_audio_start(self, mid, body):
        self.check_licensed()
        vehicle, audio_type = self.v2_vehicle(body[0]), body[1]
        guid = bytes(body[2:18])
        length = struct.unpack_from('<I', body, 18)[0]
        name = text_of(body[22:62])
        # The slot's old file is replaced, so its space counts as free.
        old = self.audio_slots.get((vehicle, audio_type))
        if length > FLASH_SIZE - V2_RESERVED - self.v2_used(exclude=old):
            raise DeviceError(ERR_INVALID_REQUEST)
        self.upload = Upload(length, guid=guid, name=name, vehicle=vehicle, audio_type=audio_type)
        return b''

    def v2_write_audio_data(self, mid, body):
        if self.upload is None:
            raise DeviceError(ERR_INVALID_REQUEST)
        self.upload.put(struct.unpack_from('<H', body, 0)[0], body[2:2 + BLOCK])
        return b''

    def v2_write_audio_finished(self, mid, body):
        upload, self.upload = self.upload, None
        if upload is None or not upload.complete():
            raise DeviceError(ERR_INVALID_REQUEST)
        self.audio_slots[(upload.vehicle, upload.audio_type)] = [upload.guid, upload.name, bytes(upload.data)]
        return b''

    APP_HANDLERS = {
        0x4B: get_working_program,
        0x4A: read_system_info,
        0x78: set_baud_rate,
        0x4D: read_firmware_info,
        0x75: read_device_info,
        0x74: write_device_info,
        0x4C: run_to_bootloader,
        0x3B: run_to_application,
        0x4E: get_throttle_position,
        0x70: set_write_protected,
        0x71: get_write_protected,
        0x72: read_hardware_info,
        0x73: write_license,
    }

    BOOT_HANDLERS = {
        0x4B: get_working_program,
        0x4A: read_system_info,
        0x78: set_baud_rate,
        0x4C: run_to_bootloader,
        0x3B: run_to_application,
        0x3A: firmware_start,
        0x38: firmware_data,
        0x39: firmware_finished,
    }

    V1_HANDLERS = {
        0x46: v1_read_system_config,
        0x47: v1_write_system_config,
        0x3C: v1_read_flash_space,
        0x48: v1_read_audio_config,
        0x49: v1_write_audio_config,
        0x3D: v1_read_audio_info,
        0x60: v1_write_audio_name,
    }
    V1_HANDLERS.update(dict.fromkeys(V1_TRACKS, v1_write_audio_start))
    V1_HANDLERS.update(dict.fromkeys((t[1] for t in V1_TRACKS.values()), v1_write_audio_data))
    V1_HANDLERS.update(dict.fromkeys((t[2] for t in V1_TRACKS.values()), v1_write_audio_finished))

    V2_HANDLERS = {
        0x46: v2_read_system_config,
        0x47: v2_write_system_config,
        0x3C: v2_read_flash_space,
        0x48: v2_read_audio_config,
        0x49: v2_write_audio_config,
        0x3D: v2_read_audio_info,
        0x79: v2_audio_delete,
        0x7A: v2_flash_format,
        0x7B: v2_produce_command,
        0x33: v2_write_audio_start,
        0x30: v2_write_audio_data,
        0x32: v2_write_audio_finished,
    }


V1_TRACKS_BY_DATA = {t[1]: t[0] for t in V1_TRACKS.values()}
V1_TRACKS_BY_FINISH = {t[2]: t[0] for t in V1_TRACKS.values()}


def serve(module, link):
    master, slave = pty.openpty()
    # Raw, no echo; the slave stays open here so the client may close and reopen it.
    tty.setraw(slave)
    path = os.ttyname(slave)
    if os.path.islink(link):
        os.unlink(link)
    os.symlink(path, link)
    print(path, flush=True)

    def stop(signum, frame_):
        raise SystemExit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    reader = FrameReader()
    try:
        while True:
            ready, _, _ = select.select([master], [], [])
            if not ready:
                continue
            data = os.read(master, 4096)
            for payload in reader.feed(data):
                reply = frame(module.answer(payload))
                # Anything the client left unread belongs to an earlier request.
                termios.tcflush(slave, termios.TCIFLUSH)
                os.write(master, reply)
    finally:
        if os.path.islink(link) and os.readlink(link) == path:
            os.unlink(link)


def main():
    parser = argparse.ArgumentParser(description='Simulated sound module on a pseudo-terminal.')
    parser.add_argument('--model', required=True, choices=sorted(MODELS))
    parser.add_argument('--link', required=True, help='symlink to create for the pty slave')
    parser.add_argument('--accept-licence', action='store_true', help='accept audio licences (tests only)')
    parser.add_argument('--product-id', type=lambda s: int(s, 0), help='FirmwareId sent in 4A (default per model)')
    parser.add_argument('--multi-rw', action='store_true', help='accept the 76/77 multi-block transfer')
    parser.add_argument('--vehicles', type=int, default=1, help='vehicle count (generations 2 and 3)')
    parser.add_argument('--bootloader', action='store_true', help='start in the bootloader')
    args = parser.parse_args()
    module = SoundModule(args.model, args.product_id, args.accept_licence, args.multi_rw,
                         args.vehicles, args.bootloader)
    serve(module, args.link)


if __name__ == '__main__':
    main()
