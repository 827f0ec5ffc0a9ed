#!/bin/sh
# Builds the stand-in for the camera SDK's CmConvert2.dll into stubs/bin, under the very name that
# CmConvertHelper's DllImport gives; with stubs/bin on LD_LIBRARY_PATH, .NET on Linux loads it.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o 'bin/\CamSDK\Convert\CmConvert2.dll' CmConvert2.c -lstb -ltiff
