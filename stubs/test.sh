#!/usr/bin/env bash
# The test command: installs what is missing, builds, and runs the tests under Mono.
set -e
cd "$(dirname "$0")/.."
bash stubs/setup.sh
LD_PRELOAD="$PWD/stubs/bin/ptyioctl.so" dotnet test tests --no-build
