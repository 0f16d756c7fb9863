#!/usr/bin/env python3
"""Builds the placeholder asset archives the game reads (src/Assets.cs) from assets/names.txt.

    python3 assets/make_archives.py OUTPUT_FOLDER

Writes OUTPUT_FOLDER/gibz_graphics.dat, gibz_audio.dat and gibz_music.dat, password-protected zip
files (traditional PKWARE encryption, deflate) holding blank one-colour PNG images, sprite XML
(docs/sprite-xml.md), silent WAV clips and Debian's DejaVu Sans font (package fonts-dejavu-core)
under each font name. Also makes the empty folders listed under [folders]. These are placeholders,
not art. The output is the same on every run.
"""

import hashlib
import os
import struct
import sys
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
NAMES = os.path.join(HERE, "names.txt")
FONT = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"

# The passwords as src/Assets.cs sets them on each archive.
PASSWORDS = {
    "gibz_graphics.dat": b"GRAPHICS_ARCHIVE_PASSWORD",
    "gibz_audio.dat": b"AUDIO_ARCHIVE_PASSWORD",
    "gibz_music.dat": b"MUSIC_ARCHIVE_PASSWORD",
}

COLOUR = bytes((160, 160, 160, 128))  # one flat, half transparent grey (RGBA)
DEFAULT_SIZE = (64, 64)


# ---- names.txt -------------------------------------------------------------------------------

class Sprite:
    def __init__(self, size=DEFAULT_SIZE, frames=1, nest=0, depth=1, plain=(), at=(0, 0), origin=None, fill=None):
        self.size = size
        self.at = at  # where it sits as a node on its parent's frame
        self.origin = origin  # registration point of its frames (None: origin_of decides)
        self.fill = fill  # per frame, the part of its width shown in COLOUR (None: all of it)
        self.frames = frames
        self.nest = nest
        self.depth = depth
        self.plain = plain  # top-level frames (from 1) that are plain frames holding outer_nodes
        self.nodes = []  # (name, kind, value): kind "sprite" (Sprite), "ref" (path), "point" ((x, y))
        self.outer_nodes = []  # the same, for the nodes marked ^ (on the outer frames of a nest)


def parse_attrs(words, where):
    attrs = {}
    for word in words:
        if "x" in word and "=" not in word and word.replace("x", "").isdigit():
            w, h = word.split("x")
            attrs["size"] = (int(w), int(h))
        elif "=" in word:
            key, value = word.split("=", 1)
            if key not in ("frames", "nest", "depth", "plain", "at", "origin", "fill"):
                sys.exit("%s: unknown attribute %s" % (where, word))
            if key == "plain":
                attrs[key] = tuple(int(frame) for frame in value.split(","))
            elif key in ("at", "origin", "fill"):
                attrs[key] = tuple(float(n) for n in value.split(","))
            else:
                attrs[key] = int(value)
        else:
            sys.exit("%s: cannot read %r" % (where, word))
    return attrs


def read_names():
    sections = {"graphics": [], "audio": [], "music": [], "folders": []}
    sprites = {}  # path -> Sprite, in file order
    section = None
    stack = []  # (indent, Sprite)
    with open(NAMES, encoding="utf-8") as f:
        for number, raw in enumerate(f, 1):
            where = "names.txt:%d" % number
            line = raw.rstrip("\n")
            if not line.strip() or line.lstrip().startswith("#"):
                continue
            if line.startswith("[") and line.endswith("]"):
                section = line[1:-1]
                stack = []
                continue
            if section != "graphics":
                sections[section].append(line.rstrip())
                continue
            indent = len(line) - len(line.lstrip(" "))
            words = line.split()
            if indent == 0:
                path = words[0]
                if path.lower().endswith(".xml"):
                    if path.lower() in (p.lower() for p in sprites):
                        sys.exit("%s: %s listed twice" % (where, path))
                    sprite = Sprite(**parse_attrs(words[1:], where))
                    sprites[path] = sprite
                    stack = [(0, sprite)]
                else:
                    sections["graphics"].append((path, parse_attrs(words[1:], where)))
                    stack = []
                continue
            while stack and stack[-1][0] >= indent:
                stack.pop()
            if not stack:
                sys.exit("%s: node outside a sprite" % where)
            parent = stack[-1][1]
            name = words[0]
            nodes = parent.nodes
            if name.startswith("^"):
                if len(stack) != 1 or not parent.nest or not parent.plain:
                    sys.exit("%s: ^ node outside a sprite with nest= and plain=" % where)
                name = name[1:]
                nodes = parent.outer_nodes
            if len(words) >= 3 and words[1] == "=":
                nodes.append((name, "ref", (words[2], parse_attrs(words[3:], where).get("at", (0, 0)))))
            elif len(words) >= 2 and words[1] == "point":
                x, y = (words[2].split(",") if len(words) > 2 else ("0", "0"))
                nodes.append((name, "point", (float(x), float(y))))
            else:
                node = Sprite(**parse_attrs(words[1:], where))
                nodes.append((name, "sprite", node))
                stack.append((indent, node))
    return sprites, sections


# ---- file contents ---------------------------------------------------------------------------

_png_cache = {}


def png(width, height, fill=None):
    """A width x height PNG, every pixel COLOUR; with fill, a strip of len(fill) frames side by side,
    each COLOUR over that part of its width from the left and clear over the rest."""
    key = (width, height, fill)
    if key not in _png_cache:
        def chunk(kind, data):
            return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
        row = b"\0" + COLOUR * width
        if fill:
            row = b"\0" + b"".join(COLOUR * round(width * part) + bytes(4) * (width - round(width * part))
                                   for part in fill)
            width *= len(fill)
        raw = row * height
        _png_cache[key] = (b"\x89PNG\r\n\x1a\n"
                           + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 6, 0, 0, 0))
                           + chunk(b"IDAT", zlib.compress(raw, 9))
                           + chunk(b"IEND", b""))
    return _png_cache[key]


def wav():
    """0.1 s of silence, 16-bit mono, 22050 Hz."""
    rate, samples = 22050, 2205
    data = b"\0\0" * samples
    return (b"RIFF" + struct.pack("<I", 36 + len(data)) + b"WAVE"
            + b"fmt " + struct.pack("<IHHIIHH", 16, 1, 1, rate, rate * 2, 2, 16)
            + b"data" + struct.pack("<I", len(data)) + data)


def num(value):
    return ("%g" % value)


# Menu art the code places (and hit-tests) by its middle: MainMenu's title, OptionsSubMenu's paper.
CENTRED = ("gui/menu/main/title.xml", "gui/menu/paperbackground.xml")


def origin_of(path, size, top_level):
    """Menus, HUD and level art are placed by their top-left corner, buttons (placed and hit-tested
    around their middle) and CENTRED art by their centre, characters and objects stand on their
    bottom centre, effects and nodes are centred."""
    w, h = size
    root = path.split("/")[0].lower()
    if path.lower().startswith("gui/button/") or path.lower() in CENTRED:
        return w // 2, h // 2
    if root in ("gui", "level"):
        return 0, 0
    if root in ("character", "object") and top_level:
        return w // 2, h
    return w // 2, h // 2


def write_sprites(sprites, files):
    """Adds path -> bytes for every sprite XML and its texture to files."""

    def node_lines_of(base, nodes):
        node_lines = []
        for node_name, kind, value in nodes:
            if kind == "point":
                node_lines.append('    <point name="%s" x="%s" y="%s"/>' % (node_name, num(value[0]), num(value[1])))
            else:
                if kind == "ref":
                    (child, at), depth = value, 1
                else:
                    child, depth, at = base + "_" + node_name + ".xml", value.depth, value.at
                    emit(child, value, False)
                node_lines.append('    <node name="%s" sprite="%s" x="%s" y="%s" depth="%d"/>'
                                  % (node_name, child, num(at[0]), num(at[1]), depth))
        return node_lines

    def frame_lines(size, origin, node_lines, x=0):
        frame = '  <frame x="%d" y="0" width="%d" height="%d" originX="%s" originY="%s"' % (
            (x,) + size + tuple(num(n) for n in origin))
        if not node_lines:
            return [frame + "/>"]
        return [frame + ">"] + node_lines + ["  </frame>"]

    def emit(path, sprite, top_level):
        base = path[:-4]
        name = base.replace("/", "_")
        texture = base + ".png"
        w, h = sprite.size
        ox, oy = sprite.origin or origin_of(path, sprite.size, top_level)
        if sprite.nest:
            # Frames listed in plain= are plain image frames holding the ^ nodes (which the code
            # looks up on the outer model); every other top-level frame plays path_anim.xml.
            anim = base + "_anim.xml"
            outer_lines = node_lines_of(base, sprite.outer_nodes)
            lines = ['<sprite name="%s"%s>' % (name, ' texture="%s"' % texture if sprite.plain else "")]
            for frame in range(1, sprite.nest + 1):
                if frame in sprite.plain:
                    lines += frame_lines((w, h), (ox, oy), outer_lines)
                else:
                    lines.append('  <nested sprite="%s"/>' % anim)
            lines.append("</sprite>")
            files[path] = ("\n".join(lines) + "\n").encode()
            if sprite.plain:
                files[texture] = png(w, h)
            inner = Sprite(sprite.size, sprite.frames, 0, sprite.depth, origin=sprite.origin, fill=sprite.fill)
            inner.nodes = sprite.nodes
            emit(anim, inner, top_level)
            return
        node_lines = node_lines_of(base, sprite.nodes)
        lines = ['<sprite name="%s" texture="%s">' % (name, texture)]
        if sprite.fill and len(sprite.fill) != sprite.frames:
            sys.exit("%s: fill= needs one part per frame" % path)
        for frame in range(sprite.frames):
            lines += frame_lines((w, h), (ox, oy), node_lines, w * frame if sprite.fill else 0)
        lines.append("</sprite>")
        files[path] = ("\n".join(lines) + "\n").encode()
        files[texture] = png(w, h, sprite.fill)

    for path, sprite in sprites.items():
        emit(path, sprite, True)

    for path in files:
        if path.lower().endswith(".xml"):
            text = files[path].decode()
            for part in text.split('sprite="')[1:]:
                ref = part.split('"')[0]
                if ref not in files:
                    sys.exit("%s refers to %s, which names.txt does not list" % (path, ref))


# ---- zip with traditional PKWARE encryption --------------------------------------------------

def _crc_table():
    table = []
    for n in range(256):
        c = n
        for _ in range(8):
            c = (c >> 1) ^ 0xEDB88320 if c & 1 else c >> 1
        table.append(c)
    return table


CRC_TABLE = _crc_table()


def zip_encrypt(password, data, crc, seed):
    k0, k1, k2 = 0x12345678, 0x23456789, 0x34567890
    table = CRC_TABLE
    for byte in password:
        k0 = (k0 >> 8) ^ table[(k0 ^ byte) & 0xFF]
        k1 = ((k1 + (k0 & 0xFF)) * 134775813 + 1) & 0xFFFFFFFF
        k2 = (k2 >> 8) ^ table[(k2 ^ (k1 >> 24)) & 0xFF]
    # 12-byte header: 11 fixed bytes (derived from the content, so the output is deterministic)
    # and the CRC's high byte, which readers check the password against.
    header = bytearray(hashlib.sha256(seed).digest()[:11]) + bytes(((crc >> 24) & 0xFF,))
    out = bytearray(len(header) + len(data))
    i = 0
    for part in (header, data):
        for byte in part:
            t = (k2 | 2) & 0xFFFF
            out[i] = byte ^ (((t * (t ^ 1)) >> 8) & 0xFF)
            i += 1
            k0 = (k0 >> 8) ^ table[(k0 ^ byte) & 0xFF]
            k1 = ((k1 + (k0 & 0xFF)) * 134775813 + 1) & 0xFFFFFFFF
            k2 = (k2 >> 8) ^ table[(k2 ^ (k1 >> 24)) & 0xFF]
    return bytes(out)


def write_zip(target, password, entries):
    """entries: list of (name, bytes). Deflated, encrypted, fixed 1980-01-01 timestamps."""
    cache = {}
    local = bytearray()
    central = bytearray()
    for name, data in entries:
        key = hashlib.sha256(data).digest()
        if key not in cache:
            crc = zlib.crc32(data) & 0xFFFFFFFF
            compressor = zlib.compressobj(9, zlib.DEFLATED, -15)
            packed = compressor.compress(data) + compressor.flush()
            cache[key] = (crc, zip_encrypt(password, packed, crc, key))
        crc, payload = cache[key]
        raw_name = name.encode("ascii")
        offset = len(local)
        # version 2.0, flags: encrypted, method deflate, time 0, date 1980-01-01
        fields = struct.pack("<HHHHHIIIHH", 20, 1, 8, 0, 0x21, crc, len(payload), len(data), len(raw_name), 0)
        local += b"PK\x03\x04" + fields + raw_name + payload
        central += (b"PK\x01\x02" + struct.pack("<H", 20) + fields
                    + struct.pack("<HHHII", 0, 0, 0, 0, offset) + raw_name)
    end = struct.pack("<IHHHHIIH", 0x06054B50, 0, 0, len(entries), len(entries), len(central), len(local), 0)
    with open(target, "wb") as f:
        f.write(local + central + end)


# ---- main ------------------------------------------------------------------------------------

def main():
    if len(sys.argv) != 2:
        sys.exit("usage: make_archives.py OUTPUT_FOLDER")
    out = sys.argv[1]
    os.makedirs(out, exist_ok=True)

    sprites, sections = read_names()

    graphics = {}
    write_sprites(sprites, graphics)
    with open(FONT, "rb") as f:
        font = f.read()
    for path, attrs in sections["graphics"]:
        if path.lower().endswith((".ttf", ".otf")):
            graphics[path] = font
        elif path.lower().endswith(".png"):
            graphics[path] = png(*attrs.get("size", DEFAULT_SIZE))
        else:
            sys.exit("names.txt: cannot make %s" % path)

    sound = wav()
    archives = {
        "gibz_graphics.dat": sorted(graphics.items()),
        "gibz_audio.dat": [(name, sound) for name in sections["audio"]],
        "gibz_music.dat": [(name, sound) for name in sections["music"]],
    }
    for archive, entries in archives.items():
        write_zip(os.path.join(out, archive), PASSWORDS[archive], entries)

    for folder in sections["folders"]:
        os.makedirs(os.path.join(out, folder), exist_ok=True)

    print("make_archives: %d graphics, %d audio, %d music entries in %s"
          % (len(archives["gibz_graphics.dat"]), len(archives["gibz_audio.dat"]), len(archives["gibz_music.dat"]), out))


if __name__ == "__main__":
    main()
