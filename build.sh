#!/usr/bin/env bash
# Builds the editor, the stand-ins in stubs/ and the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PrisaZo.slnx -nologo -v quiet
# The ole32 stand-in that hands COM object creation to the DirectShowLib stand-in.
gcc -shared -fPIC -O2 -o stubs/ole32/libole32.so stubs/ole32/ole32.c $(pkg-config --cflags --libs mono-2)
