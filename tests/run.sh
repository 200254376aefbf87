#!/usr/bin/env bash
# The README's test command: builds everything and runs all tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build MireNex.sln
xvfb-run -a dotnet test tests/MireNex.Tests/MireNex.Tests.csproj --no-build
