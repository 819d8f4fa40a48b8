#!/usr/bin/env bash
# Starts the program: the stand-in DSS services (127.0.0.1:8090) and the gateway through
# MdagHost `run` (127.0.0.1:8080), building them first when they are not built. Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
[ -f stubs/MdagHost/bin/Debug/net48/MdagHost.exe ] && [ -f stubs/DssServices/bin/Debug/net48/DssServices.exe ] \
  || dotnet build Security.sln
mono stubs/DssServices/bin/Debug/net48/DssServices.exe &
services=$!
trap 'kill $services 2>/dev/null' EXIT
mono stubs/MdagHost/bin/Debug/net48/MdagHost.exe run
