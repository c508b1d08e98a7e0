#!/usr/bin/env bash
# Builds the web app and starts all it needs: MariaDB with the lansalix database and tables, the SMTP
# stand-in (aiosmtpd, messages in run/mail), mono-fastcgi-server4 with the app, and nginx on 127.0.0.1:8080.
# Services already running are left as they are; existing data is kept.
set -euo pipefail
cd "$(dirname "$0")/.."
repo=$(pwd)
mkdir -p run

dotnet build src/LansaLix/LansaLix.csproj -nologo -v q

if ! mysqladmin ping --silent 2>/dev/null; then
    service mariadb start >/dev/null
fi
mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS lansalix;
CREATE USER IF NOT EXISTS 'lansalix'@'localhost' IDENTIFIED BY 'lansalix';
CREATE USER IF NOT EXISTS 'lansalix'@'127.0.0.1' IDENTIFIED BY 'lansalix';
GRANT ALL ON lansalix.* TO 'lansalix'@'localhost';
GRANT ALL ON lansalix.* TO 'lansalix'@'127.0.0.1';
SQL
mysql -uroot lansalix < src/LansaLix/App_Data/Schema.sql

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_up() { for _ in $(seq 1 60); do up "$1" && return 0; sleep 1; done; echo "port $1 did not open" >&2; return 1; }

if ! up 2525; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$repo/run/mail" > run/smtp.log 2>&1 &
    wait_up 2525
fi
if ! up 9000; then
    nohup fastcgi-mono-server4 /applications=/:"$repo/src/LansaLix" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
    wait_up 9000
fi
if ! up 8080; then
    nginx -p "$repo/" -c host/nginx.conf
    wait_up 8080
fi
echo "LansaLix is serving at http://127.0.0.1:8080/"
