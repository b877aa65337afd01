#!/usr/bin/env bash
# Installs what Security needs (Debian's mono-complete and mariadb-server) and builds every project.
set -eu
cd "$(dirname "$0")"
if ! command -v mono > /dev/null || ! command -v mariadbd > /dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server > /dev/null
fi
dotnet build Security.slnx -nologo -v q
