# Builds OutlineShader.xnb (the effect "shaders/OutlineShader") from OutlineShader.glsl.
# MonoGame's effect compiler needs Wine, a Windows .NET and d3dcompiler, which this project's
# machines lack, so this script writes the XNB by hand: an EffectReader asset holding MonoGame's
# MGFX format version 10, profile 0 (OpenGL) with one technique whose pass has only a GLSL pixel
# shader (SpriteBatch keeps its own vertex shader). Run after editing the .glsl and commit the XNB:
#     python3 src/Content/shaders/make_effect.py
import os
import struct
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))

# Parameter classes and types as numbered in MonoGame's EffectParameterClass/EffectParameterType.
SCALAR, VECTOR, OBJECT = 0, 1, 3
SINGLE, TEXTURE2D = 3, 7

# (class, type, name, rows, columns, byte offset in ps_uniforms_vec4 or None if not in it).
# The GLSL reads c0.xy = ImageSize, c0.z = BorderSize, c1.xyz = (R, G, B). BorderSize is a float,
# which EffectParameter.SetValue(int) accepts (it converts to float).
PARAMETERS = [
    (VECTOR, SINGLE, "ImageSize", 1, 2, 0),
    (SCALAR, SINGLE, "BorderSize", 1, 1, 8),
    (SCALAR, SINGLE, "R", 1, 1, 16),
    (SCALAR, SINGLE, "G", 1, 1, 20),
    (SCALAR, SINGLE, "B", 1, 1, 24),
    (OBJECT, TEXTURE2D, "Texture", 0, 0, None),
]
CBUFFER_NAME, CBUFFER_SIZE = "ps_uniforms_vec4", 32
TEXTURE_PARAMETER = 5


def string(text):
    """A .NET BinaryWriter string: 7-bit encoded length, then UTF-8 bytes."""
    data = text.encode("utf-8")
    n, prefix = len(data), b""
    while n >= 0x80:
        prefix += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return prefix + bytes([n]) + data


def i32(v):
    return struct.pack("<i", v)


def mgfx(glsl):
    body = b""
    # Constant buffers: name, size, then (parameter index, byte offset) for each member.
    members = [(i, p[5]) for i, p in enumerate(PARAMETERS) if p[5] is not None]
    body += i32(1) + string(CBUFFER_NAME) + struct.pack("<h", CBUFFER_SIZE) + i32(len(members))
    for index, offset in members:
        body += i32(index) + struct.pack("<H", offset)
    # Shaders: one pixel shader (not vertex), its GLSL, one sampler, its constant buffer, no attributes.
    body += i32(1) + b"\x00" + i32(len(glsl)) + glsl
    body += bytes([1, 0, 0, 0, 0]) + string("ps_s0") + bytes([TEXTURE_PARAMETER])  # Sampler2D, slot 0
    body += bytes([1, 0]) + bytes([0])  # cbuffer 0; no vertex attributes
    # Parameters: class, type, name, semantic, annotations, rows, columns, elements, members, data.
    body += i32(len(PARAMETERS))
    for cls, typ, name, rows, cols, _ in PARAMETERS:
        body += bytes([cls, typ]) + string(name) + string("") + i32(0) + bytes([rows, cols])
        body += i32(0) + i32(0)
        if typ == SINGLE:
            body += b"\x00\x00\x00\x00" * (rows * cols)
    # Techniques: one, with one pass: no vertex shader, pixel shader 0, no render states.
    body += i32(1) + string("Outline") + i32(0)
    body += i32(1) + string("P0") + i32(0) + i32(-1) + i32(0) + bytes([0, 0, 0])
    key = struct.unpack("<i", struct.pack("<I", zlib.crc32(body)))[0]
    return b"MGFX" + bytes([10, 0]) + i32(key) + body + b"MGFX"


def xnb(payload):
    """An uncompressed XNB (DesktopGL 'd', version 5) holding one EffectReader asset."""
    reader = "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics, " \
             "Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"
    content = b"\x01" + string(reader) + i32(0)  # one type reader, version 0
    content += b"\x00" + b"\x01" + i32(len(payload)) + payload  # no shared resources; object 1
    return b"XNBd" + bytes([5, 0]) + i32(10 + len(content)) + content


def main():
    with open(os.path.join(HERE, "OutlineShader.glsl"), "rb") as f:
        glsl = f.read()
    with open(os.path.join(HERE, "OutlineShader.xnb"), "wb") as f:
        f.write(xnb(mgfx(glsl)))


if __name__ == "__main__":
    main()
