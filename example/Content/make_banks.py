#!/usr/bin/env python3
"""Writes the placeholder XACT banks that XNAAudio.Init opens: audio.xgs, sounds.xwb, sounds.xsb.
Every cue plays one shared silent wave (16-bit mono PCM, 22050 Hz, 0.5 s). Layout: shared/notes/xact.md."""
import struct

CUES = ["water", "thud"]  # "water": PhysicsObject's splash; "thud": the hitSound of physics/crate.xml
RATE, SAMPLES = 22050, 11025
BANK = b"sounds"

def xgs():
    names_cat, names_var = b"Default\0", b"Distance\0OrientationAngle\0"
    cat_off, var_off = 77, 87
    head = b"XGSF" + struct.pack("<HHHQBHHHHHHH", 46, 42, 0, 0, 3, 1, 2, 0, 0, 0, 0, 0)
    head += struct.pack("<11I", cat_off, var_off, 0, 0, 0, 0, 113, 113 + len(names_cat), 0, 0, 0)
    category = struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0)
    # Per-cue variables Distance and OrientationAngle: Cue.Apply3D needs both.
    variables = struct.pack("<Bfff", 0x0D, 0, 0, 3.4028234663852886e38) + struct.pack("<Bfff", 0x0D, 0, 0, 180)
    return head + category + variables + names_cat + names_var

def xwb():
    data = bytes(SAMPLES * 2)
    fmt = 0 | 1 << 2 | RATE << 5 | 2 << 23 | 1 << 31
    bank = struct.pack("<ii64siii", 0, 1, BANK, 24, 0, 4)
    entry = struct.pack("<IIIIII", SAMPLES << 4, fmt, 0, len(data), 0, 0)
    head = b"WBND" + struct.pack("<ii", 46, 44) + struct.pack("<10i", 52, len(bank), 136, len(entry), 0, 0, 0, 0, 160, len(data))
    return head + bank + entry + data

def xsb():
    cues_off = 74
    sounds_off = cues_off + 5 * len(CUES)
    banks_off = sounds_off + 12
    names = b"".join(c.encode() + b"\0" for c in CUES)
    names_off = banks_off + 64
    head = b"SDBK" + struct.pack("<HHHQBHHHHBHHH", 46, 43, 0, 0, 1, len(CUES), 0, 0, len(CUES), 1, 1, len(names), 0)
    head += struct.pack("<10i", cues_off, 0, names_off, 0, 0, 0, banks_off, 0, 0, sounds_off)
    cues = b"".join(struct.pack("<BI", 0, sounds_off) for _ in CUES)
    sound = struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 0, 0, 0)
    return head + cues + sound + struct.pack("<64s", BANK) + names

for name, make in (("audio.xgs", xgs), ("sounds.xwb", xwb), ("sounds.xsb", xsb)):
    with open(name, "wb") as f:
        f.write(make())
