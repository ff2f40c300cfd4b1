#!/bin/bash
# Builds everything and runs the tests on a clean checkout: installs and starts the storage
# emulator (azurite) on 127.0.0.1:10000, runs the xunit tests (they start the server stand-in
# in-process on a free loopback port), then stops the emulator.
set -euo pipefail
cd "$(dirname "$0")/.."
[ -x stubs/azurite/node_modules/.bin/azurite-blob ] || npm ci --prefix stubs/azurite --no-audit --no-fund >/dev/null
location=$(mktemp -d)
stubs/azurite/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --silent \
    --location "$location" --skipApiVersionCheck --disableTelemetry &
azurite=$!
trap 'kill $azurite 2>/dev/null; rm -rf "$location"' EXIT
until curl -s -o /dev/null http://127.0.0.1:10000/; do kill -0 $azurite; sleep 0.3; done
dotnet test tests/ZaltaZo.Tests "$@"
