#!/usr/bin/env bash
# Installs what a fresh machine lacks (Mono from Debian's packages), builds the pty library
# (stubs/ptyioctl.c) and the program with its tests.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || [ ! -e /usr/lib/mono/4.5/System.Data.Linq.dll ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel libmono-system-data-linq4.0-cil
fi
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyioctl.so stubs/ptyioctl.c -ldl
dotnet build tests -nologo -v q
