#!/usr/bin/env bash
# Builds Real Sonde with its stand-ins and runs all tests under Mono in Xvfb, with the SMTP and
# SondeHub stand-ins on this machine and a fresh HOME. Installs what it needs from Debian first.
set -euo pipefail
cd "$(dirname "$0")/.."
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v xdotool >/dev/null || need+=(xdotool)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
command -v gcc >/dev/null || need+=(gcc)
command -v openssl >/dev/null || need+=(openssl)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

gcc -O2 -shared -fPIC -o stubs/rtlsdr/librtlsdr.so stubs/rtlsdr/rtlsdr.c -lm
dotnet build tests/RealSonde.Tests -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

bash stubs/smtp/start.sh
python3 stubs/sondehub/server.py 8765 >/tmp/realsonde-sondehub-tests.log 2>&1 &
sondehub=$!
smtp=${SMTP_STANDIN_DIR:-/tmp/realsonde-smtp}
trap 'kill $sondehub $(cat "$smtp"/starttls.pid "$smtp"/tls.pid 2>/dev/null) 2>/dev/null; rm -f "$smtp"/starttls.pid "$smtp"/tls.pid' EXIT

results=$(mktemp --suffix=.xml)
status=0
HOME=$(mktemp -d) LD_LIBRARY_PATH="$PWD/stubs/rtlsdr" SONDEHUB_API_URL=http://127.0.0.1:8765/ \
  xvfb-run -a -s "-screen 0 1920x1080x24" \
  mono "$runner" tests/RealSonde.Tests/bin/Release/net48/RealSonde.Tests.dll -xml "$results" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
failed = int(a.get("failed")) + int(a.get("errors"))
print("%s passed, %d failed, %s skipped" % (a.get("passed"), failed, a.get("skipped")))
PY
exit $status
