#!/usr/bin/env bash
# Starts the game server stand-in, points the game's own server addresses at it (http_proxy), and runs the player.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >/dev/null
dotnet build stubs/Player/Player.csproj -v q -nologo >/dev/null
PORT=${GAME_SERVER_PORT:-8077}
dotnet run --no-build --project stubs/GameServer -- --urls "http://127.0.0.1:$PORT" >"${TMPDIR:-/tmp}/gameserver.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.2; done
export http_proxy="http://127.0.0.1:$PORT" no_proxy=""
dotnet run --no-build --project stubs/Player
