#!/usr/bin/env python3
# Stands in for the update server's content: writes www/ (the folder serve.sh serves) with a tiny
# update 2.5 for watch hardware 4.0 and serial 0000001: vsoft.txt, SD/SD.zip, the firmware.
import os
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
BASE = os.path.join(HERE, "www", "AlrerixOS", "4.0")
VERSION = "2.5"

os.makedirs(os.path.join(BASE, VERSION, "SD"), exist_ok=True)

# version=, replaceFiles= (1 replaces the watch's files with SD.zip), change log after a blank line.
with open(os.path.join(BASE, "vsoft.txt"), "w", newline="\n") as f:
    f.write("version=" + VERSION + "\nreplaceFiles=1\n\nVersion " + VERSION + ":\n- stand-in update\n")

# Fixed dates so the zip is the same on every run.
with zipfile.ZipFile(os.path.join(BASE, VERSION, "SD", "SD.zip"), "w", zipfile.ZIP_DEFLATED) as z:
    z.writestr(zipfile.ZipInfo("readme.txt", (2024, 1, 1, 0, 0, 0)), "Alrerix OS " + VERSION + " (stand-in)\n")
    z.writestr(zipfile.ZipInfo("SYS/fonts.txt", (2024, 1, 1, 0, 0, 0)), "font list (stand-in)\n")

with open(os.path.join(BASE, VERSION, "0000001_firmware.bin"), "wb") as f:
    f.write(b"ALRERIX-FIRMWARE-" + VERSION.encode() + b"\x00\x01\x02\x03")
