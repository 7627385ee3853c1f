#!/usr/bin/env bash
# Builds the editor, the stand-ins in stubs/ and the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PrisaZo.slnx -nologo -v quiet
