#!/usr/bin/env bash
# Starts the game server stand-in, points the game's own server addresses at it (http_proxy), and runs the player.
# GAME_SERVER_PORT (default 8077) and GAME_CHAT_PORT (default the next port) choose the stand-in's ports.
set -euo pipefail
cd "$(dirname "$0")"
for p in stubs/GameServer/GameServer.csproj stubs/Player/Player.csproj; do
	log=$(dotnet build "$p" -v q -nologo 2>&1) || { echo "$log" | grep -E " error |error MSB" >&2; exit 1; }
done
PORT=${GAME_SERVER_PORT:-8077}
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --urls "http://127.0.0.1:$PORT" --chat-port "${GAME_CHAT_PORT:-$((PORT + 1))}" >"${TMPDIR:-/tmp}/gameserver.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.2; done
kill -0 $SERVER 2>/dev/null || { cat "${TMPDIR:-/tmp}/gameserver.log" >&2; exit 1; }
export http_proxy="http://127.0.0.1:$PORT" no_proxy=""
# the https addresses the game names (the partner SOAP service) reach the stand-in too, under its certificate authority
export SSL_CERT_FILE="$PWD/stubs/GameServer/Data/tls/ca.crt"
dotnet stubs/Player/bin/Debug/net10.0/Player.dll
