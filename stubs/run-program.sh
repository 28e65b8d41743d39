#!/usr/bin/env bash
# Starts Real Sonde here with the stand-ins from stubs/: the rtlsdr library plays the sonde
# stand-in's transmission of FLIGHT (default stubs/sonde/flight.csv) through a FIFO in real time,
# the SondeHub stand-in listens on 127.0.0.1:8765 and the SMTP stand-in on localhost:465/2525.
# Without a DISPLAY it starts Xvfb on :99. Installs what it needs from Debian first.
set -euo pipefail
cd "$(dirname "$0")/.."
flight=$(realpath "${1:-stubs/sonde/flight.csv}")
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v Xvfb >/dev/null || need+=(xvfb)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
command -v gcc >/dev/null || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi
gcc -O2 -shared -fPIC -o stubs/rtlsdr/librtlsdr.so stubs/rtlsdr/rtlsdr.c -lm
dotnet build src -c Release -nologo -v q
dotnet build stubs/sonde -c Release -nologo -v q

bash stubs/smtp/start.sh
python3 stubs/sondehub/server.py 8765 &
sondehub=$!
fifo=$(mktemp -u /tmp/realsonde-XXXXXX.iq)
mkfifo "$fifo"
mono stubs/sonde/bin/Release/net48/SondeStandIn.exe "$flight" "$fifo" &
sonde=$!
xvfb=
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1920x1080x24 -nolisten tcp &
  xvfb=$!
  export DISPLAY=:99
  sleep 1
fi
trap 'kill $sondehub $sonde $xvfb 2>/dev/null; rm -f "$fifo"' EXIT
RTLSDR_STANDIN_IQ="$fifo" LD_LIBRARY_PATH="$PWD/stubs/rtlsdr" SONDEHUB_API_URL=http://127.0.0.1:8765/ \
  mono src/bin/Release/net48/RealSonde.exe
