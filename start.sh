#!/bin/bash
# Builds, starts the update service stand-in, then the updater in handheld/ (the handheld's working folder);
# ends the stand-in when the updater exits. With no display, it runs under xvfb-run.
set -e
cd "$(dirname "$0")"
bash build.sh
mono stubs/PPCUpdaterWebService/PPCUpdaterWebService.exe & service=$!
trap 'kill $service' EXIT
mkdir -p handheld
cd handheld
run=
if [ -z "$DISPLAY" ]
then
	run="xvfb-run -a"
fi
$run mono ../bin/PPCUpdater.exe
