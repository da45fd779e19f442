#!/bin/sh
# Makes a self-signed TLS certificate for PORT (default 18128) where Mono's HttpListener reads it:
# $HOME/.config/.mono/httplistener/PORT.cer (DER) and PORT.pvk (private key in PVK form, no password).
# Keeps an existing pair. Usage: sh https-cert.sh [PORT [NAME]]   (set HOME to write it for another home folder)
# NAME (default the host name; an IP address for an endpoint switch, which Mono matches against the CN) is the CN and subjectAltName.
set -e
PORT="${1:-18128}"
NAME="${2:-$(hostname)}"
case "$NAME" in *[!0-9.]*) SAN="DNS:$NAME,DNS:localhost,IP:127.0.0.1" ;; *) SAN="IP:$NAME" ;; esac
DIR="$HOME/.config/.mono/httplistener"
[ -s "$DIR/$PORT.cer" ] && [ -s "$DIR/$PORT.pvk" ] && exit 0
mkdir -p "$DIR"
TMP="$(mktemp -d)"
trap 'rm -rf "$TMP"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=$NAME" -addext "subjectAltName=$SAN" \
  -keyout "$TMP/key.pem" -out "$TMP/cert.pem" 2>/dev/null
openssl x509 -in "$TMP/cert.pem" -outform DER -out "$DIR/$PORT.cer"
openssl rsa -in "$TMP/key.pem" -outform PVK -pvk-none -out "$DIR/$PORT.pvk" 2>/dev/null
chmod 600 "$DIR/$PORT.pvk"
echo "Certificate for port $PORT: $DIR/$PORT.cer"
