#!/usr/bin/env bash
# Builds, starts the IRC stand-in on a session folder, plays the game on it and stops the server.
# usage: ./run.sh <session folder>
set -euo pipefail
cd "$(dirname "$0")"
session=${1:?usage: ./run.sh <session folder>}
export MONO_IOMAP=all
dotnet build Game.sln -v quiet -nologo >/dev/null
mono stubs/IRCServer/bin/Debug/net48/IRCServer.exe "$session" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
sleep 1
set +e
mono examples/Breakout/bin/Debug/net48/Breakout.exe "$session"
code=$?
exit $code
