#!/usr/bin/env python3
"""Does the browser's part: sends one request to the native host and prints its response.

Usage: python3 examples/browser.py REQUEST.json PROGRAM [ARGS...]
"""
import base64, json, struct, subprocess, sys

with open(sys.argv[1], encoding="utf-8") as f:
    message = json.dumps({"notBinary": True, "data": f.read()}).encode("utf-8")
out = subprocess.run(sys.argv[2:], input=struct.pack("=I", len(message)) + message, stdout=subprocess.PIPE, check=True).stdout
length = struct.unpack("=I", out[:4])[0]
answer = json.loads(out[4:4 + length].decode("utf-8"))
data = base64.b64decode(answer["data"]).decode("utf-8") if answer["isBinary"] else answer["data"]
print(json.dumps(json.loads(data), ensure_ascii=False, indent=2))
