#!/usr/bin/env bash
# Starts a real SMTP server (Debian's python3-aiosmtpd) on this machine for Real Sonde's e-mail
# jobs: STARTTLS on localhost:2525 and TLS on connect on localhost:465, both storing messages in
# the mailbox folder $SMTP_STANDIN_DIR/mailbox (new/ holds one file per message). Its certificate
# for localhost is made here and trusted system-wide, so MailKit accepts it under Mono. Needs root.
set -euo pipefail
dir=${SMTP_STANDIN_DIR:-/tmp/realsonde-smtp}
mkdir -p "$dir"/mailbox/{tmp,new,cur}
if [ ! -f "$dir/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
if ! cmp -s "$dir/cert.pem" /usr/local/share/ca-certificates/realsonde-smtp.crt; then
  cp "$dir/cert.pem" /usr/local/share/ca-certificates/realsonde-smtp.crt
  update-ca-certificates --fresh >/dev/null 2>&1
fi
# Mono's TLS reads its own store, named by subject hash; cert-sync skips a replaced certificate.
mono_trust=/usr/share/.mono/new-certs/Trust
if [ -d "$mono_trust" ]; then
  cp "$dir/cert.pem" "$mono_trust/$(openssl x509 -noout -subject_hash -in "$dir/cert.pem").0"
fi
# Stop the servers an earlier start left running, by the ids it kept in $dir/*.pid.
for pidfile in "$dir/starttls.pid" "$dir/tls.pid"; do
  if [ -f "$pidfile" ]; then
    pid=$(cat "$pidfile")
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$pidfile"
  fi
done
/usr/bin/python3 -m aiosmtpd -n -l localhost:2525 --tlscert "$dir/cert.pem" --tlskey "$dir/key.pem" \
  -c aiosmtpd.handlers.Mailbox "$dir/mailbox" >"$dir/starttls.log" 2>&1 &
echo $! >"$dir/starttls.pid"
/usr/bin/python3 -m aiosmtpd -n -l localhost:465 --smtpscert "$dir/cert.pem" --smtpskey "$dir/key.pem" \
  -c aiosmtpd.handlers.Mailbox "$dir/mailbox" >"$dir/tls.log" 2>&1 &
echo $! >"$dir/tls.pid"
sleep 1
echo "SMTP stand-in: localhost:2525 (STARTTLS), localhost:465 (TLS); mailbox $dir/mailbox"
