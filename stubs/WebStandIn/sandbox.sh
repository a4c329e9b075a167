#!/usr/bin/env bash
# Runs a command in a network namespace of its own (loopback only), with the stand-in web program
# started there unless it runs already: HTTP proxy on 127.0.0.1:3128 (http_proxy/https_proxy point
# at it, no_proxy keeps 127.0.0.1 direct) and process manager on 127.0.0.1:19955. Build
# WebStandIn.csproj first.
# Usage: stubs/WebStandIn/sandbox.sh <command> [args...]   (as root: it calls unshare -n)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if [ "${STANDIN_NETNS:-}" != 1 ]; then
    exec env STANDIN_NETNS=1 unshare -n "$0" "$@"
fi
ip link set lo up
tmp=$(mktemp -d)
standin=
trap '[ -n "$standin" ] && kill $standin 2>/dev/null; rm -rf "$tmp"' EXIT
if ! (echo >/dev/tcp/127.0.0.1/3128) 2>/dev/null; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout "$tmp/key.pem" -out "$tmp/cert.pem" -days 30 -subj "/CN=WebStandIn" 2>/dev/null
    # Mono reads PKCS#12 only with the older SHA1/3DES protection.
    openssl pkcs12 -export -out "$tmp/cert.pfx" -inkey "$tmp/key.pem" -in "$tmp/cert.pem" -passout pass:standin \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
    mono "$here/bin/Debug/net48/WebStandIn.exe" 3128 "$tmp/cert.pfx" standin >"$tmp/standin.log" 2>&1 &
    standin=$!
fi
for _ in $(seq 100); do (echo >/dev/tcp/127.0.0.1/3128) 2>/dev/null && break; sleep 0.2; done
export http_proxy=http://127.0.0.1:3128 https_proxy=http://127.0.0.1:3128
export HTTP_PROXY=$http_proxy HTTPS_PROXY=$https_proxy no_proxy=127.0.0.1,localhost NO_PROXY=127.0.0.1,localhost
"$@"
