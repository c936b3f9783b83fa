#!/bin/sh
# Stands in for the watch update server (https://alrerix.example): serves the folder www/ next to
# this script over plain HTTP on 127.0.0.1. Usage: serve.sh [PORT] (default 8765); then set
# AlrerixWatchUpdater.strUpdateServerAddress to http://127.0.0.1:PORT.
# www/ holds AlrerixOS/<vhard>/vsoft.txt, AlrerixOS/<vhard>/<version>/SD/SD.zip and
# AlrerixOS/<vhard>/<version>/<zseri>_firmware.bin for vhard 4.0, version 2.5, zseri 0000001:
# a watch whose config.dkb has vhard=4.0, zseri=0000001 and a vsoft
# below 2.5 is offered the update.
PORT="${1:-8765}"
DIR="$(cd "$(dirname "$0")" && pwd)/www"
exec python3 -m http.server --bind 127.0.0.1 "$PORT" --directory "$DIR"
