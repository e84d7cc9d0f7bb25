#!/bin/bash
# Starts the stand-in game server on 127.0.0.1 and the game against it; the game reads typed lines
# (see README.md). Arguments go to the game, e.g. --uuid <uuid> for a device that has logged in before.
set -e
cd "$(dirname "$0")"
port=${GAMESERVER_PORT:-3000}
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >/dev/null
dotnet build host/Host.csproj -v q -nologo >/dev/null
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$port" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
dotnet host/bin/Debug/net10.0/Host.dll --server "127.0.0.1:$port" "$@"
