#!/bin/sh
# Makes a self-signed TLS certificate for PORT (default 18128) where Mono's HttpListener reads it:
# $HOME/.config/.mono/httplistener/PORT.cer (DER) and PORT.pvk (private key in PVK form, no password).
# Keeps an existing pair that Mono can use. Usage: sh https-cert.sh [PORT [NAME]]   (set HOME to write it for another home folder)
# NAME (default the host name; an IP address for an endpoint switch, which Mono matches against the CN) is the CN and subjectAltName.
set -e
PORT="${1:-18128}"
NAME="${2:-$(hostname)}"
case "$NAME" in *[!0-9.]*) SAN="DNS:$NAME,DNS:localhost,IP:127.0.0.1" ;; *) SAN="IP:$NAME" ;; esac
DIR="$HOME/.config/.mono/httplistener"
# Mono's HttpListener serves no certificate when a number of the private key is shorter than the key's size
# (a leading zero byte, about one key in forty): such a pair is made anew.
full_length() {
  openssl rsa -inform PVK -pvk-none -in "$1" -noout -text 2>/dev/null | awk '
    /^[a-zA-Z0-9]+:/ { name = $1; next }
    /^ / { gsub(/[ \t]/, ""); hex[name] = hex[name] $0 }
    END { for (k in hex) { sub(/^(00:)+/, "", hex[k]); size[k] = length(hex[k]) + 1 }
          half = size["modulus:"] / 2
          exit !(size["modulus:"] > 0 && size["privateExponent:"] == size["modulus:"] && size["prime1:"] == half && size["prime2:"] == half &&
                 size["exponent1:"] == half && size["exponent2:"] == half && size["coefficient:"] == half) }'
}
[ -s "$DIR/$PORT.cer" ] && full_length "$DIR/$PORT.pvk" && exit 0
mkdir -p "$DIR"
TMP="$(mktemp -d)"
trap 'rm -rf "$TMP"' EXIT
until full_length "$TMP/key.pvk"; do
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=$NAME" -addext "subjectAltName=$SAN" \
    -keyout "$TMP/key.pem" -out "$TMP/cert.pem" 2>/dev/null
  openssl rsa -in "$TMP/key.pem" -outform PVK -pvk-none -out "$TMP/key.pvk" 2>/dev/null
done
openssl x509 -in "$TMP/cert.pem" -outform DER -out "$DIR/$PORT.cer"
cp "$TMP/key.pvk" "$DIR/$PORT.pvk"
chmod 600 "$DIR/$PORT.pvk"
echo "Certificate for port $PORT: $DIR/$PORT.cer"
