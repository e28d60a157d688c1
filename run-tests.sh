#!/usr/bin/env bash
# Builds the module and runs its tests against a fresh PostgreSQL database (welririx_test).
set -euo pipefail
cd "$(dirname "$0")"
source ./db.sh "${WELRIRIX_DB:-welririx_test}" fresh
dotnet test tests/Welririx.Tests.csproj "$@"
