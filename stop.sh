#!/usr/bin/env bash
# Stops what ./start.sh started.
cd "$(dirname "$0")"
for pid in .run/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null; rm -f "$pid"; done
if [ -f .run/mariadb ]; then service mariadb stop >/dev/null; rm .run/mariadb; fi
true
