#!/bin/sh
# Builds the stand-in for LiveKit's native livekit_ffi library (livekit_ffi.c beside this script) into
# stubs/LiveKit/ffi/build/liblivekit_ffi.so; IxvoTia/IxvoTia.csproj copies it next to the program when it exists.
set -e
cd "$(dirname "$0")"
mkdir -p build
${CC:-cc} -shared -fPIC -O2 -Wall -Wextra -o build/liblivekit_ffi.so livekit_ffi.c -lpthread
