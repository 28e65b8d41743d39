#!/usr/bin/env python3
"""Stand-in for SondeHub's API (a server these machines can't reach), on 127.0.0.1.

PUT /sondes/telemetry  gzip-compressed JSON list of telemetry; checks and keeps it per serial
PUT /listeners         a station's details; kept per callsign
GET /sondes/telemetry  what was uploaded here
GET /predictions?vehicles=SERIAL[,SERIAL]
                       a prediction computed from each serial's latest telemetry: drift with its
                       own horizontal speed and heading, up at its vertical rate to the burst
                       altitude, then down to the ground; answered in SondeHub's format

Usage: server.py [PORT]   (default 8765; 0 picks a free port). Prints what it receives.
"""
import gzip
import json
import math
import sys
from datetime import datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

REQUIRED = ("software_name", "software_version", "uploader_callsign", "time_received", "manufacturer",
            "serial", "frame", "datetime", "lat", "lon", "alt")
BURST_ALTITUDE = 30000.0
DESCENT_RATE = 6.0
STEP_SECONDS = 60
telemetry = {}
listeners = {}


def parse_time(text):
    return datetime.fromisoformat(text.replace("Z", "+00:00"))


def check(item):
    """The reason a telemetry object is refused, or None."""
    if not isinstance(item, dict):
        return "telemetry must be an object"
    missing = [key for key in REQUIRED if key not in item]
    if missing:
        return "missing fields: " + ", ".join(missing)
    try:
        if abs(parse_time(item["datetime"]) - parse_time(item["time_received"])) > timedelta(days=2):
            return "datetime too far from time_received"
    except (TypeError, ValueError):
        return "unreadable datetime or time_received"
    return None


def predict(serial):
    last = telemetry[serial][-1]
    lat, lon, alt = float(last["lat"]), float(last["lon"]), float(last["alt"])
    speed, heading = float(last.get("vel_h", 0.0)), math.radians(float(last.get("heading", 0.0)))
    rate = float(last.get("vel_v", 0.0))
    ascending = rate > 0.5
    burst = max(BURST_ALTITUDE, alt) if ascending else alt
    time = parse_time(last["datetime"])
    points = [(time, lat, lon, alt)]
    while alt > 0:
        climb = rate if ascending else -(abs(rate) if rate < -0.5 else DESCENT_RATE)
        alt = min(burst, alt + climb * STEP_SECONDS) if ascending else max(0.0, alt + climb * STEP_SECONDS)
        if ascending and alt >= burst:
            ascending = False
        north, east = speed * math.cos(heading) * STEP_SECONDS, speed * math.sin(heading) * STEP_SECONDS
        lat += math.degrees(north / 6371000.0)
        lon += math.degrees(east / (6371000.0 * math.cos(math.radians(lat))))
        time += timedelta(seconds=STEP_SECONDS)
        points.append((time, lat, lon, alt))
    data = [{"time": int(t.timestamp()), "lat": la, "lon": lo, "alt": al} for t, la, lo, al in points]
    return {
        "vehicle": serial, "time": last["datetime"], "latitude": float(last["lat"]), "longitude": float(last["lon"]),
        "altitude": float(last["alt"]), "ascent_rate": max(float(last.get("vel_v", 0.0)), 0.0),
        "descent_rate": DESCENT_RATE, "burst_altitude": burst, "descending": float(last.get("vel_v", 0.0)) <= 0.5,
        "landed": False, "data": json.dumps(data),
    }


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body, content_type="text/plain"):
        data = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Content-Encoding", "") == "gzip":
            raw = gzip.decompress(raw)
        return json.loads(raw)

    def do_PUT(self):
        path = urlparse(self.path).path
        try:
            body = self.body()
        except (OSError, ValueError) as error:
            return self.answer(400, "unreadable body: %s" % error)
        if path == "/sondes/telemetry":
            if not isinstance(body, list):
                return self.answer(400, "telemetry must be a list")
            for item in body:
                reason = check(item)
                if reason:
                    print("refused telemetry:", reason, flush=True)
                    return self.answer(400, reason)
            for item in body:
                telemetry.setdefault(item["serial"], []).append(item)
                print("telemetry %s frame %s %.5f %.5f %.0f m from %s" % (item["serial"], item["frame"], item["lat"],
                      item["lon"], item["alt"], item["uploader_callsign"]), flush=True)
            return self.answer(200, "OK")
        if path == "/listeners":
            if not isinstance(body, dict) or "uploader_callsign" not in body:
                return self.answer(400, "missing uploader_callsign")
            listeners[body["uploader_callsign"]] = body
            print("listener", json.dumps(body), flush=True)
            return self.answer(200, "OK")
        return self.answer(404, "not found")

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/predictions":
            serials = ",".join(parse_qs(url.query).get("vehicles", [""])).split(",")
            entries = [predict(serial) for serial in serials if serial in telemetry]
            return self.answer(200, json.dumps(entries), "application/json")
        if url.path == "/sondes/telemetry":
            # What was uploaded here, for tests and people to read (SondeHub answers in another shape).
            return self.answer(200, json.dumps({"telemetry": telemetry, "listeners": listeners}), "application/json")
        return self.answer(404, "not found")

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Handler)
    print("SondeHub stand-in on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()
