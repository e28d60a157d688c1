#!/usr/bin/env bash
# Starts the host example (the start) on the database welririx, created with the schema when missing.
set -euo pipefail
cd "$(dirname "$0")"
source ./db.sh "${WELRIRIX_DB:-welririx}" keep
dotnet build -v q -nologo example/Welririx.Example.csproj >&2
exec mono example/bin/Debug/net48/Welririx.Example.exe "$@"
