#!/usr/bin/env bash
# Builds everything and starts the security store, then runs the host, where each line typed is one
# request to the service; or, as "./start.sh example IMAGE", the library example. Stops the store at the end.
set -eu
cd "$(dirname "$0")"
./build.sh
trap './db.sh stop' EXIT
./db.sh start
if [ "${1:-}" = example ]; then
    mono example/bin/Debug/net48/Example.exe "${@:2}"
else
    mono host/bin/Debug/net48/Host.exe
fi
