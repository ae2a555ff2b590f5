#!/usr/bin/env bash
# Builds the client, starts the stand-in API server on 127.0.0.1:9921 and runs the client under
# Mono, with the stand-in mstsc.exe first on PATH.
set -eu
cd "$(dirname "$0")"
dotnet build src -c Release
python3 stubs/api_server.py 9921 &
server=$!
trap 'kill $server' EXIT
MONO_IOMAP=all PATH="$PWD/stubs:$PATH" mono src/bin/Release/net48/norsanor.exe
