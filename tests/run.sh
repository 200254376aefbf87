#!/usr/bin/env bash
# The README's test command: builds everything, starts the site stand-in, runs all tests under Xvfb, stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build MireNex.sln
mono stubs/SiteStandIn/bin/Debug/net48/SiteStandIn.exe 8642 > "${TMPDIR:-/tmp}/sitestandin.log" 2>&1 &
standin=$!
trap 'kill $standin' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/8642) 2>/dev/null && break; sleep 0.2; done
export http_proxy=http://127.0.0.1:8642
xvfb-run -a dotnet test tests/MireNex.Tests/MireNex.Tests.csproj --no-build
