#!/bin/bash
# Stands in for the vendor's HTTPS servers www.vendor.example and restapi.vendor.example: makes
# (once) a stand-in certificate authority and a server certificate for both names, has the machine
# and Mono trust that authority, maps both names to 127.0.0.1 in /etc/hosts, starts server.py on
# 127.0.0.1:443 in the background and writes its process id. Run as root; needs the Debian
# packages openssl and ca-certificates-mono. Stop the server with: kill $(cat <pid file>)
# Usage: bash stubs/vendor/setup.sh <served folder> <pid file>
set -euo pipefail
[ $# -eq 2 ] || { echo "usage: bash $0 <served folder> <pid file>" >&2; exit 2; }
[ -d "$1" ] || { echo "not a folder: $1" >&2; exit 2; }
served=$(cd "$1" && pwd)
case $2 in /*) pidfile=$2 ;; *) pidfile=$PWD/$2 ;; esac
here=$(cd "$(dirname "$0")" && pwd)
ca_dir=/var/lib/mercator-vendor-ca
trusted=/usr/local/share/ca-certificates/mercator-vendor-ca.crt
log=/tmp/mercator-vendor-server.log
names=(www.vendor.example restapi.vendor.example)

# The authority and the server certificate, made once and remade only when missing or expiring.
mkdir -p "$ca_dir" && cd "$ca_dir"
if ! [ -s ca.key ] || ! openssl x509 -in ca.crt -noout -checkend 86400 >/dev/null 2>&1; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
        -subj "/CN=Vendor stand-in CA" -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    rm -f server.crt
fi
if ! openssl verify -CAfile ca.crt server.crt >/dev/null 2>&1 \
    || ! openssl x509 -in server.crt -noout -checkend 86400 >/dev/null 2>&1; then
    printf '%s\n' "basicConstraints=CA:FALSE" "keyUsage=critical,digitalSignature,keyEncipherment" \
        "extendedKeyUsage=serverAuth" "subjectAltName=DNS:${names[0]},DNS:${names[1]}" > server.ext
    openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr \
        -subj "/CN=${names[0]}" 2>/dev/null
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -sha256 \
        -days 825 -extfile server.ext -out server.crt 2>/dev/null
fi

# Trust: the system bundle, and Mono's store (ca-certificates-mono's hook runs cert-sync).
openssl x509 -in ca.crt -outform DER -out ca.der
in_mono_store() {
    local f
    for f in /usr/share/.mono/certs/Trust/*; do cmp -s "$ca_dir/ca.der" "$f" && return 0; done
    return 1
}
if ! cmp -s "$ca_dir/ca.crt" "$trusted" || ! in_mono_store; then
    cp "$ca_dir/ca.crt" "$trusted"
    update-ca-certificates >/dev/null 2>&1
    in_mono_store || cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null
    in_mono_store || { echo "Mono does not trust $trusted" >&2; exit 1; }
fi

# Both names to 127.0.0.1, once.
for n in "${names[@]}"; do
    grep -Eq "^[^#]*[[:space:]]${n//./\\.}([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $n" >> /etc/hosts
    getent ahostsv4 "$n" | grep -q '^127\.0\.0\.1 ' || { echo "$n does not resolve to 127.0.0.1" >&2; exit 1; }
done

# The server, in the background; up when the port answers (10 s at most). A server that this
# pid file names from an earlier run is stopped first.
old=$(cat "$pidfile" 2>/dev/null || true)
if [[ "$old" =~ ^[0-9]+$ ]] && grep -qs "vendor/server.py" "/proc/$old/cmdline"; then
    kill "$old"
    for _ in $(seq 50); do kill -0 "$old" 2>/dev/null || break; sleep 0.1; done
fi
if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then
    echo "port 443 of 127.0.0.1 is already in use" >&2; exit 1
fi
nohup python3 "$here/server.py" "$served" "$ca_dir/server.crt" "$ca_dir/server.key" \
    </dev/null >"$log" 2>&1 &
pid=$!
echo "$pid" > "$pidfile"
for _ in $(seq 50); do
    kill -0 "$pid" 2>/dev/null || break
    if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then exit 0; fi
    sleep 0.2
done
echo "server did not start (see $log)" >&2
cat "$log" >&2
kill "$pid" 2>/dev/null || true
exit 1
