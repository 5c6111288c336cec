#!/bin/bash
# Builds PPCUpdater.exe into bin/, the coredll.Dll stand-in beside it, and the update service stand-in.
set -e
cd "$(dirname "$0")"
dotnet build src -o bin -nologo -v q
gcc -shared -fPIC -o bin/coredll.Dll stubs/coredll/coredll.c
mcs -out:stubs/PPCUpdaterWebService/PPCUpdaterWebService.exe stubs/PPCUpdaterWebService/Service.cs
