#!/bin/sh
# Plain stand-in for SQL Server / Azure SQL Database (test helper): makes a self-signed certificate for 127.0.0.1
# (stand-in.pem, stand-in.key, stand-in.pfx with an empty password) in the given folder and adds it to the system
# trust store so SqlClient with Encrypt=True and TrustServerCertificate=False accepts it.
set -e
dir="${1:?usage: make-cert.sh FOLDER}"
mkdir -p "$dir"
if [ ! -f "$dir/stand-in.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -addext "extendedKeyUsage=serverAuth" \
    -keyout "$dir/stand-in.key" -out "$dir/stand-in.pem" 2>/dev/null
  openssl pkcs12 -export -in "$dir/stand-in.pem" -inkey "$dir/stand-in.key" -out "$dir/stand-in.pfx" -passout pass:
fi
if [ -w /usr/local/share/ca-certificates ] || [ "$(id -u)" = 0 ]; then
  mkdir -p /usr/local/share/ca-certificates
  cp "$dir/stand-in.pem" /usr/local/share/ca-certificates/sqlserver-stand-in.crt
  update-ca-certificates >/dev/null 2>&1 || update-ca-certificates
fi
echo "$dir/stand-in.pem"
