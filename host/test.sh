#!/usr/bin/env bash
# Starts the service with all it needs (host/start.sh), then builds and runs the tests against it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash host/start.sh
dotnet test tests/LansaLix.Tests -nologo | tee run/test.log
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' run/test.log | tail -1
